using System;
using System.Collections.Generic;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComOpCodeTranslator
    {
        private static Dictionary<string, string> m_command;

        private static void Init()
        {
            ReadCommands(Config.GetConfPathAppRoot() + @"\bicom_cmd_list.txt");
        }

        private static void ReadCommands(string fileName)
        {
            m_command = new Dictionary<string, string>();
            if (!File.Exists(fileName))
            {
                return;
            }

            if (m_command.Count > 0)
            {
                m_command.Clear();
            }

            try
            {
                using (StreamReader streamReader = new StreamReader(fileName))
                {
                    string text;
                    while ((text = streamReader.ReadLine()) != null)
                    {
                        if (text.Length >= 15 && text.StartsWith("0"))
                        {
                            string text2 = text.Substring(0, 8);
                            text2 = text2.ToUpper();
                            string text3 = text.Substring(12);
                            if (text2.Length != 0 && text3.Length != 0 && !m_command.ContainsKey(text2))
                            {
                                m_command.Add(text2, text3);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static string GetFromXmlString(string command)
        {
            if (m_command == null)
            {
                Init();
            }

            if (command.Length < 17)
            {
                return "";
            }

            string key = command.Substring(6, 8);
            string value;
            if (m_command.TryGetValue(key, out value))
            {
                return value;
            }

            return "";
        }
    }
}
