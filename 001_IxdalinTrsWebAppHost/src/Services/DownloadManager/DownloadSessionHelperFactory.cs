/*
 * Creates an IDownloadSessionHelper from a file path, a hash algorithm and an optional expected
 * hash.
 */
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager;

internal delegate IDownloadSessionHelper DownloadSessionHelperFactory(
    string filePath,
    HashAlg hashAlg,
    string? hash);
