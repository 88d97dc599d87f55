/*
 * The account with which a device
 * binds to its linked device (written by CmLinkedDevice). Layout as ConfLinkedDeviceDiscover's
 * tagged fields: 1 user name, 2 password (UTF-8).
 */
using System.Collections.Generic;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfLinkedDeviceBind
    {
        private readonly string m_userName;
        private readonly string m_password;

        public ConfLinkedDeviceBind(string userName, string password)
        {
            m_userName = userName ?? string.Empty;
            m_password = password ?? string.Empty;
        }

        public byte[] ToByteArray()
        {
            List<byte> bytes = new List<byte>();
            Add(bytes, 1, m_userName);
            Add(bytes, 2, m_password);
            return bytes.ToArray();
        }

        private static void Add(List<byte> bytes, ushort tag, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            bytes.Add((byte)(tag >> 8));
            bytes.Add((byte)tag);
            bytes.Add((byte)(b.Length >> 8));
            bytes.Add((byte)b.Length);
            bytes.AddRange(b);
        }
    }
}
