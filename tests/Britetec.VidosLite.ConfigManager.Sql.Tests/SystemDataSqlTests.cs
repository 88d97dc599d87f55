// The jobs of the system database in SQL mode, each through SystemDataSql on MariaDB.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Britetec.SystemData;
using Britetec.SystemData.SQL;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Dapper;
using Xunit;
using ProgramSettings = Britetec.VidosLite.ConfigManager.Settings.Settings;

namespace Britetec.VidosLite.ConfigManager.Sql.Tests
{
    // One class: the tests share the program's static settings (column password, poll interval).
    public class SystemDataSqlTests
    {
        // The AppConfig settings the store reads (Settings.DatabaseChangesCheckInterval, DatabaseColumnPassword)
        private const string DetectChanges = "/config/directories/dbDetectChanges";
        private const string ColumnPassword = "/config/directories/dbColumnPassword";
        private const string MetadataValue = "SELECT value FROM metadata WHERE name = @name";
        private const string SetMetadata = "UPDATE metadata SET value = @value WHERE name = @name";
        private const string Device1 = "/system/devices/device[@id='d1']";
        private const string Device1Xml = "<url>http://user:secret@127.0.0.1:8080</url><name>Entrance</name><group>Site|Floor 1</group>"
            + "<camera id=\"1\"><name>Door</name></camera><camera id=\"2\"><name>Hall</name></camera><tags><room>12</room></tags>";

        public SystemDataSqlTests()
        {
            ProgramEnvironment.Ensure();
            ProgramSettings.SetInt(DetectChanges, 0);
            ProgramSettings.SetString(ColumnPassword, "");
        }

        private static string Get(SystemDataSql sql, string path)
        {
            bool ok = true;
            string value = sql.GetElement(path, ref ok);
            return ok ? value : null;
        }

        [Fact]
        public void CreatesTheSchemaOnAnEmptyDatabase()
        {
            using (var db = new SqlTestDatabase())
            {
                SystemDataSql sql = db.Connect();
                Assert.NotNull(sql.XmlDocument);
                Assert.Equal(SCDBPermissions.ReadWrite, sql.XmlPermissions);
                Assert.Equal(SCDBEncryption.AES, sql.EncryptionMethod);
                using (var c = db.Open())
                {
                    Assert.Equal("257", c.QuerySingle<string>(MetadataValue, new { name = "version" }));
                    Assert.StartsWith("ConfigManager", c.QuerySingle<string>(MetadataValue, new { name = "clientapp" }));
                }
                sql.Disconnect();
            }
        }

        [Fact]
        public void TheProgramOpensTheSqlStoreItsAppConfigNames()
        {
            using (var db = new SqlTestDatabase(ProgramEnvironment.DatabaseName))
            {
                db.Connect().SetElement(Device1, Device1Xml);
                var config = (SystemConfigSQLServer)SystemConfigCollection.CreateInstanceOfDefaultDatabase(true);
                SystemConfigCollection.Add(config);
                try
                {
                    config.Connect();
                    for (int i = 0; i < 100 && !config.IsDBOpen; i++) Thread.Sleep(100);
                    Assert.True(config.IsDBOpen);
                    Assert.False(config.ReadOnly);
                    Assert.Equal("Entrance", config.GetDeviceByUrlID(new RcppTools.Url("http://127.0.0.1:8080").ID)?.Name);
                }
                finally { config.Disconnect(); }
            }
        }

        [Fact]
        public void UpgradesAnOlderSchema()
        {
            using (var db = new SqlTestDatabase())
            {
                using (var c = db.Open())
                    foreach (string script in new Britetec.SystemData.SQL.MySql.MySqlQueries(db.Name).CreateQueries()[256]) c.Execute(script);

                SystemDataSql sql = db.Connect();
                sql.SetElement(Device1, "<name>Entrance</name><clusterid>7</clusterid>");
                using (var c = db.Open())
                {
                    Assert.Equal("257", c.QuerySingle<string>(MetadataValue, new { name = "version" }));
                    Assert.Equal("7", c.QuerySingle<string>("SELECT clusterid FROM devices WHERE id = @id", new { id = "d1" }));
                }
                sql.Disconnect();
            }
        }

        [Fact]
        public void DecliningTheSchemaUpgradeFailsTheConnection()
        {
            using (var db = new SqlTestDatabase())
            {
                using (var c = db.Open())
                    foreach (string script in new Britetec.SystemData.SQL.MySql.MySqlQueries(db.Name).CreateQueries()[256]) c.Execute(script);

                var e = Assert.Throws<AggregateException>(() => db.Connect(answer: DialogResult.No));
                Assert.StartsWith("ConnectionError", e.InnerException.Message);
                using (var c = db.Open()) Assert.Equal("256", c.QuerySingle<string>(MetadataValue, new { name = "version" }));
            }
        }

        [Fact]
        public void AnUpgradeKeepsTheColumnKeyOfTheEncryptedUrls()
        {
            using (var db = new SqlTestDatabase())
            {
                ProgramSettings.SetString(ColumnPassword, "first");
                db.Connect().Disconnect();
                // the salt a client of another run chose
                using (var c = db.Open()) c.Execute(SetMetadata, new { name = "crypto_salt", value = "AAECAwQFBgcICQoLDA0ODw==" });
                db.Connect().SetElement(Device1, Device1Xml);
                using (var c = db.Open())
                    c.Execute("ALTER TABLE devices DROP COLUMN clusterid; " + SetMetadata, new { name = "version", value = "256" });

                SystemDataSql upgraded = db.Connect();
                Assert.Equal("http://user:secret@127.0.0.1:8080", Get(upgraded, Device1 + "/url"));
                upgraded.Disconnect();
            }
        }

        [Theory]
        [InlineData("AES_192_CBC")]
        [InlineData("AES_256_CBC")]
        public void StoresAndReadsTheUrlUnderALongerKey(string cipher)
        {
            using (var db = new SqlTestDatabase())
            {
                ProgramSettings.SetString(ColumnPassword, "first");
                db.Connect().Disconnect();
                using (var c = db.Open()) c.Execute(SetMetadata, new { name = "crypto_cipher", value = cipher });
                db.Connect().SetElement(Device1, Device1Xml);

                SystemDataSql reopened = db.Connect();
                Assert.Equal("http://user:secret@127.0.0.1:8080", Get(reopened, Device1 + "/url"));
                reopened.Disconnect();
            }
        }

        [Fact]
        public void AddsChangesAndRemovesADeviceWithCamerasTagsAndFolder()
        {
            using (var db = new SqlTestDatabase())
            {
                SystemDataSql sql = db.Connect();
                sql.SetElement(Device1, Device1Xml);
                sql.SetElement(Device1 + "/camera[@id='2']/name", "Stairs");

                SystemDataSql other = db.Connect();
                Assert.Equal("Entrance", Get(other, Device1 + "/name"));
                Assert.Equal("Site|Floor 1", Get(other, Device1 + "/group"));
                Assert.Equal("Door", Get(other, Device1 + "/camera[@id='1']/name"));
                Assert.Equal("Stairs", Get(other, Device1 + "/camera[@id='2']/name"));
                Assert.Equal("12", Get(other, Device1 + "/tags/room"));

                sql.RemoveElement(Device1);
                using (var c = db.Open())
                {
                    Assert.Equal(0, c.QuerySingle<int>("SELECT COUNT(*) FROM devices"));
                    Assert.Equal(0, c.QuerySingle<int>("SELECT COUNT(*) FROM cameras"));
                    Assert.Equal(0, c.QuerySingle<int>("SELECT COUNT(*) FROM tags"));
                    Assert.Equal(2, c.QuerySingle<int>("SELECT COUNT(*) FROM folders"));
                }
                sql.Disconnect();
                other.Disconnect();
            }
        }

        [Fact]
        public void WritingTheWholeDeviceListDropsTheDevicesAndFoldersLeftOut()
        {
            using (var db = new SqlTestDatabase())
            {
                SystemDataSql sql = db.Connect();
                sql.SetElement("/system/devices", "<device id=\"d1\"><name>A</name><group>Old</group></device><device id=\"d2\"><name>B</name><group>Kept</group></device>");
                sql.SetElement("/system/devices", "<device id=\"d2\"><name>B</name><group>Kept</group></device>");
                using (var c = db.Open())
                {
                    Assert.Equal(new[] { "d2" }, c.Query<string>("SELECT id FROM devices").ToArray());
                    Assert.Equal(new[] { "Kept" }, c.Query<string>("SELECT name FROM folders").ToArray());
                }
                sql.Disconnect();
            }
        }

        [Fact]
        public void PollingDetectsAChangeMadeByAnotherConnection()
        {
            using (var db = new SqlTestDatabase())
            {
                SystemDataSql writer = db.Connect();
                ProgramSettings.SetInt(DetectChanges, 1);
                SystemDataSql reader = db.Connect();
                ManualResetEventSlim changed = new ManualResetEventSlim();
                reader.ExternalDatabaseChanged += by => changed.Set();

                writer.SetElement(Device1, Device1Xml);

                Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal("Entrance", Get(reader, Device1 + "/name"));
                reader.Disconnect();
                writer.Disconnect();
            }
        }

        [Fact]
        public void PollingDropsTheCamerasAndTagsAnotherConnectionRemoved()
        {
            using (var db = new SqlTestDatabase())
            {
                SystemDataSql writer = db.Connect();
                writer.SetElement(Device1, Device1Xml);
                ProgramSettings.SetInt(DetectChanges, 1);
                SystemDataSql reader = db.Connect();
                Assert.Equal("Hall", Get(reader, Device1 + "/camera[@id='2']/name"));

                // only the cameras and tags tables change, so the poll reuses the device rows
                writer.RemoveElement(Device1 + "/camera[@id='1']");
                writer.RemoveElement(Device1 + "/camera[@id='2']");
                writer.RemoveElement(Device1 + "/tags");

                for (int i = 0; i < 100 && (Get(reader, Device1 + "/camera[@id='2']/name") != null || Get(reader, Device1 + "/tags/room") != null); i++) Thread.Sleep(100);
                Assert.Null(Get(reader, Device1 + "/camera[@id='2']/name"));
                Assert.Null(Get(reader, Device1 + "/tags/room"));
                Assert.Equal("Entrance", Get(reader, Device1 + "/name"));
                reader.Disconnect();
                writer.Disconnect();
            }
        }

        [Fact]
        public void ADeviceAnotherClientAddsReachesTheProgramsDevices()
        {
            using (var db = new SqlTestDatabase())
            {
                db.Connect().Disconnect();
                ProgramSettings.SetInt(DetectChanges, 1);
                var config = new SystemConfigSQLServer(Database.MySql, db.ConnectionString, true);
                SystemConfigCollection.Add(config);
                try
                {
                    config.Connect();
                    for (int i = 0; i < 100 && !config.IsDBOpen; i++) Thread.Sleep(100);
                    SystemDataSql other = db.Connect();
                    other.SetElement(Device1, "<url>rcpp://127.0.0.1:26331</url><name>Entrance</name>");
                    string id = new RcppTools.Url("rcpp://127.0.0.1:26331").ID;
                    for (int i = 0; i < 100 && Resources.Devices.DeviceManager.GetDeviceByUrlID(id) == null; i++) Thread.Sleep(100);
                    Assert.Equal("Entrance", Resources.Devices.DeviceManager.GetDeviceByUrlID(id)?.Name);
                    other.Disconnect();
                }
                finally { config.Disconnect(); }
            }
        }

        [Fact]
        public void StoresTheUrlEncryptedAndReencryptsItWithANewKey()
        {
            using (var db = new SqlTestDatabase())
            {
                ProgramSettings.SetString(ColumnPassword, "first");
                SystemDataSql sql = db.Connect();
                sql.SetElement(Device1, Device1Xml);
                string stored;
                using (var c = db.Open()) stored = c.QuerySingle<string>("SELECT url FROM devices");
                Assert.DoesNotContain("secret", stored);

                string error = "not reported";
                sql.Reencrypt(SqlTestDatabase.Secure("first"), SqlTestDatabase.Secure("second"), (percent, e) => { if (percent == 100) error = e; }, CancellationToken.None);
                Assert.Null(error);
                using (var c = db.Open()) Assert.NotEqual(stored, c.QuerySingle<string>("SELECT url FROM devices"));

                ProgramSettings.SetString(ColumnPassword, "second");
                SystemDataSql reopened = db.Connect();
                Assert.Equal("http://user:secret@127.0.0.1:8080", Get(reopened, Device1 + "/url"));
                sql.Disconnect();
                reopened.Disconnect();
            }
        }

        [Fact]
        public void AStoredUrlTheColumnKeyCannotDecryptFailsTheConnection()
        {
            using (var db = new SqlTestDatabase())
            {
                // stored as plain text by a client without a column password
                db.Connect().SetElement(Device1, Device1Xml);

                ProgramSettings.SetString(ColumnPassword, "first");
                var e = Assert.Throws<AggregateException>(() => db.Connect());
                Assert.StartsWith("ConnectionError", e.InnerException.Message);
            }
        }

        [Fact]
        public void ExportsToTheFileStoreAndImportsItBack()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            using (var source = new SqlTestDatabase())
            using (var target = new SqlTestDatabase())
            {
                SystemDataSql sql = source.Connect();
                sql.SetElement(Device1, Device1Xml);
                sql.Export(file, SqlTestDatabase.Secure("filepass"));

                SystemDataFileClient.Password = SqlTestDatabase.Secure("filepass");
                SystemDataFileClient exported = new SystemDataFileClient(file, new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion), false, null);
                Assert.True(exported.IsEncrypted);

                SystemDataSql imported = target.Connect(exported.XmlDocument);
                Assert.Equal("Entrance", Get(imported, Device1 + "/name"));
                Assert.Equal("Hall", Get(imported, Device1 + "/camera[@id='2']/name"));
                Assert.Equal("Site|Floor 1", Get(imported, Device1 + "/group"));
                exported.Disconnect();
                sql.Disconnect();
                imported.Disconnect();
            }
            File.Delete(file);
        }

        [Fact]
        public void AUserWithoutWriteRightsIsReadOnly()
        {
            using (var db = new SqlTestDatabase())
            {
                db.Connect().Disconnect();
                SystemDataSql sql = db.Connect(connectionString: db.ConnectionStringAs(SqlTestDatabase.ReadOnlyUser, SqlTestDatabase.ReadOnlyPassword));
                Assert.Equal(SCDBPermissions.ReadOnly, sql.XmlPermissions);
                sql.Disconnect();
            }
        }
        [Fact]
        public void ACsvImportWithSiteAndLevelStoresTheDevicesInTheirFolders()
        {
            using (var db = new SqlTestDatabase())
            {
                db.Connect().Disconnect();
                var config = new SystemConfigSQLServer(Database.MySql, db.ConnectionString, true);
                SystemConfigCollection.Add(config);
                try
                {
                    config.Connect();
                    for (int i = 0; i < 100 && !config.IsDBOpen; i++) Thread.Sleep(100);
                    Assert.True(config.IsDBOpen);
                    var import = new ImportCsvToDatabaseDialog();
                    var rows = new[] { "Site;Floor 1;Door A;rcpp;127.0.0.1:26321;service;pw", "Site;;Hall B;rcpp;127.0.0.1:26322;service;pw" };
                    foreach (var field in new Dictionary<string, object> {
                        { "m_csvHeader", CsvHeader.Parse("Site;Level;DeviceName;Protocol;IpAddress;User;Password", ';') },
                        { "m_csvItems", rows.Select((row, i) => new CsvItem(i + 2, row.Split(';').ToList())).ToList() },
                        { "m_deviceProtocol", "https" } })
                        typeof(ImportCsvToDatabaseDialog).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(import, field.Value);
                    var started = import.Start();
                    string[] stored = new string[0], expected = { "Door A>Floor 1", "Hall B>Site" };
                    // a device row is written before its name and folder are set on it
                    for (int i = 0; i < 100 && !expected.SequenceEqual(stored); i++, Thread.Sleep(100))
                    {
                        Application.DoEvents();
                        using (var c = db.Open()) stored = c.Query<string>("SELECT CONCAT(d.name, '>', f.name) FROM devices d JOIN folders f ON f.id = d.folder ORDER BY d.name").ToArray();
                    }
                    Assert.True(started.IsCompleted && started.Exception == null);
                    Assert.Equal(expected, stored);
                    Assert.Equal("Site|Floor 1", config.GetDeviceByUrlID(new RcppTools.Url("rcpp://127.0.0.1:26321").ID).Group);
                    import.Dispose();
                }
                finally { config.Disconnect(); }
            }
        }
    }
}
