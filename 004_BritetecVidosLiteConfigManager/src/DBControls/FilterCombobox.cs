/*
 * The text box of the filter control.
 * Its list holds the filter texts kept under FilterItemPath in AppConfig.xml (one value, one text a
 * line); with bookmarks enabled, Enter keeps the current text at the top of the list (changed is
 * raised), and SaveFilteritems writes the list back. SetDisplayStatus colours the box and shows the
 * message as its tool tip.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class FilterCombobox : ComboBox
    {
        private const string ItemsNode = "/FilterItems";
        private string m_filterItemPath;
        private readonly ToolTip m_toolTip = new ToolTip();

        public event Action changed;

        public bool BookmarksEnabled { get; set; }

        /// <summary>Caret position when the box last lost the focus (-1 before).</summary>
        public int LastSelectionStart { get; private set; } = -1;

        /// <summary>AppConfig path of the kept filter texts; setting it loads them.</summary>
        public string FilterItemPath
        {
            get { return m_filterItemPath; }
            set
            {
                m_filterItemPath = value;
                Items.Clear();
                if (string.IsNullOrEmpty(value))
                    return;
                string stored = Config.GetValue(Config.ConfigFile.AppConfig, value + ItemsNode, string.Empty);
                foreach (string item in stored.Split('\n').Where(s => s.Length > 0))
                    Items.Add(item);
            }
        }

        public void SaveFilteritems()
        {
            if (string.IsNullOrEmpty(m_filterItemPath))
                return;
            Config.SetValue(Config.ConfigFile.AppConfig, m_filterItemPath + ItemsNode, string.Join("\n", Items.Cast<object>()));
        }

        /// <summary>Sets the text and puts the caret at position.</summary>
        public void SetText(string text, int position)
        {
            Text = text;
            SelectionStart = Math.Max(0, Math.Min(position, Text.Length));
            SelectionLength = 0;
        }

        public void SetDisplayStatus(ControlStatus status, string message)
        {
            if (status.HasFlag(ControlStatus.Error))
                BackColor = Color.MistyRose;
            else if (status.HasFlag(ControlStatus.Warning))
                BackColor = Color.LightYellow;
            else
                BackColor = SystemColors.Window;
            m_toolTip.SetToolTip(this, message ?? string.Empty);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            string text = Text.Trim();
            if (e.KeyCode != Keys.Enter || !BookmarksEnabled || text.Length == 0 || text.Contains('\n'))
                return;
            if (Items.Count > 0 && (string)Items[0] == text)
                return;
            Items.Remove(text);
            Items.Insert(0, text);
            changed?.Invoke();
        }

        protected override void OnLeave(EventArgs e)
        {
            LastSelectionStart = SelectionStart;
            base.OnLeave(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
