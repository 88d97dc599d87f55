/*
 * The error of reading an ONVIF
 * answer into its objects (Deserializer); OnvifDevice logs it when a value's receiver raises it.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class DeserializerException : Exception
    {
        public DeserializerException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
