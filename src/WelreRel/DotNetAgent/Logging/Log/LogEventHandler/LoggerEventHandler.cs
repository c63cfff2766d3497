/*
 * Base for log sinks that do their writing off the caller's thread. Log timestamps a message, puts
 * it on a concurrent queue and pulses a monitor, and a background thread started by the
 * constructor takes messages off and passes each one to the abstract log. Shutdown clears the
 * alive flag and wakes that thread, which writes what is left in the queue and then calls
 * OnShutdown. Once alive is false, Log discards new messages.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace WelreRel.DotNetAgent.Logging.Log.LogEventHandler
{
    public abstract class LoggerEventHandler : IDisposable
    {
        /// <summary>
        /// Shared by callers and the dispatcher; the dispatcher keeps looping while this is true.
        /// </summary>
        bool alive = false;
        /// <summary>
        /// The queue also serves as the monitor object for Wait and PulseAll.
        /// </summary>
        ConcurrentQueue<LoggerMessage> q = null;

        Thread dispatch = null;


        protected String[] logLevelDescriptors = null;
        bool dispose = false;

        public LoggerEventHandler()
        {
            q = new ConcurrentQueue<LoggerMessage>();
            Start();
        }

        public void Start()
        {
            // Repeat calls while alive is true do not start a second thread.
            if (alive == true) return;

            alive = true;

            dispatch = new Thread(DispatchMessages);
            // A background thread does not keep the process running when it exits.
            dispatch.IsBackground = true;
            dispatch.Start();
        }

        public void Shutdown()
        {
            if (alive == false) return;

            alive = false;
            lock (q)
            {
                Monitor.PulseAll(q);
            }
        }

        /// <summary>
        /// Unlike Shutdown, this sends no pulse, so a dispatcher waiting on the queue is not woken
        /// by this call.
        /// </summary>
        public void Abort()
        {
            if (alive == false) return;

            alive = false;
        }

        protected void DispatchMessages()
        {
            // The dispatcher keeps its own reference: Dispose may null the field while it drains.
            ConcurrentQueue<LoggerMessage> q = this.q;
            while (alive)
            {
                while (q.Count != 0 && alive)
                {
                    LoggerMessage message;
                    q.TryDequeue(out message);
                    this.log(message);
                }

                if (alive && q.Count == 0)
                {
                    lock (q)
                    {
                        // The count and alive are rechecked under the same lock that Log and
                        // Shutdown pulse under. A message or shutdown before the wait is seen here,
                        // and one after it triggers a pulse.
                        if (q.Count == 0 && alive) Monitor.Wait(q);
                    }
                }
            }

            // After alive turns false, messages still in the queue are written before OnShutdown
            // closes the sink.
            while (q.Count != 0)
            {
                LoggerMessage message;
                q.TryDequeue(out message);
                this.log(message);
            }

            Clear<LoggerMessage>(q);
            this.OnShutdown();
            // Clearing dispatch lets Dispose skip its shutdown step for a handler that has already
            // stopped.
            dispatch = null;
        }

        private static void Clear<T>(ConcurrentQueue<T> queue)
        {
            T item;
            while (queue.TryDequeue(out item))
            {
            }
        }

        protected abstract void log(LoggerMessage message);

        protected abstract void OnShutdown();


        /// <summary>
        /// Messages that arrive after Shutdown or Abort are discarded. The time is taken here, so
        /// it records when the message was queued, not when it was written.
        /// </summary>
        public void Log(String tag, int level, String level_desc, String message, int threadId)
        {
            if (alive == false) return;

            LoggerMessage lm = new LoggerMessage();
            lm.message = message;
            lm.tag = tag;
            lm.level = level;
            lm.level_desc = level_desc;
            lm.time = System.DateTime.Now.ToFileTime();
            lm.threadId = threadId;

            q.Enqueue(lm);

            // Pulsing under the lock pairs with the dispatcher's locked recheck, so the dispatcher
            // does not sleep while a message is waiting.
            lock (q)
            {
                Monitor.PulseAll(q);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes any later Dispose call do nothing.
            if (!dispose)
            {
                if (disposing)
                {
                    //free managed resources
                    if (dispatch != null)
                    {
                        this.Shutdown();

                        if (q != null)
                        {
                            Clear(q);
                            q = null;
                        }
                    }
                }

                //free native resources if any
                dispose = true;
            }
        }
    }
}
