/*
 * The contracts of the XML
 * stores of the system data layer. ISystemData is what a caller reads and writes by XPath;
 * ISystemDataPriv is the store handed to write hooks; ISystemConfigLocal a store held on this
 * machine (file or SQL); ISystemConfigExport a store that can write itself to an encrypted file.
 * The file client, the server client and the SQL client implement them.
 */
using System.Security;
using System.Xml;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.SystemData
{
    /// <summary>A value was set (value = new inner XML) or removed (value = null) at path.</summary>
    public delegate void DatabaseChangedEvent(string path, object value);

    /// <summary>The store was changed by someone else (another process, another client).</summary>
    public delegate void DBChangedByExternalEvent(string changedBy);

    /// <summary>Kinds of store the settings can select (AppConfig /config/directories/dbMode).</summary>
    public enum Database
    {
        File = 0,
        MsSql = 1,
        MySql = 2
    }

    public interface ISystemData
    {
        event DatabaseChangedEvent DatabaseChanged;
        event DBChangedByExternalEvent ExternalDatabaseChanged;

        SCDBPermissions XmlPermissions { get; }

        string GetElement(string path, ref bool ok);
        XmlElement GetElementAsNode(string path);
        bool SetElement(string path, string value);
        bool SetElement(string path, string value, object oTag);
        bool RemoveElement(string path);
        bool RemoveElement(string path, object oTag);
    }

    public interface ISystemDataPriv : ISystemData
    {
    }

    public interface ISystemConfigLocal : ISystemDataPriv
    {
    }

    public interface ISystemConfigExport
    {
        void Export(string file, SecureString password);
    }
}
