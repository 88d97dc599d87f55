/*
 * Decodes a recorder capability block: a 32-bit format version at offset 0, 16-bit minor format
 * and recorder versions at offsets 4 and 6, and a 32-bit mode mask at offset 8.
 * SupportedRecorderMode tests that mask. A null array gives zero versions and no modes.
 */
using System;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class Recorder : IReflectionAware
    {
        private byte[] m_arr;

        public UInt32 RecordFormatVersion
        {
            get
            {
                if (m_arr == null)
                {
                    return 0;
                }
                return ConvertArray.ToUInt32(m_arr, 0);
            }
        }
        public UInt32 RecordFormatVersionMinor
        {
            get
            {
                if (m_arr == null)
                {
                    return 0;
                }
                return ConvertArray.ToUInt16(m_arr, 4);
            }
        }
        public UInt32 RecorderVersion
        {
            get
            {
                if (m_arr == null)
                {
                    return 0;
                }
                return ConvertArray.ToUInt16(m_arr, 6);
            }
        }

        public bool StandardRecording { get { return SupportedRecorderMode(RecorderModeEn.StandardRecording); } }
        public bool DualRecording { get { return SupportedRecorderMode(RecorderModeEn.DualRecording); } }
        public bool BufferedRecording { get { return SupportedRecorderMode(RecorderModeEn.BufferedRecording); } }

        public void Set(byte[] arr)
        {
            m_arr = arr;
        }

        /// <summary>
        /// Masks the value at offset 8 with the mode's bit, so a mask of 5 reports standard and
        /// buffered recording but not dual.
        /// </summary>
        public bool SupportedRecorderMode(RecorderModeEn mode)
        {
            if (m_arr == null)
            {
                return false;
            }
            int arrayVal = ConvertArray.ToInt32(m_arr, 8);
            return (arrayVal & (int)mode) > 0;
        }

        /// <summary>
        /// Each value is a single bit, so each mode can be tested independently in the mask.
        /// </summary>
        public enum RecorderModeEn { StandardRecording = 0x1, DualRecording = 0x2, BufferedRecording = 0x4 }
    }
}
