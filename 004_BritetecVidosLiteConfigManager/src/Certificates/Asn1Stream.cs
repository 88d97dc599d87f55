/*
 * Reads DER-encoded ASN.1 (tag,
 * length, content), as CMSecurity walks a certificate's subject-alternative-name extension.
 * ReadTag looks at the next tag without taking it; ReadSequence, ReadTagRaw and SkipAny take one
 * whole element. The class is partial: the writing side (certificate requests) is another part.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public partial class Asn1Stream
    {
        private readonly byte[] m_data;
        private int m_pos;

        public Asn1Stream(byte[] data)
        {
            m_data = data ?? new byte[0];
        }

        public bool Empty => m_data.Length == 0;

        public bool EOF => m_pos >= m_data.Length;

        /// <summary>The tag of the next element (-1 at the end); the element is not taken.</summary>
        public int ReadTag()
        {
            return EOF ? -1 : m_data[m_pos];
        }

        /// <summary>Takes the next element, a SEQUENCE, and returns a reader over its content.</summary>
        public Asn1Stream ReadSequence()
        {
            return new Asn1Stream(ReadTagRaw(0x30) ?? new byte[0]);
        }

        /// <summary>
        /// Takes the next element if it has the given tag and returns its content (for a BIT STRING
        /// without the unused-bits byte); null if another tag follows.
        /// </summary>
        public byte[] ReadTagRaw(int tag)
        {
            if (ReadTag() != tag)
            {
                return null;
            }
            int start;
            int len = ReadElement(out start);
            if (tag == 0x03 && len > 0)
            {
                start++;
                len--;
            }
            byte[] content = new byte[len];
            Array.Copy(m_data, start, content, 0, len);
            return content;
        }

        /// <summary>Takes the next element whatever it is.</summary>
        public void SkipAny()
        {
            if (!EOF)
            {
                ReadElement(out _);
            }
        }

        // Reads tag and length at the position, moves past the element; returns the content length.
        private int ReadElement(out int contentStart)
        {
            int p = m_pos + 1;
            int len = p < m_data.Length ? m_data[p++] : 0;
            if ((len & 0x80) != 0)
            {
                int n = len & 0x7F;
                len = 0;
                for (int i = 0; i < n && p < m_data.Length; i++)
                {
                    len = (len << 8) | m_data[p++];
                }
            }
            len = Math.Max(0, Math.Min(len, m_data.Length - p));
            contentStart = p;
            m_pos = p + len;
            return len;
        }
    }
}
