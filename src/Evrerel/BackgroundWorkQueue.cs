/*
 * Runs queued actions on thread-pool threads in the order they were queued. EnqueueWork starts a
 * pool callback only when it finds the queue empty, and that callback keeps dequeuing until the
 * queue is empty, skipping works marked NoNeed; the queue and its lock are shared between callers
 * and callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

using Monitor = System.Threading.Monitor;

namespace Evrerel
{
    public class BackgroundWork
    {
        public BackgroundWork(Action action)
        {
            this.Action = action;
        }

        public Action Action
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to skip a work still in the queue; once it has been dequeued and started, this has
        /// no effect.
        /// </summary>
        public bool NoNeed
        {
            get;
            set;
        }
    }

    public class BackgroundWorkQueue
    {
        private static BackgroundWorkQueue mainQueue = new BackgroundWorkQueue();

        public static BackgroundWorkQueue MainQueue
        {
            get
            {
                return mainQueue;
            }
        }

        private Queue<BackgroundWork> works = new Queue<BackgroundWork>();

        public BackgroundWork EnqueueWork(Action action)
        {
            BackgroundWork work = new BackgroundWork(action);

            lock (((ICollection)works).SyncRoot)
            {
                // A callback stops once it empties the queue, so only an enqueue into an empty
                // queue starts another. Example: enqueueing A starts a callback, B finds count 1
                // and starts none, and the callback runs A then B.
                bool doWork = works.Count == 0;
                works.Enqueue(work);

                if (doWork)
                {
                    ThreadPool.QueueUserWorkItem(ThreadCallback);
                }
            }

            return work;
        }

        public void Clear()
        {
            lock (((ICollection)works).SyncRoot)
            {
                works.Clear();
            }
        }

        private void ThreadCallback(object state)
        {
            bool needToDoWork = true;
            while (needToDoWork)
            {
                BackgroundWork work = null;
                lock (((ICollection)works).SyncRoot)
                {
                    while (work == null && works.Count > 0)
                    {
                        BackgroundWork w = works.Dequeue();
                        if (!w.NoNeed)
                        {
                            work = w;
                        }
                    }
                    // Decided under the same lock as the check in EnqueueWork, so an item added
                    // after this finds a count of 0 and starts its own callback.
                    if (works.Count == 0)
                    {
                        needToDoWork = false;
                    }
                }

                if (work != null)
                {
                    try
                    {
                        // Exceptions are logged and swallowed so one failing action does not stop
                        // the rest of the queue.
                        work.Action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message + " IN " + e.StackTrace);
                    }
                }
            }
        }
    }
}
