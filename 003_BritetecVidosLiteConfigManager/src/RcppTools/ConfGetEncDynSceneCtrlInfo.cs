/*
 * Decodes a dynamic scene control answer made of tagged blocks and presents it for display. Set
 * walks headers of a 2-byte tag and a 2-byte length, turning tag 0 into an ImagePipeOffsetInfo and
 * each tag 1 into a BitrateModifierItem. GetValueViewItems parses a value through the constructor
 * and builds a tree of named nodes, while StreamsModiefierInfo renders the bitrate modifiers as
 * translated text. The two small classes read their fields at fixed offsets of their own block.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{

    public class ConfGetEncDynSceneCtrlInfo : IValueView, IReflectionAware
    {
        public string[,] VVItems => new string[,] { { "ImagePipeOffsetInfo", "ImagePipeOffsetInfo" } };

        /// <summary>
        /// Each section becomes an expanded node with one child per field. The offset info gives
        /// one node with six children, and every bitrate modifier gets its own node with two.
        /// Absent sections add nothing, so an empty or short value yields an empty list.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            var info = new ConfGetEncDynSceneCtrlInfo(value);
            var valueItems = new List<ValueViewItem>();
            ValueViewItem item = null;

            if (info.ImagePipeOffsetInfo != null)
            {
                item = new ValueViewItem("ImagePipeOffsetInfo", string.Empty);
                item.Expand = true;
                item.Nodes = new List<ValueViewItem>();
                item.Nodes.Add(new ValueViewItem("LeadingStream", info.ImagePipeOffsetInfo.LeadingStream));
                item.Nodes.Add(new ValueViewItem("CurrentEncoderProfile", info.ImagePipeOffsetInfo.CurrentEncoderProfile));
                item.Nodes.Add(new ValueViewItem("CurrentBitrateReductionMode", info.ImagePipeOffsetInfo.CurrentBitrateReductionMode));
                item.Nodes.Add(new ValueViewItem("SharpnessOffset", info.ImagePipeOffsetInfo.SharpnessOffset));
                item.Nodes.Add(new ValueViewItem("TemporalNoiseFilterOffset", info.ImagePipeOffsetInfo.TemporalNoiseFilterOffset));
                item.Nodes.Add(new ValueViewItem("SpatialNoiseFilterOffset", info.ImagePipeOffsetInfo.SpatialNoiseFilterOffset));
                valueItems.Add(item);
            }
            if (info.BitrateModifiers != null && info.BitrateModifiers.Count > 0)
            {
                foreach (var bm in info.BitrateModifiers)
                {
                    item = new ValueViewItem("BitrateModifierItem", string.Empty);
                    item.Expand = true;
                    item.Nodes = new List<ValueViewItem>();
                    item.Nodes.Add(new ValueViewItem("StreamID", bm.StreamID));
                    item.Nodes.Add(new ValueViewItem("BitrateModifier", bm.BitrateModifier));
                    valueItems.Add(item);
                }
            }

            return valueItems;
        }

        /// <summary>
        /// Both stay null until Set finds their tag. An array under 4 bytes leaves them null.
        /// </summary>
        public ImagePipeOffsetInfo ImagePipeOffsetInfo { get; set; } = null;
        public List<BitrateModifierItem> BitrateModifiers { get; set; } = null;

        public string StreamsModiefierInfo
        {
            get
            {
                if (this.BitrateModifiers == null || this.BitrateModifiers.Count == 0)
                {
                    return string.Empty;
                }

                var sb = new System.Text.StringBuilder();
                foreach (var bmi in this.BitrateModifiers)
                {
                    // BitrateModifier is in tenths of a percent of the normal rate: 850 gives
                    // (1000-850)/10 = 15. A value of 855 gives 14.5, which Math.Round turns into
                    // 14 by its default round-half-to-even rule.
                    sb.AppendLine(string.Format(tr("Stream {0}: up to {1}% bit rate reduction"), bmi.StreamID, Math.Round((1000 - bmi.BitrateModifier) / 10.0))); // 1/10 percent * 1000 / 10 = percent
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Looks up the text in the shared translator, keyed by this class's name.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("ConfGetEncDynSceneCtrlInfo", text);
        }

        public ConfGetEncDynSceneCtrlInfo(byte[] arr)
        {
            this.Set(arr);
        }

        public void Set(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }

            int idx = 0;
            while (idx < arr.Length)
            {
                int tag = ConvertArray.ToInt16(arr, idx);
                idx += 2;
                int len = ConvertArray.ToInt16(arr, idx);
                idx += 2;
                // Unknown tags are skipped by their length. A repeated tag 0 replaces the earlier
                // info, while tag 1 blocks accumulate in order.
                switch (tag)
                {
                    case 0:
                        this.ImagePipeOffsetInfo = new ImagePipeOffsetInfo(ConvertArray.GetSub(arr, idx, len));
                        break;
                    case 1:
                        if (this.BitrateModifiers == null && this.BitrateModifiers == null)
                        {
                            this.BitrateModifiers = new List<BitrateModifierItem>();
                        }
                        this.BitrateModifiers.Add(new BitrateModifierItem(ConvertArray.GetSub(arr, idx, len)));
                        break;
                }
                // Advancing past the payload puts idx on the next header: a 4-byte header with
                // length 6 moves idx from 0 to 10.
                idx += len;
            }
        }
    }

    /// <summary>
    /// Holds three unsigned bytes at offsets 0 to 2, then three signed offsets at 3 to 5, so 0xFF
    /// at offset 3 reads as -1.
    /// </summary>
    public class ImagePipeOffsetInfo : ConfBase
    {
        public byte LeadingStream { get { return GetByte(0); } }
        public byte CurrentEncoderProfile { get { return GetByte(1); } }
        public byte CurrentBitrateReductionMode { get { return GetByte(2); } }
        public sbyte SharpnessOffset { get { return GetSByte(3); } }
        public sbyte TemporalNoiseFilterOffset { get { return GetSByte(4); } }
        public sbyte SpatialNoiseFilterOffset { get { return GetSByte(5); } }

        public ImagePipeOffsetInfo(byte[] arr) : base(arr) { }
    }

    public class BitrateModifierItem : ConfBase
    {
        public Int16 StreamID { get { return GetInt16(0); } }
        /// <summary>
        /// Bytes 2 and 3 are not read; the modifier is the little-endian 32-bit value at offset 4.
        /// </summary>
        public Int32 BitrateModifier { get { return GetInt(4, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.LittleEndian); } }

        public BitrateModifierItem(byte[] arr) : base(arr) { }
    }

}
