/*
 * The page-group navigation of a
 * configuration view: one checkable button per page group. ButtonSelecting may cancel a click;
 * ButtonChecked tells the id of the group chosen.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public delegate void ButtonCheckedEvent(string id);

    public class DynToolStrip : ToolStrip
    {
        public event ButtonCheckedEvent ButtonChecked;
        public event CancelEventHandler ButtonSelecting;
        // the group checked when buttons were last cleared (a clear of no buttons keeps it): checked again when the new
        // buttons hold it
        private string m_clearedID;

        public DynToolStrip()
        {
            GripStyle = ToolStripGripStyle.Hidden;
        }

        public int ButtonsCount
        {
            get { return Items.OfType<ToolStripButton>().Count(b => b.Visible); }
        }

        public string SelectedID
        {
            get { return Items.OfType<ToolStripButton>().FirstOrDefault(b => b.Checked)?.Name; }
        }

        public void AddButtons(IEnumerable<string> ids)
        {
            foreach (var id in ids)
            {
                var b = new ToolStripButton(LogicDynTabPage.tr("PageGroups", id)) { Name = id, CheckOnClick = false };
                b.Click += OnButtonClick;
                Items.Add(b);
            }
            if (SelectedID == null) CheckButton(ids.Contains(m_clearedID) ? m_clearedID : ids.FirstOrDefault());
        }

        private void OnButtonClick(object sender, System.EventArgs e)
        {
            var b = (ToolStripButton)sender;
            if (b.Checked) return;
            var args = new CancelEventArgs();
            ButtonSelecting?.Invoke(b, args);
            if (args.Cancel) return;
            // the handler compares the group with SelectedID first, so the button is checked after it
            ButtonChecked?.Invoke(b.Name);
            CheckButton(b.Name);
        }

        public void CheckButton(string id)
        {
            foreach (var b in Items.OfType<ToolStripButton>()) b.Checked = b.Name == id;
        }

        public void SetVisibleButtons(IEnumerable<string> ids)
        {
            var set = new HashSet<string>(ids);
            foreach (var b in Items.OfType<ToolStripButton>()) b.Visible = set.Contains(b.Name);
        }

        public void Clear()
        {
            m_clearedID = SelectedID ?? m_clearedID;
            foreach (var b in Items.OfType<ToolStripButton>()) b.Click -= OnButtonClick;
            Items.Clear();
        }
    }
}
