/*
 * The grid view of many
 * devices. It turns the resource tree (IFormsResourceView.Tree) into a table through its
 * GridViewTree: the page chosen in the page list (a device page or a custom view) gives the columns,
 * each device line loads its own copy of the device layout. Above the table stand the page list,
 * the index tabs (camera/line number of pages with an index tab) and the CSV import status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    public class GridView : UserControl
    {
        /// <summary>Layout attributes that set a column's group header and aux header.</summary>
        internal const string ParentLabel = "parentlabel";
        internal const string ParentLabel2 = "parentlabel2";

        internal FlatTabControl.FlatTabControl m_indexTab;
        internal int m_selectedIndex;
        internal GridViewTree m_treeView;

        private readonly ComboBox m_pages;
        private readonly Label m_status;
        private readonly ProgressBar m_progress;
        private readonly List<ConfigXmlPage> m_pageList = new List<ConfigXmlPage>();
        private int m_customIndex = -1;
        private string m_customLabel;
        private bool m_updating;

        public IFormsResourceView ResourceView { get; }

        internal static ConfigXmlCollection ConfigXmlCollection => ConfigXmlCollectionFactory.ConfigXmlCollection;

        private static string tr(string text)
        {
            return Translator.Translate("GridView", text);
        }

        public GridView(IFormsResourceView resourceView)
        {
            ResourceView = resourceView;
            m_pages = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            m_indexTab = new FlatTabControl.FlatTabControl { Dock = DockStyle.Top, Height = 24 };
            m_status = new Label { Dock = DockStyle.Top, Visible = false };
            m_progress = new ProgressBar { Dock = DockStyle.Top, Height = 8, Visible = false };
            Controls.Add(m_progress);
            Controls.Add(m_status);
            Controls.Add(m_indexTab);
            Controls.Add(m_pages);
            Height = m_pages.Height + m_indexTab.Height;

            m_treeView = new GridViewTree(this, resourceView);
            m_pages.SelectedIndexChanged += (s, e) =>
            {
                if (!m_updating)
                {
                    ShowPage(m_pages.SelectedIndex);
                }
            };
            CustomView.customViewsChanged += OnCustomViewsChanged;
            ConfigXmlCollectionFactory.Instance.Load(CollectionType.Devices, false, config => FillPages());
        }

        /// <summary>The index of the selected index tab ("1", "2"...), null when the page has none.</summary>
        internal string IdIndex
        {
            get
            {
                if (m_indexTab.TabCount == 0 || m_selectedIndex < 0 || m_selectedIndex >= m_indexTab.TabCount)
                {
                    return null;
                }
                return m_indexTab.TabPages[m_selectedIndex].Name;
            }
        }

        internal bool IsCutomView => m_customLabel != null;

        /// <summary>True when no page is shown or the shown page has no column.</summary>
        internal bool IsConfigEmpty => m_treeView.CurrentPage == null || !m_treeView.CurrentPage.ConfigXmlGroups.Any(g => g.ConfigXmlChildNodes.Count > 0);

        internal bool TryGetCustomViewInfo(out int index, out string label)
        {
            index = m_customIndex;
            label = m_customLabel;
            return label != null;
        }

        /// <summary>A copy of the device layout for a line of target; pos is its page count.</summary>
        internal static ConfigXml CreateConfigXmlCollection(IIoTarget target, out int pos)
        {
            ConfigXml source = ConfigXmlCollection?.ConfigXml;
            ConfigXml config = source == null ? new ConfigXml() : new ConfigXml(source, true);
            pos = config.ConfigXmlPages.Count;
            return config;
        }

        internal static ConfigXmlGroup CreateDefaultGroup(ConfigXmlPage page)
        {
            var group = new ConfigXmlGroup { ID = "group", CID = "group", AbsoluteCID = page.AbsoluteCID + "/group", Label = page.Name, Page = page };
            page.ConfigXmlGroups.Add(group);
            return group;
        }

        /// <summary>Puts a copy of the layout node absoluteCID (or a bare element of that CID) into group.</summary>
        internal static ConfigXmlNode CreateElement(ConfigXmlPage page, ConfigXmlGroup group, string absoluteCID, string label)
        {
            ConfigXmlNode source = page.Parent?.GetElement(absoluteCID).FirstOrDefault(n => n.Page?.PageGroup != CustomView.CustomName);
            ConfigXmlNode node;
            if (source is ConfigXmlGroup sourceGroup)
            {
                node = new ConfigXmlGroup(sourceGroup, true);
            }
            else if (source is ConfigXmlElement sourceElement)
            {
                node = new ConfigXmlElement(sourceElement, true);
            }
            else
            {
                node = new ConfigXmlElement { AbsoluteCID = absoluteCID, CID = absoluteCID.Split('/').Last(), ID = absoluteCID.Split('/').Last(), Label = label };
            }
            node.Parent = group;
            node.Page = page;
            group.ConfigXmlChildNodes.Add(node);
            return node;
        }

        /// <summary>The layout every target's line is built from, with the custom views as pages.</summary>
        internal ConfigXml GetConfigXmlSuperSet(IIoTarget targets)
        {
            ConfigXml config = CreateConfigXmlCollection(targets, out int pos);
            int index = 0;
            foreach (string name in CustomView.CustomPagesNames)
            {
                ConfigXmlPage page = CustomView.CreatePage(index++, name, config);
                if (page != null)
                {
                    config.ConfigXmlPages.Add(page);
                }
            }
            return config;
        }

        private void FillPages()
        {
            UI(() =>
            {
                m_pageList.Clear();
                m_pageList.AddRange(GetConfigXmlSuperSet(null).ConfigXmlPages);
                m_pages.Items.Clear();
                m_pages.Items.AddRange(m_pageList.Select(p => (object)(p.PageGroup == CustomView.CustomName ? tr("Custom view") + ": " + p.Name : p.Name)).ToArray());
            });
        }

        private void OnCustomViewsChanged(IEnumerable<string> names)
        {
            FillPages();
        }

        private void ShowPage(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= m_pageList.Count)
            {
                return;
            }
            ConfigXmlPage page = m_pageList[pageIndex];
            m_customLabel = null;
            m_customIndex = -1;
            if (page.PageGroup == CustomView.CustomName)
            {
                m_customLabel = page.Name;
                m_customIndex = CustomView.CustomPagesNames.ToList().IndexOf(page.Name);
            }
            m_treeView.Create(page);
            UpdateIndexTab();
            UpdateHeader();
        }

        /// <summary>Shows page (from config) for nodes, with the index tab index selected (CSV import).</summary>
        internal void SetExternalConfig(IIoTarget targets, ConfigXml config, ConfigXmlPage page, string index, List<DBTreeListViewNode> nodes)
        {
            UI(() =>
            {
                m_customLabel = page.PageGroup == CustomView.CustomName ? page.Name : null;
                m_customIndex = -1;
                m_treeView.Create(page, nodes);
                UpdateIndexTab();
                if (index != null && m_indexTab.TabPages.ContainsKey(index))
                {
                    m_indexTab.SelectedTab = m_indexTab.TabPages[index];
                }
                UpdateHeader();
            });
        }

        /// <summary>Adds the column (or group) itemCID to the custom view index/label.</summary>
        internal void OnAddToCustomView(int index, string label, string itemCID, string headerText, int width, bool group, string groupHeader, string auxHeader)
        {
            if (string.IsNullOrEmpty(itemCID))
            {
                return;
            }
            CustomView.Add(index, label, new CustomView.Item { CID = itemCID, Label = headerText, Width = width, Group = group, GroupHeader = groupHeader, AuxHeader = auxHeader });
        }

        internal bool RemoveFromView(int index, string label, string itemCID)
        {
            return CustomView.Remove(index, label, itemCID);
        }

        /// <summary>The width stored in the shown custom view for the column absoluteCID; 0 when none.</summary>
        internal int GetCustomWidth(string absoluteCID)
        {
            return IsCutomView ? CustomView.GetWidth(m_customIndex, m_customLabel, absoluteCID) : 0;
        }

        /// <summary>Fills the index tabs with the index values of the loaded lines' index tabs.</summary>
        internal void UpdateIndexTab()
        {
            var items = new List<ValueMapItem>();
            foreach (Line line in m_treeView.Lines)
            {
                ValueMap map = line.m_indexTab?.ValueMap;
                if (map != null)
                {
                    items.AddRange(map.Where(i => !items.Any(x => x.Value == i.Value)));
                }
            }
            UI(() =>
            {
                string selected = IdIndex;
                if (m_indexTab.TabPages.Cast<TabPage>().Select(p => p.Name).SequenceEqual(items.Select(i => i.Value)))
                {
                    return;
                }
                m_indexTab.TabPages.Clear();
                foreach (ValueMapItem item in items)
                {
                    m_indexTab.TabPages.Add(item.Value, item.DisplayString);
                }
                if (selected != null && m_indexTab.TabPages.ContainsKey(selected))
                {
                    m_indexTab.SelectedTab = m_indexTab.TabPages[selected];
                }
                m_selectedIndex = m_indexTab.SelectedIndex;
                m_indexTab.Visible = m_indexTab.TabCount > 0;
            });
        }

        /// <summary>Shows the name of the shown page in the page list.</summary>
        internal void UpdateHeader()
        {
            UI(() =>
            {
                ConfigXmlPage page = m_treeView.CurrentPage;
                int index = page == null ? -1 : m_pageList.FindIndex(p => p.AbsoluteCID == page.AbsoluteCID);
                if (index != m_pages.SelectedIndex && index < m_pages.Items.Count)
                {
                    m_updating = true;
                    m_pages.SelectedIndex = index;
                    m_updating = false;
                }
            });
        }

        /// <summary>Shows the CSV import progress; hidden again when value reaches max.</summary>
        internal void UpdateImportStatus(string text, int value, int max)
        {
            UI(() =>
            {
                bool busy = max > 0 && value < max;
                m_status.Text = text;
                m_status.Visible = busy;
                m_progress.Maximum = Math.Max(max, 1);
                m_progress.Value = Math.Max(0, Math.Min(value, m_progress.Maximum));
                m_progress.Visible = busy;
            });
        }

        private void UI(Action action)
        {
            if (IsDisposed)
            {
                return;
            }
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CustomView.customViewsChanged -= OnCustomViewsChanged;
                m_treeView.Shutdown();
            }
            base.Dispose(disposing);
        }
    }
}
