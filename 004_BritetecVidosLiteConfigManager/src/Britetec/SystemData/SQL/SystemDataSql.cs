/*
 * Loads a video system's configuration from a SQL Server database into an XmlDocument, writes
 * edits of that document back to the database, and polls for changes made by other clients. Create
 * builds the object on a worker task: it upgrades the schema, fills in missing metadata,
 * optionally imports a local document into an empty database, and then reads everything into XML.
 * After that, a self-rescheduling delay loop counts changed rows against the m_version snapshot
 * and reloads only the tables that changed. SetElement and RemoveElement first edit the XML, then
 * decompose the path to decide whether one device, its tags or cameras, or the whole configuration
 * is written. Every step runs under one ReaderWriterLockSlim supplied by the caller, always in
 * write mode.
 */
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
using static Britetec.SystemData.SQL.DAO.Metadata;
using Britetec.SystemData.SQL.MsSql;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.SystemData.SQL
{
    /// <summary>
    /// Instances come only from Create, because the constructor does blocking database work and may
    /// show dialogs.
    /// </summary>
    internal class SystemDataSql : ISystemConfigLocal
    {
        /// <summary>
        /// Reported to the Create callback; ConnectionErrorException supplies the specific error
        /// values, and any other exception is reported as ConnectionError.
        /// </summary>
        public enum ConnectionStatus { 
            ConnectionError, 
            ConnectionErrorEncryptionError, 
            ConnectionErrorSchemaMissmatch, 
            ConnectionUserCancelled,
            ConnectionSuccess
        }

        /// <summary>
        /// Format text with the database name in {0}; unlike the texts below, it is not passed
        /// through tr.
        /// </summary>
        internal static String DatabaseDoesNotExist = "Database {0} does not exist.";
        private String m_connectionString = String.Empty;
        /// <summary>
        /// Command timeout in seconds for the metadata existence check and the four change-count
        /// queries run by the poller.
        /// </summary>
        private const Int32 defualtTimeoutSeconds = 5;

        // cancelation token for query changes tasks
        private CancellationTokenSource m_cts = new CancellationTokenSource();

        /// <summary>
        /// Selects the provider in DB() and GetID; MsSql and MySql produce a connection.
        /// </summary>
        private Database m_database;
        /// <summary>
        /// Snapshot of the last loaded rows plus the database change version. It is passed as the
        /// parameter object of the countChanged queries, replaced by LoadFromDatabase, and has
        /// last_version refreshed by UpdateVersion after each local write.
        /// </summary>
        LastVersion m_version = new LastVersion();

        /// <summary>
        /// Translates text with a fixed context name, so every message in this class shares one
        /// translation section.
        /// </summary>
        private static String tr(String text) { return Translator.Translate("SystemDataSQL", text); }
        /// <summary>
        /// {0} receives the ClientApp value that UpdateSchema reads from the database metadata.
        /// </summary>
        private readonly String AppUpdateNeeded = tr("Application update to version {0} needed.");
        private readonly String DatabaseUpdateNeeded = tr("Database schema need to be updated to be used with current version of the application.\r\nDo you want to perform the update?");
        private readonly String ImportQuestion = tr("Do you want to populate the remote database from local configuration?");
        private readonly String Error = tr("Error"); private readonly String Question = tr("Question");

        /// <summary>
        /// Metadata read from the database; it is null until UpdateSchema runs and supplies the
        /// cipher settings to Key() and the permissions to XmlPermissions.
        /// </summary>
        private KnownProperties m_properties;

        /// <summary>
        /// Matches every character that is not a letter, digit, space or hyphen; short IDs replace
        /// each match with "_", so "srv\SQL" becomes "srv_SQL".
        /// </summary>
        private static Regex idRegex = new Regex("[^a-zA-Z0-9 -]");
        /// <summary>
        /// AES is reported when the stored cipher name starts with "aes" in any case, such as
        /// "AES256"; any other cipher, and the state before properties load, gives None.
        /// </summary>
        public SCDBEncryption EncryptionMethod 
        {
            get 
            {
                if (m_properties == null || m_properties.Cipher == null) return SCDBEncryption.None;
                if ( m_properties.Cipher.ToLower().StartsWith("aes") ) return SCDBEncryption.AES;

                return SCDBEncryption.None;
            } 
        }

        /// <summary>
        /// NoAccess until metadata is known; otherwise the value that UpdateSchema detected from
        /// the rights queries.
        /// </summary>
        public SCDBPermissions XmlPermissions
        {
            get
            { 
                if ( m_properties == null ) return SCDBPermissions.NoAccess;
                return m_properties.Permissions;
            }
        }

        /// <summary>
        /// Shared with the caller; every path in this class takes it in write mode, reads included,
        /// so a poll reload cannot swap XmlDocument in the middle of an operation.
        /// </summary>
        internal ReaderWriterLockSlim Lock;
        /// <summary>
        /// A poll reload replaces this object wholesale, while SetElement and RemoveElement edit it
        /// in place.
        /// </summary>
        internal XmlDocument XmlDocument;
        /// <summary>
        /// Set by Disconnect; the poller and SetElement stop when they see it.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// Display ID for the current connection, such as "Server: x Database: y".
        /// </summary>
        private String GetID()
        {
            return GetID(m_database, m_connectionString);
        }
        /// <summary>
        /// ID for the current connection with unsafe characters replaced, joined by underscores.
        /// </summary>
        private String GetShortID()
        {
            return GetID(m_database, m_connectionString, true);
        }
        /// <summary>
        /// Splits "key=value;" pairs, lowercasing keys but not values. Pairs with no '=' or with
        /// more than one '=' are skipped, a repeated key makes Dictionary.Add throw, and "database"
        /// wins over "initial catalog". An empty string is returned when neither key is present.
        /// </summary>
        private String GetDatabaseName()
        {
            Dictionary<String, String> data = new Dictionary<string, string>();
            foreach (var item in m_connectionString.Split(";".ToCharArray()))
            {
                String[] attr = item.Split("=".ToCharArray());
                if (attr.Length != 2) continue;
                data.Add(attr[0].ToLower(), attr[1]);
            }
            string db;
            if (data.TryGetValue("database", out db)) return db;
            if (data.TryGetValue("initial catalog", out db)) return db;
            return String.Empty;
        }

        /// <summary>
        /// Uses the same pair parsing as GetDatabaseName. For example, MsSql with "Data
        /// Source=srv\SQL;Initial Catalog=Video Db" gives "Server: srv\SQL Database: Video Db"
        /// (labels translated), or "srv_SQL_Video Db" in short form, because spaces survive
        /// idRegex.
        /// </summary>
        public static string GetID(Database mode, string connectionString, Boolean shortFormat = false)
        {
            Dictionary<String, String> data = new Dictionary<string, string>();
            foreach (var item in connectionString.Split(";".ToCharArray()))
            {
                String[] attr = item.Split("=".ToCharArray());
                if (attr.Length != 2) continue;
                data.Add(attr[0].ToLower(), attr[1]);
            }
            StringBuilder sb = new StringBuilder();
            String val = null;

            // The server key depends on the provider: MySql reads "server" and MsSql reads "data
            // source". Any other value throws before the database part is examined.
            switch (mode)
            {
                case Database.MySql:
                    {
                        if (data.TryGetValue("server", out val))
                        {
                            if (shortFormat) sb.Append(idRegex.Replace(val, "_"));
                            else sb.AppendFormat(tr("Server: {0}"), val);
                        }
                        break;
                    }
                case Database.MsSql:
                    {
                        if (data.TryGetValue("data source", out val))
                        {
                            if (shortFormat) sb.Append(idRegex.Replace(val, "_"));
                            else sb.AppendFormat(tr("Server: {0}"), val);
                        }
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException(String.Format("Database {0} is not supported", mode));
                    }
            }

            // Only one database part is added; "database" takes precedence, and the separator is
            // inserted only when a server part exists.
            if (data.TryGetValue("database", out val))
            {
                if (shortFormat)
                {
                    if (sb.Length > 0) sb.Append("_");
                    sb.Append(idRegex.Replace(val, "_"));
                }
                else
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.AppendFormat(tr("Database: {0}"), val);
                }
            }
            else if (data.TryGetValue("initial catalog", out val))
            {
                if (shortFormat)
                {
                    if (sb.Length > 0) sb.Append("_");
                    sb.Append(idRegex.Replace(val, "_"));
                }
                else
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.AppendFormat(tr("Database: {0}"), val);
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Taking the write lock waits for any running poll or edit to finish; cancelling m_cts
        /// ends the pending delay, so the poll loop stops at its next round.
        /// </summary>
        public void Disconnect() // prevent any further actions on this connection (used when app logouts from database)
        {
            Lock.EnterWriteLock();
            m_disposed = true;
            m_cts?.Cancel();
            Lock.ExitWriteLock();
        }

        //async only
        public static void Create(XmlDocument other, Database database, string connectionString, ReaderWriterLockSlim sem, Action<SystemDataSql, ConnectionStatus, string> connectionStatus)
        {
            // The connection work runs on the thread pool, so the callback is invoked on a worker
            // thread and UI callers must marshal back themselves.
            Task.Run(() =>
            {
                try
                {
                    SystemDataSql res = new SystemDataSql(database, connectionString, sem, other);
                    connectionStatus?.Invoke(res, ConnectionStatus.ConnectionSuccess, null);
                }
                catch (ConnectionErrorException e)
                {
                    // ConnectionErrorException carries its own status; every other failure is
                    // reported as ConnectionError with the exception message.
                    connectionStatus?.Invoke(null, e.Status, e.Message);
                }
                catch (Exception e)
                {
                    connectionStatus?.Invoke(null, ConnectionStatus.ConnectionError, e.Message);
                }
            });
        }

        /// <summary>
        /// The write lock is held through the schema check, metadata update, optional import and
        /// first load, and is released before polling starts, because the poll continuation takes
        /// the same lock.
        /// </summary>
        private SystemDataSql(Database database, string connectionString, ReaderWriterLockSlim lck, XmlDocument content)
        {

            m_connectionString = connectionString;
            m_database = database;
            Lock = lck;
            Lock.EnterWriteLock();
            bool empty;
            try
            {
                // When the user refuses the upgrade or the database needs a newer application, the
                // constructor throws, so Create reports an error instead of an object without a
                // document.
                if (UpdateSchema(out empty, out m_properties) == false) throw new OperationCanceledException(); // can not update schema
                // After a successful UpdateSchema, properties stay null only when no metadata
                // table existed and no upgrade script ran.
                if (m_properties == null) throw new InvalidOperationException("Database properties must be known");
                // Must follow the schema step, because it writes to the metadata table and fills
                // the crypto values that Key() needs during the load below. A user without write
                // rights cannot write it and reads the database as it is.
                if (m_properties.Permissions == SCDBPermissions.ReadWrite) UpdateMetadata();
                // Import is offered only when the database has no devices, a local document was
                // given, and the user answers Yes. The load that follows rebuilds XmlDocument from
                // what the database now holds.
                if (empty && content!= null && TopMostMessageBox.Show(ImportQuestion, Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question,null) == DialogResult.Yes)
                {
                    UpdateOrCreate(content);
                }

                this.XmlDocument = LoadFromDatabase();
            }
            finally { Lock.ExitWriteLock(); }

            // Zero or a negative interval from settings disables polling entirely.
            QueryChanges(Settings.DatabaseChangesCheckInterval);
        }

        /// <summary>
        /// Cancelling the old source ends its pending delay as canceled, so the old loop stops; the
        /// new source drives a loop with the new interval.
        /// </summary>
        internal void ReconfigureQueryChanges(int intervalSeconds)
        {
            m_cts?.Cancel();
            m_cts = new CancellationTokenSource();
            QueryChanges(intervalSeconds);
        }
        /// <summary>
        /// Each call schedules one delayed continuation, which calls this method again from its
        /// finally block, forming a loop. Each round keeps the token source it was started with; once
        /// that source is cancelled the round returns without rescheduling.
        /// </summary>
        private void QueryChanges(int intervalSeconds)
        {
            if (intervalSeconds <= 0) return;
            var cts = m_cts;
            Task.Delay(new TimeSpan(0, 0, intervalSeconds), cts.Token).ContinueWith((Task t) =>
            {
                // ContinueWith runs whatever the delay's outcome, so cancellation has to be
                // checked here.
                if (t.IsCanceled || t.IsFaulted) return;
                bool changed = false;

                Lock.EnterWriteLock();
                try
                {
                    // Checked again after acquiring the lock, since Disconnect or a reconfigure
                    // may have cancelled while this continuation was waiting.
                    if (cts.IsCancellationRequested) return;

                    if (m_disposed) return;
                    int devicesCount;
                    int camerasCount;
                    int foldersCount;
                    int tagsCount;
                    using (DbAccess db = DB())
                    {
                        // Dapper binds the members of m_version as query parameters, so each count
                        // is taken relative to the last loaded snapshot.
                        devicesCount = db.Connection.QuerySingle<int>(db.Queries.countChangedDevices, m_version, commandTimeout: defualtTimeoutSeconds);
                        camerasCount = db.Connection.QuerySingle<int>(db.Queries.countChangedCameras, m_version, commandTimeout: defualtTimeoutSeconds);
                        foldersCount = db.Connection.QuerySingle<int>(db.Queries.countChangedFolders, m_version, commandTimeout: defualtTimeoutSeconds);
                        tagsCount = db.Connection.QuerySingle<int>(db.Queries.countChangedTags, m_version, commandTimeout: defualtTimeoutSeconds);
                    }
                    if (devicesCount > 0 || camerasCount > 0 || foldersCount > 0 || tagsCount > 0)
                    {
                        // Nulling a table's cached rows makes LoadFromDatabase query only that
                        // table again. For example, counts 0, 3, 0, 0 re-read cameras and reuse
                        // the cached devices, folders and tags.
                        if (devicesCount > 0) m_version.Devices = null;
                        if (camerasCount > 0) m_version.Cameras = null;
                        if (foldersCount > 0) m_version.Folders = null;
                        if (tagsCount > 0) m_version.Tags = null;
                        // The document is replaced rather than edited, so nodes obtained earlier
                        // through GetElementAsNode no longer belong to XmlDocument.
                        XmlDocument = LoadFromDatabase(m_version.Devices, m_version.Cameras, m_version.Folders, m_version.Tags);
                        changed = true;                        
                    }
                    return;
                }
                catch (Exception)
                {
                    // Any failure, such as a timeout, is dropped, and finally still releases the
                    // lock and reschedules, so an unreachable server only skips a round.
                    return;
                }
                finally
                {
                    Lock.ExitWriteLock();
                    // Raised after the lock is released, so handlers may call back into this
                    // object; the path is always empty.
                    if (changed) this.ExternalDatabaseChanged?.Invoke(string.Empty);
                    if (!cts.IsCancellationRequested) QueryChanges(intervalSeconds);
                }
            });
        }

        /// <summary>
        /// Shows a topmost Yes/No question naming the database and returns true only for Yes.
        /// </summary>
        public static bool AskCreateDB(String db)
        {
            return TopMostMessageBox.Show(tr("Database '" + db + "' does not exist or can not be used.\r\nDo you want create it?"), tr("Question"),MessageBoxButtons.YesNo, MessageBoxIcon.Question,null) == DialogResult.Yes;
        }

        /// <summary>
        /// CreateQueries maps version numbers to script arrays, and only keys above 255 count as
        /// schema versions. Pending versions run in ascending order inside the same transaction
        /// that also detects permissions and checks whether the database holds any device. The
        /// method returns false when the user declines or the application is too old, and after a
        /// rollback it rethrows any failure.
        /// </summary>
        private Boolean UpdateSchema(out bool empty, out KnownProperties properties)
        {
            DbConnection connection;
            Queries q;
            empty = true;
            properties = null;
            using (DbAccess db = DB())
            {
                connection = db.Connection;
                q = db.Queries;
                Dictionary<int, string[]> queries = q.CreateQueries();

                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    Boolean has_metadata = connection.QuerySingleOrDefault<bool>(q.checkIfTableExists, new { schema = q.schema, table = q.metadata_table_name }, commandTimeout: defualtTimeoutSeconds, transaction: transaction);

                    // For example, with keys {1, 256, 257, 258} and a stored version of 256, order
                    // becomes 257, 258. A stored version of 259 exceeds the maximum of 258 and
                    // stops with the app-update message.
                    var order = queries.Keys.Where(k => k > 255).OrderBy(v => v);
                    if (has_metadata)
                    {
                        // Built from every metadata row, so Version, ClientApp and the crypto
                        // settings come from the database.
                        properties = new KnownProperties(connection.Query<Metadata>(q.selectMetadata, transaction: transaction));
                        var version = properties.Version;

                        if (version > order.Max())
                        {
                            TopMostMessageBox.Show(String.Format(AppUpdateNeeded, properties.ClientApp), Error, MessageBoxButtons.OK, MessageBoxIcon.Stop,null);
                            return false;
                        }
                        order = order.Where(v => v > version).OrderBy(v => v);
                    }

                    // Declining returns false before any script runs; with nothing pending, no
                    // question is asked.
                    if (order.Count() > 0 && TopMostMessageBox.Show(DatabaseUpdateNeeded, Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question,null) == DialogResult.No)
                    {
                        return false; // no action needed
                    }

                    // Each pass applies every script of the lowest remaining version, then
                    // replaces properties with the metadata as it stands after that version.
                    while (order.Count() > 0)
                    {
                        int version = order.First();
                        string[] updates = queries[version];
                        for (int i = 0; i < updates.Length; i++)
                        {
                            String query = updates[i];
                            bool transactionCommited = false;
                            if (q.commitTransactionNeededFor.Count() > 0 && q.commitTransactionNeededFor.Any(c => query.Contains(c)))
                            {
                                // Must commit scheme creation in order be accessible from next part
                                transaction.Commit();
                                transactionCommited = true;
                            }
                            try
                            {
                                connection.Execute(query, transaction: transaction);
                            }
                            catch(Exception e)
                            {
                                if (!query.Contains("SET CHANGE_TRACKING = ON")) throw e; // error can be indored for this particular case only
                            }
                            // A script that needed a commit leaves the transaction finished, so a
                            // new one is opened for the following scripts and for the checks
                            // below.
                            if (transactionCommited) transaction = connection.BeginTransaction();
                        }
                        // Drops the version just applied; the remaining keys stay in ascending
                        // order. The metadata is read again (the scripts record their version), so
                        // the crypto settings of an upgraded database are kept.
                        order = order.Skip(1).OrderBy(v => v);
                        properties = new KnownProperties(connection.Query<Metadata>(q.selectMetadata, transaction: transaction));
                    }

                    // detect permissions
                    if (properties != null)
                    {
                        // Write rights are checked first and read rights only when write is
                        // denied; when both queries return 0, Permissions keeps the value
                        // KnownProperties started with.
                        if (db.Connection.QuerySingle<int>(db.Queries.hasWriteRights, transaction: transaction) != 0) properties.Permissions = SCDBPermissions.ReadWrite;
                        else if (db.Connection.QuerySingle<int>(db.Queries.hasReadRights, transaction: transaction) != 0) properties.Permissions = SCDBPermissions.ReadOnly;
                    }
                    // is DB empty
                    empty = connection.QuerySingle<int>(q.countDevice, transaction: transaction) == 0;
                    // The device count was taken in this transaction, so empty reflects the
                    // database right after the upgrade.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    try
                    {
                        // A failing rollback is ignored so that the original exception is the one
                        // rethrown.
                        transaction.Rollback();
                    }
                    catch { }
                    throw e;
                }
            }

            return true;
        }

        /// <summary>
        /// Upserts one metadata row inside the caller's transaction: it updates when a row with
        /// this key already exists, otherwise it inserts, using the Metadata object as parameters.
        /// </summary>
        private void UpdateProperty(DbAccess access, Metadata item, DbTransaction transaction)
        {
            if (access.Connection.QuerySingle<int>(access.Queries.countProperty, item, transaction: transaction) > 0)
            {
                access.Connection.Execute(access.Queries.updateProperty, item, transaction: transaction);
            }
            else
            {
                access.Connection.Execute(access.Queries.insertProperty, item, transaction: transaction);
            }
        }

        /// <summary>
        /// Records this application's title and version as clientapp on every connect; this is the
        /// text that AppUpdateNeeded later shows to older clients. Crypto settings are written only
        /// where m_properties lacks them, so existing salt, cipher, KDF and iterations are left
        /// unchanged. m_properties is updated in memory before the commit, so Key() sees the same
        /// values.
        /// </summary>
        private void UpdateMetadata()
        {
            using (DbAccess db = DB())
            {
                DbConnection connection = db.Connection;
                Queries q = db.Queries;
                DbTransaction transaction = connection.BeginTransaction();
                try
                {

                    List<Metadata> setItems = new List<Metadata>();
                    // The stored value is the assembly title and product version separated by a
                    // space.
                    Metadata app = new Metadata("clientapp", String.Format("{0} {1}", Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title, VersionInfo.ProductVersion));
                    m_properties.Set(app);
                    setItems.Add(app);

                    if (m_properties.Salt == null || m_properties.Salt.Length == 0)
                    {
                        // The salt is stored as Base64 text in the metadata table.
                        Metadata salt_base64 = new Metadata("crypto_salt", Convert.ToBase64String(EncryptionDefaults.Salt));
                        m_properties.Set(salt_base64);
                        setItems.Add(salt_base64);
                    }
                    if (String.IsNullOrEmpty(m_properties.Cipher))
                    {
                        Metadata cipher = new Metadata("crypto_cipher", EncryptionDefaults.Cipher.ToString());
                        m_properties.Set(cipher);
                        setItems.Add(cipher);
                    }
                    if (String.IsNullOrEmpty(m_properties.KDF))
                    {
                        Metadata kdf = new Metadata("crypto_kdf", EncryptionDefaults.KDF.ToString());
                        m_properties.Set(kdf);
                        setItems.Add(kdf);
                    }
                    // A zero or negative iteration count counts as missing and is replaced by the
                    // default.
                    if (m_properties.Iterations <= 0)
                    {
                        Metadata iterations = new Metadata("crypto_iterations", EncryptionDefaults.Iterations.ToString());
                        m_properties.Set(iterations);
                        setItems.Add(iterations);
                    }
                    foreach (var item in setItems)
                    {
                        UpdateProperty(db, item, transaction);
                    }

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }

            }
        }

        /// <summary>
        /// Builds a new key from the configured column password and the current metadata on each
        /// call; callers dispose it with using.
        /// </summary>
        private Encryption Key()
        {
            return new Encryption(Settings.DatabaseColumnPassword, m_properties);
        }

        /// <summary>
        /// Opens a new DbAccess on each call, so the poller and each edit use separate connections,
        /// each disposed by its caller.
        /// </summary>
        private DbAccess DB()
        {
            DbAccess dbContext = null;
            if (m_database == Database.MsSql)
            {
                dbContext = ConnectionFactory.Connection(m_connectionString);
            }
            else if (m_database == Database.MySql)
            {
                dbContext = MySql.ConnectionFactory.Connection(m_connectionString);
            }
            else
            {
                throw new NotSupportedException(string.Format("Database {0} is not supported", m_database));
            }
            return dbContext;
        }

        /// <summary>
        /// Raised after local edits, with the path and the new value, or null for removals.
        /// </summary>
        public event DatabaseChangedEvent DatabaseChanged;
        /// <summary>
        /// Raised by the poller only when a reload happened.
        /// </summary>
        public event DBChangedByExternalEvent ExternalDatabaseChanged;

        /// <summary>
        /// Reads from whichever document the poller installed most recently.
        /// </summary>
        public String GetElement(String path, ref bool ok)
        {
            return SystemDataXML.GetElement(XmlDocument, path, ref ok);
        }

        // tag ignored
        public Boolean SetElement(String path, String value, object oTag)
        {
            return SetElement(path, value);
        }

        /// <summary>
        /// The returned element stays attached to the document that was current during the call.
        /// </summary>
        public XmlElement GetElementAsNode(String path)
        {
            XmlElement el = null;
            Lock.EnterWriteLock();
            try
            {
                // Resolved relative to the root element; the result is null when there is no root,
                // no match, or a non-element match.
                el = XmlDocument.DocumentElement?.SelectSingleNode(path) as XmlElement;
            }
            finally
            {
                Lock.ExitWriteLock();
            }
            return el;
        }

        /// <summary>
        /// The write lock keeps the poller from replacing the document while its OuterXml is
        /// serialized and written with the password.
        /// </summary>
        public void Export(String file, SecureString password)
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

        /// <summary>
        /// Builds one element per camera. Every public property carrying an XPathAttribute becomes
        /// a node value at that XPath, and the key is passed to GetXMLValue along with each
        /// property value.
        /// </summary>
        private List<XmlElement> GetCameras(XmlDocument doc, IEnumerable<Camera> cameras, Encryption key)
        {
            List<XmlElement> devices = new List<XmlElement>();
            foreach (var camera in cameras)
            {
                XmlElement cameraElement = doc.CreateElement(camera.xmlNodeName());
                foreach (PropertyInfo prop in camera.GetType().GetProperties())
                {
                    XPathAttribute xpathAttribute = prop.GetCustomAttribute<XPathAttribute>();
                    if (xpathAttribute != null)
                    {
                        cameraElement.SetNodeValue(xpathAttribute.XPath, xpathAttribute.GetXMLValue(prop.GetValue(camera), key));
                    }
                }
                devices.Add(cameraElement);
            }
            return devices;
        }

        /// <summary>
        /// Builds device elements the same way as cameras, then appends the device's camera
        /// elements as children.
        /// </summary>
        private IEnumerable<XmlElement> GetDevices(XmlDocument doc, IEnumerable<Device> devices, Encryption key)
        {
            List<XmlElement> res = new List<XmlElement>();
            foreach (Device device in devices)
            {
                XmlElement deviceElement = doc.CreateElement(device.xmlNodeName());
                foreach (PropertyInfo prop in device.GetType().GetProperties())
                {
                    XPathAttribute xpathAttribute = prop.GetCustomAttribute<XPathAttribute>();
                    if (xpathAttribute != null)
                    {
                        var value = prop.GetValue(device);
                        deviceElement.SetNodeValue(xpathAttribute.XPath, xpathAttribute.GetXMLValue(value, key));
                    }
                }
                var cameras = GetCameras(doc, device.Cameras, key);
                foreach (var camera in cameras)
                {
                    deviceElement.AppendChild(camera);
                }

                XmlElement tags = doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.tags]);
                foreach (Tag tag in device.Tags)
                {
                    XmlElement tagElement = doc.CreateElement(tag.name);
                    tagElement.AppendChild(doc.CreateTextNode(tag.value));
                    tags.AppendChild(tagElement);
                }
                deviceElement.AppendChild(tags);
                res.Add(deviceElement);
            }
            return res;
        }

        /// <summary>
        /// Starts a fresh system/devices document. Any table argument that is null is queried; a
        /// table passed in is reused. All reads and the current change version come from one
        /// transaction, so the snapshot and version match. When reading fails, the transaction is
        /// rolled back and the exception is rethrown.
        /// </summary>
        protected XmlDocument LoadFromDatabase(IEnumerable<Device> devices = null, IEnumerable<Camera> cameras = null, IEnumerable<Folder> folders = null, IEnumerable<Tag> tags = null)
        {
            var xml = new XmlDocument();
            XmlElement sys = xml.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.system]);
            xml.AppendChild(sys);
            XmlElement devs = xml.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.devices]);
            sys.AppendChild(devs);

            using (DbAccess db = DB())
            using (Encryption key = Key())
            {
                Queries q = db.Queries;
                DbConnection connection = db.Connection;
                DbTransaction transaction = db.BeginTransaction();
                try
                {
                    // Dapper buffers Query results by default, so these sequences can be
                    // enumerated again on later polls.
                    m_version = new LastVersion()
                    {
                        Devices = devices == null ? connection.Query<Device>(q.selectDevices, transaction: transaction) : devices,
                        Cameras = cameras == null ? connection.Query<Camera>(q.selectCameras, transaction: transaction) : cameras,
                        Folders = folders == null ? connection.Query<Folder>(q.selectFolders, transaction: transaction) : folders,
                        Tags = tags == null ? connection.Query<Tag>(q.selectTags, transaction: transaction) : tags,
                        last_version = connection.QuerySingle<int>(q.currentVersion, transaction: transaction)
                    };

                    // Lookups are built once, so each device finds its folder, cameras and tags by
                    // key instead of scanning lists.
                    var links = linkGroups(m_version.Folders);
                    var devicesCamerasDictionary = camerasByDevice(m_version.Cameras);
                    var devicesTagsDictionary = tagsByDevice(m_version.Tags);

                    foreach (var device in m_version.Devices)
                    {
                        Folder folder;
                        // A device without a matching folder keeps the Folder it already had; one
                        // without tags or cameras gets empty lists, also when it is a cached device.
                        if (links.TryGetValue(device.folder, out folder)) device.Folder = folder;
                        List<Tag> tagList;
                        device.Tags = devicesTagsDictionary.TryGetValue(device.id, out tagList) ? tagList : new List<Tag>();
                        List<Camera> camerasList;
                        device.Cameras = devicesCamerasDictionary.TryGetValue(device.id, out camerasList) ? camerasList : new List<Camera>();
                    }
                    // Committed before the XML is built, because only in-memory work follows.
                    transaction.Commit();
                    foreach (XmlElement device in GetDevices(xml, m_version.Devices, key))
                    {
                        devs.AppendChild(device);
                    }
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }

            return xml;
        }

        /// <summary>
        /// Groups tags by device_id, keeping query order inside each list; a null device_id makes
        /// Dictionary throw.
        /// </summary>
        private Dictionary<string, List<Tag>> tagsByDevice(IEnumerable<Tag> tags)
        {
            Dictionary<string, List<Tag>> res = new Dictionary<string, List<Tag>>();
            foreach (Tag tag in tags)
            {
                if (!res.ContainsKey(tag.device_id)) res.Add(tag.device_id, new List<Tag>());
                res[tag.device_id].Add(tag);
            }

            return res;
        }

        /// <summary>
        /// Groups cameras by device_id in the same way as tagsByDevice.
        /// </summary>
        private Dictionary<string, List<Camera>> camerasByDevice(IEnumerable<Camera> cameras)
        {
            Dictionary<string, List<Camera>> res = new Dictionary<string, List<Camera>>();
            foreach (Camera camera in cameras)
            {
                if (!res.ContainsKey(camera.device_id)) res.Add(camera.device_id, new List<Camera>());
                res[camera.device_id].Add(camera);
            }

            return res;
        }

        /// <summary>
        /// Two passes let a parent be found whatever order the rows come in. For example, {1,
        /// parent 0} and {2, parent 1} give folder 2 the Parent 1, while folder 1 keeps no Parent
        /// because id 0 is absent; a duplicate id throws.
        /// </summary>
        private Dictionary<int, Folder> linkGroups(IEnumerable<Folder> groups)
        {
            Dictionary<int, Folder> res = new Dictionary<int, Folder>();
            foreach (var f in groups)
            {
                res.Add(f.id, f);
            }
            foreach (var f in groups)
            {
                Folder parent;
                if (res.TryGetValue(f.parent_id, out parent)) f.Parent = parent;
            }
            return res;
        }


        /// <summary>
        /// Collects the numeric ID attributes of camera child elements and skips other nodes,
        /// missing IDs and non-numbers; ids "1", "2" and "x" give [1, 2].
        /// </summary>
        private List<int> GetLines(XmlElement deviecElement)
        {
            List<int> lines = new List<int>();
            foreach (var child in deviecElement.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element == null || element.Name != SCUtils.NodeNamesByTypes[SCNodeType.camera]) continue;
                string line = element.GetAttribute(SCUtils.IDAttributes[SCNodeType.camera]);
                int num;
                if (!String.IsNullOrEmpty(line) && Int32.TryParse(line, out num))
                {
                    lines.Add(num);
                }
            }
            return lines;
        }

        /// <summary>
        /// Walks a folder path one name at a time under parent, finding each folder or inserting
        /// it, and returns the id of the deepest folder. With parent 5 and ["A", "B"], it resolves
        /// A under 5 (say id 9), then B under 9, and returns B's id. An empty path returns parent
        /// itself.
        /// </summary>
        private int GetOrCreateFolder(DbAccess db, DbTransaction transaction, int parent, IEnumerable<String> groups, List<int> addedFolders = null)
        {
            DbConnection connection = db.Connection;
            Queries q = db.Queries;
            if (groups.Count() == 0) return parent;
            Folder folderParams = new Folder(parent, groups.FirstOrDefault(), 0, -1);
            var groupIDs = connection.Query<int>(q.selectFolderID, folderParams, transaction: transaction);
            if (groupIDs.Count() == 0)
            {
                db.Connection.Execute(q.insertChildFolder, folderParams, transaction: transaction);
                groupIDs = connection.Query<int>(q.selectFolderID, folderParams, transaction: transaction);
            }
            // FirstOrDefault yields 0 when the folder can be neither found nor created.
            folderParams.id = groupIDs.FirstOrDefault();
            // Each folder first touched in this pass gets the current list count as its position,
            // so positions run 0, 1, 2 in order of first appearance.
            if (addedFolders != null && !addedFolders.Contains(folderParams.id))
            {
                folderParams.position = addedFolders.Count;
                connection.Execute(q.updateGroupOrder, folderParams, transaction: transaction);
                addedFolders.Add(folderParams.id);
            }
            return GetOrCreateFolder(db, transaction, groupIDs.FirstOrDefault(), groups.Skip(1), addedFolders);
        }

        /// <summary>
        /// The device's group value is a path split on '|': the first segment is a top-level folder
        /// and the rest nest below it. For example, "Site|Floor 1|East" sets device.folder to
        /// East's id. An empty group leaves the top-level lookup with the folder as constructed
        /// here and no nested path.
        /// </summary>
        private void GetOrCreateFolder(Device device, DbAccess db, DbTransaction transaction, XmlElement deviceElement, List<int> addedFolders = null)
        {
            DbConnection connection = db.Connection;
            Queries q = db.Queries;
            string groups = deviceElement.GetNodeValue(SCDevice.ChildNodesNames[SCDevice.ChildNodes.group]);
            Folder parent = new Folder(String.Empty, 0, -1);
            string[] parentFolders = Enumerable.Empty<string>().ToArray();
            if (!String.IsNullOrEmpty(groups))
            {
                string[] item = groups.Split("|".ToCharArray());
                parent.name = item.FirstOrDefault();
                parentFolders = item.Skip(1).ToArray();
            }

            var ids = connection.Query<int>(q.selectTopLevelFolderID, parent, transaction: transaction);
            if (ids.Count() == 0)
            {
                var inserted = connection.Execute(q.insertGroup, parent, transaction: transaction);
                // When the insert affects no rows, ids stays empty and parent.id becomes 0.
                if (inserted > 0)
                {
                    ids = connection.Query<int>(q.selectTopLevelFolderID, parent, transaction: transaction);
                }
            }
            parent.id = ids.FirstOrDefault();

            if (addedFolders != null && !addedFolders.Contains(parent.id))
            {
                parent.position = addedFolders.Count;
                connection.Execute(q.updateGroupOrder, parent, transaction: transaction);
                addedFolders.Add(parent.id);
            }

            device.folder = GetOrCreateFolder(db, transaction, parent.id, parentFolders, addedFolders);
        }

        private void UpdateOrCreateCameras(DbAccess db, DbTransaction transaction, XmlElement device, string deviceID, Encryption key)
        {
            DbConnection connection = db.Connection;
            Queries q = db.Queries;

            List<int> newLines = GetLines(device);
            foreach (Camera oldCamera in connection.Query<Camera>(q.selectCamerasIDsByDevice, new Camera() { device_id = deviceID }  , transaction: transaction))
            {
                // List.Remove takes only the first occurrence, so an XML line listed twice is
                // updated once and also inserted once.
                if (newLines.Remove(oldCamera.line))
                {
                    if (connection.Execute(q.updateCamera, Camera.Get(oldCamera, deviceID, device, key), transaction: transaction) != 1)
                        CmLog.Log(LoggingCategory.Database, "Not expected count while updating camera " + device.OuterXml);
                }
                else
                {
                    // remove camera from DB
                    if (connection.Execute(q.deleteCameraByID, oldCamera, transaction: transaction) != 1)
                        CmLog.Log(LoggingCategory.Database, "Not expected count while deleting camera " + device.OuterXml);
                }
            }
            // Unexpected affected-row counts here and above are only logged, so the surrounding
            // transaction continues.
            foreach (int line in newLines)
            {                
                if (connection.Execute(q.insertCamera, Camera.Get(deviceID, line, device, key), transaction: transaction) != 1)
                    CmLog.Log(LoggingCategory.Database, "Not expected count while adding camera " + device.OuterXml);
            }
        }

        /// <summary>
        /// Inserts each tag inside the caller's transaction; a count other than 1 is logged, not
        /// thrown.
        /// </summary>
        private void AddTags(DbAccess db, DbTransaction trasaction, List<Tag> tags)
        {
            Queries q = db.Queries;
            foreach (Tag tag in tags)
            {
                if (db.Connection.Execute(q.insertTag, tag, transaction: trasaction) != 1)
                    CmLog.Log(LoggingCategory.Database, "Not expected count while adding tag");
            }
        }

        private void DeleteTagsByDevice(DbAccess db, DbTransaction trasaction, Device device)
        {
            Queries q = db.Queries;
            db.Connection.Execute(q.deleteTagsByDeviceID, device, transaction: trasaction);
        }

        /// <summary>
        /// Empties the configuration in one transaction, removing tags and cameras before devices.
        /// Folders are then deleted leaf-first, repeatedly, until none remain; a three-level tree
        /// takes three passes.
        /// </summary>
        private void RemoveAllDevices()
        {
            using (DbAccess db = DB())
            {
                DbTransaction transaction = db.BeginTransaction();
                try
                {
                    Queries q = db.Queries;
                    db.Connection.Execute(q.deleteTags, transaction: transaction);

                    db.Connection.Execute(q.deleteCameras, transaction: transaction);

                    db.Connection.Execute(q.deleteDevices, transaction: transaction);

                    while (db.Connection.QuerySingle<int>(q.countFolders, transaction: transaction) > 0)
                    {
                        db.Connection.Execute(q.deleteLeafFolders, transaction: transaction);
                    }

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }
            }
        }
        /// <summary>
        /// The path item's ID is the device id. Its tags, cameras and the device row go in one
        /// transaction, and folders are left in place.
        /// </summary>
        private void RemoveDevice(XPathItem path)
        {
            using (DbAccess db = DB())
            {
                DbTransaction transaction = db.BeginTransaction();
                try
                {
                    Queries q = db.Queries;
                    Device device = new Device() { id = path.ID };
                    db.Connection.Execute(q.deleteTagsByDeviceID, device, transaction: transaction);

                    db.Connection.Execute(q.deleteCamerasByDeviceID, device, transaction: transaction);

                    db.Connection.Execute(q.deleteDeviceByID, device, transaction: transaction);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Clears every tag of the device named in the path.
        /// </summary>
        private void RemoveTags(XPathItem path)
        {
            using (DbAccess db = DB())
            {
                DbTransaction transaction = db.BeginTransaction();
                try
                {
                    Queries q = db.Queries;
                    db.Connection.Execute(q.deleteTagsByDeviceID, new Device() { id = path.ID }, transaction: transaction);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// The camera item's ID is used as the line number, together with the device ID.
        /// </summary>
        private void RemoveCamera(XPathItem device, XPathItem camera)
        {
            using (DbAccess db = DB())
            {
                DbTransaction transaction = db.BeginTransaction();
                try
                {
                    db.Connection.Execute(db.Queries.deleteCameraByDeviceAndLine, new { id = device.ID, line = camera.ID }, transaction: transaction);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }
            }
        }

        public Boolean RemoveElement(String path, object tag)
        {
            return this.RemoveElement(path);
        }

        /// <summary>
        /// The event fires after the lock is released, always with a null value; an exception from
        /// the removal propagates and no event is raised.
        /// </summary>
        public Boolean RemoveElement(String path)
        {
            Boolean result = RemoveElementInternal(path);
            DatabaseChanged?.Invoke(path, null);
            return result;
        }

        /// <summary>
        /// The XML is changed first; the database then mirrors the deepest node type in the path.
        /// An unparseable path triggers a full rewrite on the thread pool, which takes Lock once
        /// this method has released it.
        /// </summary>
        private Boolean RemoveElementInternal(String path)
        {
            Lock.EnterWriteLock();
            try
            {
                SystemDataXML.RemoveElement(XmlDocument, path);
                IEnumerable<XPathItem> components;
                if (!XPathItem.TryDecompose(path, out components))
                {
                    UpdateOrCreateAsync(); // On remove of default value is path not parseable, so we cal create whole database
                    return true;
                }
                // The last component decides what is removed; device is the first device component
                // in the path, or null when there is none.
                SCNodeType type = components.Last().Node;
                var device = components.FirstOrDefault(p => p.Node == SCNodeType.device);
                switch (type)
                {
                    case SCNodeType.devices: RemoveAllDevices(); break;
                    case SCNodeType.device: RemoveDevice(components.Last()); break;
                    case SCNodeType.tags: RemoveTags(device); break;
                    case SCNodeType.camera: RemoveCamera(device, components.Last()); break;
                    default: throw new NotSupportedException(String.Format("Element {0} not supported", SCUtils.NodeNamesByTypes[type]));
                }
                // Refreshes m_version.last_version after this write.
                UpdateVersion();
            }
            finally
            {
                Lock.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Reads every device and, inside one transaction, decrypts its url with the old key when
        /// that key encrypts, then re-encrypts with the new key when that one encrypts. Both keys
        /// use the same metadata and differ only by password. Cancellation throws, is caught like
        /// any error, and the transaction is never committed.
        /// </summary>
        public void Reencrypt(SecureString oldPass, SecureString newPass, Action<int, string> progress, CancellationToken ct)
        {
            Lock.EnterWriteLock();
            Int32 count = 0;
            String error = null;
            try
            {
                using (DbAccess db = DB())
                using (Encryption newKey = new Encryption(newPass, m_properties))
                using (Encryption oldKey = new Encryption(oldPass, m_properties))
                {
                    DbConnection connection = db.Connection;
                    DbTransaction transaction = db.BeginTransaction();
                    var devices = connection.Query<Device>(db.Queries.selectDevices, transaction: transaction).ToArray();
                    // With no devices, the loop is skipped and the division below never runs.
                    count = devices.Count();

                    for (int i = 0; i < count; i++)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }
                        Device device = devices[i];
                        if (oldKey.Encrypted)
                        {
                            device.url = oldKey.Decrypt(device.url, Encoding.Unicode, false);
                        }
                        if (newKey.Encrypted)
                        {
                            device.url = newKey.EncryptToBase64(device.url, Encoding.Unicode, false);
                        }
                        connection.Execute(db.Queries.updateURL, device, transaction: transaction);
                        // Progress is reported before the final step; for 4 devices the values are
                        // 0, 25, 50 and 75, and the finally block then sends 100.
                        if (progress != null) progress(i * 100 / count, null);
                    }
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                error = e.Message;

            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                Lock.ExitWriteLock();
                // Always reports 100 after the lock is released, with a null error on success or
                // the exception message on failure or cancellation.
                if (progress != null) progress(100, error);
            }
        }

        /// <summary>
        /// m_disposed is checked under the lock, and the lock is released again before
        /// SetElementInternal takes it itself; the event fires after the write.
        /// </summary>
        public Boolean SetElement(String path, String value)
        {
            try
            {
                Lock.EnterWriteLock();
                    if (m_disposed) return false;
            } finally { Lock.ExitWriteLock(); }
            Boolean result = SetElementInternal(path, value);
            DatabaseChanged?.Invoke(path, value);
            return result;
        }

        /// <summary>
        /// Walks from node up through its ancestors, itself included, and returns the first element
        /// with that local name, or null past the root.
        /// </summary>
        private XmlElement GetElementByName(XmlNode node, string name)
        {
            if (node == null) return null;
            if (node is XmlElement)
            {
                XmlElement el = node as XmlElement;
                if (el.LocalName == name) return el;
            }

            return GetElementByName(node.ParentNode, name);
        }

        /// <summary>
        /// The XML is set first, and SystemDataXML reports which node it touched. The path is then
        /// decomposed, and any trailing part it does not recognize is returned in unknown. An
        /// unparseable path triggers an asynchronous full rewrite, but only if the XML actually
        /// changed.
        /// </summary>
        private Boolean SetElementInternal(String path, String value)
        {
            Boolean set = false;
            Lock.EnterWriteLock();
            try
            {
                XmlNode appliedNode;
                set = SystemDataXML.SetElement(XmlDocument, path, value, out appliedNode);
                IEnumerable<XPathItem> items;
                String unknown;
                if (!XPathItem.TryDecompose(path, out items, out unknown, true))
                {
                    if (set) UpdateOrCreateAsync();
                    return set;
                }
                var last = items.Last();
                var device = items.FirstOrDefault(p => p.Node == SCNodeType.device);
                XmlElement deviceElement = null;
                if (device != null)
                {
                    // The device element, found by walking up from the node the XML update touched.
                    deviceElement = GetElementByName(appliedNode, SCUtils.NodeNamesByTypes[SCNodeType.device]);
                    if (deviceElement == null) throw new Exception("Device " + device.ID + " can not be retrieved from XML tree");
                }
                // Node types not listed here write nothing to the database, but UpdateVersion
                // still runs.
                switch (last.Node)
                {
                    case SCNodeType.system:
                    case SCNodeType.devices:
                        // A system or devices path may not carry unrecognized trailing parts,
                        // because the whole document is rewritten synchronously.
                        if (!String.IsNullOrEmpty(unknown)) throw new Exception("XPath " + path + " not valid for SQL database");
                        UpdateOrCreate(XmlDocument);
                        break;
                    case SCNodeType.device: UpdateOrCreateDevice(deviceElement); break;
                    case SCNodeType.tags: UpdateOrCreateTags(deviceElement); break;
                    case SCNodeType.camera: UpdateCameraOfDevice(device.ID, deviceElement); break;
                }
                UpdateVersion();
            }
            finally
            {
                Lock.ExitWriteLock();
            }
            return set;
        }

        /// <summary>
        /// Reads the current change version into m_version; failures are ignored, so a completed
        /// edit is not reported as failed.
        /// </summary>
        private void UpdateVersion()
        {
            try
            {
                using (DbAccess db = DB())
                {
                    DbConnection connection = db.Connection;
                    DbTransaction transaction = db.BeginTransaction();
                    m_version.last_version = connection.QuerySingle<int>(db.Queries.currentVersion, transaction: transaction);
                    transaction.Commit();
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs the camera sync for one device in its own transaction, rolling back and rethrowing
        /// on failure.
        /// </summary>
        private void UpdateCameraOfDevice(String deviceID, XmlElement xmlDevice)
        {
            using (DbAccess db = DB())
            using (Encryption key = Key())
            {
                DbConnection connection = db.Connection;
                DbTransaction transaction = db.BeginTransaction();
                try
                {
                    this.UpdateOrCreateCameras(db, transaction, xmlDevice, deviceID, key);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Parses the device from the XML and replaces its tags in a transaction of their own.
        /// </summary>
        private void UpdateOrCreateTags(XmlElement xmlDevice)
        {
            using (DbAccess db = DB())
            using (Encryption key = Key())
            {
                DbConnection connection = db.Connection;
                DbTransaction transaction = db.BeginTransaction();
                try
                {
                    this.UpdateOrCreateTags(db, transaction, Device.FromXML(xmlDevice, key));

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Tags are replaced wholesale: every tag of the device is deleted and the current list is
        /// inserted.
        /// </summary>
        private void UpdateOrCreateTags(DbAccess db, DbTransaction transaction, Device device)
        {
            DeleteTagsByDevice(db, transaction, device);

            AddTags(db, transaction, device.Tags);
        }

        /// <summary>
        /// The folder path is resolved first so that device.folder holds a valid id before the
        /// insert or update. Existence is checked by device id, and cameras and tags are then
        /// synced in the same transaction.
        /// </summary>
        private void UpdateOrCreateDevice(XmlElement xmlDevice)
        {
            using (DbAccess db = DB())
            using (Encryption key = Key())
            {
                DbConnection connection = db.Connection;
                DbTransaction transaction = db.BeginTransaction();
                try
                {
                    Device device = Device.FromXML(xmlDevice, key);
                    List<int> appliedFolders = new List<int>();
                    GetOrCreateFolder(device, db, transaction, xmlDevice, appliedFolders);
                    bool devicedExists = connection.QuerySingle<int>(db.Queries.countDeviceByID, device, transaction: transaction) > 0;
                    String queryToUse = devicedExists ? db.Queries.updateDevice : db.Queries.insertDevice;
                    // A new device, or one with a negative position, takes the max position plus
                    // one: a maximum of 4 gives 5, while a result of 0 is kept as 0.
                    if (!devicedExists || device.position < 0)
                    {
                        device.position = connection.QuerySingle<int>(db.Queries.maxPos, device, transaction: transaction);
                        if (device.position > 0) device.position++;
                    }
                    if (connection.Execute(queryToUse, device, transaction: transaction) != 1)
                    {
                        CmLog.Log(LoggingCategory.Database, "Not expected count while adding/updating device " + xmlDevice.OuterXml);
                        // Returns before Commit, so the folder rows and the device write above are
                        // not committed here.
                        return;
                    }                    

                    this.UpdateOrCreateCameras(db, transaction, xmlDevice, device.id, key);

                    this.UpdateOrCreateTags(db, transaction, device);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Fire-and-forget: the document is read under the write lock when the task runs, and an
        /// exception stays inside the task.
        /// </summary>
        internal void UpdateOrCreateAsync()
        {
            Task.Run(() =>
            {
                Lock.EnterWriteLock();
                try
                {
                    this.UpdateOrCreate(this.XmlDocument);
                }
                finally
                {
                    Lock.ExitWriteLock();
                }
            });
        }
        // remove devices that are not in XML        

        internal void UpdateOrCreate(XmlDocument doc)
        {
            // Rewrites the database from the whole document. All tags are cleared, and for every
            // device element under the first devices element the folder path, device row, cameras
            // and tags are written. Devices absent from the document and folders left unreferenced
            // are then deleted, and device order is renumbered. Sharing appliedFolders orders
            // folders by first appearance across the whole document.
            using (DbAccess db = DB())
            using (Encryption key = Key())
            {
                DbConnection connection = db.Connection;
                DbTransaction transaction = db.BeginTransaction();
                // Existing IDs are captured before any change; each device found in the document
                // is struck off the list, so with {a, b, c} in the database and a, c, d in the
                // XML, only b remains to delete.
                List<String> oldIDs = connection.Query<String>(db.Queries.selectDeviceIDs, transaction: transaction).ToList();
                try
                {
                    List<int> appliedFolders = new List<int>();
                    // Clearing all tags up front lets each device add its tags below without a
                    // delete per device.
                    connection.Execute(db.Queries.deleteTags, transaction: transaction);


                    XmlNodeList deivceList = doc.GetElementsByTagName(SCUtils.NodeNamesByTypes[SCNodeType.devices]);
                    if (deivceList != null && deivceList.Count > 0)
                    {
                        foreach (var item in deivceList[0].ChildNodes)
                        {
                            XmlElement element = item as XmlElement;
                            // Only direct device children count; text nodes and other elements are
                            // skipped.
                            if (element == null || element.Name != SCUtils.NodeNamesByTypes[SCNodeType.device]) continue;
                            Device device = Device.FromXML(element, key);
                            oldIDs.Remove(device.id);
                            GetOrCreateFolder(device, db, transaction, element, appliedFolders);
                            String queryToUse = connection.QuerySingle<int>(db.Queries.countDeviceByID, device, transaction: transaction) == 0 ? db.Queries.insertDevice : db.Queries.updateDevice;
                            if (connection.Execute(queryToUse, device, transaction: transaction) != 1)
                            {
                                CmLog.Log(LoggingCategory.Database, "Not expected count while adding/updating device " + element.OuterXml);
                            }

                            this.UpdateOrCreateCameras(db, transaction, element, device.id, key);

                            this.AddTags(db, transaction, device.Tags);
                        }
                    }
                    foreach (String oldID in oldIDs)
                    {
                        connection.Execute(db.Queries.deleteDeviceByID, new { id = oldID }, transaction: transaction);
                    }

                    // Folders that no device or folder references any more after the rewrite are
                    // removed.
                    foreach (var f in connection.Query<int>(db.Queries.selectFoldersWithoutReferences, transaction: transaction))
                    {
                        connection.Execute(db.Queries.deleteGroupByID, new { id = f }, transaction: transaction);
                    }

                    // Runs last, after every device and folder change in this transaction.
                    connection.Execute(db.Queries.setDeviceOrder, transaction: transaction);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }
            }
        }
    }
}
