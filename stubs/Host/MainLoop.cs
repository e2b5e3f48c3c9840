// Stands in for the Android main (UI) thread and its looper, which the headless host lacks.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Host
{
    /// <summary>
    /// The UI thread of the headless app: one thread that runs posted work in order, with a
    /// synchronization context so awaits made on it come back to it.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private int busy;

        /// <summary>Runs after each work item, on the loop's thread.</summary>
        public event Action Ran;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>When the last work item finished.</summary>
        public DateTime LastRun { get; private set; } = DateTime.UtcNow;

        public bool IsIdle => queue.Count == 0 && busy == 0;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state);
            else Invoke(() => d(state));
        }

        public void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            queue.Add(action);
        }

        /// <summary>Runs the action on the loop and waits for it.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent) return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw error;
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>Runs the function on the loop without blocking the caller.</summary>
        public Task<T> InvokeAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    Ran?.Invoke();
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e);
                }
                LastRun = DateTime.UtcNow;
                Interlocked.Decrement(ref busy);
            }
        }
    }
}
