/*
 * Tracks the on-disk files of one download. The result file is at the given path, a ".part" file
 * receives the bytes, and a ".part.meta" JSON file holds the ETag and Last-Modified values for
 * resuming. Validity checks pass the result or part file to the integrity checker with the
 * expected algorithm and hash. The part stream appends when the part file already has bytes, so
 * writing continues after earlier data. TryMovePartFileToResult replaces the result with the part
 * file, and the two clear methods delete either the temporary files or everything.
 */
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager
{
    /// <summary>
    /// Manages the files of a single download: the result file, the part file and its metadata.
    /// </summary>
    internal class DownloadSessionHelper : IDownloadSessionHelper
    {
        private IFileSystem FileSystem { get; }
        private IDownloadDataIntegrityChecker DataIntegrityChecker { get; }
        private string FilePath { get; }
        private string PartPath { get; }
        private string MetadataPath { get; }
        private HashAlg HashAlg { get; }
        private string Hash { get; }
        private ILogger Logger { get; }
        private JsonSerializerOptions JsonSerializerOptions { get; }

        private const string SuffixPart = ".part";
        private const string SuffixMetadata = ".meta";

        public DownloadSessionHelper(IFileSystem fileSystem, IDownloadDataIntegrityChecker dataIntegrityChecker, ILogger logger, JsonSerializerOptions jsonSerializerOptions, string filePath, HashAlg hashAlg, string hash)
        {
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            DataIntegrityChecker = dataIntegrityChecker ?? throw new ArgumentNullException(nameof(dataIntegrityChecker));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            JsonSerializerOptions = jsonSerializerOptions ?? throw new ArgumentNullException(nameof(jsonSerializerOptions));

            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            PartPath = FilePath + SuffixPart;
            // Example: "video.bin" gives the part path "video.bin.part" and the metadata path
            // "video.bin.part.meta".
            MetadataPath = PartPath + SuffixMetadata;

            HashAlg = hashAlg;
            Hash = hash ?? throw new ArgumentNullException(nameof(hash));

            // The constructor creates the parent directory, so it can fail. The listed IO and
            // argument errors are wrapped in InvalidOperationException, which names the directory.
            var directoryName = fileSystem.Path.GetDirectoryName(filePath);
            if (directoryName != null)
            {
                // Ensure the directory exists
                try
                {
                    fileSystem.Directory.CreateDirectory(directoryName);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    throw new InvalidOperationException($"Failed to create directory '{directoryName}'.", e);
                }
            }
        }

        /// <summary>
        /// Gets the size of the downloaded file, or zero if it does not exist.
        /// </summary>
        public long FileSize => FileSystem.File.Exists(FilePath) ? FileSystem.FileInfo.New(FilePath).Length : 0L;
        /// <summary>
        /// Zero both when the part file is missing and when it is empty; GetPartFileStream uses
        /// this value to choose between appending and creating.
        /// </summary>
        public long PartFileSize => FileSystem.File.Exists(PartPath) ? FileSystem.FileInfo.New(PartPath).Length : 0L;

        public async Task<bool> IsPartDownloadedAndValid(CancellationToken cancellationToken)
        {
            return await IsFileDownloadedAndValid(PartPath, cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> IsDownloadedAndValid(CancellationToken cancellationToken)
        {
            return await IsFileDownloadedAndValid(FilePath, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A missing file returns false without calling the checker; an existing file is valid only
        /// if its hash matches the expected one.
        /// </summary>
        private async Task<bool> IsFileDownloadedAndValid(string filePath, CancellationToken cancellationToken = default)
        {
            if (!FileSystem.File.Exists(filePath))
            {
                return false;
            }

            return await DataIntegrityChecker.VerifyFileAsync(filePath, HashAlg, Hash, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets metadata associated with downloaded file, if any.
        /// </summary>
        public async Task<FileMetadata?> GetMetaDataAsync(CancellationToken cancellationToken)
        {
            if (!FileSystem.File.Exists(MetadataPath))
            {
                return null;
            }

            // Only JSON errors count as missing metadata. Errors from opening or reading the file,
            // and cancellation, reach the caller, and a file holding JSON null also yields null.
            try
            {
                using var metaStream = FileSystem.File.OpenRead(MetadataPath);
                return await JsonSerializer.DeserializeAsync<FileMetadata?>(metaStream, JsonSerializerOptions, cancellationToken).ConfigureAwait(false);
            }
            catch (JsonException ex)
            {
                Logger.LogWarning(ex, "Failed to deserialize metadata file {MetaPath}. Treating as missing metadata.", MetadataPath);
                return null;
            }
        }

        /// <summary>
        /// Gets a FileStream for the part file, which is used for resuming downloads. The caller is responsible
        /// for disposing of the stream.
        /// </summary>
        public Stream GetPartFileStream() => FileSystem.FileStream.New(PartPath, PartFileSize > 0 ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write);

        /// <summary>
        /// Stores metadata associated with the download, such as ETag and Last-Modified headers, for future resumption.
        /// </summary>
        public async Task StoreMetadataAsync(string eTag, string lastModified, CancellationToken cancellationToken)
        {
            // When both values are empty, nothing is written and any earlier metadata file is left
            // unchanged.
            if (!string.IsNullOrEmpty(eTag) || !string.IsNullOrEmpty(lastModified))
            {
                // The property names come from the attributes on FileMetadata, so the file keeps
                // the names that GetMetaDataAsync reads whatever naming policy the shared options
                // set.
                var metaContent = JsonSerializer.Serialize(new FileMetadata { ETag = eTag, LastModified = lastModified }, JsonSerializerOptions);
                var metaBytes = Encoding.UTF8.GetBytes(metaContent);
                // FileMode.Create replaces any earlier metadata instead of appending to it.
                using var metaFileStream = FileSystem.FileStream.New(MetadataPath, FileMode.Create, FileAccess.Write);
                await metaFileStream.WriteAsync(metaBytes, 0, metaBytes.Length, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Moves the partial download file to its final destination, overwriting any existing file.
        /// </summary>
        public bool TryMovePartFileToResult()
        {
            // Returns false without touching the result when there is no part file. The result is
            // deleted first because File.Move fails on an existing destination.
            if (FileSystem.File.Exists(PartPath))
            {
                if (FileSystem.File.Exists(FilePath))
                {
                    FileSystem.File.Delete(FilePath);
                }
                FileSystem.File.Move(PartPath, FilePath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the part and metadata files but keeps the result, for example after the move or
        /// before a restart from zero.
        /// </summary>
        public void ClearTemporaryData()
        {
            if (FileSystem.File.Exists(PartPath))
            {
                FileSystem.File.Delete(PartPath);
            }
            if (FileSystem.File.Exists(MetadataPath))
            {
                FileSystem.File.Delete(MetadataPath);
            }
        }

        /// <summary>
        /// Removes the result as well, then reuses ClearTemporaryData for the part and metadata
        /// files.
        /// </summary>
        public void ClearAllData()
        {
            if (FileSystem.File.Exists(FilePath))
            {
                FileSystem.File.Delete(FilePath);
            }
            ClearTemporaryData();
        }
    }

    /// <summary>
    /// The JSON shape of the metadata file. Both values are nullable, so a file that lacks one
    /// property deserializes with that value null.
    /// </summary>
    internal class FileMetadata
    {
        [JsonPropertyName("etag")]
        public string? ETag { get; set; }

        [JsonPropertyName("lastModified")]
        public string? LastModified { get; set; }
    }
}
