/*
 * Builds a small ustar archive by hand and checks that Tar.Unpack creates subfolders for entry
 * paths, skips an entry whose path climbs out of the destination, and returns false for a single
 * zero block.
 */
using System.IO;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    [Collection("Core")]
    public class TarTests
    {
        /// <summary>
        /// Fills the ustar header fields: name at 0, mode at 100, octal size at 124, typeflag '0'
        /// for a regular file at 156, and magic at 257. The checksum is the byte sum taken with its
        /// own field set to spaces. For "device log", 10 bytes, the size field is 00000000012 and
        /// the block is 512 + 512 = 1024 bytes.
        /// </summary>
        private static byte[] Entry(string name, string content)
        {
            byte[] data = Encoding.ASCII.GetBytes(content);
            byte[] header = new byte[512];
            Encoding.ASCII.GetBytes(name).CopyTo(header, 0);
            Encoding.ASCII.GetBytes("0000644\0").CopyTo(header, 100);
            Encoding.ASCII.GetBytes(System.Convert.ToString(data.Length, 8).PadLeft(11, '0') + "\0").CopyTo(header, 124);
            Encoding.ASCII.GetBytes("        ").CopyTo(header, 148);
            header[156] = (byte)'0';
            Encoding.ASCII.GetBytes("ustar\0").CopyTo(header, 257);
            int sum = 0;
            foreach (byte b in header) sum += b;
            Encoding.ASCII.GetBytes(System.Convert.ToString(sum, 8).PadLeft(6, '0') + "\0 ").CopyTo(header, 148);
            byte[] block = new byte[512 + (data.Length + 511) / 512 * 512];
            header.CopyTo(block, 0);
            data.CopyTo(block, 512);
            return block;
        }

        [Fact]
        public void UnpacksEntriesIntoFoldersAndSkipsEntryOutsideDestination()
        {
            TestEnvironment.Ensure();
            string dest = Path.Combine(TestEnvironment.Root, "untar");
            Directory.CreateDirectory(dest);
            byte[] a = Entry("dbg/log.txt", "device log");
            byte[] b = Entry("../evil.txt", "x");
            // The 1024 extra zero bytes are the two empty blocks that end a tar archive.
            byte[] tar = new byte[a.Length + b.Length + 1024];
            a.CopyTo(tar, 0);
            b.CopyTo(tar, a.Length);

            Assert.True(Tar.Unpack(tar, dest));
            Assert.Equal("device log", File.ReadAllText(Path.Combine(dest, "dbg", "log.txt")));
            // evil.txt would land in Root, the destination's parent, had the entry been written.
            Assert.False(File.Exists(Path.Combine(TestEnvironment.Root, "evil.txt")));
            Assert.False(Tar.Unpack(new byte[512], dest));
        }
    }
}
