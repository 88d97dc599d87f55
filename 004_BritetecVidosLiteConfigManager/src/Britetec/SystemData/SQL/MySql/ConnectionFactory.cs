/*
 * Opens the
 * system store on a MySQL or MariaDB server (MySqlConnector) and gives the statements in its
 * dialect. Change detection: one counter row (changes) is raised by triggers on every insert,
 * update and delete; an inserted or updated row takes the new value into its version column, a
 * deleted row leaves its version in the deleted table. Rights come from information_schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;

namespace Britetec.SystemData.SQL.MySql
{
    internal static class ConnectionFactory
    {
        public static DbAccess Connection(string connectionString)
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            // Only the unknown-database error is handled; every other MySqlException from Open
            // goes to the caller.
            try
            {
                connection.Open();
            }
            catch (MySqlException e) when (e.ErrorCode == MySqlErrorCode.UnknownDatabase)
            {
                // The failed connection is released before anything else is tried.
                connection.Dispose();
                // Offered as SystemDataSql.AskCreateDB says: the database is created when the user agrees.
                MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(connectionString);
                string database = builder.Database;
                // If the user declines, a ConnectionErrorException with status ConnectionError and
                // the database name in its message stops the open.
                if (!SystemDataSql.AskCreateDB(database))
                    throw new ConnectionErrorException(SystemDataSql.ConnectionStatus.ConnectionError, String.Format(SystemDataSql.DatabaseDoesNotExist, database));
                // With Database emptied, the second connection reaches the server without
                // selecting the database that does not exist yet.
                builder.Database = String.Empty;
                using (MySqlConnection server = new MySqlConnection(builder.ConnectionString))
                using (MySqlCommand create = new MySqlCommand("CREATE DATABASE `" + database.Replace("`", "``") + "`", server))
                {
                    server.Open();
                    create.ExecuteNonQuery();
                }
                // The original connection string is opened again now that the database exists; a
                // failure here is not caught.
                connection = new MySqlConnection(connectionString);
                connection.Open();
            }
            // The database of the open connection becomes the schema used by checkIfTableExists.
            return new DbAccess(connection, new MySqlQueries(connection.Database));
        }
    }

    internal class MySqlQueries : Queries
    {
        private static readonly string[] s_tables = { "devices", "cameras", "folders", "tags" };
        private readonly string m_database;

        public MySqlQueries(string database)
        {
            m_database = database;
        }

        public override string schema => m_database;
        public override string checkIfTableExists => "SELECT COUNT(*) > 0 FROM information_schema.TABLES WHERE TABLE_SCHEMA = @schema AND TABLE_NAME = @table";

        public override Dictionary<int, string[]> CreateQueries()
        {
            // The changes table holds one counter row (id 1) starting at 0; deleted logs a table
            // name with the counter value of each deletion.
            List<string> v256 = new List<string>
            {
                "CREATE TABLE metadata (name VARCHAR(64) NOT NULL PRIMARY KEY, value TEXT NULL)",
                "CREATE TABLE changes (id INT NOT NULL PRIMARY KEY, version BIGINT NOT NULL)",
                "INSERT INTO changes (id, version) VALUES (1, 0)",
                "CREATE TABLE deleted (tbl VARCHAR(16) NOT NULL, version BIGINT NOT NULL)",
                "CREATE TABLE folders (id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, parent_id INT NOT NULL DEFAULT 0, name VARCHAR(255) NOT NULL, position INT NOT NULL DEFAULT 0, version BIGINT NOT NULL DEFAULT 0)",
                "CREATE TABLE devices (id VARCHAR(64) NOT NULL PRIMARY KEY, url TEXT NULL, name VARCHAR(255) NULL, mac VARCHAR(32) NULL, type VARCHAR(64) NULL, typeids VARCHAR(255) NULL, firmware VARCHAR(64) NULL, ctn VARCHAR(64) NULL, pool VARCHAR(16) NULL, folder INT NOT NULL DEFAULT 0, position INT NOT NULL DEFAULT 0, version BIGINT NOT NULL DEFAULT 0)",
                "CREATE TABLE cameras (device_id VARCHAR(64) NOT NULL, line INT NOT NULL, name VARCHAR(255) NULL, version BIGINT NOT NULL DEFAULT 0, PRIMARY KEY (device_id, line))",
                "CREATE TABLE tags (device_id VARCHAR(64) NOT NULL, name VARCHAR(255) NOT NULL, value TEXT NULL, version BIGINT NOT NULL DEFAULT 0)",
            };
            // Each trigger first raises the counter and then uses it. FOR EACH ROW gives every row
            // its own value: with the counter at 7, an update of two rows gives them 8 and 9 and
            // leaves the counter at 9.
            foreach (string table in s_tables)
            {
                const string raise = "UPDATE changes SET version = version + 1 WHERE id = 1; ";
                v256.Add(String.Format("CREATE TRIGGER {0}_ins BEFORE INSERT ON {0} FOR EACH ROW BEGIN {1}SET NEW.version = (SELECT version FROM changes WHERE id = 1); END", table, raise));
                v256.Add(String.Format("CREATE TRIGGER {0}_upd BEFORE UPDATE ON {0} FOR EACH ROW BEGIN {1}SET NEW.version = (SELECT version FROM changes WHERE id = 1); END", table, raise));
                // A deleted row cannot keep a version, so the delete trigger logs the table name
                // with the raised counter in deleted instead.
                v256.Add(String.Format("CREATE TRIGGER {0}_del AFTER DELETE ON {0} FOR EACH ROW BEGIN {1}INSERT INTO deleted (tbl, version) SELECT '{0}', version FROM changes WHERE id = 1; END", table, raise));
            }
            // The version row is written after all tables and triggers exist.
            v256.Add("INSERT INTO metadata (name, value) VALUES ('version', '256')");

            return new Dictionary<int, string[]>
            {
                { 256, v256.ToArray() },
                { 257, new[]
                    {
                        "ALTER TABLE devices ADD COLUMN clusterid VARCHAR(64) NULL AFTER pool",
                        "UPDATE metadata SET value = '257' WHERE name = 'version'",
                    }
                },
            };
        }

        /// <summary>Counts the privilege on the devices table granted to the current user globally, on the database or on the table.</summary>
        private static string Rights(string privilege)
        {
            // CURRENT_USER() returns user@host, while GRANTEE is written as 'user'@'host'; quoting
            // both sides turns app@% into 'app'@'%'.
            const string grantee = "CONCAT('''', REPLACE(CURRENT_USER(), '@', '''@'''), '''')";
            // The right is counted at the global, database and table levels, so any count above 0
            // means it is held at one of them.
            return "SELECT COUNT(*) FROM ("
                + " SELECT PRIVILEGE_TYPE FROM information_schema.USER_PRIVILEGES WHERE GRANTEE = " + grantee
                + " UNION ALL SELECT PRIVILEGE_TYPE FROM information_schema.SCHEMA_PRIVILEGES WHERE GRANTEE = " + grantee + " AND DATABASE() LIKE TABLE_SCHEMA"
                + " UNION ALL SELECT PRIVILEGE_TYPE FROM information_schema.TABLE_PRIVILEGES WHERE GRANTEE = " + grantee + " AND TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'devices'"
                + ") p WHERE PRIVILEGE_TYPE = '" + privilege + "'";
        }

        public override string hasWriteRights => Rights("UPDATE");
        public override string hasReadRights => Rights("SELECT");

        /// <summary>
        /// The current counter is the version the next countChanged check compares against.
        /// </summary>
        public override string currentVersion => "SELECT version FROM changes WHERE id = 1";

        private static string Changed(string table)
        {
            // Adds the rows inserted or updated after @last_version to the deletions logged after
            // it: with @last_version 7, a device row at 8 and a logged device deletion at 9, the
            // result is 2.
            return "SELECT (SELECT COUNT(*) FROM " + table + " WHERE version > @last_version) + (SELECT COUNT(*) FROM deleted WHERE tbl = '" + table + "' AND version > @last_version)";
        }

        public override string countChangedDevices => Changed("devices");
        public override string countChangedCameras => Changed("cameras");
        public override string countChangedFolders => Changed("folders");
        public override string countChangedTags => Changed("tags");

        /// <summary>
        /// The numbering comes from a derived table that is built before the update, so devices can
        /// be read and updated in one statement, with the same 0-based order and tie-break by id as
        /// on SQL Server.
        /// </summary>
        public override string setDeviceOrder => "UPDATE devices d JOIN (SELECT id, ROW_NUMBER() OVER (ORDER BY position, id) - 1 AS rn FROM devices) o ON o.id = d.id SET d.position = o.rn";
    }
}
