/*
 * Decodes a byte array of H.264 encoder base-mode capability combinations and turns it into
 * key/description pairs for a selection list. Set reads a 4-byte stream count, then groups fixed
 * 36-byte stream records into Combination objects of that many records each. Stream reads its
 * fields from the shared array through ConfBase. GetValueMap walks the parsed combinations and
 * builds one pair per combination.
 */
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfH264EncBaseOpModeCapsVerbose
    {
        static protected string tr(string text)
        {
            return Britetec.Translator.Translate("ConfH264EncBaseOpModeCapsVerbose", text);
        }

        public int StreamCount { get; private set; }
        public List<ConfH264EncBaseOpModeCapsVerbose.Combination> Combinations { get; private set; } = new List<Combination>();

        public ConfH264EncBaseOpModeCapsVerbose(byte[] arr)
        {
            Set(arr);
        }

        public void Set(byte[] arr)
        {
            // If the array is too short to hold the count field, nothing is parsed and StreamCount
            // keeps its previous value.
            if (arr == null || arr.Length < 4)
            {
                return;
            }

            StreamCount = Utility.ConvertArray.ToInt32(arr, 0);
            if (StreamCount <= 0)
            {
                return;
            }

            // Example: StreamCount 2 and 148 bytes give 4 records, and the loop below builds 4 / 2
            // = 2 combinations. Trailing bytes that do not fill a 36-byte record make the length
            // check return with no combinations added, though StreamCount is already set.
            int combinations = (arr.Length - 4) / 36;
            int combinationsPerStream = combinations / StreamCount;

            if (arr.Length != (4 + combinations * 36))
            {
                return;
            }

            int startIndex = 4;
            for(int stream = 0; stream < combinationsPerStream; stream++)
            {
                // Each Combination takes StreamCount consecutive records starting here, so the
                // index jumps by 36 * StreamCount. In the example the combinations start at
                // offsets 4 and 76.
                Combinations.Add(new Combination(arr, startIndex, StreamCount));

                startIndex += 36 * StreamCount;
            }
        }

        public List<StringPairObject> GetValueMap()
        {
            var val = new List<StringPairObject>();
            // Without a parsed stream count there is nothing to describe, so an empty list is
            // returned.
            if (StreamCount == 0)
            {
                return val;
            }

            foreach (Combination combination in Combinations)
            {
                string modes = "";
                string desc = "";
                int streamCount = 1;
                foreach(Stream stream in combination.Streams)
                {
                    // The key is every stream's mode id as 8 upper-case hex digits, concatenated.
                    // For example, ids 1 and 2 give 0000000100000002.
                    var mode = string.Format("{0:X8}", stream.EncBaseModeId);
                    modes += mode;

                    if (desc.Length > 0) desc += " / ";
                    // Copy streams add only the translated word and do not advance streamCount, so
                    // the numbering counts only non-copy streams.
                    if (stream.Copy)
                    {
                        desc += tr("copy");
                    }
                    else
                    {
                        desc += string.Format(tr("Stream {0}: {1}"),
                            streamCount++,
                            EncModeDesc.ResolutionName((uint)stream.Width, (uint)stream.Height));
                    }
                }
                val.Add(new StringPairObject(modes, desc));
            }

            return val;
        }

        public class Combination
        {
            public List<Stream> Streams { get; private set; } = new List<Stream>();

            public Combination(byte[] data, int index, int streams)
            {
                for (int stream=0; stream < streams; stream++)
                {
                    Streams.Add(new Stream(data, index + stream * 36));
                }
            }
        }

        /// <summary>
        /// Reads one 36-byte record at m_index. The mode id is at offset 0, height at 4 and width
        /// at 8, each a 4-byte big-endian int. The copy flag is at offset 12.
        /// </summary>
        public class Stream : ConfBase
        {
            private int m_index;

            public int EncBaseModeId
            {
                get
                {
                    return GetInt(m_index, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.BigEndian);
                }
            }

            public int Height
            {
                get
                {
                    return GetInt(m_index + 4, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.BigEndian);
                }
            }

            public int Width
            {
                get
                {
                    return GetInt(m_index + 8, 4, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.BigEndian);
                }
            }

            public bool Copy
            {
                get
                {
                    return GetBool(m_index + 12);
                }
            }

            public Stream(byte[] data, int index) : base(data)
            {
                m_index = index;
            }
        }
    }
}
