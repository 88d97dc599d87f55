/*
 * Pairs display text with an optional integer ID and an arbitrary tag object. ToString returns
 * only the text, so list controls that show items through ToString display it while code reads ID
 * or Tag from the selected item.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class TextItemWithTag
    {
        private string m_text = "";
        /// <summary>
        /// Stays 0 when a constructor without id is used.
        /// </summary>
        private int m_id = 0;
        private object m_tag = null;

        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public TextItemWithTag(string text) 
        {
            m_text = text;
        }

        public TextItemWithTag(string text, int id)
        {
            m_text = text;
            m_id = id;
        }

        public TextItemWithTag(string text, object tag)
        {
            m_text = text;
            m_tag = tag;
        }

        public TextItemWithTag(string text, int id, object tag)
        {
            m_text = text;
            m_id = id;
            m_tag = tag;
        }

        /// <summary>
        /// Returns the text alone, never the ID or tag.
        /// </summary>
        public override string ToString()
        {
            return m_text;
        }
    }
}
