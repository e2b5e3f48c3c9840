/*
 * Runs a start callback with the given state when constructed, and an end callback with it on
 * Dispose, so a using block brackets the work between them.
 */
using System;
using System.Reactive;

namespace Caltevia.Manager.Mobile.utils
{
    public class ScopeObject<T> : IDisposable
    {
        public T State { get; private set; }

        Action<T> start;
        Action<T> end;

        public ScopeObject(T state, Action<T> onScopeStarted, Action<T> onScopeEnded)
        {
            State = state;
            this.start = onScopeStarted;
            this.end = onScopeEnded;
            this.start?.Invoke(state);
        }

        /// <summary>
        /// Each call runs the end callback again; nothing stops a second call.
        /// </summary>
        public void EndScope()
        {
            this.end?.Invoke(State);
        }

        public void Dispose()
        {
            EndScope();
        }
    }
}
