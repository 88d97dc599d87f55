/*
 * Wraps a 32-bit audio capability mask and exposes one flag per low bit, from 0x0001 to 0x0020.
 * The mask is set through the constructor or SetOptions, and each property tests its bit on every
 * read.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class AudioOptions : IReflectionAware
    {
        private UInt32 m_audioOptions;

        /// <summary>
        /// Example: a mask of 0x0005 reports LineIn and Microphone.
        /// </summary>
        public bool LineIn { get { return (m_audioOptions & (0x0001)) > 0; } }
        public bool LineOut { get { return (m_audioOptions & (0x0002)) > 0; } }
        public bool Microphone { get { return (m_audioOptions & (0x0004)) > 0; } }
        public bool Loudspeaker { get { return (m_audioOptions & (0x0008)) > 0; } }
        public bool MicrophoneInternal { get { return (m_audioOptions & (0x0010)) > 0; } }
        public bool MicrophoneExternal { get { return (m_audioOptions & (0x0020)) > 0; } }

        public AudioOptions() { }
        public AudioOptions(UInt32 options)
        {
            SetOptions(options);
        }

        public void SetOptions(UInt32 options)
        {
            m_audioOptions = options;
        }
    }
}
