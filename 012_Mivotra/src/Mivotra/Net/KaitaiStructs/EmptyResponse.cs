using Kaitai;

namespace Mivotra.Net.KaitaiStructs
{
    /// <summary>
    /// Reply of a command that carries no payload (write commands); reads nothing.
    /// </summary>
    public class EmptyResponse : KaitaiStruct
    {
        public EmptyResponse(KaitaiStream p__io, KaitaiStruct p__parent = null) : base(p__io)
        {
            m_parent = p__parent;
        }

        private KaitaiStruct m_parent;
        public KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
