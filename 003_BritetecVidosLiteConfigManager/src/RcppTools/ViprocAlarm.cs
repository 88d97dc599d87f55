using System;
using System.Collections;
using System.Xml.Serialization;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Collects the alarm bits of an RCPP tagged config
    /// </summary>
    public class ViprocAlarm
    {
        private BitArray m_payload;
        /// <summary>
        /// Alarms 1 payload
        /// </summary>
        public Byte[] Payload
        {
            get
            {
                if (m_payload.Length == 0)
                {
                    return null;
                }

                var bytes = new byte[m_payload.Length / 8];
                m_payload.CopyTo(bytes, 0);
                return bytes;
            }
        }

        /// <summary>
        /// Global change
        /// </summary>
        public bool GlobalChange
        {
            get { return this.m_payload.Get(6); }
            set { this.m_payload.Set(6, value); }
        }

        /// <summary>
        /// Signal too bright
        /// </summary>
        public bool SignalTooBright
        {
            get { return this.m_payload.Get(5); }
            set { this.m_payload.Set(5, value); }
        }

        /// <summary>
        /// Signal too dark
        /// </summary>
        public bool SignalTooDark
        {
            get { return this.m_payload.Get(4); }
            set { this.m_payload.Set(4, value); }
        }

        /// <summary>
        /// Signal too noisy
        /// </summary>
        public bool SignalTooNoisy
        {
            get { return this.m_payload.Get(3); }
            set { this.m_payload.Set(3, value); }
        }

        /// <summary>
        /// Reference image check
        /// </summary>
        public bool ReferenceImageCheck
        {
            get { return this.m_payload.Get(0); }
            set { this.m_payload.Set(0, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="payload">Alarm1 bits</param>
        public ViprocAlarm(Byte[] payload)
        {
            this.m_payload = new BitArray(payload);
        }

        /// <summary>
        /// Applies the default bit masks to the stored payload
        /// </summary>
        public void SetDefault()
        {
            BitArray mask_on = new BitArray(new byte[] { 0x82, 0x00, 0xff, 0xff });
            BitArray mask_off = new BitArray(new byte[] { 0xff, 0x00, 0xff, 0xff });

            //default values required to force ones
            this.m_payload.Or(mask_on);
            this.m_payload.And(mask_off);
        }
    }
}
