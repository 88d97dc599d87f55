/*
 * One encoder base operation mode as the device lists it in its verbose mode capabilities
 * (CMD_BASEOPERATIONMODECAPSVERBOSE): 36 bytes per mode, big-endian, laid out as
 * ConfH264EncBaseOpModeCapsVerbose.Stream reads them (mode ID, height, width, copy flag), with the
 * crop flag in the byte after the copy flag.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class EncModeDesc
    {
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("EncModeDesc", text);
        }

        public EncModeDesc(ArraySegment<byte> data)
        {
            EncBaseModeId = ReadUInt32(data, 0);
            Height = ReadUInt32(data, 4);
            Width = ReadUInt32(data, 8);
            Copy = data.Array[data.Offset + 12] != 0;
            Crop = data.Array[data.Offset + 13] != 0;
        }

        public uint EncBaseModeId { get; }
        public uint Width { get; }
        public uint Height { get; }
        public bool Copy { get; }
        public bool Crop { get; }

        /// <summary>Standard definition: fewer lines than the 720 of the smallest HD mode (EncoderStreamsControlManager.HDModes).</summary>
        public bool SD => Height < 720;

        private static uint ReadUInt32(ArraySegment<byte> data, int index)
        {
            int i = data.Offset + index;
            return (uint)(data.Array[i] << 24 | data.Array[i + 1] << 16 | data.Array[i + 2] << 8 | data.Array[i + 3]);
        }

        public static string ResolutionName(uint width, uint height)
        {
            return string.Format("{0} x {1}", width, height);
        }

        /// <summary>Picture size in megapixels.</summary>
        public static float GetResolutionMP(uint width, uint height)
        {
            return width * (float)height / 1000000f;
        }

        /// <summary>The mode's display text: the given mode name, then the resolution (or "copy").</summary>
        public string ToString(string modeName, bool withId)
        {
            string text = Copy ? tr("copy") : ResolutionName(Width, Height);
            if (!string.IsNullOrEmpty(modeName))
                text = modeName + " " + text;
            if (withId)
                text += string.Format(" ({0:X8})", EncBaseModeId);
            return text;
        }
    }
}
