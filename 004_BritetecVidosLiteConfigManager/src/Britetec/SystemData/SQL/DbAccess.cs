/*
 * One open connection to the SQL
 * store with the query texts of its engine. The connection factories of the engines create it; it
 * is disposed after each unit of work.
 */
using System;
using System.Data.Common;

namespace Britetec.SystemData.SQL
{
    internal class DbAccess : IDisposable
    {
        public DbConnection Connection { get; private set; }
        public Queries Queries { get; private set; }

        public DbAccess(DbConnection connection, Queries queries)
        {
            Connection = connection;
            Queries = queries;
        }

        public DbTransaction BeginTransaction()
        {
            return Connection.BeginTransaction();
        }

        public void Dispose()
        {
            Connection?.Dispose();
            Connection = null;
        }
    }
}
