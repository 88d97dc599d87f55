/*
 * Estimates update progress as a share of time: elapsed time on one overall stopwatch, divided by
 * a download estimate plus, for each firmware version in flight, its upload, flashing and reboot
 * estimates. CycleEstimate holds one version's phase estimates and replaces each with the measured
 * duration once that phase ends. UpdateProgressTracker serialises all calls under one lock and
 * refines the download and upload estimates from the percentages reported to it. A cycle starts
 * the first time its version reports. Only Initialize resets the reported percentage, which
 * otherwise never decreases.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate
{
    /// <summary>
    /// Per-device timing estimates, tracked independently for each cycle.
    /// </summary>
    public class CycleEstimate
    {
        /// <summary>
        /// Setting this directly skips the phase measurement that StateChanged performs.
        /// </summary>
        public State State { get; set; }

        Stopwatch Stopwatch { get; set; }

        // Phase start markers (seconds from cycle start) — used by AdjustEstimates to snapshot
        // the elapsed time for the current phase.
        double UploadStartedSeconds { get; set; }
        double FlashingStartedSeconds { get; set; }
        double RebootStartedSeconds { get; set; }

        /// <summary>Estimated upload duration in seconds.</summary>
        public double UploadSeconds { get; private set; }
        public double FlashingSeconds { get; private set; }
        public double RebootSeconds { get; private set; }

        /// <summary>
        /// Whole-cycle estimate, not the remainder; with the tracker's defaults it is 183 + 78 +
        /// 100 = 361 seconds.
        /// </summary>
        public double TotalSeconds => UploadSeconds + FlashingSeconds + RebootSeconds;

        /// <summary>Elapsed time for this cycle in seconds.</summary>
        public double ElapsedSeconds => Stopwatch?.Elapsed.TotalSeconds ?? 0;

        public CycleEstimate(double uploadSeconds, double flashingSeconds, double rebootSeconds)
        {
            State = State.None;
            UploadStartedSeconds = 0;
            FlashingStartedSeconds = 0;
            RebootStartedSeconds = 0;
            UploadSeconds = uploadSeconds;
            FlashingSeconds = flashingSeconds;
            RebootSeconds = rebootSeconds;
            Stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Does nothing if the stopwatch is already running; a stopped stopwatch resumes without
        /// losing its elapsed time.
        /// </summary>
        public void Start()
        {
            if (!Stopwatch.IsRunning)
            {
                Stopwatch.Start();
            }
        }

        public void Stop()
        {
            Stopwatch.Stop();
        }

        /// <summary>
        /// On a real change, the phase being left gets its measured duration before the new phase's
        /// start time is recorded; repeating the current state does nothing. Example: entering
        /// Uploading at 10 s and Flashing at 190 s sets UploadSeconds to 180 and
        /// FlashingStartedSeconds to 190.
        /// </summary>
        public void StateChanged(State state)
        {
            if (State != state)
            {
                double elapsed = ElapsedSeconds;
                AdjustEstimates(elapsed);
                State = state;

                switch (state)
                {
                    case State.Uploading:
                        UploadStartedSeconds = elapsed;
                        break;
                    case State.Flashing:
                        FlashingStartedSeconds = elapsed;
                        break;
                    case State.Rebooting:
                        RebootStartedSeconds = elapsed;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the state still held, which is the phase just finished. A phase that started at 0
        /// s, or took no measurable time, keeps its estimate, so a phase entered before the
        /// stopwatch runs keeps its default.
        /// </summary>
        void AdjustEstimates(double seconds)
        {
            switch (State)
            {
                case State.Uploading:
                    if (UploadStartedSeconds > 0 && seconds - UploadStartedSeconds > 0)
                    {
                        UploadSeconds = seconds - UploadStartedSeconds;
                    }
                    break;
                case State.Flashing:
                    if (FlashingStartedSeconds > 0 && seconds - FlashingStartedSeconds > 0)
                    {
                        FlashingSeconds = seconds - FlashingStartedSeconds;
                    }
                    break;
                case State.Rebooting:
                    if (RebootStartedSeconds > 0 && seconds - RebootStartedSeconds > 0)
                    {
                        RebootSeconds = seconds - RebootStartedSeconds;
                    }
                    break;
            }
        }

        /// <summary>
        /// Rejects negative, NaN and infinite values, so a bad blended estimate surfaces as an
        /// exception instead of flowing into the total.
        /// </summary>
        public void UpdateUploadEstimate(double seconds) 
        {
            if (seconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(seconds), "Upload estimate must be non-negative.");
            }
            if (double.IsNaN(seconds) || double.IsInfinity(seconds))
            {
                throw new ArgumentOutOfRangeException(nameof(seconds), "Upload estimate must be a finite number.");
            }

            UploadSeconds = seconds;
        }
    }

    /// <summary>
    /// Tracks firmware update progress and estimated remaining time.
    /// Supports concurrent update cycles: each version gets its own estimate bucket.
    /// The most recently started version becomes the current one.
    ///
    /// The download duration can be estimated at start (file size / average throughput);
    /// actual timing adjusts the estimates.
    /// </summary>
    class UpdateProgressTracker
    {
        /// <summary>
        /// Default phase durations in seconds, used for new cycles and for non-positive values
        /// passed to Initialize.
        /// </summary>
        const double InitialUploadPhaseSeconds = 183;

        const double DefaultFlashingSeconds = 78;
        const double DefaultRebootSeconds = 100;

        public int Progress
        {
            get
            {
                lock (m_progressLock)
                {
                    return ComputeProgress();
                }
            }
        }

        public Version? CurrentCycleVersion { get; private set; }

        public Stopwatch TotalStopwatch { get; set; }

        public double DownloadSeconds { get; set; }

        readonly ConcurrentDictionary<Version, CycleEstimate> m_cycleEstimates = new ConcurrentDictionary<Version, CycleEstimate>();
        readonly object m_progressLock = new object();

        /// <summary>Per-version estimates, read-only. Mutate only via Initialize or CycleEstimate methods.</summary>
        public IReadOnlyDictionary<Version, CycleEstimate> CycleEstimates => m_cycleEstimates;

        /// <summary>
        /// Highest percentage returned so far; only Initialize resets it.
        /// </summary>
        int m_lastReportedProgress;

        /// <summary>
        /// Sums every cycle, finished ones included, so progress spans all versions of one run.
        /// Example: a 39 s download plus one default 361 s cycle gives 400 s.
        /// </summary>
        private double TotalEstimatedSeconds
        {
            get
            {
                double total = DownloadSeconds;
                foreach (CycleEstimate estimate in m_cycleEstimates.Values)
                {
                    total += estimate.TotalSeconds;
                }
                return total;
            }
        }

        public UpdateProgressTracker()
        {
            TotalStopwatch = new Stopwatch();
        }

        public static CycleEstimate GetDefaultEstimate()
        {
            return new CycleEstimate(InitialUploadPhaseSeconds, DefaultFlashingSeconds, DefaultRebootSeconds);
        }
        
        /// <summary>
        /// Callers hold m_progressLock. Example: 100 s elapsed of 400 s rounds to 25. The result is
        /// clamped to 0..99, so it never reaches 100. It is also raised to the last reported value
        /// when a grown estimate would lower it.
        /// </summary>
        int ComputeProgress()
        {
            double elapsedSeconds = TotalStopwatch?.Elapsed.TotalSeconds ?? 0;

            double totalEstimate = TotalEstimatedSeconds;
            if (totalEstimate <= 0)
            {
                totalEstimate = 1; // Avoid division by zero
            }

            int computed = (int)Math.Round(elapsedSeconds / totalEstimate * 100.0);
            computed = Math.Min(99, Math.Max(0, computed));

            // Monotonic: never go backwards
            if (computed < m_lastReportedProgress)
            {
                computed = m_lastReportedProgress;
            }
            m_lastReportedProgress = computed;
            return computed;
        }

        /// <summary>
        /// Initializes per-device phase estimates at the start of a remote update.
        /// If <paramref name="estimates"/> is null or missing a device, defaults apply.
        ///
        /// Download duration is estimated from the firmware file size and the measured
        /// throughput: <c>fileSizeBytes / averageBytesPerSecond</c>.
        /// </summary>
        public void Initialize(Dictionary<Version, CycleEstimate>? estimates, long fileSizeBytes, double averageBytesPerSecond)
        {
            double PositiveOrDefault(double value, double fallback)
            {
                return value > 0 ? value : fallback;
            }

            lock (m_progressLock)
            {
                m_cycleEstimates.Clear();
                CurrentCycleVersion = null;
                DownloadSeconds = 0;
                m_lastReportedProgress = 0;
                if (estimates != null)
                {
                    foreach (KeyValuePair<Version, CycleEstimate> entry in estimates)
                    {
                        // Entries are copied rather than stored. A null entry, or any non-positive
                        // estimate, falls back to the defaults.
                        var safe = entry.Value ?? GetDefaultEstimate();
                        m_cycleEstimates[entry.Key] = new CycleEstimate(
                            PositiveOrDefault(safe.UploadSeconds, InitialUploadPhaseSeconds),
                            PositiveOrDefault(safe.FlashingSeconds, DefaultFlashingSeconds),
                            PositiveOrDefault(safe.RebootSeconds, DefaultRebootSeconds));
                    }
                }
                // Example: 50,000,000 bytes at 1,000,000 bytes/s gives 50 s. Otherwise the
                // download adds 0 until OnDownload reports.
                if (averageBytesPerSecond > 0 && fileSizeBytes > 0)
                {
                    DownloadSeconds = fileSizeBytes / averageBytesPerSecond;
                }

                // Restart zeroes the overall clock and starts it, so elapsed time counts from
                // initialization.
                TotalStopwatch.Restart();
            }
        }

        /// <summary>
        /// Stopping the clock first makes OnDownload(100) set the download estimate to exactly the
        /// elapsed time. The nested lock works because C# locks are re-entrant on the same thread.
        /// </summary>
        public void DownloadDone()
        {
            lock (m_progressLock)
            {
                TotalStopwatch.Stop();
                OnDownload(100);
            }
        }

        /// <summary>
        /// Blends the previous estimate with one extrapolated from the current rate, giving the
        /// extrapolation more weight as progress grows. Example: with a 50 s estimate, 20 % after
        /// 15 s extrapolates to 75 s, so the new estimate is 50 × 0.8 + 75 × 0.2 = 55 s. Zero or
        /// negative progress leaves the estimate unchanged.
        /// </summary>
        public int OnDownload(float progress)
        {
            lock (m_progressLock)
            {
                double elapsedSeconds = TotalStopwatch.Elapsed.TotalSeconds;
                if (progress > 0)
                {
                    double fraction = Math.Min(100.0, (double)progress) / 100.0;
                    double totalEstimate = elapsedSeconds / fraction;
                    double weight = Math.Min(1.0, fraction);
                    DownloadSeconds = DownloadSeconds * (1 - weight) + totalEstimate * weight;
                }
                return ComputeProgress();
            }
        }

        /// <summary>
        /// Available stops both the cycle's clock and the overall clock; other states only move the
        /// cycle's phase markers.
        /// </summary>
        public int OnStateChanged(State state, Version version)
        {
            lock (m_progressLock)
            {
                EnsureCycleStarted(version, state);
                if (m_cycleEstimates.TryGetValue(version, out CycleEstimate? estimate))
                {
                    estimate.StateChanged(state);
                    if (state == State.Available)
                    {
                        estimate.Stop();
                    }
                }
                if (state == State.Available)
                {
                    TotalStopwatch.Stop();
                }
                return ComputeProgress();
            }
        }

        /// <summary>
        /// Percentages of 98 and above count as the start of flashing, and 97 counts as a full
        /// upload. Example: 48.5 % after 60 s gives a fraction of 0.5 and an extrapolation of 120
        /// s. Blended with the 183 s default, that yields 91.5 + 60 = 151.5 s. The cycle's own
        /// elapsed time is used, and the weight is capped at 1 between 97 and 98.
        /// </summary>
        public int OnUploadProgress(double progress, Version version)
        {
            lock (m_progressLock)
            {
                EnsureCycleStarted(version, State.Uploading);
                if (m_cycleEstimates.TryGetValue(version, out CycleEstimate? estimate))
                {
                    State newState = progress >= 98 ? State.Flashing : State.Uploading;
                    if (newState == State.Uploading && progress > 0)
                    {
                        double fraction = progress / 97.0;
                        double totalEstimate = estimate.ElapsedSeconds / fraction;
                        double weight = Math.Min(1.0, fraction);
                        estimate.UpdateUploadEstimate(estimate.UploadSeconds * (1 - weight) + totalEstimate * weight);
                    }
                    estimate.StateChanged(newState);
                }
                return ComputeProgress();
            }
        }

        /// <summary>
        /// A version seen for the first time gets default estimates, which enlarges the total.
        /// Switching versions does not stop the previous cycle's clock. Only Uploading starts the
        /// overall clock, and Start resumes it, so time keeps adding up after DownloadDone stops
        /// it.
        /// </summary>
        void EnsureCycleStarted(Version version, State state)
        {
            if (CurrentCycleVersion is null || !version.Equals(CurrentCycleVersion))
            {
                CurrentCycleVersion = version;
                if (!m_cycleEstimates.ContainsKey(version))
                {
                    m_cycleEstimates[version] = GetDefaultEstimate();
                }
                m_cycleEstimates[version].Start();
            }
            if (!TotalStopwatch.IsRunning && state == State.Uploading)
            {
                TotalStopwatch.Start();
            }
        }
    }
}
