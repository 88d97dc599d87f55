/*
 * Web variant of the info-message element. Its constructor gives the shared base a web
 * info-message control bound to this element.
 */
using Mivotra.ConfigurationManager.WebAppsHost.Generated;
using Mivotra.ConfigurationManager.WebAppsHost.Generated.Layout;
using Britetec.VidosLite.ConfigManager.DynLayout.Form;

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
