/*
 * Desktop variant of the info-message element, wrapping a Windows Forms info-message control.
 */

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class FormsInfoMessage : InfoMessageBase<FormsInfoMessageControl>
    {
        public FormsInfoMessage()
        {
            m_control = new FormsInfoMessageControl(this);
        }
    }
}
