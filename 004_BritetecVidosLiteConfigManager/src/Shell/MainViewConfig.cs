/*
 * The right-hand part of
 * the main window. It holds the configuration pages of each resource view (FormsDeviceConfigView
 * adds its panel here in its constructor) and shows the pages of the active resource only. As a
 * Control it is also the ISynchronizeInvoke the web host marshals its calls to.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources;

namespace Britetec.VidosLite.ConfigManager
{
    public class MainViewConfig : Panel, IMainViewConfig
    {
        private readonly Dictionary<CM_Resource, IFormsConfigView> m_views = new Dictionary<CM_Resource, IFormsConfigView>();
        private CM_Resource? m_selected;

        public IConfigView SelectedConfigView
        {
            get { return m_selected.HasValue ? GetConfigView(m_selected.Value) : null; }
        }

        public void AddConfigControl(IFormsConfigView configControl, CM_Resource resource)
        {
            m_views[resource] = configControl;
            if (configControl.FormsControl != null)
            {
                configControl.FormsControl.Dock = DockStyle.Fill;
                configControl.FormsControl.Visible = m_selected == resource;
                Controls.Add(configControl.FormsControl);
            }
        }

        public IConfigView GetConfigView(CM_Resource resource)
        {
            IFormsConfigView view;
            return m_views.TryGetValue(resource, out view) ? view : null;
        }

        /// <summary>Shows the pages of one resource and hides the others.</summary>
        public void ShowConfigView(CM_Resource resource)
        {
            m_selected = resource;
            foreach (KeyValuePair<CM_Resource, IFormsConfigView> kvp in m_views)
            {
                kvp.Value.ActiveView = kvp.Key == resource;
                if (kvp.Value.FormsControl != null)
                {
                    kvp.Value.FormsControl.Visible = kvp.Key == resource;
                }
            }
        }
    }
}
