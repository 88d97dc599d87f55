/*
 * Registers a forms config view for each CM_Resource, and looks views up by resource or takes the
 * selected one.
 */
using Britetec.VidosLite.ConfigManager.Resources;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface IMainViewConfig
    {
        IConfigView SelectedConfigView { get; }
        void AddConfigControl(IFormsConfigView configControl, CM_Resource resource);
        IConfigView GetConfigView(CM_Resource resource);
     }
}
