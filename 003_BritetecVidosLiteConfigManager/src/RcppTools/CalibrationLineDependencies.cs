/*
 * Reports per-line calibration state from a byte array where entry i describes line i+1. A 0 means
 * not available, the line's own number means calibrated on its own, and any other value names the
 * line it depends on. Before Set the array is {1, 0}.
 */
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class CalibrationLineDependencies : IReflectionAware
    {
        private byte[] m_arr = new byte[] { 1, 0 };

        /// <summary>
        /// Example: {1, 3, 0} yields "1, 2-&gt;3". A comma goes only before a non-zero entry that
        /// follows text already written.
        /// </summary>
        public string CalibrationDependencies
        {
            get
            {
                if (m_arr == null)
                    return "";

                StringBuilder sb = new StringBuilder();
                int line = 1;
                foreach (var l in m_arr)
                {
                    if (l != 0 && sb.Length > 0)
                        sb.Append(", ");

                    if (l == 0)
                    {
                        // not available
                    }
                    else if (l == line)
                    {
                        sb.Append(line);
                    }
                    else
                    {
                        sb.Append(line).Append("->").Append(l);
                    }
                    line++;
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// line is 1-based, and a line past the array's end reports false.
        /// </summary>
        public bool CalibrationDependent(int line)
        {
            return m_arr != null &&
              m_arr.Length >= line &&
              m_arr[line - 1] > 0 &&
              m_arr[line - 1] != line;
        }
        public bool CalibrationAvailable(int line)
        {
            return m_arr != null &&
              m_arr.Length >= line &&
              m_arr[line - 1] > 0;
        }


        public void Set(byte[] arr)
        {
            m_arr = arr;            
        }

    }
}
