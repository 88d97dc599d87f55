/*
 * Parsed as soon as it is constructed: the constructor reads four bytes from the Kaitai stream,
 * and Value keeps the number they form.
 */
using Kaitai;

namespace Mivotra.Net.KaitaiStructs.Primitives
{
    /// <summary>
    /// RCP+ T_DWORD: an unsigned 32-bit big-endian value.
    /// </summary>
    public class TDword : KaitaiStruct
    {
        public TDword(KaitaiStream p__io, KaitaiStruct p__parent = null) : base(p__io)
        {
            m_parent = p__parent;
            _read();
        }

        public void _read()
        {
            // The most significant byte comes first, so the bytes 00 00 01 2C give 300.
            _value = m_io.ReadU4be();
        }

        private uint _value;
        private KaitaiStruct m_parent;
        public uint Value { get { return _value; } }
        public KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
