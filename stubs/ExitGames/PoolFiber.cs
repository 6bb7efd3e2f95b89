// Stands in for ExitGames.Concurrency.Fibers.PoolFiber: runs queued actions one after another on the thread pool once started.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ExitGames.Concurrency.Fibers
{
    /// <summary>
    /// Only Start and Enqueue are kept here. The library's fiber can also schedule delayed and
    /// repeated actions, and disposing it stops it.
    /// </summary>
    public class PoolFiber
    {
        readonly Queue<Action> queue = new Queue<Action>();
        bool started, running;

        public void Start()
        {
            lock (queue)
            {
                started = true;
                Next();
            }
        }

        public void Enqueue(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Next();
            }
        }

        void Next()
        {
            if (started && !running && queue.Count > 0)
            {
                running = true;
                ThreadPool.QueueUserWorkItem(_ => Run());
            }
        }

        void Run()
        {
            while (true)
            {
                Action action;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        running = false;
                        return;
                    }
                    action = queue.Dequeue();
                }
                action();
            }
        }
    }
}
