/*
 * The VCA capability list (tag 31): each byte holds a capability id in its upper seven bits and
 * the enabled flag in bit 0, as the layout tools read it.
 */
namespace Britetec.VidosLite.ConfigManager
{
    public class VcaDeviceCapabilities
    {
        public const uint TagId = 31;

        public enum Capability : byte
        {
            PPEAvailable = 34,
            ObjSearchAvailable = 35
        }

        private readonly byte[] m_list;

        public VcaDeviceCapabilities(byte[] list)
        {
            m_list = list ?? new byte[0];
        }

        /// <summary>True when the list holds the capability with its enabled flag set.</summary>
        public bool GetCapability(Capability capability)
        {
            foreach (byte b in m_list)
            {
                if ((b >> 1) == (byte)capability)
                    return (b & 1) != 0;
            }
            return false;
        }
    }
}
