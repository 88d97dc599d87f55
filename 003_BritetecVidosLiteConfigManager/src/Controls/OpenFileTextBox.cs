/*
 * A file path box with a caption
 * above and a browse button beside it. The button raises openClicked; the owner shows the file
 * dialog and puts the chosen path into Text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class OpenFileTextBox : UserControl
    {
        private readonly System.Windows.Forms.Label m_label;
        private readonly System.Windows.Forms.TextBox m_textBox;
        private readonly System.Windows.Forms.Button m_button;

        /// <summary>The browse button was clicked.</summary>
        public event EventHandler openClicked;

        public OpenFileTextBox()
        {
            m_label = new System.Windows.Forms.Label { AutoSize = true, Dock = DockStyle.Top };
            m_button = new System.Windows.Forms.Button { Text = "...", Width = 32, Dock = DockStyle.Right };
            m_textBox = new System.Windows.Forms.TextBox { Dock = DockStyle.Fill };
            Panel row = new Panel { Dock = DockStyle.Top, Height = m_textBox.PreferredHeight + 2 };
            row.Controls.Add(m_textBox);
            row.Controls.Add(m_button);
            Controls.Add(row);
            Controls.Add(m_label);
            Height = m_label.PreferredHeight + row.Height + 4;
            m_button.Click += (s, e) => openClicked?.Invoke(this, e);
            m_textBox.TextChanged += (s, e) => OnTextChanged(e);
        }

        /// <summary>The caption above the path.</summary>
        public string Label
        {
            get { return m_label.Text; }
            set { m_label.Text = value; }
        }

        public override string Text
        {
            get { return m_textBox.Text; }
            set { m_textBox.Text = value; }
        }
    }
}
