using Kaitai;

namespace Mivotra.Net.KaitaiStructs.Primitives
{
    /// <summary>
    /// RCP+ P_STRING in ASCII: the payload up to its terminating zero byte (or its end).
    /// </summary>
    public class PStringASCII : KaitaiStruct
    {
        public PStringASCII(KaitaiStream p__io, KaitaiStruct p__parent = null) : base(p__io)
        {
            m_parent = p__parent;
            _read();
        }

        public void _read()
        {
            _value = System.Text.Encoding.ASCII.GetString(m_io.ReadBytesTerm(0, false, true, false));
        }

        private string _value;
        private KaitaiStruct m_parent;
        public string Value { get { return _value; } }
        public KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
