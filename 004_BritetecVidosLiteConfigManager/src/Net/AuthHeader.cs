/*
 * The HTTP Authorization header of
 * a device: scheme "Basic" and, kept as a SecureString, the base64 of the device URL's
 * "user:password".
 */
using System;
using System.Net;
using System.Security;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class AuthHeader
    {
        public string Scheme { get; private set; }

        public SecureString Content { get; private set; }

        public static AuthHeader BasicAuthHeader(IDevice device)
        {
            SecureString content = null;
            SecureStringTools.Use(device.URL.SecurePassword, password =>
                content = SecureStringTools.SecureString(
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(device.URL.Username + ":" + password)), true));
            return new AuthHeader { Scheme = AuthenticationSchemes.Basic.ToString(), Content = content };
        }
    }
}
