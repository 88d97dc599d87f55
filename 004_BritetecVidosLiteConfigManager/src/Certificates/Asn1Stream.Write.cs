/*
 * The writing side of Asn1Stream,
 * as CSR builds a PKCS#10 request. Each Write* call appends one DER element. ToArray gives what the
 * writer holds as one element: a single element as it is, several as one SEQUENCE of them (so a
 * writer holding the request info alone gives exactly the bytes to sign, and the same writer with
 * algorithm and signature appended gives the whole request). ToInnerArray gives the elements
 * without that SEQUENCE. Write(other) appends other.ToArray().
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public partial class Asn1Stream
    {
        private readonly List<byte> m_out;
        private int m_elements;

        public Asn1Stream()
            : this(256)
        {
        }

        public Asn1Stream(int capacity)
        {
            m_data = new byte[0];
            m_out = new List<byte>(capacity);
        }

        private void WriteElement(int tag, byte[] content)
        {
            m_out.Add((byte)tag);
            int len = content.Length;
            if (len < 0x80)
            {
                m_out.Add((byte)len);
            }
            else
            {
                List<byte> lenBytes = new List<byte>();
                for (; len > 0; len >>= 8)
                {
                    lenBytes.Insert(0, (byte)len);
                }
                m_out.Add((byte)(0x80 | lenBytes.Count));
                m_out.AddRange(lenBytes);
            }
            m_out.AddRange(content);
            m_elements++;
        }

        private static byte[] EncodeOid(string oid)
        {
            ulong[] arcs = oid.Split('.').Select(ulong.Parse).ToArray();
            List<byte> result = new List<byte> { (byte)(arcs[0] * 40 + arcs[1]) };
            for (int i = 2; i < arcs.Length; i++)
            {
                List<byte> arc = new List<byte> { (byte)(arcs[i] & 0x7F) };
                for (ulong v = arcs[i] >> 7; v > 0; v >>= 7)
                {
                    arc.Insert(0, (byte)(0x80 | (v & 0x7F)));
                }
                result.AddRange(arc);
            }
            return result.ToArray();
        }

        /// <summary>An AlgorithmIdentifier: SEQUENCE { OID, NULL parameters when nullParameters }.</summary>
        public void WriteOid(string oid, bool nullParameters, bool signatureAlgorithm)
        {
            Asn1Stream algorithm = new Asn1Stream();
            algorithm.WriteElement(0x06, EncodeOid(oid));
            if (nullParameters)
            {
                algorithm.WriteElement(0x05, new byte[0]);
            }
            WriteElement(0x30, algorithm.ToInnerArray());
        }

        /// <summary>An AlgorithmIdentifier whose parameters are OIDs too: SEQUENCE { OID, OID... }.</summary>
        public void WriteOid(string[] oids)
        {
            Asn1Stream algorithm = new Asn1Stream();
            foreach (string oid in oids)
            {
                algorithm.WriteElement(0x06, EncodeOid(oid));
            }
            WriteElement(0x30, algorithm.ToInnerArray());
        }

        /// <summary>A BIT STRING with no unused bits.</summary>
        public void WriteBitstream(byte[] data)
        {
            byte[] content = new byte[data.Length + 1];
            Array.Copy(data, 0, content, 1, data.Length);
            WriteElement(0x03, content);
        }

        /// <summary>An INTEGER from the bytes BitConverter gives (little-endian).</summary>
        public void WriteInt(byte[] littleEndian)
        {
            List<byte> value = Enumerable.Reverse(littleEndian).SkipWhile(b => b == 0).ToList();
            if (value.Count == 0 || (value[0] & 0x80) != 0)
            {
                value.Insert(0, 0);
            }
            WriteElement(0x02, value.ToArray());
        }

        /// <summary>Bytes already DER-encoded (one element); length -1 = to the end.</summary>
        public void WriteRaw(byte[] data, int offset, int length)
        {
            if (data == null)
            {
                return;
            }
            m_out.AddRange(data.Skip(offset).Take(length < 0 ? data.Length - offset : length));
            m_elements++;
        }

        public void Write(Asn1Stream other)
        {
            WriteRaw(other.ToArray(), 0, -1);
        }

        public byte[] ToInnerArray()
        {
            return m_out.ToArray();
        }

        public byte[] ToArray()
        {
            if (m_elements == 1)
            {
                return m_out.ToArray();
            }
            Asn1Stream sequence = new Asn1Stream(m_out.Count + 8);
            sequence.WriteElement(0x30, m_out.ToArray());
            return sequence.m_out.ToArray();
        }
    }
}
