/*
 * Wraps sync, async or observable work in a configurable error policy. Handlers are added with
 * OnError, and ReThrow can be set. Each caught exception goes to every handler in the order added,
 * then is either rethrown or swallowed. Handlers and the rethrow flag belong to the instance, so
 * they apply to every later Execute call on it.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.utils
{
    public class GMTry
    {
        private bool _rethrow;
        List<Action<Exception>> _errorHandlers = new List<Action<Exception>>();

        public GMTry()
        {
        }

        public GMTry OnError(Action<Exception> ex)
        {
            _errorHandlers.Add(ex);
            return this;
        }

        public GMTry ReThrow()
        {
            _rethrow = true;
            return this;
        }

        private void HandleError(Exception ex)
        {
            // A handler that throws stops the handlers after it, and its exception escapes in
            // place of the original one.
            _errorHandlers.ForEach(action =>
            {
                action(ex);
            });
        }

        public async Task Execute(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception e)
            {
                HandleError(e);
                // The bare throw keeps the original stack trace after the handlers have run.
                if (_rethrow)
                    throw;
            }
        }

        public void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                HandleError(e);
                if (_rethrow)
                    throw;
            }
        }

        /// <summary>
        /// The work starts when Connect is called here, not once per subscriber. PublishLast keeps
        /// the single outcome, so every subscriber sees the same result or error and the action is
        /// not run again.
        /// </summary>
        public IObservable<Unit> ExecuteReactive(Action action)
        {
            var execute = Observable.Return(Unit.Default)
                                    .Select(_ =>
                                    {
                                        action();
                                        return Unit.Default;
                                    })
                                    .Do(_ => { }, ex => HandleError(ex))
                                    .Catch<Unit, Exception>(ex =>
                                    {
                                        // Without ReThrow, an error becomes a single Unit, so
                                        // subscribers see success.
                                        return _rethrow ? Observable.Throw<Unit>(ex) : Observable.Return(Unit.Default);
                                    }).PublishLast();
            execute.Connect();
            return execute;
        }

        public IObservable<Unit> ExecuteReactive(Func<IObservable<Unit>> action)
        {
            // Switch subscribes to the observable that action returns. Errors from calling action,
            // or from that inner sequence, both reach the handlers.
            var execute = Observable.Return(Unit.Default).Select(_ => action()).Switch()
                                    .Do(_ => { }, ex => HandleError(ex))
                                    .Catch<Unit, Exception>(ex =>
                                    {
                                        return _rethrow ? Observable.Throw<Unit>(ex) : Observable.Return(Unit.Default);
                                    }).PublishLast();
            execute.Connect();
            return execute;
        }
    }
}
