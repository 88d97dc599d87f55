/*
 * The device's configuration-sealing status value. Status 1 means a seal is
 * set; the timestamps count seconds since 2000-01-01. The layout (four 32-bit values: status,
 * seal-set time, system time, seal random) is this build's reading of those callers.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfConfigSealingStatus : IValueView
    {
        #region Fields

        uint m_status = 0;
        uint m_sealSetTimestamp = 0;
        uint m_systemTimestamp = 0;
        uint m_sealRandom = 0;

        #endregion

        #region Methods
        public string[,] VVItems
        {
            get
            {
                return new string[,]
                {
                    {"Status", "Status"},
                    {"Seal Set Timestamp", "SealSetTimestamp"},
                    {"System Timestamp", "SystemTimestamp"},
                    {"Seal Random", "SealRandom"},
                };
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfConfigSealingStatus ccss = new ConfConfigSealingStatus(value);
            return RcppValueView.Get(typeof(ConfConfigSealingStatus), ccss);
        }

        public uint Status
        {
            get { return m_status; }
        }

        public uint SealSetTimestamp
        {
            get { return m_sealSetTimestamp; }
        }

        public uint SystemTimestamp
        {
            get { return m_systemTimestamp; }
        }

        public uint SealRandom
        {
            get { return m_sealRandom; }
        }

        /// <param name="arr">ConfConfigSealingStatus as byte array</param>
        public ConfConfigSealingStatus(byte[] arr)
        {
            if (arr == null || arr.Length < 16)
                return;

            m_status = ConvertArray.ToUInt32(arr, 0);
            m_sealSetTimestamp = ConvertArray.ToUInt32(arr, 4);
            m_systemTimestamp = ConvertArray.ToUInt32(arr, 8);
            m_sealRandom = ConvertArray.ToUInt32(arr, 12);
        }
        #endregion
    }
}
