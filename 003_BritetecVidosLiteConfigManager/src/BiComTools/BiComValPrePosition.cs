/*
 * Holds a bit mask of set preset positions as 32-bit words: SetPrePosition fills the words from
 * raw bytes, and PrePositionSetList reads the set bits back as zero-based position numbers.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComValPrePosition
    {
        private uint[] m_prePosition;

        private int m_bitsCount;

        public List<int> PrePositionSetList
        {
            get
            {
                List<int> list = new List<int>();
                // The list is empty when the bit count exceeds the words' capacity; e.g. 40 bits
                // give one word of 32 bits, and 32 < 40.
                if (m_bitsCount > m_prePosition.Length * 4 * 8)
                {
                    return list;
                }

                for (int i = 1; i <= m_bitsCount; i++)
                {
                    long bit = 0L;
                    int wordIndex = 0;
                    // Only 128 and 256 are decoded; for any other bit count every bit stays 0 and
                    // the list is empty.
                    switch (m_bitsCount)
                    {
                        case 128:
                            wordIndex = i / 32;
                            if (wordIndex < m_prePosition.Length)
                            {
                                bit = m_prePosition[wordIndex] & (1 << i);
                            }

                            break;
                        case 256:
                            // For 256, loop index i tests bit (i-1) % 32 of word (i-1) / 32 and
                            // reports position i-1; e.g. i = 33 tests bit 0 of word 1 and adds
                            // position 32.
                            wordIndex = (i - 1) / 32;
                            if (wordIndex < m_prePosition.Length)
                            {
                                bit = m_prePosition[wordIndex] & (1 << i - 1);
                            }

                            break;
                    }

                    if (bit != 0L)
                    {
                        list.Add(i - 1);
                    }
                }

                return list;
            }
        }

        public BiComValPrePosition(int bitsCount)
        {
            // Four bytes per word, so 256 bits give 8 words; integer division drops a partial
            // word.
            int wordCount = bitsCount / 8 / 4;
            m_bitsCount = bitsCount;
            m_prePosition = new uint[wordCount];
            for (int i = 0; i < m_prePosition.Length; i++)
            {
                m_prePosition[i] = 0u;
            }
        }

        public void SetPrePosition(byte[] arr)
        {
            if (arr == null)
            {
                return;
            }

            // Needs exactly four bytes per word, e.g. 32 bytes for 256 bits; any other length
            // leaves the mask unchanged.
            if (m_prePosition.Length * 4 != arr.Length)
            {
                return;
            }

            int startIndex = 0;
            for (int i = 0; i < m_prePosition.Length; i++)
            {
                m_prePosition[i] = ConvertArray.ToUInt32(arr, startIndex);
                startIndex += 4;
            }
        }
    }
}
