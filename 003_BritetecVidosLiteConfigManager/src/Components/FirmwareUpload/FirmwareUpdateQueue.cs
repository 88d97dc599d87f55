/*
 * Queues firmware updates for devices and starts only a configured number of them at once. The Add
 * methods enqueue updates that are in the Queued state, subscribe to their state changes and give
 * each one the current abort token. A background loop, started in the constructor, waits for a
 * free semaphore slot, dequeues an update, moves it to the active list and starts it, pausing a
 * second between passes. When an update first reaches Done or a later state, the state handler
 * returns its slot and drops it from the active list. Abort cancels the shared token and aborts
 * every queued and active update, while Dispose stops the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.FirmwareUpload
{
    internal class FirmwareUpdateQueue : IFirmwareUpdateQueue, IDisposable
    {
        /// <summary>
        /// Holds updates that have not been started yet; items leave it only through the dequeue in
        /// Start.
        /// </summary>
        private ConcurrentQueue<IFirmwareUpdate> m_queue = new ConcurrentQueue<IFirmwareUpdate>();
        /// <summary>
        /// Updates that Start has launched and that have not yet finished; the list is also its own
        /// lock object, because the loop, the state handler, GetUpdates, Abort and
        /// HasRunningUpdates all reach it from different threads.
        /// </summary>
        private List<IFirmwareUpdate> m_activeUploads = new List<IFirmwareUpdate>();
        
        /// <summary>
        /// Source of the token handed to each update when it is added; Abort cancels it and puts a
        /// fresh one in place, so updates added afterwards are not born cancelled.
        /// </summary>
        CancellationTokenSource m_abort = new CancellationTokenSource();
        /// <summary>
        /// Cancelled only by Dispose; it ends the coordinator loop's wait and delay.
        /// </summary>
        CancellationTokenSource m_shutdown = new CancellationTokenSource();

        /// <summary>
        /// Counts free upload slots: Start takes one before launching an update, and
        /// TryReleaseSemaphore gives it back.
        /// </summary>
        private SemaphoreSlim m_uploadSemaphore;
        private bool m_disposed = false;

        public FirmwareUpdateQueue()
        {
            // Falls back to 10 when the setting is absent; with a value of 3, at most 3 updates
            // are started and not yet finished at the same time.
            int maxConcurrentUploads = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/FirmwareUpload/Tasks", 10);
            // Initial and maximum counts are equal, so every slot starts out free.
            m_uploadSemaphore = new SemaphoreSlim(maxConcurrentUploads, maxConcurrentUploads);
            
            // Start upload coordinator
            _ = Task.Run(async () => await Start(), m_shutdown.Token)
                    .ContinueWith(t =>
                    {
                        // Only a faulted coordinator task is logged; one that ends through
                        // cancellation passes silently.
                        if (t.IsFaulted)
                        {
                            Logger.LogError("Upload coordinator failed: " + t.Exception?.GetBaseException().Message);
                        }
                    }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }



        /// <summary>
        /// Takes a snapshot of active updates first, then queued ones; Distinct drops an update
        /// that appears more than once, and the result is built from a copied list, so later queue
        /// changes do not alter it.
        /// </summary>
        public IEnumerable<IFirmwareUpdate> GetUpdates()
        {
            List<IFirmwareUpdate> updates = new List<IFirmwareUpdate>();
            
            // Include tasks currently being uploaded
            lock (m_activeUploads)
            {
                updates.AddRange(m_activeUploads);
            }
            
            // Include tasks still in queue
            m_queue.ToArray().ToList().ForEach(u => updates.Add(u));
            
            return updates.Distinct();
        }

        public void Abort()
        {
            // Keeps a reference to the source being cancelled, which is the one whose token the
            // existing updates hold, before the field is replaced.
            CancellationTokenSource currentToken = m_abort;
            currentToken.Cancel();
            currentToken.Dispose();

            m_abort = new CancellationTokenSource();

            List<IFirmwareUpdate> updates = new List<IFirmwareUpdate>();
            
            // Include tasks currently being uploaded
            lock (m_activeUploads)
            {
                updates.AddRange(m_activeUploads);
            }
            
            // Include tasks still in queue
            m_queue.ToArray().ToList().ForEach(u => updates.Add(u));
            // Abort runs on a copied list, so a state handler that removes an update from
            // m_activeUploads during this loop does not change the list being iterated.
            updates.ForEach(u => u.Abort());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call returns at once because of m_disposed; cancelling m_shutdown makes the
        /// pending WaitAsync or Task.Delay in Start throw OperationCanceledException, which ends
        /// the loop.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                m_shutdown?.Cancel();
                m_shutdown?.Dispose();
                m_abort?.Cancel();
                m_abort?.Dispose();
                m_uploadSemaphore?.Dispose();
            }

            m_disposed = true;
        }

        /// <summary>
        /// Checks if any firmware updates are still running or pending
        /// </summary>
        /// <returns>True if any updates are running or pending in the queue</returns>
        public bool HasRunningUpdates()
        {
            // Check if there are any items in the queue
            if (!m_queue.IsEmpty)
            {
                return true;
            }
            
            // Check if any active uploads are still running (not finished)
            lock (m_activeUploads)
            {
                // A non-empty list yields true only if some listed update still reports that it is
                // not Finished; an empty list falls through to false.
                if (m_activeUploads.Count > 0)
                {
                    // Check if any of the active uploads are still not finished
                    return m_activeUploads.Any(u => !u.Finished);
                }
            }
            
            return false;
        }

        /// <summary>
        /// Rejects an update with a null or empty file list, and enqueues only one whose state is
        /// Queued; unlike the batch overload, it does not call TryInit or show the update button.
        /// </summary>
        public void Add(IFirmwareUpdate item)
        {
            if (item.FirmwareFiles == null || item.FirmwareFiles.Count == 0)
            {
                Britetec.Util.Logger.LogError($"Device {item.Device.URL.ID} has no firmware files to upload.");
                return;
            }
            if (item.State == FirmwareUpdateState.Queued)
            {
                m_queue.Enqueue(item);
                item.stateChanged += OnUpdateStateChanged;
                item.CancellationToken = m_abort.Token;

                Britetec.Util.Logger.LogInfo($"Device {item.Device.URL.ID} added to firmware update queue.");
                return;
            }
            else
                Britetec.Util.Logger.LogInfo($"Invalid item state {item.State} in update request for device {item.Device.URL.ID}");
        }

        /// <summary>
        /// Shows the update button before looking at any item, so it appears even if no item ends
        /// up queued; an item whose TryInit fails, or whose state is not Queued afterwards, is
        /// skipped without a message.
        /// </summary>
        public void Add(IEnumerable<IFirmwareUpdate> items, FirmwareHelper helper, bool checkFirmwareCompatibility)
        {
            Logger.LogInfo("FirmwareUpdateQueue add multiple items.");
            GlobalState.Instance.MainWindow.ShowFWUpdateButton(true);

            foreach (IFirmwareUpdate item in items)
            {
                // Initialize firmware info and ensure update is prepared
                if (!item.TryInit(helper, checkFirmwareCompatibility))
                    continue;

                if (item.State == FirmwareUpdateState.Queued)
                {
                    m_queue.Enqueue(item);
                    item.stateChanged += OnUpdateStateChanged;
                    item.CancellationToken = m_abort.Token;

                    Britetec.Util.Logger.LogInfo($"Device {item.Device.URL.ID} added to firmware update queue.");
                }
            }
        }

        /// <summary>
        /// Reads the limit from config again instead of keeping the constructor's value, and
        /// refuses to release when the count is already at that limit (for example 10 of 10). Every
        /// failure is logged and reported as false, so no exception reaches the caller.
        /// </summary>
        bool TryReleaseSemaphore(string deviceId, string reason = "")
        {
            if (m_uploadSemaphore == null)
            {
                Logger.LogError($"Cannot release semaphore for {deviceId}: semaphore is null");
                return false;
            }

            try
            {
                // Get the max concurrent uploads config value to check semaphore original capacity
                int maxConcurrentUploads = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/FirmwareUpload/Tasks", 10);
                if (m_uploadSemaphore.CurrentCount >= maxConcurrentUploads)
                {
                    Logger.LogError($"Semaphore already at max capacity ({maxConcurrentUploads}) for device {deviceId}. Cannot release.");
                    return false;
                }

                m_uploadSemaphore.Release();
                Logger.LogInfo($"Upload slot released for device {deviceId} {reason}. Current semaphore count: {m_uploadSemaphore.CurrentCount}/{maxConcurrentUploads}");
                return true;
            }
            catch (SemaphoreFullException ex)
            {
                Logger.LogError($"Semaphore full exception for device {deviceId}: {ex.Message}");
                return false;
            }
            catch (ObjectDisposedException ex)
            {
                Logger.LogError($"Semaphore was disposed when trying to release for device {deviceId}: {ex.Message}");
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError($"Unexpected error releasing semaphore for device {deviceId}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// States are compared by order, so Done and every state after it count as finished. A slot
        /// is released only on the change from unfinished to finished: Upgrading to Done releases
        /// one, but Done to a later state does not.
        /// </summary>
        private void OnUpdateStateChanged(IFirmwareUpdate fwUpdate, FirmwareUpdateState old, FirmwareUpdateState current)
        {
            // Track completion states
            bool wasFinished = old >= FirmwareUpdateState.Done;
            bool isNowFinished = current >= FirmwareUpdateState.Done;
            
            // One-time release when entering finished state
            if (isNowFinished && !wasFinished)
            {
                // Release semaphore for completed uploads
                TryReleaseSemaphore(fwUpdate.Device.URL.ID, $"(state: {old} -> {current})");
                
                // Remove from active uploads list
                lock (m_activeUploads)
                {
                    // The handler is unsubscribed only for updates found in the active list, and
                    // removal and unsubscribing happen together under the lock.
                    if (m_activeUploads.Contains(fwUpdate))
                    {
                        m_activeUploads.Remove(fwUpdate);

                        fwUpdate.stateChanged -= OnUpdateStateChanged;

                        // Check if all updates are completed
                        if (m_activeUploads.Count == 0 && m_queue.IsEmpty)
                        {
                            Britetec.Util.Logger.LogInfo("All firmware updates completed.");
                            GlobalState.Instance.MainWindow.ShowFWUpdateButton(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Coordinator loop, run once from the constructor until m_shutdown is cancelled; it starts
        /// at most one update per pass.
        /// </summary>
        private async Task Start()
        {
            try
            {
                while (!m_shutdown.IsCancellationRequested)
                {
                    // Check for cancellation at the beginning of each loop iteration
                    if (m_shutdown.IsCancellationRequested)
                        break;

                    // Check if there are items to process
                    if (!m_queue.IsEmpty)
                    {
                        try
                        {
                            // Wait for a free upload slot
                            await m_uploadSemaphore.WaitAsync(m_shutdown.Token);

                            if (m_queue.TryDequeue(out IFirmwareUpdate fwUpdate))
                            {
                                // Only updates at or before Upgrading are launched; one already
                                // past it gives its slot back without being started.
                                if (fwUpdate.State <= FirmwareUpdateState.Upgrading)
                                {
                                    lock (m_activeUploads)
                                    {
                                        // Added to the active list before StartUpdate, so that a
                                        // state change raised during the start finds it there and
                                        // can release its slot.
                                        m_activeUploads.Add(fwUpdate);
                                    }
                                    fwUpdate.StartUpdate(null);
                                }
                                else
                                {
                                    TryReleaseSemaphore(fwUpdate.Device.URL.ID);
                                }
                            }
                            else
                            {
                                // No item dequeued - release semaphore since we acquired one but didn't use it
                                TryReleaseSemaphore("unknown", "(no item dequeued)");
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Shutdown cancellation during the slot wait ends the loop.
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Any other error is logged and the loop keeps running.
                            Britetec.Util.Logger.LogError("Critical error in upload coordinator: " + ex.Message + "\n" + ex.StackTrace);
                        }
                    }

                    // Small delay to avoid tight loop when queue is empty
                    await Task.Delay(1000, m_shutdown.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Errors escaping the loop are logged here, so the task completes normally rather
                // than faulting.
                Britetec.Util.Logger.LogError("Unexpected error in Start method: " + ex.Message);
            }
        }
    }
}
