/*
 * Plain data holder pairing a numeric video input ID with its name; the parameterless constructor
 * leaves ID 0 and Name null until set.
 */
using System.Xml.Serialization;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class VideoInput
    {
        private int m_id;
        private string m_name;

        public int ID
        {
            get { return this.m_id; }
            set { this.m_id = value; }
        }


        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }
        public VideoInput(){}

        public VideoInput(int id, string name)
        {
            this.m_id = id;
            this.m_name=name;
        }
    }
}
