/*
 * A task scheduler that runs its
 * tasks on the thread pool with at most a given number of them at the same time; further tasks
 * wait in a queue in the order they came. TaskFactoryExtensions makes it the default scheduler of
 * its factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Keeps at most MaximumConcurrencyLevel thread-pool work items alive. Each work item drains
    /// the shared list until it is empty, so tasks start in the order they were queued. A new work
    /// item is requested only while fewer than the limit are active.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// True only on a pool thread while it runs this scheduler's drain loop. Being
        /// [ThreadStatic], each thread has its own copy, which lets TryExecuteTaskInline tell this
        /// scheduler's threads from others.
        /// </summary>
        [ThreadStatic]
        private static bool s_currentThreadIsProcessingItems;

        /// <summary>
        /// Pending tasks, oldest first. The list is also the lock object that guards both itself
        /// and m_delegatesQueuedOrRunning.
        /// </summary>
        private readonly LinkedList<Task> m_tasks = new LinkedList<Task>();
        private readonly int m_maxDegreeOfParallelism;
        /// <summary>
        /// Number of drain work items queued or running. It changes only under the lock on m_tasks
        /// and stays between 0 and m_maxDegreeOfParallelism.
        /// </summary>
        private int m_delegatesQueuedOrRunning;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            m_maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel => m_maxDegreeOfParallelism;

        protected sealed override void QueueTask(Task task)
        {
            lock (m_tasks)
            {
                m_tasks.AddLast(task);
                // Example with a limit of 2: while two drains are active, the task only waits in
                // the list, and a running drain picks it up later.
                if (m_delegatesQueuedOrRunning < m_maxDegreeOfParallelism)
                {
                    ++m_delegatesQueuedOrRunning;
                    NotifyThreadPoolOfPendingWork();
                }
            }
        }

        private void NotifyThreadPoolOfPendingWork()
        {
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                s_currentThreadIsProcessingItems = true;
                try
                {
                    while (true)
                    {
                        Task item;
                        lock (m_tasks)
                        {
                            if (m_tasks.Count == 0)
                            {
                                // The count drops in the same lock in which the list was found
                                // empty. A task queued right afterwards therefore sees a free slot
                                // and starts a new drain instead of being left waiting.
                                --m_delegatesQueuedOrRunning;
                                break;
                            }
                            item = m_tasks.First.Value;
                            m_tasks.RemoveFirst();
                        }
                        // Runs outside the lock so other threads can queue or dequeue while the
                        // task executes.
                        TryExecuteTask(item);
                    }
                }
                finally
                {
                    s_currentThreadIsProcessingItems = false;
                }
            }, null);
        }

        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inlining is refused on threads not running this scheduler's drain loop, so such
            // tasks stay within the concurrency limit.
            if (!s_currentThreadIsProcessingItems) return false;
            // A task still in the list is taken out first, so a drain cannot run it a second time.
            if (taskWasPreviouslyQueued && !TryDequeue(task)) return false;
            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (m_tasks) return m_tasks.Remove(task);
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            bool lockTaken = false;
            try
            {
                // Tries the lock only once. When another thread holds it, NotSupportedException is
                // thrown instead of blocking.
                Monitor.TryEnter(m_tasks, ref lockTaken);
                if (lockTaken) return m_tasks.ToArray();
                throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_tasks);
            }
        }
    }
}
