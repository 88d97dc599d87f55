/*
 * A device answered with data of
 * another type or size than the request reads (RcppDevice's type IDs, the software-update
 * resolution of a camera's platform and version).
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Exceptions
{
    using System;

    public class InvalidDatatTypeException : Exception
    {
        public InvalidDatatTypeException()
            : base("Invalid data type")
        {
        }
    }
}
