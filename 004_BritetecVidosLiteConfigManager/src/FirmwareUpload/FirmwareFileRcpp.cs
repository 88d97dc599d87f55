/*
 * The part headers of a device
 * firmware file, read by FirmwareHelper to sort files by platform and version.
 *
 * A part starts on a 1 KB boundary with a 32-byte header (big-endian):
 *   0  4 bytes  magic "FWHD"
 *   4  u16      Target (UploadTarget)
 *   6  u8       Platform (FirmwarePlatform)
 *   7  u8       SigKeyId
 *   8  u32      Version: the software version the part installs, in the form the device reports its own
 *               (DeviceSoftwareVersion, 8 hex digits: major, minor, build), read as RcppDevice.SWVersionHR reads
 *               that: 09 51 04 53 is 9.51.453
 *   12 u32      product ID the part fits (0 = any)
 *   16 u32      variant ID the part fits (0 = any)
 *   20 u32      LengthWithHeader: header plus the part's data, in bytes
 *   24 8 bytes  reserved
 * A stacked file (Target UPLOAD_TARGET_STACKED_FILE) has a top header at 0 whose length covers the
 * whole file, and its parts from 1 KB on; other files hold parts one after another, each on the
 * next 1 KB boundary after the one before. Reading stops at the end of the file or at a block
 * without the magic. A file without any header has no Headers (FirmwareHelper then uploads it whole).
 */
using System;
using System.Collections.Generic;
using System.IO;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public class Header
    {
        public const int Size = 32;
        private static readonly byte[] s_magic = { (byte)'F', (byte)'W', (byte)'H', (byte)'D' };

        public UploadTarget Target { get; private set; }
        public FirmwarePlatform Platform { get; private set; }
        public uint SigKeyId { get; private set; }
        public Version Version { get; private set; }
        public uint ProductId { get; private set; }
        public uint VariantId { get; private set; }
        public long LengthWithHeader { get; private set; }
        /// <summary>Where the part starts in the file, in KB (as TargetFile.Offset).</summary>
        public int StartPosition { get; private set; }

        /// <summary>The header in buffer at offset, or null when the magic is missing.</summary>
        public static Header Parse(byte[] buffer, int offset, int startPositionKB)
        {
            if (buffer == null || offset + Size > buffer.Length) return null;
            for (int i = 0; i < s_magic.Length; i++)
                if (buffer[offset + i] != s_magic[i]) return null;
            return new Header
            {
                Target = (UploadTarget)ReadU16(buffer, offset + 4),
                Platform = (FirmwarePlatform)buffer[offset + 6],
                SigKeyId = buffer[offset + 7],
                Version = Version.Parse(VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, ReadU32(buffer, offset + 8).ToString("X8"), true, true)),
                ProductId = ReadU32(buffer, offset + 12),
                VariantId = ReadU32(buffer, offset + 16),
                LengthWithHeader = ReadU32(buffer, offset + 20),
                StartPosition = startPositionKB
            };
        }

        public bool IsSuitableFor(uint productId, uint variantId)
        {
            return (ProductId == 0 || ProductId == productId) && (VariantId == 0 || VariantId == variantId);
        }

        private static int ReadU16(byte[] b, int i) => (b[i] << 8) | b[i + 1];

        private static uint ReadU32(byte[] b, int i) => ((uint)b[i] << 24) | ((uint)b[i + 1] << 16) | ((uint)b[i + 2] << 8) | b[i + 3];
    }

    public class FirmwareFileRcpp
    {
        public List<Header> Headers { get; } = new List<Header>();

        public FirmwareFileRcpp(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    byte[] buffer = new byte[Header.Size];
                    long position = 0;
                    while (position + Header.Size <= stream.Length)
                    {
                        stream.Position = position;
                        if (stream.Read(buffer, 0, Header.Size) < Header.Size) break;
                        Header header = Header.Parse(buffer, 0, (int)(position / 1024));
                        if (header == null) break;
                        Headers.Add(header);
                        long next = header.Target == UploadTarget.UPLOAD_TARGET_STACKED_FILE && Headers.Count == 1
                            ? Header.Size
                            : position + Math.Max(header.LengthWithHeader, Header.Size);
                        position = (next + 1023) / 1024 * 1024;
                    }
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
