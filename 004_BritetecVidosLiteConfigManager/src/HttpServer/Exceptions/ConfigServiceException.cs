/*
 * The error a configuration
 * request of the web host's services ends with. ExceptionType names the kind; a number reported by
 * a device's configuration service is passed on cast to it.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.HttpServer.Exceptions
{
    public class ConfigServiceException : Exception
    {
        public enum ExceptionType
        {
            BadRequestParameters = 400,
            InternalServerError = 500
        }

        public ConfigServiceException(ExceptionType type)
            : base("Configuration service error: " + type)
        {
        }
    }
}
