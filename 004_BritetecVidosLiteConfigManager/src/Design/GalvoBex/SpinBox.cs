/*
 * The program's number box: a
 * Windows Forms up-down box with the program's style and one state per spin button (up, down);
 * DynSizeTools.SetWidth adds the padding and the buttons to its width.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    public class SpinBox : NumericUpDown
    {
        private readonly IxdalinStyle m_style;

        /// <summary>State of the up and the down button.</summary>
        public readonly IxdalinStyle.ControlStateFlags[] m_buttonStates = new IxdalinStyle.ControlStateFlags[2];

        public IxdalinStyle Style => m_style;

        public SpinBox()
        {
            m_style = new IxdalinStyle(this, IxdalinStyle.Size.Tiny);
        }
    }
}
