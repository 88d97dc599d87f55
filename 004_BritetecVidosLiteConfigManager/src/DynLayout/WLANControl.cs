/*
 * The WLAN group's panel.
 * The group's own child controls load and save their values; this panel shows the values handed
 * to the group by id and the name of the page control that holds the SSID ("ssidctrl").
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WLANControl : Panel
    {
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();
        private readonly Label m_text = new Label { AutoSize = true };
        private readonly WLAN m_owner;

        public WLANControl(WLAN owner)
        {
            m_owner = owner;
            // the panel takes the size of its text: without values handed to the group it takes no room on the page
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        /// <summary>Name of the page control holding the SSID.</summary>
        public string ExternalControlSSID { get; set; }

        public void CreateControls()
        {
            Controls.Add(m_text);
        }

        /// <summary>The panel reads nothing of its own: the group is loaded at once (its children load themselves).</summary>
        public void LoadValues()
        {
            m_owner.SetState(ControlState.Loaded);
            m_owner.SendEventValueReceived();
        }

        public void SaveValues()
        {
        }

        public void SetValue(string id, object val, ValueOptions vo)
        {
            m_values[id] = val?.ToString() ?? "";
            m_text.Text = GuiValue;
        }

        public void RWError(string id, ValueOptions vo)
        {
            m_values[id] = vo?.ErrorMessage ?? "error";
            m_text.Text = GuiValue;
        }

        public void Reset()
        {
            m_values.Clear();
            m_text.Text = "";
        }

        public string GuiValue
        {
            get { return string.Join(", ", m_values.Select(v => v.Key + "=" + v.Value)); }
        }
    }
}
