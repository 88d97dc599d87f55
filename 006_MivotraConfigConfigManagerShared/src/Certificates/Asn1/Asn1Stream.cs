/*
 * Builds DER encodings by appending tag-length-value elements to an in-memory buffer, and reads
 * OBJECT IDENTIFIERs back out of a buffer. Every write ends in WriteRaw, mostly through WriteTag
 * and Encode, which put the tag and the DER length in front of the content. Nested structures are
 * built in a second Asn1Stream, whose ToArray wraps them as a SEQUENCE before they are appended.
 * Reading uses the byte[] constructor and ReadOID, which advance through the stream's position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mivotra.Config.ConfigManager.Shared.Certificates.Asn1;

// DER writer and reader for the certificate request and key code. Written content is kept as a list of
// elements; ToArray() gives them as one SEQUENCE, ToInnerArray() without that SEQUENCE.
public class Asn1Stream
{
    /// <summary>
    /// Single-byte universal tags; 0x30 is SEQUENCE with its constructed bit set.
    /// </summary>
    private const byte TagInteger = 0x02;
    private const byte TagBitString = 0x03;
    private const byte TagNull = 0x05;
    private const byte TagOid = 0x06;
    private const byte TagSequence = 0x30;

    private readonly MemoryStream _stream;

    /// <summary>
    /// 256 is only the starting capacity, and the buffer grows as elements are written.
    /// </summary>
    public Asn1Stream() : this(256)
    {
    }

    public Asn1Stream(int capacity)
    {
        _stream = new MemoryStream(capacity);
    }

    public Asn1Stream(byte[] data)
    {
        // A read-only stream over the given bytes, for ReadOID; MemoryStream rejects writes to it.
        // Null reads as empty, so ReadOID then returns null.
        _stream = new MemoryStream(data ?? Array.Empty<byte>(), false);
    }

    // Writes the other stream's content as a SEQUENCE.
    public void Write(Asn1Stream stream)
    {
        WriteRaw(stream.ToArray());
    }

    public void WriteRaw(byte[] data)
    {
        if (data != null)
            _stream.Write(data, 0, data.Length);
    }

    public void WriteBitStream(byte[] data)
    {
        // The extra leading byte is the BIT STRING's count of unused bits, which stays zero
        // because whole bytes are written.
        byte[] content = new byte[data.Length + 1];
        Array.Copy(data, 0, content, 1, data.Length);
        WriteTag(TagBitString, content);
    }

    // An ECDSA signature comes as r || s; X.509 wants BIT STRING { SEQUENCE { INTEGER r, INTEGER s } }.
    public void WriteECSignature(byte[] signature)
    {
        // An odd length gives s the extra byte; a 64-byte signature splits into a 32-byte r and a
        // 32-byte s.
        int half = signature.Length / 2;
        byte[] r = new byte[half];
        byte[] s = new byte[signature.Length - half];
        Array.Copy(signature, 0, r, 0, r.Length);
        Array.Copy(signature, half, s, 0, s.Length);
        Asn1Stream sequence = new Asn1Stream(signature.Length + 16);
        sequence.WriteInt(r);
        sequence.WriteInt(s);
        WriteBitStream(sequence.ToArray());
    }

    // Writes an unsigned big-endian value as INTEGER, in its shortest form.
    public void WriteInt(byte[] value)
    {
        // Leading zeros are dropped, but one byte is always kept, and a 00 goes back in front when
        // the top bit is set so the INTEGER stays positive. Example: {00,00,80} keeps {80} and
        // becomes {00,80}; an empty or all-zero value encodes as {00}.
        int start = 0;
        while (start < value.Length - 1 && value[start] == 0)
            start++;
        bool pad = value.Length == 0 || (value[start] & 0x80) != 0;
        byte[] content = new byte[value.Length - start + (pad ? 1 : 0)];
        Array.Copy(value, start, content, pad ? 1 : 0, value.Length - start);
        WriteTag(TagInteger, content);
    }

    // AlgorithmIdentifier with an OID as parameter (the curve of an EC key).
    public void WriteOid(string oid, string parameterOid)
    {
        Asn1Stream sequence = new Asn1Stream();
        sequence.WriteTag(TagOid, EncodeOid(oid));
        sequence.WriteTag(TagOid, EncodeOid(parameterOid));
        WriteRaw(sequence.ToArray());
    }

    // AlgorithmIdentifier; nullParameter adds the NULL parameter (RSA). signatureAlgorithm tells that the
    // identifier names a signature algorithm; the encoding is the same.
    public void WriteOid(string oid, bool nullParameter, bool signatureAlgorithm)
    {
        Asn1Stream sequence = new Asn1Stream();
        sequence.WriteTag(TagOid, EncodeOid(oid));
        // NULL is encoded as tag 05 with length 00.
        if (nullParameter)
            sequence.WriteTag(TagNull, Array.Empty<byte>());
        WriteRaw(sequence.ToArray());
    }

    // Reads the next OBJECT IDENTIFIER, skipping other elements; null if there is none.
    public string ReadOID()
    {
        // Walks top-level elements only, so a SEQUENCE is read and skipped whole and any OID
        // inside it is not found. A missing length byte, or a length that runs past the end, gives
        // null.
        while (_stream.Position < _stream.Length)
        {
            int tag = _stream.ReadByte();
            int length = ReadLength();
            if (length < 0 || _stream.Position + length > _stream.Length)
                return null;
            byte[] content = new byte[length];
            _stream.Read(content, 0, length);
            if (tag == TagOid)
                return DecodeOid(content);
        }
        return null;
    }

    public byte[] ToArray()
    {
        return Encode(TagSequence, ToInnerArray());
    }

    public byte[] ToInnerArray()
    {
        return _stream.ToArray();
    }

    private void WriteTag(byte tag, byte[] content)
    {
        WriteRaw(Encode(tag, content));
    }

    private static byte[] Encode(byte tag, byte[] content)
    {
        List<byte> result = new List<byte>(content.Length + 6) { tag };
        // Short form for fewer than 128 bytes; otherwise the first length byte is 0x80 plus the
        // count of big-endian length bytes. Example: 300 content bytes give 82 01 2C.
        if (content.Length < 0x80)
        {
            result.Add((byte) content.Length);
        }
        else
        {
            List<byte> length = new List<byte>();
            for (int n = content.Length; n > 0; n >>= 8)
                length.Insert(0, (byte) n);
            result.Add((byte) (0x80 | length.Count));
            result.AddRange(length);
        }
        result.AddRange(content);
        return result.ToArray();
    }

    private int ReadLength()
    {
        int first = _stream.ReadByte();
        if (first < 0x80)
            return first;
        int length = 0;
        // In the long form, the low seven bits of the first byte give how many length bytes
        // follow.
        for (int i = 0; i < (first & 0x7F); i++)
        {
            int b = _stream.ReadByte();
            if (b < 0)
                return -1;
            length = (length << 8) | b;
        }
        return length;
    }

    private static byte[] EncodeOid(string oid)
    {
        string[] parts = oid.Split('.');
        List<byte> result = new List<byte>();
        ulong[] arcs = Array.ConvertAll(parts, ulong.Parse);
        // The first two arcs share one value, arc1*40+arc2, so "1.2.840" starts with 42 (0x2A).
        AddArc(result, arcs[0] * 40 + (arcs.Length > 1 ? arcs[1] : 0));
        for (int i = 2; i < arcs.Length; i++)
            AddArc(result, arcs[i]);
        return result.ToArray();
    }

    private static void AddArc(List<byte> result, ulong arc)
    {
        int index = result.Count;
        // Base-128 with the most significant group first: each higher group is inserted in front
        // of those already written and carries the 0x80 continuation bit. Example: 840 becomes 86
        // 48.
        result.Add((byte) (arc & 0x7F));
        for (arc >>= 7; arc > 0; arc >>= 7)
            result.Insert(index, (byte) (0x80 | (arc & 0x7F)));
    }

    private static string DecodeOid(byte[] content)
    {
        StringBuilder builder = new StringBuilder();
        ulong arc = 0;
        bool first = true;
        foreach (byte b in content)
        {
            // A byte with the 0x80 bit set continues the current arc; the first byte without it
            // ends the arc.
            arc = (arc << 7) | (ulong) (b & 0x7F);
            if ((b & 0x80) != 0)
                continue;
            if (first)
            {
                // Values of 80 and above belong to top arc 2, so 120 decodes as 2.40 and 42
                // decodes as 1.2.
                ulong top = Math.Min(arc / 40, 2);
                builder.Append(top).Append('.').Append(arc - top * 40);
                first = false;
            }
            else
            {
                builder.Append('.').Append(arc);
            }
            arc = 0;
        }
        return builder.ToString();
    }
}
