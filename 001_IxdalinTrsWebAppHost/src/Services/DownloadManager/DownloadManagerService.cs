/*
 * Keeps all download jobs and their file jobs in memory, runs each file download on its own
 * background task through the download client, and publishes and persists state when a file job
 * changes. StartAsync reloads persisted jobs and restarts unfinished file jobs.
 * CreateDownloadJobAsync and RetryFileJobAsync add or reset jobs, then call StartFileDownload.
 * UpdateFileJob applies a change while holding the lock on Downloads and takes a JSON snapshot
 * there, then publishes events and writes the snapshot after releasing the lock. FileTasks holds
 * the running task and token source for each file id. Cancellation goes through FileTasks, and
 * each task removes its own entry when it ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;
using Mivotra.DownloadManager.Server.Generated.Models;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager
{

	/// <summary>
	/// This is the integration wrapper between the rest api and the <see cref="DownloadManager"/> itself
	/// </summary>
	internal class DownloadManagerService : IDownloadManagerService, IHostedService, IDownloadFileJobUpdater
	{
		/// <summary>
		/// Indexed directly when a file job is created, so a request algorithm missing from this
		/// map throws KeyNotFoundException.
		/// </summary>
		private static readonly IReadOnlyDictionary<DownloadFileRequest.HashAlgorithmEnum, FileJob.HashAlgorithmEnum> HashAlgorithmMap =
			new Dictionary<DownloadFileRequest.HashAlgorithmEnum, FileJob.HashAlgorithmEnum>
			{
				{DownloadFileRequest.HashAlgorithmEnum.Md5, FileJob.HashAlgorithmEnum.Md5},
				{DownloadFileRequest.HashAlgorithmEnum.Sha256, FileJob.HashAlgorithmEnum.Sha256}
			};

		/// <summary>
		/// Pairs a running download with the token source that cancels it, so the source can be
		/// cancelled on stop or cancel and disposed once the task ends.
		/// </summary>
		public record FileTask(Task Task, CancellationTokenSource CancellationTokenSource);

		/// <summary>
		/// Keyed by download id. Check-then-act sequences run under lock(Downloads), while single
		/// lookups rely on the concurrent dictionary alone.
		/// </summary>
		internal ConcurrentDictionary<Guid, DownloadJob> Downloads { get; } = new();

		/// <summary>
		/// Keyed by the file id Guid, whereas DownloadJob.FileJobs uses the file id's string form
		/// as key.
		/// </summary>
		internal ConcurrentDictionary<Guid, FileTask> FileTasks { get; } = new();

		public DownloadManagerService(
			ILogger<DownloadManagerService> logger,
			IFileSystem fileSystem,
			IDownloadPersistenceService persistenceService,
			IDownloadEvents downloadEvents,
			DownloadClientFactory netFactory,
			JsonSerializerOptions jsonSerializerOptions)
		{
			this.logger = logger;
			this.fileSystem = fileSystem;
			this.persistenceService = persistenceService;
			this.downloadEvents = downloadEvents;
			this.jsonSerializerOptions = jsonSerializerOptions;
			// The factory receives this instance, and it runs last so every other field is already
			// assigned when the factory sees it.
			downloadClient = netFactory(this);
		}

		public async Task StartAsync(CancellationToken cancellationToken)
		{
			// A null result means nothing was persisted, and only the resume scan below runs.
			var persistedDownloadJobs = await persistenceService.LoadDownloadsFromFile(cancellationToken).ConfigureAwait(false);

			var resumeDownloads = new Dictionary<Guid, List<FileJob>>();

			lock (Downloads)
			{
				if (persistedDownloadJobs is not null)
				{
					foreach (var persistedDownloadJob in persistedDownloadJobs)
					{
						// TryAdd leaves any entry already present under the same download id in
						// place.
						Downloads.TryAdd(persistedDownloadJob.Key, persistedDownloadJob.Value);
					}
				}

				// Find download jobs with file jobs that were in progress or created before shutdown
				// and resume or start their download.
				foreach (var persistedDownloadJob in Downloads.Values)
				{
					foreach (var persistedFileJob in persistedDownloadJob.FileJobs.Values)
					{
						// Only Created and InProgress file jobs are restarted. Completed, failed
						// or cancelled ones stay as loaded.
						if (persistedFileJob.Status is DownloadStatus.Created or DownloadStatus.InProgress)
						{
							if (!resumeDownloads.TryGetValue(persistedDownloadJob.DownloadId, out var fileJobs))
							{
								fileJobs = new List<FileJob>();
								resumeDownloads.Add(persistedDownloadJob.DownloadId, fileJobs);
							}

							fileJobs.Add(persistedFileJob);
						}
					}
				}
			}

			// Starting happens after the lock is released because StartFileDownload is awaited,
			// and a lock block cannot contain an await.
			foreach (var kvp in resumeDownloads)
			{
				foreach (var fileJob in kvp.Value)
				{
					// store state on last file job to be started
					var storeState = resumeDownloads.Keys.Last() == kvp.Key && resumeDownloads[kvp.Key].Last() == fileJob;
					await StartFileDownload(kvp.Key, fileJob, storeState).ConfigureAwait(false);
				}
			}
		}

		public async Task StopAsync(CancellationToken cancellationToken)
		{
			// Copied to a list because continuations remove entries from FileTasks while this
			// method runs.
			var runningTasks = FileTasks.Values.ToList();

			foreach (var fileTask in runningTasks)
			{
				fileTask.CancellationTokenSource.Cancel();
			}

			try
			{
				var allTasks = Task.WhenAll(runningTasks.Select(ft => ft.Task));
				// Completes when the host's stop token fires, so the wait below races the
				// downloads against the host's deadline.
				var cancellationTaskSource = new TaskCompletionSource<bool>();
				using (cancellationToken.Register(() => { cancellationTaskSource.TrySetResult(true); }))
				{
					var completedFirstTask = await Task.WhenAny(allTasks, cancellationTaskSource.Task).ConfigureAwait(false);
					// If the token fired first, the thrown exception is caught below and StopAsync
					// returns without waiting for the remaining downloads.
					if (completedFirstTask != allTasks)
					{
						// Stopping task was cancelled because the application is requested to stop immediately
						throw new OperationCanceledException(cancellationToken);
					}

					// Awaited so exceptions from the downloads surface. Cancellation exceptions
					// are swallowed below, and any other exception propagates.
					await allTasks.ConfigureAwait(false);
				}
			}
			catch (OperationCanceledException)
			{
				// ignore
			}
		}

		/// <summary>
		/// Calls UpdateFileJob with no update, so no events are resolved and no snapshot is taken
		/// for this call whatever storeState is.
		/// </summary>
		internal virtual async Task StartFileDownload(Guid downloadId, FileJob fj, bool storeState)
		{
			var fileId = fj.FileId;
			var cancellationTokenSource = new CancellationTokenSource();

			await UpdateFileJob(downloadId, fileId, storeState: storeState).ConfigureAwait(false);

			// Be explicit about the scheduler so to download in another thread (even if already on a background thread)
			var downloadTask = Task.Run(async () => { await downloadClient.DownloadAsync(downloadId, fj, cancellationTokenSource.Token).ConfigureAwait(false); });

			var fileTask = new FileTask(downloadTask, cancellationTokenSource);
			// A second start for the same file id cancels the earlier task's token and replaces
			// its entry.
			FileTasks.AddOrUpdate(fileId, fileTask, (key, oldValue) =>
			{
				oldValue.CancellationTokenSource.Cancel();
				return fileTask;
			});

			var kvp = new KeyValuePair<Guid, FileTask>(fileId, fileTask);

			// ContinueWith with no options runs after success, failure or cancellation alike, so
			// every task cleans up after itself.
			_ = downloadTask.ContinueWith(_ =>
			{
				((ICollection<KeyValuePair<Guid, FileTask>>)FileTasks).Remove(kvp);
				kvp.Value.CancellationTokenSource.Dispose();
			}, TaskScheduler.Default);
		}

		/// <summary>
		/// Scans every download in turn and returns the first match. File ids are kept unique
		/// across downloads by CreateDownloadJobAsync, so at most one can match.
		/// </summary>
		private bool TryFindFileJob(Guid fileId, out FileJob? fileJob, out Guid downloadId)
		{
			fileJob = null;
			downloadId = Guid.Empty;

			var fileIdString = fileId.ToString();

			foreach (var kvp in Downloads)
			{
				if (kvp.Value.FileJobs.TryGetValue(fileIdString, out var candidate))
				{
					fileJob = candidate;
					downloadId = kvp.Key;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Must be called while holding the lock on Downloads. All downloads are serialized only
		/// when at least one event results, so the snapshot reflects the state just after this
		/// update.
		/// </summary>
		private (DownloadEventPayload? downloadLog, DownloadEventPayload? fileLog, byte[]? jsonDump)
			ResolveEventsAndSnapshotLocked(
				DownloadJob downloadJob,
				FileJob fileJob,
				Action<FileJob> update)
		{
			var (downloadLogEvent, fileLogEvent) = StateHelper.ResolveFileJobEvents(downloadJob, fileJob, update);

			byte[]? json = null;
			if (downloadLogEvent is not null || fileLogEvent is not null)
			{
				var jsonString = JsonSerializer.Serialize(Downloads, jsonSerializerOptions);
				json = System.Text.Encoding.UTF8.GetBytes(jsonString);
			}

			return (downloadLogEvent, fileLogEvent, json);
		}

		/// <summary>
		/// Unknown download or file ids return silently. Without an update, no event payloads are
		/// set, so the publish call receives nulls and nothing is written.
		/// </summary>
		public async Task UpdateFileJob(Guid downloadId, Guid fileId, Action<FileJob>? update = null, bool storeState = true)
		{
			DownloadEventPayload? downloadLog = null;
			DownloadEventPayload? fileLog = null;
			byte[]? jsonDump = null;

			lock (Downloads)
			{
				if (!Downloads.TryGetValue(downloadId, out var downloadJob))
				{
					return;
				}

				var fileKey = fileId.ToString();
				if (!downloadJob.FileJobs.TryGetValue(fileKey, out var fileJob))
				{
					return;
				}

				if (update is not null)
				{
					(downloadLog, fileLog, jsonDump) = ResolveEventsAndSnapshotLocked(downloadJob, fileJob, update);
				}
			}

			// Runs after the lock is released because publishing and writing are asynchronous.
			await downloadEvents.PublishEventsAsync(downloadLog, fileLog, CancellationToken.None).ConfigureAwait(false);

			if (storeState && jsonDump is not null)
			{
				await persistenceService.WriteJsonToFile(jsonDump, CancellationToken.None).ConfigureAwait(false);
			}
		}

		public FileJob? FindFileJob(Guid fileId)
		{
			return TryFindFileJob(fileId, out var fileJob, out _)
				? fileJob
				: null;
		}

		public GlobalDownloadState GetDownloadState()
		{
			lock (Downloads)
			{
				return StateHelper.ResolveGlobalDownloadState(Downloads.Values.ToList());
			}
		}

		/// <summary>
		/// No lock is taken here. The method only signals the token sources of files that have a
		/// running task and returns the current status unchanged.
		/// </summary>
		public async Task<(DownloadManagerResult, DownloadStatus? DownloadStatus)> CancelDownloadJobAsync(Guid downloadId)
		{
			logger.LogDebug("Received request to cancel download job {DownloadId}.", downloadId);

			if (!Downloads.TryGetValue(downloadId, out var downloadJob))
			{
				logger.LogWarning("Cannot cancel download job {DownloadId}: not found.", downloadId);
				return (DownloadManagerResult.NotFound, null);
			}

			// These four statuses are final, so cancelling them is reported as InvalidStatus.
			if (downloadJob.Status is DownloadStatus.Completed or DownloadStatus.ResultPartial or DownloadStatus.Failed or DownloadStatus.Canceled)
			{
				logger.LogWarning(
					"Cannot cancel download job {DownloadId}: current status is {Status}.",
					downloadId,
					downloadJob.Status);

				// ignore
				return (DownloadManagerResult.InvalidStatus, downloadJob.Status);
			}

			foreach (var fileId in downloadJob.FileJobs.Values.Select(f => f.FileId))
			{
				if (FileTasks.TryGetValue(fileId, out var task))
				{
					task.CancellationTokenSource.Cancel();
				}
			}

			// Don't update status here. Do it in Download when all FileTasks are actually canceled.

			return (DownloadManagerResult.Accepted, downloadJob.Status);
		}

		/// <summary>
		/// Validation and insertion share one lock, so no other creation can slip in a duplicate
		/// file id between the check and the add. A thrown ArgumentException leaves Downloads
		/// untouched.
		/// </summary>
		public async Task<(Guid DownloadId, DownloadStatus DownloadStatus)> CreateDownloadJobAsync(CreateDownloadRequest createDownloadRequest)
		{
			var downloadId = Guid.NewGuid();
			var now = DateTime.UtcNow;

			logger.LogDebug(
				"Creating download job {DownloadId} with {FileCount} file(s).",
				downloadId,
				createDownloadRequest.Files.Count);

			var fileJobs = new Dictionary<string, FileJob>();

			lock (Downloads)
			{
				foreach (var fileRequest in createDownloadRequest.Files)
				{
					var fileKey = fileRequest.FileId.ToString();

					if (fileJobs.ContainsKey(fileKey))
					{
						logger.LogError(
							"Duplicate file id {FileId} in create download request for download job {DownloadId}.",
							fileRequest.FileId,
							downloadId);
						throw new ArgumentException($"Duplicate file id {fileRequest.FileId} in create download request.");
					}

					// Additionally ensure not contained in already existing download jobs
					foreach (var existingDownloadJob in Downloads.Values)
					{
						if (existingDownloadJob.FileJobs.ContainsKey(fileKey))
						{
							logger.LogError(
								"File id {FileId} already exists in another download job {ExistingDownloadId}.",
								fileRequest.FileId,
								existingDownloadJob.DownloadId);
							throw new ArgumentException($"File id {fileRequest.FileId} already exists in another download job.");
						}
					}

					// set correct destination path
					var destinationPath = string.Empty;
					// An invalid or relative SourceUrl makes the Uri constructor throw before the
					// job is added.
					var uri = new Uri(fileRequest.SourceUrl, UriKind.Absolute);
					destinationPath = fileSystem.Path.GetFileName(uri.LocalPath);
					if (string.IsNullOrEmpty(destinationPath))
					{
						destinationPath = fileRequest.FileId.ToString();
					}

					var fileJob = new FileJob
					{
						FileId = fileRequest.FileId,
						Status = DownloadStatus.Created,
						SourceUrl = fileRequest.SourceUrl,
						DestinationPath = $"{fileRequest.FileId}/{destinationPath}",
						Hash = fileRequest.Hash,
						HashAlgorithm = HashAlgorithmMap[fileRequest.HashAlgorithm],
						CanRetry = false,
						BytesDownloaded = 0,
						TotalBytes = 0
					};

					fileJobs[fileKey] = fileJob;
				}

				// Create corresponding download job
				DownloadJob downloadJob = new()
				{
					DownloadId = downloadId,
					Status = DownloadStatus.Created,
					ProgressPercent = 0,
					FileJobs = fileJobs,
					CreatedAt = now,
					UpdatedAt = now
				};

				Downloads[downloadId] = downloadJob;
			}

			// Start file job downloads. The file task will set and log the job state.
			foreach (var fileJob in fileJobs.Values)
			{
				// store state on last file job to be started
				var storeState = fileJobs.Values.Last() == fileJob;
				await StartFileDownload(downloadId, fileJob, storeState).ConfigureAwait(false);
			}

			logger.LogDebug("Download job {DownloadId} accepted with {FileCount} file(s).", downloadId, fileJobs.Count);

			// Read after the downloads have started, so the returned status may already have been
			// changed by a background task.
			return (downloadId, Downloads[downloadId].Status);
		}

		public bool TryGetDownloadJob(Guid downloadId, out DownloadJob job)
		{
			return Downloads.TryGetValue(downloadId, out job!);
		}

		public IReadOnlyDictionary<string, DownloadJob> ListDownloadJobs()
		{
			return Downloads.Values.ToDictionary(j => j.DownloadId.ToString(), j => j);
		}

		public IReadOnlyDictionary<string, FileJob> ListFileJobs()
		{
			// ToDictionary throws on a repeated key, which relies on file ids being unique across
			// all downloads.
			return Downloads.Values.SelectMany(j => j.FileJobs)
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
		}

		public async Task<(DownloadManagerResult, DownloadStatus? DownloadStatus)> RetryFileJobAsync(Guid fileId, CancellationToken cancellationToken)
		{
			logger.LogDebug("Received request to retry file job {FileId}.", fileId);

			FileJob? fileJob;
			Guid downloadId;

			lock (Downloads)
			{
				// Lookup and reset share the lock, so two concurrent retries cannot both pass the
				// status check.
				if (!TryFindFileJob(fileId, out fileJob, out downloadId) || fileJob is null)
				{
					logger.LogWarning("Cannot retry file job {FileId}: not found.", fileId);
					return (DownloadManagerResult.NotFound, null);
				}

				if (fileJob.Status != DownloadStatus.Failed || !fileJob.CanRetry)
				{
					logger.LogWarning(
						"Cannot retry file job {FileId}: current status is {Status}, canRetry={CanRetry}.",
						fileId,
						fileJob.Status,
						fileJob.CanRetry);

					// ignore
					return (DownloadManagerResult.InvalidStatus, fileJob.Status);
				}

				// Checked before any field is reset, so a cancelled request leaves the file job
				// unchanged.
				cancellationToken.ThrowIfCancellationRequested();

				fileJob.Status = DownloadStatus.Created;
				fileJob.BytesDownloaded = 0;
				fileJob.TotalBytes = 0;
				fileJob.LastError = string.Empty;
				fileJob.CanRetry = false;
			}

			// The empty update still goes through event resolution, so the reset state is
			// published and persisted. That is why the start below passes storeState false.
			await UpdateFileJob(downloadId, fileJob.FileId,
				_ => { },
				storeState: true).ConfigureAwait(false);

			await StartFileDownload(downloadId, fileJob, storeState: false).ConfigureAwait(false);

			logger.LogDebug(
				"Retry accepted for file job {FileId} in download job {DownloadId}.",
				fileId,
				downloadId);

			// Read after starting, so the background task may already have moved the status past
			// Created.
			return (DownloadManagerResult.Accepted, fileJob.Status);
		}

		private readonly ILogger<DownloadManagerService> logger;
		private readonly IFileSystem fileSystem;
		private readonly IDownloadPersistenceService persistenceService;
		private readonly IDownloadEvents downloadEvents;
		private readonly IDownloadClient downloadClient;
		private readonly JsonSerializerOptions jsonSerializerOptions;
	}
}
