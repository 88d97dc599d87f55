/*
 * Declares the per-file operations of a download session: file and part-file sizes, validity
 * checks, eTag and last-modified metadata, a part-file stream, moving the part to the result, and
 * cleanup.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

internal interface IDownloadSessionHelper
{
    long FileSize { get; }

    long PartFileSize { get; }

    Task<bool> IsPartDownloadedAndValid(CancellationToken cancellationToken);

    Task<bool> IsDownloadedAndValid(CancellationToken cancellationToken);

    /// <summary>
    /// The result is nullable, so callers must handle a missing metadata value.
    /// </summary>
    Task<FileMetadata?> GetMetaDataAsync(CancellationToken cancellationToken);

    Stream GetPartFileStream();

    Task StoreMetadataAsync(
        string? eTag,
        string? lastModified,
        CancellationToken cancellationToken);

    bool TryMovePartFileToResult();

    void ClearTemporaryData();

    void ClearAllData();
}
