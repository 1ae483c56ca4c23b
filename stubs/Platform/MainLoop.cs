// Stand-in for the phone's main (UI) thread: one thread with a SynchronizationContext that runs a
// queue of work items in order, as the phone's main looper does.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace ElneTro.Platform
{
    /// <summary>
    /// The main thread of the platform stand-in and its SynchronizationContext.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue =
            new BlockingCollection<(SendOrPostCallback, object)>();

        private readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        private int busy;
        private volatile bool quit;

        /// <summary>
        /// Starts the main thread.
        /// </summary>
        public MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        /// <summary>
        /// The main thread.
        /// </summary>
        public Thread Thread { get; }

        /// <summary>
        /// Raised (on the main thread) when a work item throws, as an unhandled exception would on the phone.
        /// </summary>
        public event Action<Exception> Unhandled;

        /// <summary>
        /// True when called on the main thread.
        /// </summary>
        public bool IsMainThread => Thread.CurrentThread == Thread;

        /// <summary>
        /// True when no work item is queued or running.
        /// </summary>
        public bool IsIdle => queue.Count == 0 && Volatile.Read(ref busy) == 0;

        /// <summary>
        /// The work items queued and not yet running.
        /// </summary>
        public int Queued => queue.Count;

        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
                // The loop has quit, as the app's process has ended: its work is dropped.
            }
        }

        /// <summary>
        /// Ends the main thread, as the app's process ending does: the item running finishes, and
        /// what is queued or posted later is dropped.
        /// </summary>
        public void Quit()
        {
            quit = true;
            queue.CompleteAdding();
            if (!IsMainThread)
            {
                Thread.Join(TimeSpan.FromSeconds(30));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                // A loop that has quit runs no more items (the app's process has ended): the
                // caller goes on without it.
                WaitHandle.WaitAny(new[] { done.WaitHandle, ended.WaitHandle });
            }

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                if (quit)
                {
                    break;
                }

                Volatile.Write(ref busy, 1);
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[Main] unhandled " + ex.GetType().Name + ": " + ex.Message);
                    Unhandled?.Invoke(ex);
                }
                finally
                {
                    Volatile.Write(ref busy, 0);
                }
            }

            ended.Set();
        }
    }
}
