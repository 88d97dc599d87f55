/*
 * Opens the system store on
 * Microsoft SQL Server (System.Data.SqlClient) and gives the statements in T-SQL. Change detection
 * uses SQL Server change tracking (CHANGETABLE); rights come from HAS_PERMS_BY_NAME. Not run here:
 * no SQL Server on this machine.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Britetec.SystemData.SQL.MsSql
{
    /// <summary>
    /// The connection is opened before the DbAccess is returned; the caller owns it, and disposing
    /// the DbAccess disposes the connection.
    /// </summary>
    internal static class ConnectionFactory
    {
        public static DbAccess Connection(string connectionString)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            // Open is not guarded here, so a failure to reach the server or log in reaches the
            // caller as the SqlClient exception.
            connection.Open();
            return new DbAccess(connection, new MsSqlQueries());
        }
    }

    internal class MsSqlQueries : Queries
    {
        /// <summary>
        /// Only these tables get change tracking enabled; changes to metadata are never counted by
        /// the countChanged queries.
        /// </summary>
        private static readonly string[] s_tables = { "devices", "cameras", "folders", "tags" };

        public override string schema => "dbo";
        public override string checkIfTableExists => "SELECT CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @schema AND TABLE_NAME = @table) THEN 1 ELSE 0 END";
        /// <summary>
        /// SQL Server refuses ALTER DATABASE inside a user transaction, so statements starting this
        /// way are marked to run outside the open transaction.
        /// </summary>
        public override string[] commitTransactionNeededFor => new[] { "ALTER DATABASE" };

        public override Dictionary<int, string[]> CreateQueries()
        {
            // Database-level change tracking has to be on before any table can enable it, so it
            // comes first; versions older than the two-day retention are cleaned up automatically.
            List<string> v256 = new List<string>
            {
                "ALTER DATABASE CURRENT SET CHANGE_TRACKING = ON (CHANGE_RETENTION = 2 DAYS, AUTO_CLEANUP = ON)",
                "CREATE TABLE metadata (name NVARCHAR(64) NOT NULL PRIMARY KEY, value NVARCHAR(MAX) NULL)",
                "CREATE TABLE folders (id INT IDENTITY(1,1) PRIMARY KEY, parent_id INT NOT NULL DEFAULT 0, name NVARCHAR(255) NOT NULL, position INT NOT NULL DEFAULT 0)",
                "CREATE TABLE devices (id NVARCHAR(64) NOT NULL PRIMARY KEY, url NVARCHAR(MAX) NULL, name NVARCHAR(255) NULL, mac NVARCHAR(32) NULL, type NVARCHAR(64) NULL, typeids NVARCHAR(255) NULL, firmware NVARCHAR(64) NULL, ctn NVARCHAR(64) NULL, pool NVARCHAR(16) NULL, folder INT NOT NULL DEFAULT 0, position INT NOT NULL DEFAULT 0)",
                "CREATE TABLE cameras (device_id NVARCHAR(64) NOT NULL, line INT NOT NULL, name NVARCHAR(255) NULL, PRIMARY KEY (device_id, line))",
                "CREATE TABLE tags (id INT IDENTITY(1,1) PRIMARY KEY, device_id NVARCHAR(64) NOT NULL, name NVARCHAR(255) NOT NULL, value NVARCHAR(MAX) NULL)",
            };
            foreach (string table in s_tables)
                v256.Add("ALTER TABLE " + table + " ENABLE CHANGE_TRACKING");
            // The version row is inserted after all tables and their tracking exist.
            v256.Add("INSERT INTO metadata (name, value) VALUES ('version', '256')");

            // Keyed by schema version: a new store runs 256 and then 257, while a store already at
            // 256 needs only the 257 script, which adds clusterid and updates the version row.
            return new Dictionary<int, string[]>
            {
                { 256, v256.ToArray() },
                { 257, new[]
                    {
                        "ALTER TABLE devices ADD clusterid NVARCHAR(64) NULL",
                        "UPDATE metadata SET value = '257' WHERE name = 'version'",
                    }
                },
            };
        }

        /// <summary>
        /// HAS_PERMS_BY_NAME gives 1 or 0, or NULL when it cannot be evaluated; ISNULL turns NULL
        /// into 0, so the query always returns a number.
        /// </summary>
        public override string hasWriteRights => "SELECT ISNULL(HAS_PERMS_BY_NAME('dbo.devices', 'OBJECT', 'UPDATE'), 0)";
        public override string hasReadRights => "SELECT ISNULL(HAS_PERMS_BY_NAME('dbo.devices', 'OBJECT', 'SELECT'), 0)";

        /// <summary>
        /// CHANGE_TRACKING_CURRENT_VERSION is NULL while tracking is off; that case reads as 0.
        /// </summary>
        public override string currentVersion => "SELECT ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0)";
        public override string countChangedDevices => "SELECT COUNT(*) FROM CHANGETABLE(CHANGES dbo.devices, @last_version) AS c";
        public override string countChangedCameras => "SELECT COUNT(*) FROM CHANGETABLE(CHANGES dbo.cameras, @last_version) AS c";
        public override string countChangedFolders => "SELECT COUNT(*) FROM CHANGETABLE(CHANGES dbo.folders, @last_version) AS c";
        public override string countChangedTags => "SELECT COUNT(*) FROM CHANGETABLE(CHANGES dbo.tags, @last_version) AS c";

        /// <summary>
        /// The CTE is updatable, so the numbers are written back to devices: positions 5, 5, 9 on
        /// ids b, a, c become a=0, b=1, c=2, because ties are broken by id.
        /// </summary>
        public override string setDeviceOrder => "WITH o AS (SELECT position, ROW_NUMBER() OVER (ORDER BY position, id) - 1 AS rn FROM devices) UPDATE o SET position = rn";
    }
}
