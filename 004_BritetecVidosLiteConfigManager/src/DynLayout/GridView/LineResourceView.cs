/*
 * The resource view of one grid view line: a fixed target (the line's device) in a given
 * configuration database, with the resource type of the grid view it belongs to. The line's
 * pages and permission checks read their devices and database from it; its configuration view is
 * the resource's, so a changed value enables the main window's Save.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    public class LineResourceView : ResourceView
    {
        private readonly CM_Resource m_resource;
        private readonly ISystemConfig m_systemConfig;

        public LineResourceView(CM_Resource resource, ISystemConfig systemConfig, IIoTarget target)
        {
            m_resource = resource;
            m_systemConfig = systemConfig;
            m_currentDatabaseID = systemConfig?.ID ?? string.Empty;
            m_targets = target;
            Devices = target.Devices;
            m_configView = GlobalState.Instance.MainViewConfig?.GetConfigView(resource);
        }

        public Line Line { get; set; }

        public override CM_Resource Resource => m_resource;

        public override ISystemConfig CurrentISystemConfig => m_systemConfig;
    }
}
