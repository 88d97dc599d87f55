// A database of its own for one test on the MariaDB server of CM_SQL_TEST_CONNECTION, opened through
// SystemDataSql.Create like the program does, with the program's Yes/No questions answered Yes (or No).
using System;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Britetec.SystemData;
using Britetec.SystemData.SQL;
using MySqlConnector;

namespace Britetec.VidosLite.ConfigManager.Sql.Tests
{
    internal sealed class SqlTestDatabase : IDisposable
    {
        public static readonly string BaseConnectionString =
            Environment.GetEnvironmentVariable("CM_SQL_TEST_CONNECTION") ?? "Server=127.0.0.1;Port=3306;User ID=cm_test;Password=cm_test;Database=cm_test";

        /// <summary>User with SELECT only on the cm_test_* databases (created by .ci/run).</summary>
        public static readonly string ReadOnlyUser = Environment.GetEnvironmentVariable("CM_SQL_TEST_RO_USER") ?? "cm_test_ro";
        public static readonly string ReadOnlyPassword = Environment.GetEnvironmentVariable("CM_SQL_TEST_RO_PASSWORD") ?? "cm_test_ro";

        public string Name { get; }
        public string ConnectionString { get; }

        public SqlTestDatabase(string name = null)
        {
            Name = name ?? NewName();
            ConnectionString = new MySqlConnectionStringBuilder(BaseConnectionString) { Database = Name }.ConnectionString;
            Execute(BaseConnectionString, "CREATE DATABASE `" + Name + "`");
        }

        public static string NewName()
        {
            return "cm_test_" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>The same database as another (read-only) user.</summary>
        public string ConnectionStringAs(string user, string password)
        {
            return new MySqlConnectionStringBuilder(ConnectionString) { UserID = user, Password = password }.ConnectionString;
        }

        public MySqlConnection Open()
        {
            MySqlConnection c = new MySqlConnection(ConnectionString);
            c.Open();
            return c;
        }

        public static void Execute(string connectionString, string sql)
        {
            using (MySqlConnection c = new MySqlConnection(connectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, c))
            {
                c.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Opens the store as the program does; fails the test on any status but success.</summary>
        public SystemDataSql Connect(XmlDocument import = null, string connectionString = null, DialogResult answer = DialogResult.Yes)
        {
            TaskCompletionSource<SystemDataSql> done = new TaskCompletionSource<SystemDataSql>();
            using (new QuestionAnswerer(answer))
            {
                SystemDataSql.Create(import, Database.MySql, connectionString ?? ConnectionString, new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion), (sql, status, message) =>
                {
                    if (status == SystemDataSql.ConnectionStatus.ConnectionSuccess) done.TrySetResult(sql);
                    else done.TrySetException(new Exception(status + ": " + message));
                });
                if (!done.Task.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("SystemDataSql.Create");
            }
            return done.Task.Result;
        }

        public static SecureString Secure(string text)
        {
            SecureString s = new SecureString();
            foreach (char c in text) s.AppendChar(c);
            return s;
        }

        public void Dispose()
        {
            try { Execute(BaseConnectionString, "DROP DATABASE IF EXISTS `" + Name + "`"); } catch { }
        }

        /// <summary>Answers every message box the program shows meanwhile with the answer (or OK).</summary>
        private sealed class QuestionAnswerer : IDisposable
        {
            private volatile bool m_stop;
            private readonly Thread m_thread;

            public QuestionAnswerer(DialogResult answer)
            {
                m_thread = new Thread(() =>
                {
                    while (!m_stop)
                    {
                        Thread.Sleep(100);
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        {
                            if (!form.GetType().Name.Contains("MessageBox")) continue;
                            try
                            {
                                form.BeginInvoke((Action)(() =>
                                {
                                    Button[] buttons = form.Controls.OfType<Button>().ToArray();
                                    if (buttons.Length == 0) return;  // not laid out yet: next round
                                    form.DialogResult = buttons.Any(b => b.Text.Replace("&", "") == answer.ToString()) ? answer : DialogResult.OK;
                                }));
                            }
                            catch { }
                        }
                    }
                }) { IsBackground = true };
                m_thread.Start();
            }

            public void Dispose()
            {
                m_stop = true;
                m_thread.Join();
            }
        }
    }
}
