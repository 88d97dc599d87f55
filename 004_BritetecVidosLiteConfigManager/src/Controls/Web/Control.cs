/*
 * The control of a page shown in
 * the web view (grid view, web apps) rather than in WinForms: it only holds what the page code
 * sets (text, position, size, enabled state) and raises TextChanged.
 */
using System;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.Controls.Web
{
    public class Control : IControl
    {
        private string m_text = string.Empty;

        public event EventHandler TextChanged;
        public event EventHandler Click;

        public string Text
        {
            get { return m_text; }
            set
            {
                if (m_text == value) return;
                m_text = value ?? string.Empty;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Enabled { get; set; } = true;
        public int Height { get; set; }
        public int Left { get; set; }
        public string Name { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }

    }
}
