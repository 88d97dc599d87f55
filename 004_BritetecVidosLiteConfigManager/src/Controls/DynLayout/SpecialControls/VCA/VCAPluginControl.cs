/*
 * The VCA plug-in view: the live video of a camera with the plug-in's property panel beside it.
 * EditMode and TabPage tell listeners (VCAConfigurationPluginWrapper) when editing starts or stops
 * and which tab is shown; the panel is created on request and the view sizes itself to video and
 * panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class VCAPluginControl : UserControl
    {
        public const int PluginDefaultPropertyPanelWidth = 300;
        public const int PluginDefaultPropertyPanelHeight = 400;

        public ILiveVideo m_liveVideo;
        public IDynControl m_parent;

        private PropertyPanel m_propertyPanel;
        private bool m_editMode;
        private int m_tabPage;

        public event Action<bool> editModeChanged;
        public event Action<int> tabPageSet;

        public VCAPluginControl(IDynControl parent, ILiveVideo liveVideo, int stream)
        {
            m_parent = parent;
            m_liveVideo = liveVideo;
            Stream = stream;
            if (liveVideo != null && liveVideo.Control != null)
            {
                liveVideo.Control.Location = Point.Empty;
                Controls.Add(liveVideo.Control);
            }
        }

        /// <summary>The camera stream the live video connects to.</summary>
        public int Stream { get; }

        public PropertyPanel PropertyPanel => m_propertyPanel;

        public bool EditMode
        {
            get { return m_editMode; }
            set
            {
                m_editMode = value;
                editModeChanged?.Invoke(value);
            }
        }

        /// <summary>The plug-in tab shown (0: none).</summary>
        public int TabPage
        {
            get { return m_tabPage; }
            set
            {
                m_tabPage = value;
                tabPageSet?.Invoke(value);
            }
        }

        /// <summary>Creates the property panel right of the live video (once).</summary>
        public void CreateVCAConfiguration()
        {
            if (m_propertyPanel != null && !m_propertyPanel.IsDisposed)
                return;
            Control video = m_liveVideo?.Control;
            m_propertyPanel = new PropertyPanel
            {
                Location = new Point(video != null ? video.Right : 0, 0),
                Size = new Size(PluginDefaultPropertyPanelWidth, video != null ? video.Height : PluginDefaultPropertyPanelHeight),
                Visible = false
            };
            Controls.Add(m_propertyPanel);
            m_propertyPanel.CreateControl();
        }

        /// <summary>Drops a disposed panel and creates a new one.</summary>
        public PropertyPanel RecreatePropertyPanel()
        {
            if (m_propertyPanel != null)
            {
                Controls.Remove(m_propertyPanel);
                if (!m_propertyPanel.IsDisposed)
                    m_propertyPanel.Dispose();
                m_propertyPanel = null;
            }
            CreateVCAConfiguration();
            return m_propertyPanel;
        }

        /// <summary>Gives the panel the size; true when it changed.</summary>
        public bool UpdatePropertyPanelSize(PropertyPanel panel, Size size)
        {
            if (panel == null || panel.IsDisposed || panel.Size == size)
                return false;
            panel.Size = size;
            return true;
        }

        /// <summary>Fits the view around the live video and the visible panel.</summary>
        public void UpdateSize()
        {
            Control video = m_liveVideo?.Control;
            int width = video != null ? video.Width : 0;
            int height = video != null ? video.Height : 0;
            if (m_propertyPanel != null && !m_propertyPanel.IsDisposed && m_propertyPanel.Visible)
            {
                m_propertyPanel.Left = width;
                width += m_propertyPanel.Width;
                height = Math.Max(height, m_propertyPanel.Height);
            }
            Size = new Size(width, height);
        }
    }
}
