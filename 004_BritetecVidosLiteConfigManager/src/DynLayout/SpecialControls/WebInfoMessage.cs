/*
 * Web variant of the info-message element. Its constructor gives the shared base a web
 * info-message control bound to this element.
 */

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class WebInfoMessage : InfoMessageBase<WebInfoMessageControl>
    {
        public WebInfoMessage()
        {
            m_control = new WebInfoMessageControl(this);
        }
    }
}
