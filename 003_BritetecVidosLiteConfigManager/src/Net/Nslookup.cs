/*
 * Resolves a domain name asynchronously and reports through the result callback. GetHostAddresses
 * starts the lookup and passes the name as the async state. The callback finishes it and reports
 * success only when the name is non-empty, addresses came back, DeviceManager lists a device for
 * that name, and at least one IPv4 or IPv6 address survives filtering. The callback may run on a
 * thread other than the caller's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class Nslookup
        {
        /// <summary>
        /// Receives true with the filtered list on success. On failure it gets false with null, or
        /// false with an empty list when filtering removed every address.
        /// </summary>
        public Action<bool, List<IPAddress>> result;

        public void GetHostAddresses(string domainName)
        {
            try
            {
                // The name travels as async state so the callback can read it back for logging and
                // the device lookup.
                Dns.BeginGetHostAddresses(domainName, BeginGetHostAddressesCallback, domainName);
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.Communication, "Nslookup.Get: '" + domainName + "' " + ex.Message);

                // Exceptions raised while starting the lookup are reported synchronously on the
                // caller's thread.
                result?.Invoke(false, null);
            }
        }

        private void BeginGetHostAddressesCallback(IAsyncResult ar)
        {
            string domainName = "";

            if (ar.AsyncState != null)
            {
                domainName = ar.AsyncState.ToString();
            }

            if (ar.IsCompleted)
            {
                IPAddress[] addresses = null;
                try
                {
                    addresses = Dns.EndGetHostAddresses(ar);
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingType.Communication, "Nslookup.BeginGetHostAddressesCallback: '" + domainName + "' " + ex.Message);

                    result?.Invoke(false, null);
                    return;
                }

                if (domainName.Length == 0 || addresses == null || addresses.Length == 0)
                {
                    result?.Invoke(false, null);
                    return;
                }

                var devs = DeviceManager.GetDeviceListByDomainName(domainName);
                // A successful DNS answer still counts as failure when no device is listed for
                // this name.
                if (devs.Count() == 0)
                {
                    result?.Invoke(false, null);
                    return;
                }

                var lstAddresses = new List<IPAddress>();
                foreach (IPAddress ip in addresses)
                {
                    string sIp = ip.ToString();

                    if (sIp == null || sIp.Length == 0)
                        continue;

                    var family = ip.AddressFamily;

                    // Only IPv4 and IPv6 addresses are kept.
                    if (family != System.Net.Sockets.AddressFamily.InterNetwork // v4 address
                        && family != System.Net.Sockets.AddressFamily.InterNetworkV6 // v6 address
                        )
                    {
                        continue;
                    }

                    lstAddresses.Add(ip);
                }

                result?.Invoke(lstAddresses.Count > 0, lstAddresses);
            }
            else
            {
                CmLog.Log(LoggingType.Communication, "Nslookup.BeginGetHostAddressesCallback: Error resolve '" + domainName + "'");

                result?.Invoke(false, null);
            }
        }
    }
}
