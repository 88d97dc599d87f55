/*
 * Stand-in: 
 * the receiver of a device's live audio of one line. Audio streaming and playback are not rebuilt:
 * it keeps the device address and line it was given and plays nothing.
 */
using System;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GuiInterface
{
    public class AudioReceiver : IDisposable
    {
        private Url m_url;
        private ushort m_line;

        public void Connect(Url url, ushort line)
        {
            m_url = url;
            m_line = line;
            Connect();
        }

        /// <summary>Connects again to the last device and line (nothing to receive here).</summary>
        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
