/*
 * String-to-string settings dictionary read through MetaData; Save rejects a null or empty path
 * and otherwise returns MetaData.WriteXmlAes's result.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    [Serializable]
    public class SettingsSnap : ConfigDict<string, string>
    {
        public static bool TryRead(string path, out SettingsSnap settings) {
            return MetaData.TryReadFromXml(path, out settings);
        }
        public bool Save(string path) {
            if (string.IsNullOrEmpty(path)) { return false; }
            return MetaData.WriteXmlAes(path, this);
        }
    }
}
