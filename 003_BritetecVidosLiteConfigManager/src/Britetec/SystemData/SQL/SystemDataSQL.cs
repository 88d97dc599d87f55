using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

using Dapper;

using Britetec.SystemData.SQL.DAO;
using Britetec.SystemData.SQL.MsSql;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.SystemData.SQL
{
    /// <summary>
    /// Class for working with data stored in SQL databases
    /// </summary>
    internal class SystemDataSql : ISystemConfigLocal, ISystemDataPriv, ISystemData, ISystemConfigExport
    {
        private const int defualtTimeoutSeconds = 5;

        /// <summary>
        /// Definition of connections database type
        /// </summary>
        private Database m_database;

        /// <summary>
        /// Connection string
        /// </summary>
        private string m_connectionString = string.Empty;

        /// <summary>
        /// A synchronization primitive that is used to poll for changes
        /// </summary>
        private CancellationTokenSource m_cts = new CancellationTokenSource();

        /// <summary>
        /// Last loaded records and version of the database
        /// </summary>
        private LastVersion m_version = new LastVersion();

        /// <summary>
        /// Records that has KEY-VALUE structure to store all metadata required to operation with SQL database
        /// </summary>
        private Metadata.KnownProperties m_properties;

        /// <summary>
        /// Resource lock (semaphore)
        /// </summary>
        internal ReaderWriterLockSlim Lock;

        /// <summary>
        /// Result of connecting to the database.
        /// </summary>
        public enum ConnectionStatus
        {
            /// <summary>
            /// Error connecting to database.
            /// </summary>
            ConnectionError,

            /// <summary>
            /// Error caused by wrong password or problem with encoding method.
            /// </summary>
            ConnectionErrorEncryptionError,

            /// <summary>
            /// Mismatch between client and schema version on database.
            /// </summary>
            ConnectionErrorSchemaMissmatch,

            /// <summary>
            /// Connection was canceled bz user.
            /// </summary>
            ConnectionUserCancelled,

            /// <summary>
            /// Connection to database was successful.
            /// </summary>
            ConnectionSuccess
        }

        private readonly string AppUpdateNeeded = tr("Application update to version {0} needed.");
        private readonly string DatabaseUpdateNeeded = tr("Database schema need to be updated to be used with current version of the application.\r\nDo you want to perform the update?");
        private readonly string ImportQuestion = tr("Do you want to populate the remote database from local configuration?");
        private readonly string Error = tr("Error");
        private readonly string Question = tr("Question");

        internal static string DatabaseDoesNotExist = "Database {0} does not exist.";

        private static Regex idRegex = new Regex("[^a-zA-Z0-9 -]");

        /// <summary>
        /// Translated text to the current language
        /// </summary>
        /// <param name="text">Text for translation</param>
        /// <returns></returns>
        private static string tr(string text)
        {
            return Translator.Translate("SystemDataSQL", text);
        }

        /// <summary>
        /// Method of encryption
        /// </summary>
        public SCDBEncryption EncryptionMethod
        {
            get
            {
                if (m_properties == null || m_properties.Cipher == null)
                {
                    return SCDBEncryption.None;
                }
                else if (m_properties.Cipher.ToLower().StartsWith("aes"))
                {
                    return SCDBEncryption.AES;    
                }
                else
                {
                    return SCDBEncryption.None;
                }
            }
        }

        /// <summary>
        /// Connection permissions for database
        /// </summary>
        public SCDBPermissions XmlPermissions
        {
            get
            {
                if (m_properties == null)
                {
                    return SCDBPermissions.NoAccess;
                }
                else
                {
                    return m_properties.Permissions;
                }
            }
        }

        /// <summary>
        /// Unique identificator for conenction
        /// </summary>
        /// <returns></returns>
        private string GetID()
        {
            return GetID(m_database, m_connectionString);
        }

        /// <summary>
        /// Unique short identificator for conenction
        /// </summary>
        /// <returns></returns>
        private string GetShortID()
        {
            return GetID(m_database, m_connectionString, true);
        }

        /// <summary>
        /// Returns database name from connection string
        /// </summary>
        /// <returns></returns>
        private string GetDatabaseName()
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            foreach (string pair in m_connectionString.Split(";".ToCharArray()))
            {
                string[] kvp = pair.Split("=".ToCharArray());
                if (kvp.Length == 2)
                {
                    keyValues.Add(kvp[0].ToLower(), kvp[1]);
                }
            }
            string value;
            if (keyValues.TryGetValue("database", out value))
            {
                return value;
            }
            if (keyValues.TryGetValue("initial catalog", out value))
            {
                return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns brief unique key for specified database and connectionString
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="connectionString"></param>
        /// <param name="shortFormat"></param>
        /// <returns></returns>
        public static string GetID(Database mode, string connectionString, bool shortFormat = false)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            foreach (string pair in connectionString.Split(";".ToCharArray()))
            {
                string[] kvp = pair.Split("=".ToCharArray());
                if (kvp.Length == 2)
                {
                    keyValues.Add(kvp[0].ToLower(), kvp[1]);
                }
            }

            StringBuilder builder = new StringBuilder();
            string value = null;
            switch (mode)
            {
                case Database.MySql:
                    if (keyValues.TryGetValue("server", out value))
                    {
                        if (shortFormat)
                        {
                            builder.Append(idRegex.Replace(value, "_"));
                        }
                        else
                        {
                            builder.AppendFormat(tr("Server: {0}"), value);
                        }
                    }
                    break;
                case Database.MsSql:
                    if (keyValues.TryGetValue("data source", out value))
                    {
                        if (shortFormat)
                        {
                            builder.Append(idRegex.Replace(value, "_"));
                        }
                        else
                        {
                            builder.AppendFormat(tr("Server: {0}"), value);
                        }
                    }
                    break;
                default:
                    throw new NotSupportedException(string.Format("Database {0} is not supported", mode));
            }

            if (keyValues.TryGetValue("database", out value))
            {
                if (shortFormat)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append("_");
                    }
                    builder.Append(idRegex.Replace(value, "_"));
                }
                else
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(" ");
                    }
                    builder.AppendFormat(tr("Database: {0}"), value);
                }
            }
            else if (keyValues.TryGetValue("initial catalog", out value))
            {
                if (shortFormat)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append("_");
                    }
                    builder.Append(idRegex.Replace(value, "_"));
                }
                else
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(" ");
                    }
                    builder.AppendFormat(tr("Database: {0}"), value);
                }
            }
            return builder.ToString();
        }

    /// <summary>
    /// Close connection to the database and release resources
    /// </summary>
    public void Disconnect()
        {
            Lock.EnterWriteLock();
            m_disposed = true;
            if (m_cts != null)
            {
                m_cts.Cancel();
            }
            Lock.ExitWriteLock();
        }

        /// <summary>
        /// Factory method for running a very long function out of the UI thread and returning an object when ready
        /// </summary>
        /// <param name="other">System configuration data to be imported in the database if needed.</param>
        /// <param name="database">Definition of connections database type.</param>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="sem">Resource lock (semaphore)</param>
        /// <param name="connectionStatus">Status of connection</param>
        public static void Create(XmlDocument other, Database database, string connectionString, ReaderWriterLockSlim sem, Action<SystemDataSql, ConnectionStatus, string> connectionStatus)
        {
            Task.Run(() => {
                try
                {
                    var createdObj = new SystemDataSql(database, connectionString, sem, other);
                    connectionStatus?.Invoke(createdObj, ConnectionStatus.ConnectionSuccess, null);
                }
                catch(ConnectionErrorException cee)
                {
                    connectionStatus?.Invoke(null, cee.Status, cee.Message);
                }
                catch(Exception e)
                {
                    connectionStatus?.Invoke(null, ConnectionStatus.ConnectionError, e.Message);
                }
            });
        }

        /// <summary>
        /// Creates the object and loads the system configuration from the database.
        /// </summary>
        /// <param name="database">Definition of connections database type.</param>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="lock">Resource lock (semaphore)</param>
        /// <param name="content">System configuration data to be imported in the database if needed.</param>
        private SystemDataSql(Database database, string connectionString, ReaderWriterLockSlim @lock, XmlDocument content)
        {
            m_connectionString = connectionString;
            m_database = database;
            Lock = @lock;

            Lock.EnterWriteLock();
            try
            {
                bool isEmpty;
                if (!UpdateSchema(out isEmpty, out m_properties))
                {
                    throw new OperationCanceledException();
                }

                if (m_properties == null)
                {
                    throw new InvalidOperationException("Database properties must be known");
                }

                UpdateMetadata();

                if (isEmpty && content != null)
                {
                    var answer = TopMostMessageBox.Show(ImportQuestion, Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (answer == DialogResult.Yes)
                    {
                        UpdateOrCreate(content);
                    }
                }

                XmlDocument = LoadFromDatabase();
            }
            finally
            {
                Lock.ExitWriteLock();
            }

            QueryChanges(Settings.DatabaseChangesCheckInterval);
        }

        /// <summary>
        /// Reconfigure query interval and make query immediately
        /// </summary>
        /// <param name="intervalSeconds">Interval in seconds</param>
        internal void ReconfigureQueryChanges(int intervalSeconds)
        {
            if(m_cts != null)
            {
                m_cts.Cancel();
            }
            m_cts = new CancellationTokenSource();
            QueryChanges(intervalSeconds);
        }

        /// <summary>
        /// Make query of database, if version is changed then raises event ExternalDatabaseChanged
        /// </summary>
        /// <param name="intervalSeconds">Interval in seconds</param>
        private void QueryChanges(int intervalSeconds)
        {
            if(intervalSeconds <= 0)
            {
                return;
            }
            var cts = m_cts;
            Task.Delay(TimeSpan.FromSeconds(intervalSeconds), cts.Token).ContinueWith(t => {
                if (t.IsCanceled || t.IsFaulted)
                {
                    return;
                }
                bool raiseChange = false;
                Lock.EnterWriteLock();
                try
                {
                    if(cts.IsCancellationRequested)
                    {
                        return;
                    }
                    if(m_disposed)
                    {
                        return;
                    }
                    int devicesChanged, camerasChanged, foldersChanged, tagsChanged;
                    using (DbAccess db = DB())
                    {
                        devicesChanged = db.Connection.QuerySingle<int>(db.Queries.countChangedDevices, m_version, null, defualtTimeoutSeconds);
                        camerasChanged = db.Connection.QuerySingle<int>(db.Queries.countChangedCameras, m_version, null, defualtTimeoutSeconds);
                        foldersChanged = db.Connection.QuerySingle<int>(db.Queries.countChangedFolders, m_version, null, defualtTimeoutSeconds);
                        tagsChanged = db.Connection.QuerySingle<int>(db.Queries.countChangedTags, m_version, null, defualtTimeoutSeconds);
                    }
                    if (devicesChanged > 0 || camerasChanged > 0 || foldersChanged > 0 || tagsChanged > 0)
                    {
                        if (devicesChanged > 0)
                        {
                            m_version.Devices = null;
                        }
                        if (camerasChanged > 0)
                        {
                            m_version.Cameras = null;
                        }
                        if (foldersChanged > 0)
                        {
                            m_version.Folders = null;
                        }
                        if (tagsChanged > 0)
                        {
                            m_version.Tags = null;
                        }

                        XmlDocument = LoadFromDatabase(m_version.Devices, m_version.Cameras, m_version.Folders, m_version.Tags);
                        raiseChange = true;
                    }
                }
                catch(Exception)
                {
                }
                finally
                {
                    Lock.ExitWriteLock();
                    if (raiseChange)
                    {
                        ExternalDatabaseChanged?.Invoke(string.Empty);
                    }
                    if (!cts.IsCancellationRequested)
                    {
                        QueryChanges(intervalSeconds);
                    }
                }
            });
        }

        #region MSSQL

        /// <summary>
        /// Request to user for creating new database in defined server.
        /// </summary>
        /// <param name="db">Name of database to be created.</param>
        /// <returns>True if user confirmation is received.</returns>
        public static bool AskCreateDB(string db)
		{
			var confirmation = TopMostMessageBox.Show(tr("Database '" + db + "' does not exist or can not be used.\r\nDo you want create it?"),
				tr("Question"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			return confirmation == DialogResult.Yes;
		}

        #endregion


        /// <summary>
        /// Update the existing database schema to newer.
        /// </summary>
        /// <param name="empty">True is there are no records in database.</param>
        /// <param name="properties"></param>
        /// <returns>True if update was successful.</returns>
        private bool UpdateSchema(out bool empty, out Metadata.KnownProperties properties)
        {
            empty = true;
            properties = null;

            using (DbAccess access = DB())
            {
                var connection = access.Connection;
                Queries queries = access.Queries;
                var queriesByHash = queries.CreateQueries();
                var trans = connection.BeginTransaction();
                try
                {
                    //check whether database has been configured
                    bool initialized = connection.QuerySingleOrDefault<bool>(queries.checkIfTableExists, new { schema = queries.schema, table_name = queries.metadata_table_name }, trans, defualtTimeoutSeconds);

                    var pendingHashes = queriesByHash
                        .Keys.Where(k => k > 255)
                        .OrderBy(v => v);
                    if (initialized)
                    {//load existing metadata
                        properties = new Metadata.KnownProperties(connection.Query<Metadata>(queries.selectMetadata, null, trans, true));

                        //check versioning
                        int dbVersion = properties.Version;
                        if (dbVersion > pendingHashes.Max())
                        {
                            TopMostMessageBox.Show(string.Format(AppUpdateNeeded, properties.ClientApp), Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                        else
                        {
                            pendingHashes = pendingHashes.Where(v => v > dbVersion).OrderBy(v => v);
                            //ask for update
                        }
                    }

                    if (pendingHashes.Count() > 0)
                    {
                        var answer = TopMostMessageBox.Show(
                        DatabaseUpdateNeeded,
                        Question,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (answer == DialogResult.No)
                        {
                            return false;
                        }
                    }

                    while (pendingHashes.Count() > 0)
                    {
                        var first = pendingHashes.First();
                        var queriesToExecute = queriesByHash[first];
                        for (var i = 0; i < queriesToExecute.Length; i++)
                        {
                            var query = queriesToExecute[i];

                            bool needCommitBefore = false;
                            if (queries.commitTransactionNeededFor.Count() > 0)
                            {
                                if (queries.commitTransactionNeededFor.Any(c => query.Contains(c)))
                                {
                                    trans.Commit();
                                    needCommitBefore = true;
                                }
                            }

                            try
							{
                                connection.Execute(query, null, trans);
                            }
                            catch(Exception e)
							{
                                //This is special exception for change tracking, because CT is default in Azure and connection failed on old version of Azure SQL.
                                if(!query.Contains("SET CHANGE_TRACKING = ON"))
                                {
                                    throw e;
                                }
                            }

                            if (needCommitBefore)
                            {
                                trans = connection.BeginTransaction();
                            }
                        }
                        pendingHashes = pendingHashes.Skip(1).OrderBy(v => v);

                        //update metadata
                        properties = new Metadata.KnownProperties(first);
                    }

                    //test permissions
                    if (properties != null)
                    {
                        var cWriteAccess = access.Connection.QuerySingle<int>(access.Queries.hasWriteRights, null, trans);
                        if(cWriteAccess != 0)
                        {
                            properties.Permissions = SCDBPermissions.ReadWrite;
                        } 
                        else
                        {
                            var cReadAccess = access.Connection.QuerySingle<int>(access.Queries.hasReadRights, null, trans);
                            if(cReadAccess != 0)
                            {
                                properties.Permissions = SCDBPermissions.ReadOnly;
                            }
                        }
                    }
                    empty = connection.QuerySingle<int>(queries.countDevice, null, trans)==0;
                    trans.Commit();
                }
                catch (Exception e)
                {
                    try
                    {
                        trans.Rollback();
                    }
                    catch
                    {
                    }
                    throw e;
                }
            }
            return true;

        }

        /// <summary>
        /// Inserts or updates a metadata property.
        /// </summary>
        /// <param name="access">Definition object to database</param>
        /// <param name="item"></param>
        /// <param name="transaction"></param>
        private void UpdateProperty(DbAccess access, Metadata item, DbTransaction transaction)
        {
            int cPropertyCount = access.Connection.QuerySingle<int>(access.Queries.countProperty, item, transaction);
            if (cPropertyCount > 0)
            {
                access.Connection.Execute(access.Queries.updateProperty, item, transaction);
            }
            else
            {
                access.Connection.Execute(access.Queries.insertProperty, item, transaction);
            }
        }

        /// <summary>
        /// Update metadata when update is needed
        /// </summary>
        private void UpdateMetadata()
        {
            using (DbAccess access = DB())
            {
                var connection = access.Connection;
                Queries queries = access.Queries;
                var trans = connection.BeginTransaction();
                try
                {
                    List<Metadata> properties = new List<Metadata>();
                    {
                        string currAppInfo = string.Format("{0} {1}",
                            Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title,
                            VersionInfo.ProductVersion);
                        var item = new Metadata("clientapp", currAppInfo);
                        m_properties.Set(item);
                        properties.Add(item);
                    }

                    if (m_properties.Salt == null || m_properties.Salt.Length == 0)
                    {
                        var item = new Metadata("crypto_salt", Convert.ToBase64String(EncryptionDefaults.Salt));
                        m_properties.Set(item);
                        properties.Add(item);
                    }
                    if (string.IsNullOrEmpty(m_properties.Cipher))
                    {
                        var item = new Metadata("crypto_cipher", EncryptionDefaults.Cipher.ToString());
                        m_properties.Set(item);
                        properties.Add(item);
                    }
                    if (string.IsNullOrEmpty(m_properties.KDF))
                    {
                        var item = new Metadata("crypto_kdf", EncryptionDefaults.KDF.ToString());
                        m_properties.Set(item);
                        properties.Add(item);
                    }
                    if (m_properties.Iterations <= 0)
                    {
                        var item = new Metadata("crypto_iterations", EncryptionDefaults.Iterations.ToString());
                        m_properties.Set(item);
                        properties.Add(item);
                    }

                    foreach (var item in properties)
                    {
                        UpdateProperty(access, item, trans);
                    }

                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }

        }

        /// <summary>
        /// Encryption object to database
        /// </summary>
        /// <returns></returns>
        private Encryption Key()
        {
            return new Encryption(Settings.DatabaseColumnPassword, m_properties);
        }

        /// <summary>
        /// Definition object to database 
        /// </summary>
        /// <returns></returns>
        private DbAccess DB()
        {
            DbAccess db = null;
            switch (m_database)
            {
                case Database.MsSql:
                    db = ConnectionFactory.Connection(m_connectionString);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Database {0} is not supported", m_database));
            }
            return db;
        }

        #region Data access

        private bool m_disposed;

        internal XmlDocument XmlDocument;


        /// <summary>
        /// An event that is raised when the structure or the content of the data changes
        /// </summary>
        public event DatabaseChangedEvent DatabaseChanged;

        /// <summary>
        /// An event that is raised when the structure or the content of the data changes by external program (function Dispose removes subscription to event) 
        /// </summary>
        public event DBChangedByExternalEvent ExternalDatabaseChanged;

        /// <summary>
        /// Returns the value of an element defined by its path
        /// </summary>
        /// <param name="path">Pat to element</param>
        /// <param name="ok">True if value is balid</param>
        /// <returns>The value of an element</returns>
        public string GetElement(string path, ref bool ok)
        {
            return SystemDataXML.GetElement(XmlDocument, path, ref ok);
        }

        /// <summary>
        /// Sets the value of an element defined by its path
        /// </summary>
        /// <param name="path">Pat to element</param>
        /// <param name="value">Value of the element</param>
        /// <param name="oTag">Currently not used</param>
        /// <returns>True on success, false on failure</returns>
        public bool SetElement(string path, string value, object oTag)
        {
            return SetElement(path, value);
        }

        /// <summary>
        /// Returns the value of an XML node defined by its path
        /// </summary>
        /// <param name="path">Pat to node</param>
        /// <returns>The XML node at the specified path</returns>
        public XmlElement GetElementAsNode(string path)
        {
            XmlElement el = null;
            Lock.EnterWriteLock();
            try
            {
                el = XmlDocument.DocumentElement?.SelectSingleNode(path) as XmlElement;
            }
            finally
            {
                Lock.ExitWriteLock();
            }
            return el;
        }

        /// <summary>
        /// Exports the current XML tree to a file
        /// </summary>
        /// <param name="file">Path to file</param>
        /// <param name="password">Password to encrypt file</param>
        public void Export(string file, SecureString password)
        {
            Lock.EnterWriteLock();
            try
            {
                SystemDataFileClient.writeAes(file, XmlDocument.OuterXml, password);
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        private List<XmlElement> GetCameras(XmlDocument doc, IEnumerable<Camera> cameras, Encryption key)
        {
            List<XmlElement> result = new List<XmlElement>();
            foreach (Camera camera in cameras)
            {
                XmlElement el = doc.CreateElement(camera.xmlNodeName());

                var proporties = camera.GetType().GetProperties();
                foreach (var prop in proporties)
                {
                    var attribute = prop.GetCustomAttribute<XPathAttribute>();
                    if (attribute != null)
                    {
                        el.SetNodeValue(attribute.XPath, attribute.GetXMLValue(prop.GetValue(camera), key));
                    }
                }
                result.Add(el);
            }
            return result;
        }

        private IEnumerable<XmlElement> GetDevices(XmlDocument doc, IEnumerable<Device> devices, Encryption key)
        {
            List<XmlElement> result = new List<XmlElement>();
            foreach (Device device in devices)
            {
                XmlElement el = doc.CreateElement(device.xmlNodeName());
                var proporties = device.GetType().GetProperties();
                foreach (var prop in proporties)
                {
                    var attribute = prop.GetCustomAttribute<XPathAttribute>();
                    if (attribute != null)
                    {
                        var value = prop.GetValue(device);
                        el.SetNodeValue(attribute.XPath, attribute.GetXMLValue(value, key));
                    }
                }
                foreach(var camEl in GetCameras(doc, device.Cameras, key))
                {
                    el.AppendChild(camEl);
                }

                var tagsNode = doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.tags]);
                foreach (var tag in device.Tags)
                {
                    var tagEl = doc.CreateElement(tag.name);
                    tagEl.AppendChild(doc.CreateTextNode(tag.value));
                    tagsNode.AppendChild(tagEl);
                }
                el.AppendChild(tagsNode);


                result.Add(el);
            }
            return result;
        }

        /// <summary>
        /// Loads the XML tree from the database
        /// </summary>
        /// <param name="devices">If null then database is queried for devices</param>
        /// <param name="cameras">If null then database is queried for cameras</param>
        /// <param name="folders">If null then database is queried for folders</param>
        /// <param name="tags">If null then database is queried for tags</param>
        /// <returns>XML document with system configuration data</returns>
        protected XmlDocument LoadFromDatabase(IEnumerable<Device> devices = null,
            IEnumerable<Camera> cameras = null, 
            IEnumerable<Folder> folders = null,
            IEnumerable<Tag> tags = null
            )
        {
            XmlDocument document = new XmlDocument();
            XmlElement system = document.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.system]);
            document.AppendChild(system);

            XmlElement devicesEl = document.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.devices]);
            system.AppendChild(devicesEl);

            using (DbAccess db = DB())
            using (var key = Key())
            {
                var queries = db.Queries;
                var connection = db.Connection;
                DbTransaction transaction = db.BeginTransaction();
                try
                {
                    m_version = new LastVersion
                    {
                        Devices = devices ?? (from el in connection.Query<Device>(queries.selectDevices, null, transaction, true) select el),
                        Cameras = cameras ?? (from el in connection.Query<Camera>(queries.selectCameras, null, transaction, true) select el),
                        Folders = folders ?? (from el in connection.Query<Folder>(queries.selectFolders, null, transaction, true) select el),
                        Tags = tags ?? (from el in connection.Query<Tag>(queries.selectTags, null, transaction, true) select el),
                        last_version = connection.QuerySingle<int>(queries.currentVersion, null, transaction)
                    };
                    var groupsById = linkGroups(m_version.Folders);
                    var camerasByDeviceId = camerasByDevice(m_version.Cameras);
                    var tagsByDeviceId = tagsByDevice(m_version.Tags);
                    foreach(Device device in m_version.Devices)
                    {
                        if(groupsById.TryGetValue(device.folder, out var folder))
                        {
                            device.Folder = folder;
                        }

                        if(tagsByDeviceId.TryGetValue(device.id, out var tagRecords))
                        {
                            device.Tags = tagRecords;
                        }
                        else
                        {
                            device.Tags = new List<Tag>();
                        }

                        if(camerasByDeviceId.TryGetValue(device.id, out var camerasRecords))
                        {
                            device.Cameras = camerasRecords;
                        }
                        else
                        {
                            device.Cameras = new List<Camera>();
                        }
                    }

                    transaction.Commit();

                    foreach (XmlElement el in GetDevices(document, m_version.Devices, key))
                    {
                        devicesEl.AppendChild(el);
                    }
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
            return document;
        }

		private Dictionary<string, List<Tag>> tagsByDevice(IEnumerable<Tag> tags)
		{
            Dictionary<string, List<Tag>> result = new Dictionary<string, List<Tag>>();
            foreach(var tag in tags)
			{
                if(!result.ContainsKey(tag.device_id))
				{
                    result.Add(tag.device_id, new List<Tag>());
				}
                result[tag.device_id].Add(tag);
			}
            return result;
		}

		private Dictionary<string, List<Camera>> camerasByDevice(IEnumerable<Camera> cameras)
		{
            Dictionary<string, List<Camera>> result = new Dictionary<string, List<Camera>>();
            foreach(var camera in cameras)
			{
                if(!result.ContainsKey(camera.device_id))
				{
                    result.Add(camera.device_id, new List<Camera>());
				}
                result[camera.device_id].Add(camera);
			}
            return result;
		}

		/// <summary>
		/// Link parent child between groups
		/// </summary>
		/// <param name="groups"></param>
		/// <returns>dictionary with folder.id as key</returns>
		private Dictionary<int, Folder> linkGroups(IEnumerable<Folder> groups)
        {
            var result = new Dictionary<int, Folder>();
            foreach(var group in groups)
            {
                result.Add(group.id, group);
            }
            foreach(var group in groups)
            {
                if(result.TryGetValue(group.parent_id, out var parent))
                {
                    group.Parent = parent;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the lines that are configured for a given device
        /// </summary>
        /// <param name="deviecElement">Device element in XML document</param>
        /// <returns>List of camera lines configured for device</returns>
        private List<int> GetLines(XmlElement deviecElement)
        {
            List<int> result = new List<int>();
            foreach (var node in deviecElement.ChildNodes)
            {
                XmlElement el = node as XmlElement;
                if (el == null || el.Name != SCUtils.NodeNamesByTypes[SCNodeType.camera])
                {
                    continue;
                }
                var id = el.GetAttribute(SCUtils.IDAttributes[SCNodeType.camera]);
                if (!string.IsNullOrEmpty(id))
                {
                    int number;
                    if (int.TryParse(id, out number))
                    {
                        result.Add(number);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets or the requested group and if group does not exist then create the new group
        /// </summary>
        /// <param name="db">Definition object to database.</param>
        /// <param name="transaction">Transaction.</param>
        /// <param name="parent">Parent folder id.</param>
        /// <param name="groups">InsertAt of group names.</param>
        /// <param name="addedFolders">If provide, then current existed folder will be transfereted int the last position</param>
        /// <returns></returns>
        private int GetOrCreateFolder(DbAccess db, DbTransaction transaction, int parent, IEnumerable<string> groups, List<int> addedFolders = null)
        {
            var connection = db.Connection;
            var queries = db.Queries;
            if(groups.Count() == 0)
            {
                return parent;
            }

            var folder = new Folder(parent, groups.FirstOrDefault(), 0, -1);
            var indexes = connection.Query<int>(queries.selectFolderID, folder, transaction, true);
            if(indexes.Count() == 0)
            {
                connection.Execute(queries.insertChildFolder, folder, transaction);
                indexes = connection.Query<int>(queries.selectFolderID, folder, transaction, true);
            }

            folder.id = indexes.FirstOrDefault();
            if (addedFolders != null && !addedFolders.Contains(folder.id))
            {
                folder.position = addedFolders.Count;
                connection.Execute(queries.updateGroupOrder, folder, transaction);
                addedFolders.Add(folder.id);
            }
            return GetOrCreateFolder(db, transaction, indexes.FirstOrDefault() , groups.Skip(1), addedFolders);

        }

        /// <summary>
        /// Gets or the requested group and if group does not exist then create the new group
        /// </summary>
        /// <param name="device">Device object.</param>
        /// <param name="db">Definition object to database.</param>
        /// <param name="transaction">Transaction.</param>
        /// <param name="deviceElement">Device element in XML document.</param>
        /// <param name="addedFolders">If provide, then current existed folder will be transfereted int the last position</param>
        private void GetOrCreateFolder(Device device, DbAccess db, DbTransaction transaction, XmlElement deviceElement, List<int> addedFolders = null)
        {
            var connection = db.Connection;
            var queries = db.Queries;
            var attributteValue = deviceElement.GetNodeValue(SCDevice.ChildNodesNames[SCDevice.ChildNodes.group]);
            Folder folder = new Folder("", 0, -1);
            string[] groups = { };
            if (!string.IsNullOrEmpty(attributteValue))
            {
                var nodes = attributteValue.Split("|".ToCharArray());
                folder.name = nodes.FirstOrDefault();
                groups = nodes.Skip(1).ToArray();
            }

            IEnumerable<int> indexes = connection.Query<int>(queries.selectTopLevelFolderID, folder, transaction, true);
            if (indexes.Count() == 0)
            {
                int cInsert = connection.Execute(queries.insertGroup, folder, transaction);
                if (cInsert > 0)
                {
                    indexes = connection.Query<int>(queries.selectTopLevelFolderID, folder, transaction, true);
                }
            }
            folder.id = indexes.FirstOrDefault();
            if (addedFolders != null && !addedFolders.Contains(folder.id))
            {
                folder.position = addedFolders.Count;
                connection.Execute(queries.updateGroupOrder, folder, transaction);
                addedFolders.Add(folder.id);
            }
            device.folder = GetOrCreateFolder(db, transaction, folder.id, groups, addedFolders);
        }

        /// <summary>
        /// Update or create cameras for a valid device.
        /// </summary>
        /// <param name="db">Definition object to database</param>
        /// <param name="transaction"></param>
        /// <param name="device">Device element in XML document</param>
        /// <param name="deviceID">Device ID</param>
        /// <param name="key">Encryption key</param>
        private void UpdateOrCreateCameras(DbAccess db, DbTransaction transaction, XmlElement device, string deviceID, Encryption key)
        {
            var connection = db.Connection;
            var queries = db.Queries;
            var remaining = GetLines(device);
            foreach (var camera in connection.Query<Camera>(queries.selectCamerasIDsByDevice, new Camera { device_id = deviceID }, transaction, true))
            {
                if (remaining.Remove(camera.line))
                {
                    if (connection.Execute(queries.updateCamera, Camera.Get(camera, deviceID, device, key), transaction) != 1)
                    {
                        CmLog.Log(LoggingCategory.Database, "Not expected count while updating camera of device " + deviceID);
                    }
                    continue;
                }

                if (connection.Execute(queries.deleteCameraByID, camera, transaction) != 1)
                {
                    CmLog.Log(LoggingCategory.Database, "Not expected count while deleting camera of device " + deviceID);
                }
            }

            foreach (var index in remaining)
            {
                if (connection.Execute(queries.insertCamera, Camera.Get(deviceID, index, device, key), transaction) != 1)
                {
                    CmLog.Log(LoggingCategory.Database, "Not expected count while adding camera of device " + deviceID);
                }
            }
        }

        /// <summary>
        /// Add tags into database
        /// </summary>
        /// <param name="db">Definition object to database</param>
        /// <param name="trasaction">Transaction.</param>
        /// <param name="tags">Records of tag to be inserted.</param>
        private void AddTags(DbAccess db, DbTransaction trasaction, List<Tag> tags)
        {
            foreach(var tag in tags)
			{
                if (db.Connection.Execute(db.Queries.insertTag, tag, trasaction) != 1)
                {
                    CmLog.Log(LoggingCategory.Database, "Not expected count while adding tag");
                }
            }
        }

        /// <summary>
        /// Deletes tags for specific device id
        /// </summary>
        /// <param name="db"></param>
        /// <param name="trasaction"></param>
        /// <param name="device"></param>
        private void DeleteTagsByDevice(DbAccess db, DbTransaction trasaction, Device device)
        {
            db.Connection.Execute(db.Queries.deleteTagsByDeviceID, device, trasaction);
        }

        /// <summary>
        /// Remove all devices from the database.
        /// </summary>
        private void RemoveAllDevices()
        {
            using (DbAccess db = DB())
            {
                var trans = db.BeginTransaction();
                try
                {
                    //remove tags from all devices
                    db.Connection.Execute(db.Queries.deleteTags, null, trans);
                    //remove cameras from all devices
                    db.Connection.Execute(db.Queries.deleteCameras, null, trans);
                    //remove devices
                    db.Connection.Execute(db.Queries.deleteDevices, null, trans);

                    while (db.Connection.QuerySingle<int>(db.Queries.countFolders, null, trans) > 0)
                    {
                        db.Connection.Execute(db.Queries.deleteLeafFolders, null, trans);
                    }


                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Remove defined device from the database.
        /// </summary>
        /// <param name="path">Path to device element in XML document.</param>
        private void RemoveDevice(XPathItem path)
        {
            using (DbAccess db = DB())
            {
                var trans = db.BeginTransaction();
                try
                {
                    Device device = new Device
                    {
                        id = path.ID
                    };

                    //remove tags from all device
                    db.Connection.Execute(db.Queries.deleteTagsByDeviceID, device, trans);
                    //remove cameras from all devices
                    db.Connection.Execute(db.Queries.deleteCamerasByDeviceID, device, trans);
                    //remove device
                    db.Connection.Execute(db.Queries.deleteDeviceByID, device, trans);

                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Remove tags on defined device
        /// </summary>
        /// <param name="path">Path to device element in XML document</param>
        private void RemoveTags(XPathItem path)
        {
            using (DbAccess db = DB())
            {
                var trans = db.BeginTransaction();
                try
                {
                    Device device = new Device
                    {
                        id = path.ID
                    };

                    //remove tags from all device
                    db.Connection.Execute(db.Queries.deleteTagsByDeviceID, device, trans);
                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Remove camera on defined device
        /// </summary>
        /// <param name="device">Path to device element in XML document</param>
        /// <param name="camera">Path to camera element in XML document</param>
        private void RemoveCamera(XPathItem device, XPathItem camera)
        {
            using (DbAccess db = DB())
            {
                var trans = db.BeginTransaction();
                try
                {
                    db.Connection.Execute(db.Queries.deleteCameraByDeviceAndLine, new { deviceid = device.ID, line = camera.ID }, trans);
                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Remove an element with a given path from current configuration
        /// </summary>
        /// <param name="path">The path to the element to be removed</param>
        /// <param name="tag">Currently not used</param>
        /// <returns>True if element was removed</returns>
        public bool RemoveElement(string path, object tag)
        {
            return RemoveElement(path);
        }

        /// <summary>
        /// Remove an element with a given path from current configuration
        /// </summary>
        /// <param name="path">The path to the element to be removed</param>
        /// <returns>True if element was removed</returns>
        public bool RemoveElement(string path)
        {
            var result = RemoveElementInternal(path);
            DatabaseChanged?.Invoke(path, null);
            return result;
        }

        private bool RemoveElementInternal(string path)
        {
            Lock.EnterWriteLock();
            try
            {
                SystemDataXML.RemoveElement(XmlDocument, path);
                IEnumerable<XPathItem> items;
                if (!XPathItem.TryDecompose(path, out items))
                {
                    //no changes
                    UpdateOrCreateAsync();
                    return true;
                }

                SCNodeType node = items.Last().Node;
                var device = items.FirstOrDefault(p => p.Node == SCNodeType.device);

                switch (node)
                {
                    case SCNodeType.devices:
                        RemoveAllDevices();
                        break;
                    case SCNodeType.device:
                        RemoveDevice(items.Last());
                        break;
                    case SCNodeType.tags:
                        RemoveTags(device);
                        break;
                    case SCNodeType.camera:
                        RemoveCamera(device, items.Last());
                        break;

                    default:
                        throw new NotSupportedException(string.Format("Element {0} not supported", SCUtils.NodeNamesByTypes[node]));
                }
                UpdateVersion();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
            return true;
        }

        /// <summary>
        /// Re-encrypt all URLs in database using new password and salt.
        /// </summary>
        /// <param name="oldPass">Current database password.</param>
        /// <param name="newPass">New database password.</param>
        /// <param name="progress">Progress of processed records.</param>
        /// <param name="ct">Cancellation token for task cancellation</param>
        public void Reencrypt(SecureString oldPass, SecureString newPass, Action<int, string> progress, CancellationToken ct)
        {
            Lock.EnterWriteLock();
            int devCount = 0;
            string message = null;
            try
            {
                //generate keys
                using (DbAccess db = DB())
                using (var encNew = new Encryption(newPass, m_properties))
                using (var encOld = new Encryption(oldPass, m_properties))
                {

                    //start transaction
                    var con = db.Connection;
                    var trans = db.BeginTransaction();
                    Device[] devices = con.Query<Device>(db.Queries.selectDevices, null, trans, true).ToArray();
                    devCount = devices.Count();

                    for (var i = 0; i < devCount; i++)
                    {
                        if(ct.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }
                        var device = devices[i];
                        if(encOld.Encrypted)
                        {
                            device.url = encOld.Decrypt(device.url, Encoding.Unicode);
                        }
                        if(encNew.Encrypted)
                        {
                            device.url = encNew.EncryptToBase64(device.url, Encoding.Unicode);
                        }
                        //update ukl in database
                        con.Execute(db.Queries.updateURL, device, trans);

                        progress?.Invoke(i * 100 / devCount, null);
                    }
                    trans.Commit();
                }
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            finally
            {
                //The memory occupied by objects containing string credentials (e.g. password or url) should be released as soon as possible
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                Lock.ExitWriteLock();
                progress?.Invoke(100, message);  //end progress bar
            }

        }

        /// <summary>
        /// Set the value to an element with a given path from current configuration
        /// </summary>
        /// <param name="path">The path to the element to set</param>
        /// <param name="value">The value of the specified element</param>
        /// <returns>True if element was set</returns>
        public bool SetElement(string path, string value)
        {
            Lock.EnterWriteLock();
            try
            {
                if (m_disposed)
                {
                    return false;
                }
            }
            finally
            {
                Lock.ExitWriteLock();
            }

            var result = SetElementInternal(path, value);
            DatabaseChanged?.Invoke(path, value);

            return result;
        }

        /// <summary>
        /// Search element in node tree
        /// </summary>
        /// <param name="node">Parent node</param>
        /// <param name="name">Name of element</param>
        /// <returns></returns>
        private XmlElement GetElementByName(XmlNode node, string name)
        {
            if (node == null)
            {
                return null;
            }
            if (node is XmlElement)
            {
                var el = node as XmlElement;
                if (el.LocalName == name)
                {
                    return el;
                }
            }
            return GetElementByName(node.ParentNode, name);
        }

        /// <summary>
        /// Set the value to an element with a given path from current configuration
        /// </summary>
        /// <param name="path">The path to the element to set</param>
        /// <param name="value">The value of the specified element</param>
        /// <returns>True if element was set</returns>
        private bool SetElementInternal(string path, string value)
        {
            bool exactOperation = false;
            Lock.EnterWriteLock();
            try
            {
                XmlNode node = null;
                exactOperation = SystemDataXML.SetElement(XmlDocument, path, value, out node);

                IEnumerable<XPathItem> items;
                string attribute;
                if (!XPathItem.TryDecompose(path, out items, out attribute, true))
                {
                    if (exactOperation)
                    {
                        UpdateOrCreateAsync();
                    }
                    return exactOperation;
                }

                var item = items.Last();
                var device = items.FirstOrDefault(p => p.Node == SCNodeType.device);
                XmlElement deviceRoot = null;
                if (device != null)
                {
                    deviceRoot = GetElementByName(node, SCUtils.NodeNamesByTypes[SCNodeType.device]);
                    if (deviceRoot == null)
                    {
                        throw new Exception(string.Format("Device {0} can not be retrieved from XML tree", device.ID));
                    }
                }
                switch (item.Node)
                {
                    case SCNodeType.system:
                    case SCNodeType.devices:
                        if(!string.IsNullOrEmpty(attribute))
                        {
                            throw new Exception(string.Format("XPath {0} not valid for SQL database", path));
                        }
                        UpdateOrCreate(XmlDocument);
                        break;
                    case SCNodeType.device:
                        UpdateOrCreateDevice(deviceRoot);
                        break;
                    case SCNodeType.tags:
                        UpdateOrCreateTags(deviceRoot);
                        break;
                    case SCNodeType.camera:
                        UpdateCameraOfDevice(device.ID, deviceRoot);
                        break;

                }
                UpdateVersion();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
            return exactOperation;
        }

        private void UpdateVersion()
		{
            try
			{
                using(DbAccess db = DB())
				{
                    var con = db.Connection;
                    var trans = db.BeginTransaction();
                    m_version.last_version = con.QuerySingle<int>(db.Queries.currentVersion, null, trans);
                    trans.Commit();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Update cameras on device
        /// </summary>
        /// <param name="deviceID">Device ID</param>
        /// <param name="xmlDevice">Device element in XML document</param>
        private void UpdateCameraOfDevice(string deviceID, XmlElement xmlDevice)
        {
            using (DbAccess db = DB())
            using (var key = Key())
            {
                var trans = db.BeginTransaction();
                try
                {
                    UpdateOrCreateCameras(db, trans, xmlDevice, deviceID, key);
                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Update or create tags on device
        /// </summary>
        /// <param name="xmlDevice">Device element in XML document</param>
        private void UpdateOrCreateTags(XmlElement xmlDevice)
        {
            using (DbAccess db = DB())
            using (var key = Key())
            {
                var trans = db.BeginTransaction();
                try
                {
                    UpdateOrCreateTags(db, trans, Device.FromXML(xmlDevice, key));
                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Update or create tags on device
        /// </summary>
        /// <param name="db"></param>
        /// <param name="transaction"></param>
        /// <param name="device"></param>
        private void UpdateOrCreateTags(DbAccess db, DbTransaction transaction, Device device)
        {
            DeleteTagsByDevice(db, transaction, device);
            AddTags(db, transaction, device.Tags);
        }

        /// <summary>
        /// Update or create device
        /// </summary>
        /// <param name="xmlDevice">Device element in XML document</param>
        private void UpdateOrCreateDevice(XmlElement xmlDevice)
        {
            using (DbAccess db = DB())
            using (var key = Key())
            {
                var con = db.Connection;
                var trans = db.BeginTransaction();
                try
                {
                    Device device = Device.FromXML(xmlDevice, key);
                    List<int> tracker = new List<int>();
                    GetOrCreateFolder(device, db, trans, xmlDevice, tracker);

                    //does device exist?
                    var cExist = con.QuerySingle<int>(db.Queries.countDeviceByID, device, trans);

                    //Insert or update device
                    var insert = cExist > 0;
                    var sql = insert ? db.Queries.updateDevice : db.Queries.insertDevice;
                    if(!insert || device.position < 0)
                    {
                        device.position = con.QuerySingle<int>(db.Queries.maxPos, device, trans);
                        if(device.position > 0)
                        {
                            device.position++;
                        }
                    }
                    if (con.Execute(sql, device, trans) != 1)
                    {
                        CmLog.Log(LoggingCategory.Database, "Not expected count while adding/updating device " + device.id);
                        return;
                    }

                    //Update cameras
                    UpdateOrCreateCameras(db, trans, xmlDevice, device.id, key);
                    UpdateOrCreateTags(db, trans, device);

                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Task run for <see cref="UpdateOrCreate"/>
        /// </summary>
        internal void UpdateOrCreateAsync()
        {
            Task.Run(() =>
            {
                Lock.EnterWriteLock();
                try
                {
                    UpdateOrCreate(XmlDocument);
                }
                finally
                {
                    Lock.ExitWriteLock();
                }
            });
        }

        /// <summary>
        /// Update or create configuration tree in database
        /// </summary>
        /// <param name="doc">Complete system config tree.</param>
        internal void UpdateOrCreate(XmlDocument doc)
        {
            using (DbAccess db = DB())
            using (var key = Key())
            {
                var con = db.Connection;
                var trans = db.BeginTransaction();
                List<string> devices = con.Query<string>(db.Queries.selectDeviceIDs, null, trans, true).ToList();
                try
                {
                    var tracker = new List<int>();
                    con.Execute(db.Queries.deleteTags, null, trans);
                    var node = doc.GetElementsByTagName(SCUtils.NodeNamesByTypes[SCNodeType.devices]);
                    if (node != null && node.Count > 0)
                    {
                        foreach (var device in node[0].ChildNodes)
                        {
                            XmlElement deviceElement = device as XmlElement;
                            if (deviceElement == null || deviceElement.Name != SCUtils.NodeNamesByTypes[SCNodeType.device])
                            {
                                continue;
                            }
                            Device db_device = Device.FromXML(deviceElement, key);
                            devices.Remove(db_device.id);

                            GetOrCreateFolder(db_device, db, trans, deviceElement, tracker);

                            //does device exist?
                            var cExist = con.QuerySingle<int>(db.Queries.countDeviceByID, db_device, trans);

                            //Insert or update device
                            var sql = cExist == 0 ? db.Queries.insertDevice : db.Queries.updateDevice;
                            if (con.Execute(sql, db_device, trans) != 1)
                            {
                                CmLog.Log(LoggingCategory.Database, "Not expected count while adding/updating device " + db_device.id);
                            }

                            //Update cameras
                            UpdateOrCreateCameras(db, trans, deviceElement, db_device.id, key);
                            AddTags(db, trans, db_device.Tags);
                            
                        }
                    }

                    //remove device not in file
                    foreach (var otherDevice in devices)
                    {
                        con.Execute(db.Queries.deleteDeviceByID, new { deviceid = otherDevice }, trans);
                    }
                    //remove floders with not references
                    foreach(var groupID in con.Query<int>(db.Queries.selectFoldersWithoutReferences, null, trans, true))
                    {
                        //remove folder only if no folder reference to
                        con.Execute(db.Queries.deleteGroupByID, new { groupid = groupID }, trans);
                    }
                    //update positions of devices
                    con.Execute(db.Queries.setDeviceOrder, null, trans);

                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }
        }
        #endregion
    }


}
