/*
 * Checks the zip and in-memory compression helpers inside a fresh temporary folder for each test.
 * A zipped folder unzips with its tree and content, and zipping into a missing folder throws. Byte
 * arrays round-trip, and bytes that are not packed data are rejected.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    public class CompressionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, and
        /// Dispose deletes it and ignores any error.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "cmtest_" + Guid.NewGuid().ToString("N"));

        public CompressionTests() { Directory.CreateDirectory(m_dir); }
        public void Dispose() { try { Directory.Delete(m_dir, true); } catch { } }

        [Fact]
        public void ZipFolderAndUnzipKeepsTreeAndContent()
        {
            string src = Path.Combine(m_dir, "logs");
            Directory.CreateDirectory(Path.Combine(src, "a"));
            File.WriteAllText(Path.Combine(src, "a", "x.log"), "hello");
            string zip = Path.Combine(m_dir, "logs.zip");

            MSCompression.Zip(src, zip);
            Assert.True(MSCompression.UnZip(Path.Combine(m_dir, "out"), zip));

            // The file lands under out/logs, so the archive keeps the zipped folder's own name as
            // its top entry. A plain text file given as the archive makes UnZip return false
            // instead of throwing.
            Assert.Equal("hello", File.ReadAllText(Path.Combine(m_dir, "out", "logs", "a", "x.log")));
            Assert.False(MSCompression.UnZip(Path.Combine(m_dir, "out2"), Path.Combine(src, "a", "x.log")));
        }

        [Fact]
        public void ZipIntoMissingFolderReportsFailure()
        {
            string src = Path.Combine(m_dir, "logs");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "x.log"), "hello");

            Assert.ThrowsAny<IOException>(() => MSCompression.Zip(src, Path.Combine(m_dir, "missing", "logs.zip")));
        }

        [Fact]
        public void GZipRoundTripAndBadInput()
        {
            // 200 repeats of a 5-character ASCII string give 1000 bytes, repetitive enough that
            // the packed form must be shorter. Four arbitrary bytes must raise
            // CompressionException.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("RCP+ ", 200)));
            byte[] packed = MSCompression.Compress(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, MSCompression.Decompress(packed));
            Assert.Throws<CompressionException>(() => MSCompression.Decompress(new byte[] { 1, 2, 3, 4 }));
        }
    }
}
