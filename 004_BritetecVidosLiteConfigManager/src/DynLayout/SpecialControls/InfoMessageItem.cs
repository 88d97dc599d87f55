/*
 * Holds the text, icon and optional button of one info message shown on a settings page. Only a
 * change of Message repaints the attached control. Caption, Icon, ButtonText, ButtonAction and
 * ConfigXML are stored without side effects. Update sets caption, message and icon together and
 * then raises changed once, so listeners see all three new values at once.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class InfoMessageItem
    {
        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; }
        }
        public string Message
        {
            get { return m_message; }
            // Invalidates the target control before storing the new text, and only when the text
            // differs. With no target control attached, nothing is repainted.
            set
            {
                if (value != m_message)
                {
                    m_targetcontrol?.Invalidate();
                }
                m_message = value;
            }
        }
        private string m_message = "";
        private string m_caption = "";
        private string m_buttonText = "";
        private string m_configXML = "";
        private InfoMessageIcon m_icon;

        public InfoMessageIcon Icon
        {
            get { return m_icon; }
            set { m_icon = value; }
        }
        public string ButtonText
        {
            get { return m_buttonText; }
            set { m_buttonText = value; }
        }
        public Action ButtonAction { get; set; }

        public string ConfigXML
        {
            get { return m_configXML; }
            set { m_configXML = value; }
        }

        public event Action changed;

        internal Control m_targetcontrol;

        public InfoMessageItem()
        {

        }
        public InfoMessageItem(string caption, string message, InfoMessageIcon icon)
        {
            Update(caption, message, icon);
        }

        public void Update(string caption, string message, InfoMessageIcon icon)
        {
            Caption = caption;
            Message = message;
            Icon = icon;
            changed?.Invoke();
        }
    }
}
