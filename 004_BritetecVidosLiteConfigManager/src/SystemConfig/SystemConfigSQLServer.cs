/*
 * The system configuration kept in
 * an SQL database (AppConfig dbMode MsSql or MySql). Connect opens SystemDataSql on a worker task
 * (schema upgrade, metadata, optional import of ImportFrom into an empty database, first load) and
 * reports the result like the file store does; values are read and written through it, changes made
 * by other clients come as ExternalDatabaseChanged, reload the model and hand the devices they add to
 * the device manager.
 */
using System;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Britetec.SystemData;
using Britetec.SystemData.SQL;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SystemConfigSQLServer : SystemConfig
    {
        private readonly Database m_database;
        private readonly string m_connectionString;
        private SystemDataSql m_sql;
        private bool m_connectRunning;

        /// <summary>Offered for import when the database is still empty (switch from the file store).</summary>
        public XmlDocument ImportFrom { get; set; }

        public SystemConfigSQLServer(Database database, string connectionString, bool isRootConfig)
            : base(null)
        {
            // ID comes from the database and the connection string, so two instances built with
            // equal values get the same ID.
            m_type = SCDBType.File;
            m_database = database;
            m_connectionString = connectionString;
            ID = SystemDataSql.GetID(database, connectionString);
            m_isRootConfig = isRootConfig;
        }

        /// <summary>
        /// Both are needed: the open flag and a live SystemDataSql. After Disconnect, m_sql is
        /// null, so this is false even if the flag is still set.
        /// </summary>
        public override bool IsDBOpen => m_dbIsOpen && m_sql != null;

        public override SCDBEncryption Encryption => m_sql != null ? m_sql.EncryptionMethod : base.Encryption;

        protected override SCDBPermissions Permissions => m_sql != null ? m_sql.XmlPermissions : SCDBPermissions.NoAccess;

        /// <summary>
        /// This is true unless all four hold: connected, open, not shutting down and ReadWrite
        /// permission. For example, a connected database with read-only permission is still
        /// read-only here.
        /// </summary>
        public override bool ReadOnly => ConnectionStatus != SCDBConnectionStatus.Connected || !IsDBOpen || m_shutdown || Permissions != SCDBPermissions.ReadWrite;

        public override void Connect()
        {
            if (ConnectionStatus == SCDBConnectionStatus.Connected)
            {
                // A second Connect on a connected store does not reconnect. HandleAlreadyConnected
                // handles the call instead.
                HandleAlreadyConnected();
                return;
            }
            // Between Create and its callback, any further Connect calls return here, so only one
            // attempt runs at a time.
            if (m_connectRunning)
                return;

            m_connectRunning = true;
            m_connectionStatus = SCDBConnectionStatus.ConnectPending;
            SystemDataSql.Create(ImportFrom, m_database, m_connectionString, m_safetyLock, (sql, status, message) =>
            {
                // The flag is cleared first on both paths, so Connect can be retried after a
                // failure.
                m_connectRunning = false;
                // A success status without a loaded document also counts as a failure.
                if (status != SystemDataSql.ConnectionStatus.ConnectionSuccess || sql == null || sql.XmlDocument == null)
                {
                    // OnDBClosed sets Disconnected itself and sends the failure only while still pending
                    CmLog.Log(LoggingCategory.Database, "SystemConfigSQLServer.Connect: " + status + " " + message);
                    OnDBClosed(Config.DbStatus.OpenError, message);
                    return;
                }
                // m_sql and its handlers are set before the status becomes Connected and before
                // OnDBOpened runs. The opened handling therefore already finds the database
                // reference.
                m_sql = sql;
                m_sql.DatabaseChanged += OnDBChanged;
                m_sql.ExternalDatabaseChanged += OnSystemChangedByExternal;
                m_connectionStatus = SCDBConnectionStatus.Connected;
                OnDBOpened();
            });
        }

        public override void Disconnect()
        {
            base.Disconnect();
            if (m_sql != null)
            {
                // The change handlers are detached before the connection closes, so later change
                // events do not reach this store.
                m_sql.DatabaseChanged -= OnDBChanged;
                m_sql.ExternalDatabaseChanged -= OnSystemChangedByExternal;
                m_sql.Disconnect();
                m_sql = null;
            }
            // Closed is reported and the store leaves SystemConfigCollection even when it was
            // never connected.
            OnDBClosed(Config.DbStatus.Closed, null);
            SystemConfigCollection.Remove(this, true);
        }

        public override void Disconnect(bool silent)
        {
            base.Disconnect(silent);
            // The parameterless overload runs base.Disconnect again after base.Disconnect(silent).
            Disconnect();
        }

        public override string GetValue(string path, string defVal)
        {
            // found starts true, and the lookup sets it to false on failure. So defVal is returned
            // only for a failed or impossible lookup, not for an empty stored value.
            bool found = true;
            string value = GetValue(path, ref found);
            return found ? value : defVal;
        }

        public override string GetValue(string path, ref bool ok)
        {
            // With no open database the result is "" and ok is false. An exception from m_sql
            // gives the same result.
            if (m_sql == null || !m_dbIsOpen)
            {
                ok = false;
                return "";
            }
            try
            {
                string result = m_sql.GetElement(path, ref ok);
                return ok ? result : "";
            }
            catch { ok = false; }
            return "";
        }

        protected override XmlElement GetValueAsNode(string path)
        {
            if (m_sql == null || !m_dbIsOpen) return null;
            try
            {
                // This gives null when the store is closed or the lookup throws.
                return m_sql.GetElementAsNode(path);
            }
            catch { }
            return null;
        }

        public override ISystemData GetConfigFileRef()
        {
            // This is null while not connected.
            return m_sql;
        }

        public override bool SetValue(string path, string val)
        {
            return SetValue(path, val, null);
        }

        public override bool SetValue(string path, string val, object oTag)
        {
            // Writes and removals only check for m_sql, not the open flag.
            if (m_sql == null) return false;
            return m_sql.SetElement(path, val, oTag);
        }

        public override bool RemoveValue(string path)
        {
            if (m_sql == null) return false;
            return m_sql.RemoveElement(path);
        }

        public override bool RemoveValue(string path, object oTag)
        {
            if (m_sql == null) return false;
            return m_sql.RemoveElement(path, oTag);
        }

        /// <summary>Re-encrypts the URL column after the column password changed; an error is shown.</summary>
        public void Reencrypt(SecureString oldPassword, SecureString newPassword)
        {
            if (m_sql == null) return;
            string error = null;
            // The progress callback ignores the percent and keeps the last non-null message as the
            // error. CancellationToken.None means the call cannot be cancelled.
            m_sql.Reencrypt(oldPassword, newPassword, (percent, message) => { if (message != null) error = message; }, CancellationToken.None);
            if (error != null)
            {
                CmLog.Log(LoggingCategory.Database, "SystemConfigSQLServer.Reencrypt: " + error);
                TopMostMessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void SetDetectChangesInterval(int seconds)
        {
            // This does nothing while not connected.
            m_sql?.ReconfigureQueryChanges(seconds);
        }

        private void OnSystemChangedByExternal(string changedBy)
        {
            CmLog.Log(LoggingCategory.Database, "SystemConfigSQLServer.OnSystemChangedByExternal: " + ID);
            // The model is reloaded and the new devices are handed over before the event is sent,
            // so listeners see the updated state.
            FetchConfig(false);
            AddDevicesToDeviceManager();
            SendDBChangedByExternalEvent();
        }
    }
}
