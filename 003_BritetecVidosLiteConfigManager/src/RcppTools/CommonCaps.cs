/*
 * Holds three small capability wrappers, each storing the byte array given to Set and decoding it
 * on every read. One counts fixed 8-byte entries, one reads a maximum decode resolution as two
 * 32-bit integers, and one checks a list of analytics pack identifiers. Missing data reads as zero
 * or false.
 */
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class DptzStaticCaps : IReflectionAware
    {
        private byte[] m_arr;

        public int Count
        {
            get
            {
                if(m_arr==null|| m_arr.Length==0)
                {
                    return 0;
                }
                // Any remainder under 8 bytes is dropped, so 20 bytes give a count of 2.
                return m_arr.Length/8;// size of height/width;
            }
        }

        public void Set(byte[] arr)
        {
            m_arr = arr;
        }
    }

    public class MaxDecResolution : IReflectionAware
    {
        private byte[] m_arr;

        /// <summary>
        /// Read from the 32-bit value at offset 0; Height reads the one at offset 4.
        /// </summary>
        public int Width
        {
            get
            {
                if (m_arr == null || m_arr.Length==0)
                {
                    return 0;
                }
                return ConvertArray.ToInt32(m_arr, 0);
            }
        }

        public int Height
        {
            get
            {
                if (m_arr == null || m_arr.Length == 0)
                {
                    return 0;
                }
                return ConvertArray.ToInt32(m_arr, 4);
            }
        }

        public void Set(byte[] arr)
        {
            m_arr = arr;
        }
    }


    public class IVAPackList:IReflectionAware
    {
        private byte[] m_arr = null;

        /// <summary>
        /// Each pack flag is true when its identifier byte occurs anywhere in the array, whatever
        /// its position or repeats. The identifier 0x09 has no property here.
        /// </summary>
        public bool BuildingsPackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x01); } }
        public bool PerimeterPackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x02); } }
        public bool TrafficDetectorPackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x03); } }
        public bool IntelligentTrackingPackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x04); } }
        public bool VisualGunDetectionPackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x05); } }
        public bool LPRPackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x06); } }
        public bool PPEPackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x07); } }
        public bool AppearancePackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x08); } }
        public bool LitePackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x0A); } }
        public bool TunnelPackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x0B); } }
        public bool ContextEdgePackAvailable { get { return m_arr != null && m_arr.Contains((byte)0x0C); } }

        /// <summary>
        /// Counts every byte, so repeated or unmapped identifiers are included: {0x01, 0x01, 0x09}
        /// gives 3.
        /// </summary>
        public int NumPacksAvailable { get { if (m_arr == null) return 0; else return m_arr.Length; } }

        /// <summary>
        /// True once Set has received a non-null array. An empty array counts as valid with no
        /// packs.
        /// </summary>
        public bool Valid()
        {
            return m_arr != null;
        }
        public void Set(byte[] arr)
        {
            m_arr = arr;            
        }
    }
}
