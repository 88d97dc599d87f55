/*
 * Checks a file on disk against an expected digest. The string overload parses hex text into bytes
 * and hands off to the byte-array overload. That overload hashes the file's contents, read through
 * the injected file system, with MD5, SHA-1 or SHA-256 and compares the result byte for byte. A
 * missing file yields false instead of an exception.
 */
using System.Threading;
using System.Threading.Tasks;
using System.IO.Abstractions;
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;
using System;
using System.Security.Cryptography;
using System.Linq;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager
{
    internal class DownloadDataIntegrityChecker : IDownloadDataIntegrityChecker
    {
        private readonly IFileSystem _fileSystem;

        public DownloadDataIntegrityChecker(IFileSystem fileSystem)
        {
            this._fileSystem = fileSystem;
        }

        /// <summary>
        /// Parses two characters per byte, high nibble first; for example "1F" becomes (1 &lt;&lt;
        /// 4) | 15 = 31. An empty string gives an empty array, an odd length throws
        /// ArgumentException, and a non-hex character throws FormatException from GetHexNibble.
        /// </summary>
        private static byte[] ToByteArray(string hexString)
        {
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException("Hex string must have an even number of characters.", nameof(hexString));
            }

            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)((GetHexNibble(hexString[i * 2]) << 4) | GetHexNibble(hexString[i * 2 + 1]));
            }

            return bytes;
        }

        /// <summary>
        /// Accepts both letter cases, so 'c' and 'C' both map to 12.
        /// </summary>
        private static int GetHexNibble(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }

            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }

            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }

            throw new FormatException($"Invalid hex character '{c}'.");
        }


        public async Task<bool> VerifyFileAsync(string filePath, HashAlg hashAlgorithm, string expectedHash, CancellationToken cancellationToken)
        {
            return await VerifyFileAsync(
                filePath, hashAlgorithm, ToByteArray(expectedHash),
                cancellationToken
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false without hashing when the file does not exist, so an unsupported algorithm
        /// only throws once the file is found.
        /// </summary>
        public async Task<bool> VerifyFileAsync(string filePath, HashAlg hashAlgorithm, byte[] expectedHash, CancellationToken cancellationToken)
        {
            bool result = false;

            if (_fileSystem.File.Exists(filePath))
            {
                // The cast to HashAlgorithm gives the switch arms a common type so the disposable
                // can be created in one expression.
                using (var algorithm = hashAlgorithm switch
                {
                    HashAlg.MD5 => (HashAlgorithm)MD5.Create(),
                    HashAlg.SHA1 => SHA1.Create(),
                    HashAlg.SHA256 => SHA256.Create(),
                    _ => throw new ArgumentOutOfRangeException(nameof(hashAlgorithm), hashAlgorithm, default),
                })
                {
                    using (var fileStream = _fileSystem.File.OpenRead(filePath))
                    {
                        byte[] hash = algorithm.ComputeHash(fileStream);
                        // SequenceEqual needs equal length and order, so a digest of the wrong
                        // size, such as an MD5 value checked as SHA256, gives false rather than an
                        // error.
                        result = expectedHash.SequenceEqual(hash);
                    }
                }
            }

            return result;
        }
    }
}
