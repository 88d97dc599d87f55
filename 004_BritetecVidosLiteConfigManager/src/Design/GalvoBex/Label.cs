/*
 * The program's label: a Windows
 * Forms label that shows a status (error/warning colour of the text).
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    public class Label : System.Windows.Forms.Label
    {
        private ControlStatus m_status = ControlStatus.Default;
        private Color m_foreColor;

        /// <summary>Set by the designer code; a label takes no input either way.</summary>
        public bool ReadOnly { get; set; }

        public ControlStatus Status
        {
            get { return m_status; }
            set
            {
                if (m_status == ControlStatus.Default || m_status == ControlStatus.None)
                {
                    m_foreColor = ForeColor;
                }
                m_status = value;
                ForeColor = (value & ControlStatus.Error) != 0 ? Color.Red
                    : (value & ControlStatus.Warning) != 0 ? Color.DarkOrange
                    : (m_foreColor.IsEmpty ? ForeColor : m_foreColor);
            }
        }
    }
}
