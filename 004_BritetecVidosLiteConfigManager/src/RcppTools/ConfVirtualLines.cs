using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// The device's virtual video
    /// lines (lines without a physical input, e.g. loop-through lines for recording), as RcppDevice
    /// reads them from LOCAL_VIRTUAL_LINES: a list of big-endian u16 line numbers.
    /// </summary>
    public class ConfVirtualLines
    {
        private readonly HashSet<int> m_lines = new HashSet<int>();

        public void Set(byte[] arr)
        {
            m_lines.Clear();
            if (arr == null)
            {
                return;
            }
            for (int i = 0; i + 1 < arr.Length; i += 2)
            {
                m_lines.Add(ConvertArray.ToUInt16(arr, i));
            }
        }

        public int LinesCount => m_lines.Count;

        public bool IsVirtualLine(int line)
        {
            return m_lines.Contains(line);
        }
    }
}
