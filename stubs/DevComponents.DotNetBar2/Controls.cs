// Stand-in for DevComponents.DotNetBar.Controls.ProgressBarX (part of DevComponents.DotNetBar2.dll, not served by
// NuGet): a Windows Forms progress bar with the colour state the firmware upload dialogs set.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar.Controls
{
    public class ProgressBarX : ProgressBar
    {
        private eProgressBarItemColor m_colorTable = eProgressBarItemColor.Normal;

        /// <summary>Normal, paused or error state of the bar (shown by its colour).</summary>
        public eProgressBarItemColor ColorTable
        {
            get { return m_colorTable; }
            set
            {
                m_colorTable = value;
                ForeColor = value == eProgressBarItemColor.Error ? Color.Firebrick
                    : value == eProgressBarItemColor.Paused ? Color.Goldenrod : SystemColors.Highlight;
                Invalidate();
            }
        }
    }
}
