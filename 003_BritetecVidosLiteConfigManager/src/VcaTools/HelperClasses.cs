/*
 * Helpers for reading VIPROC tagged settings. TagHeader decodes a four-byte header (a big-endian
 * tag followed by a big-endian size) from a byte buffer and names several tag IDs. Commands.VMD
 * groups string command codes.
 */
using System;
/* VIPROC tag IDs related to settings of Block-Based Video Analysis  */

namespace Britetec.VidosLite.ConfigManager.VcaTools
{
    internal class TagHeader
    {
        public ushort tag;
        public ushort size;
        public const ushort TamperDetection2Tag = 18;
        public const ushort TamperDetection3Tag = 73;
        public const ushort TamperDetection4Tag = 78;
        public const ushort SettingsBlockBasedVmd = 8;

        /// <summary>
        /// When fewer than four bytes remain at the offset, both fields become 0. Otherwise bytes
        /// 00 12 00 08 give tag 18 and size 8. It returns itself so it can be chained after
        /// construction.
        /// </summary>
        public TagHeader @set(Byte[] data, Int32 offset)
        {
            if (offset > data.Length - 4)
            {
                tag = size = 0;
            }
            else
            {
                tag = (UInt16)((data[offset] << 8) | (data[offset + 1]));
                size = (UInt16)((data[offset + 2] << 8) | (data[offset + 3]));
            }
            return this;
        }
    }

    internal class Commands
    {
        public Commands() {}

        public class VMD
        {
            public const string global_change_area_percentage = "C0008c04";
            public const string alarm_sensitivity = "C0008s05";
            public const string alarm_area_size = "C0008s07";
        }
    }
}
