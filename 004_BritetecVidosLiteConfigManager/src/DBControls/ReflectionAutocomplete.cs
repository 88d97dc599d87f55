/*
 * Completion of property names in
 * the filter box. While a word is typed, a list below the box (shown in the parent control given
 * by SetParent) offers the filter properties (PropertySolver.ReflectionList) whose names start
 * with it; Enter, Tab or a click puts the chosen name in place of the word.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    /// <summary>
    /// Hooks the combo box's events in the constructor and unhooks them in Dispose. No list is
    /// shown until SetParent has given it a parent control.
    /// </summary>
    public class ReflectionAutocomplete : IDisposable
    {
        private const int MaxItems = 12;
        private readonly ComboBox m_comboBox;
        private readonly ListBox m_list = new ListBox { Visible = false, IntegralHeight = true };
        private Control m_parent;

        public ReflectionAutocomplete(ComboBox comboBox)
        {
            m_comboBox = comboBox;
            m_comboBox.TextUpdate += OnTextUpdate;
            m_comboBox.KeyDown += OnKeyDown;
            m_comboBox.Leave += OnLeave;
            m_list.Click += (s, e) => Complete();
        }

        public void SetParent(Control parent)
        {
            // Takes the list out of any former parent so that it has only one. Passing a null
            // parent turns the suggestions off, because OnTextUpdate checks m_parent.
            m_list.Parent?.Controls.Remove(m_list);
            m_parent = parent;
            m_parent?.Controls.Add(m_list);
        }

        /// <summary>
        /// The word is the run of letters, digits and underscores that ends at the caret. For "Name
        /// == ab" with the caret at the end, start goes back to 8 and "ab" is returned.
        /// </summary>
        private string CurrentWord(out int start)
        {
            string text = m_comboBox.Text;
            // Keeps the caret position within the text length.
            int end = Math.Min(m_comboBox.SelectionStart, text.Length);
            start = end;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
                start--;
            return text.Substring(start, end - start);
        }

        private void OnTextUpdate(object sender, EventArgs e)
        {
            string word = CurrentWord(out int start);
            // At least two characters are needed before names are offered.
            if (m_parent == null || word.Length < 2)
            {
                m_list.Visible = false;
                return;
            }
            // Distinct removes names shared by several properties. Matching ignores case, the
            // names are sorted and at most MaxItems are kept.
            string[] names = PropertySolver.ReflectionList.Properties.Values.Select(p => p.Name)
                .Where(n => n.StartsWith(word, StringComparison.InvariantCultureIgnoreCase))
                .Distinct().OrderBy(n => n).Take(MaxItems).ToArray();
            if (names.Length == 0)
            {
                m_list.Visible = false;
                return;
            }
            m_list.Items.Clear();
            m_list.Items.AddRange(names);
            // The first name is preselected so that Enter completes at once.
            m_list.SelectedIndex = 0;
            // The box's bottom-left corner is mapped into the parent's coordinates so the list
            // sits just under the box. It is one item row taller than the names it holds.
            Point location = m_parent.PointToClient(m_comboBox.PointToScreen(new Point(0, m_comboBox.Height)));
            m_list.Bounds = new Rectangle(location, new Size(m_comboBox.Width, (names.Length + 1) * m_list.ItemHeight));
            m_list.Visible = true;
            m_list.BringToFront();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!m_list.Visible)
                return;
            switch (e.KeyCode)
            {
                case Keys.Down:
                    // Moving stops at the first and last item.
                    m_list.SelectedIndex = Math.Min(m_list.SelectedIndex + 1, m_list.Items.Count - 1);
                    e.Handled = true;
                    break;
                case Keys.Up:
                    m_list.SelectedIndex = Math.Max(m_list.SelectedIndex - 1, 0);
                    e.Handled = true;
                    break;
                case Keys.Enter:
                case Keys.Tab:
                    Complete();
                    e.Handled = true;
                    break;
                case Keys.Escape:
                    m_list.Visible = false;
                    // Escape is not marked handled, so the combo box still receives the key.
                    break;
            }
        }

        private void OnLeave(object sender, EventArgs e)
        {
            // When focus moves into the list, the list stays visible so that a click can reach
            // Complete.
            if (!m_list.Focused)
                m_list.Visible = false;
        }

        private void Complete()
        {
            // The list is hidden even when nothing is selected.
            string name = m_list.SelectedItem as string;
            m_list.Visible = false;
            if (name == null)
                return;
            // The word is found again at the current caret, replaced by the chosen name, and the
            // caret is put right after the name.
            string word = CurrentWord(out int start);
            string text = m_comboBox.Text;
            m_comboBox.Text = text.Substring(0, start) + name + text.Substring(start + word.Length);
            m_comboBox.SelectionStart = start + name.Length;
            m_comboBox.Focus();
        }

        public void Dispose()
        {
            m_comboBox.TextUpdate -= OnTextUpdate;
            m_comboBox.KeyDown -= OnKeyDown;
            m_comboBox.Leave -= OnLeave;
            m_list.Parent?.Controls.Remove(m_list);
            m_list.Dispose();
        }
    }
}
