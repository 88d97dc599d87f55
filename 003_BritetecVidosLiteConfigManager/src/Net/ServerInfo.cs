/*
 * Holds a device together with a user name and a SecureString password. DeviceID and Name are read
 * from the device and are empty strings when no device is set, and ToString returns DeviceID.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Security;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class ServerInfo
    {
        public IDevice Device = null;

        public string DeviceID => Device != null ? Device.URL.ID : "";

        public string Name => Device != null ? Device.Name : "";

        public string User = "";
        /// <summary>
        /// The three-argument constructor replaces this default with the caller's SecureString.
        /// </summary>
        public SecureString Password = new SecureString();

        public ServerInfo()
        {
        }

        public ServerInfo(IDevice device)
        {
          Device = device;
        }
        public ServerInfo(IDevice device, string user, SecureString password)
        {
            Device = device;
            User = user;
            Password = password;
        }

      public override string ToString()
        {
            return DeviceID;
        }
    }
}
