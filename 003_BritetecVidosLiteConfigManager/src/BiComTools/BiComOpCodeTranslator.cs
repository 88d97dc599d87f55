/*
 * Maps BiCom opcodes to command names read from a text file in the application's config root,
 * building the table lazily on the first GetFromXmlString call.
 */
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
            // The dictionary is created before the file check, so a missing file leaves an empty
            // table and Init never runs again.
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
                    string line;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        // Only lines of at least 15 characters that start with "0" count: the
                        // first eight characters, upper-cased, become the key, everything from
                        // index 12 on becomes the name, and the first entry for a repeated opcode
                        // wins.
                        if (line.Length >= 15 && line.StartsWith("0"))
                        {
                            string opCode = line.Substring(0, 8);
                            opCode = opCode.ToUpper();
                            string commandName = line.Substring(12);
                            if (opCode.Length != 0 && commandName.Length != 0 && !m_command.ContainsKey(opCode))
                            {
                                m_command.Add(opCode, commandName);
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

            // For "bicom:0002018703us" the key is "00020187"; the default comparer is
            // case-sensitive, so hex letters must already be upper case to match the file's keys.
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
