/*
 * Parsed as soon as it is constructed: the constructor takes one byte from the Kaitai stream, and
 * Value keeps it.
 */
using Kaitai;

namespace Mivotra.Net.KaitaiStructs.Primitives
{
    /// <summary>
    /// RCP+ T_OCTET: one unsigned byte.
    /// </summary>
    public class TOctet : KaitaiStruct
    {
        public TOctet(KaitaiStream p__io, KaitaiStruct p__parent = null) : base(p__io)
        {
            m_parent = p__parent;
            _read();
        }

        public void _read()
        {
            // Moves the stream on by exactly one byte; the value lies from 0 to 255.
            _value = m_io.ReadU1();
        }

        private byte _value;
        private KaitaiStruct m_parent;
        public byte Value { get { return _value; } }
        public KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
