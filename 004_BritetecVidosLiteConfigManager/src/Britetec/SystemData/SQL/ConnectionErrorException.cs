/*
 * A failure to open the SQL store
 * that carries the status SystemDataSql.Create reports to its caller.
 */
using System;

namespace Britetec.SystemData.SQL
{
    internal class ConnectionErrorException : Exception
    {
        public SystemDataSql.ConnectionStatus Status { get; private set; }

        public ConnectionErrorException(SystemDataSql.ConnectionStatus status, string message)
            : base(message)
        {
            Status = status;
        }
    }
}
