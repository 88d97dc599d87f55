/*
 * Keeps the map of download jobs, keyed by Guid, in one JSON file under the configured downloads
 * root, with a ".backup" copy of the previous version beside it. Loading tries the main file, then
 * the backup, and falls back to an empty map. Writing takes a one-slot semaphore, moves the
 * current file to the backup, writes the new bytes, and moves the backup back if the write fails.
 * Dispose frees the semaphore, so a write after disposal fails when it tries to wait on it.
 */
using Mivotra.DownloadManager.Server.Generated.Models;
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Abstractions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager
{
    /// <summary>
    /// Persistence for a DownloadService.
    /// </summary>
    internal class DownloadPersistenceService : IDownloadPersistenceService, IDisposable
    {
        private ILogger<DownloadPersistenceService> logger;
        private IFileSystem fileSystem;
        private JsonSerializerOptions jsonSerializerOptions;

        internal const string DataFileName = "downloads.json";
        internal readonly string DataFilePath;

        /// <summary>
        /// Lets only one WriteJsonToFile run at a time, so two writers cannot interleave their
        /// backup moves and rewrites; loading does not take it.
        /// </summary>
        private readonly SemaphoreSlim dataFileSemaphore;

        public DownloadPersistenceService(IOptions<HostOptions> options, ILogger<DownloadPersistenceService> logger, IFileSystem fileSystem, JsonSerializerOptions jsonSerializerOptions)
        {
            this.logger = logger;
            this.fileSystem = fileSystem;
            this.jsonSerializerOptions = jsonSerializerOptions;
            // Example: a root of /data gives /data/downloads.json, and both methods derive the
            // backup path /data/downloads.json.backup from it.
            DataFilePath = this.fileSystem.Path.Combine(options.Value.DownloadsRootPath, DataFileName) ?? string.Empty;
            dataFileSemaphore = new SemaphoreSlim(1, 1);
        }

        public async Task<ConcurrentDictionary<Guid, DownloadJob>> LoadDownloadsFromFile(CancellationToken cancellationToken)
        {
            var backupPath = DataFilePath + ".backup";
            // The main file is tried first. The backup is read only if the main file is missing,
            // holds a JSON null, or fails to read.
            var pathsToTry = new[] { DataFilePath, backupPath };

            foreach (var path in pathsToTry)
            {
                try
                {
                    if (fileSystem.File.Exists(path))
                    {
                        using var stream = fileSystem.FileStream.New(path, FileMode.Open, FileAccess.Read);
                        var result = await JsonSerializer.DeserializeAsync<ConcurrentDictionary<Guid, DownloadJob>>(stream, jsonSerializerOptions, cancellationToken).ConfigureAwait(false);

                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
                catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
                {
                    // Only JSON, IO and access errors fall through to the backup; cancellation and
                    // any other exception leave the method.
                    logger.LogWarning(ex,
                        "Failed to read download state file {FilePath}. Attempting to read backup {BackupPath}.",
                        DataFilePath,
                        backupPath);
                }
            }

            // Reached when neither file exists or neither yields a map, so callers start with no
            // jobs rather than an error.
            return new ConcurrentDictionary<Guid, DownloadJob>();
        }

        /// <summary>
        /// The caller passes bytes that are already serialized; this method only performs the
        /// guarded file swap.
        /// </summary>
        public async Task WriteJsonToFile(byte[] jsonDump, CancellationToken cancellationToken)
        {
            await dataFileSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var backupPath = DataFilePath + ".backup";
                var backupCreated = false;

                if (fileSystem.File.Exists(DataFilePath))
                {
                    if (fileSystem.File.Exists(backupPath))
                    {
                        // The old backup is deleted first because File.Move without overwrite
                        // fails when the destination exists.
                        fileSystem.File.Delete(backupPath);
                    }

                    // Moving rather than copying leaves no main file until the new write finishes;
                    // if the process stops in between, LoadDownloadsFromFile finds only the backup
                    // and reads it.
                    fileSystem.File.Move(DataFilePath, backupPath);
                    backupCreated = true;
                }

                try
                {
                    // FileMode.Create makes a new file here, because the previous one was moved
                    // away or never existed.
                    using var metaFileStream = fileSystem.FileStream.New(DataFilePath, FileMode.Create, FileAccess.Write);
                    await metaFileStream.WriteAsync(jsonDump, 0, jsonDump.Length, cancellationToken).ConfigureAwait(false);
                }
                catch
                {
                    // On any failure, including cancellation, the partial file is removed and the
                    // previous version is moved back before the rethrow. With no earlier file,
                    // nothing is restored and the partial file stays.
                    if (backupCreated)
                    {
                        if (fileSystem.File.Exists(DataFilePath))
                        {
                            fileSystem.File.Delete(DataFilePath);
                        }

                        fileSystem.File.Move(backupPath, DataFilePath);
                    }
                    throw;
                }
            }
            finally
            {
                // Released in finally, so a failed or cancelled write does not block later
                // writers.
                dataFileSemaphore.Release();
            }
        }

        #region IDisposable Support

        private bool disposed;

        /// <summary>
        /// The disposing flag and the disposed guard make repeated calls harmless; only the
        /// semaphore needs releasing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    dataFileSemaphore.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
