using System.Security.Cryptography;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

internal interface IDownloadDataIntegrityChecker
{
    /// <summary>
    ///     Verifies the given file's data integrity by hashing its contents and
    ///     comparing them to the hash specified by the update script.
    /// </summary>
    Task<bool> VerifyFileAsync(
        string filePath,
        HashAlg hashAlgorithm,
        string expectedHash,
        CancellationToken cancellationToken);

    /// <summary>
    ///     Verifies the given file's data integrity by hashing its contents and
    ///     comparing them to the hash specified by the update script.
    /// </summary>
    Task<bool> VerifyFileAsync(
        string filePath,
        HashAlg hashAlgorithm,
        byte[] expectedHash,
        CancellationToken cancellationToken);
}

internal enum HashAlg
{
    MD5,
    SHA1,
    SHA256
}
