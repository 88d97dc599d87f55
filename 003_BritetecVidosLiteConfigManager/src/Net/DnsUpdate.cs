/*
 * Resolves domain names asynchronously with Dns.BeginGetHostAddresses and copies the resolved IPv4
 * and IPv6 addresses onto every device whose URL uses that name, then reports each name's outcome
 * through the static done event. UpdateHostAddress and UpdateHostAddresses only start lookups. The
 * shared callback does the work on a pool thread under one static lock, so results for different
 * names update device URLs one at a time. SendEvent queues the event onto
 * DeviceManager.SynchronizingObject, so subscribers run later on that object's thread. A lookup
 * that cannot start, a resolution error, an empty result or a name with no matching devices all
 * raise done with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Net
{
	public class DnsUpdate
	{
		public class CLock
		{
		}

		public delegate void DoneEvent(string domainName, bool successful);

		/// <summary>
		/// Static lock object taken by every callback, so concurrent lookups never write device
		/// URLs at the same time.
		/// </summary>
		private static CLock m_lock;

		/// <summary>
		/// Items are tracked by reference as both key and value; the finished handler acts only on
		/// items still present here.
		/// </summary>
		private static Dictionary<SCReplaceDeviceItem, SCReplaceDeviceItem> m_scReplaceDeviceItem;

		static DnsUpdate()
		{
			m_lock = new CLock();
			m_scReplaceDeviceItem = new Dictionary<SCReplaceDeviceItem, SCReplaceDeviceItem>();
		}

		public static event DoneEvent done;

		public static void UpdateHostAddress(string domainName)
		{
			try
			{
				// The name is passed as async state, because the callback has no other way to know
				// which lookup finished.
				Dns.BeginGetHostAddresses(domainName, BeginGetHostAddressesCallback, domainName);
			}
			catch (Exception ex)
			{
				CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DnsUpdate.UpdateHostAddress: '" + domainName + "' " + ex.Message);
				SendEvent(domainName, successful: false);
			}
		}

		/// <summary>
		/// Each name is started independently, so a name that throws at start-up is reported as
		/// failed and the rest still start.
		/// </summary>
		public static void UpdateHostAddresses(List<string> domainNames)
		{
			foreach (string domainName in domainNames)
			{
				try
				{
					Dns.BeginGetHostAddresses(domainName, BeginGetHostAddressesCallback, domainName);
				}
				catch (Exception ex)
				{
					CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DnsUpdate.UpdateHostAddresses: '" + domainName + "' " + ex.Message);
					SendEvent(domainName, successful: false);
				}
			}
		}

		private static void SendEvent(string domainName, bool successful)
		{
			// Skips queuing work when nobody listens; the delegate checks again with ?. because
			// subscribers may detach before it runs.
			if (DnsUpdate.done != null)
			{
				Resources.Devices.DeviceManager.SynchronizingObject.BeginInvoke(new Action(delegate
				{
					DnsUpdate.done?.Invoke(domainName, successful);
				}), null);
			}
		}

		private static void BeginGetHostAddressesCallback(IAsyncResult ar)
		{
			lock (m_lock)
			{
				string hostName = "";
				// Missing state leaves the name empty, which is treated as a failure once the
				// lookup has ended.
				if (ar.AsyncState != null)
				{
					hostName = ar.AsyncState.ToString();
				}
				if (ar.IsCompleted)
				{
					IPAddress[] addresses = null;
					try
					{
						// EndGetHostAddresses rethrows any resolution error, which is logged and
						// reported as a failed name.
						addresses = Dns.EndGetHostAddresses(ar);
					}
					catch (Exception ex)
					{
						CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DnsUpdate.BeginGetHostAddressesCallback: '" + hostName + "' " + ex.Message);
						SendEvent(hostName, successful: false);
						return;
					}
					if (hostName.Length == 0 || addresses == null || addresses.Length == 0)
					{
						SendEvent(hostName, successful: false);
						return;
					}
					IEnumerable<IDevice> deviceListByDomainName = DeviceManager.GetDeviceListByDomainName(hostName);
					if (deviceListByDomainName.Count() == 0)
					{
						SendEvent(hostName, successful: false);
						return;
					}
					bool hasIpV4 = false;
					bool hasIpV6 = false;
					// When several addresses share a family, later ones overwrite earlier ones:
					// two IPv4 results A then B leave every device holding B.
					foreach (IPAddress address in addresses)
					{
						string addressText = address.ToString();
						if (addressText == null || addressText.Length == 0)
						{
							continue;
						}
						// Addresses of other families are ignored and do not count as success.
						switch (address.AddressFamily)
						{
						case AddressFamily.InterNetwork:
							{
								foreach (IDevice device in deviceListByDomainName)
								{
									device.URL.IpAddressV4 = addressText;
								}
								hasIpV4 = true;
								break;
							}
						case AddressFamily.InterNetworkV6:
							{
								foreach (IDevice device in deviceListByDomainName)
								{
									device.URL.IpAddressV6 = addressText;
								}
								hasIpV6 = true;
								break;
							}
						}
					}
					if (hasIpV4 || hasIpV6)
					{
						foreach (IDevice device in deviceListByDomainName)
						{
							// Switches a device's preferred version only when its current one has
							// no result. Unknown becomes IPv4 if any IPv4 came back; an IPv4
							// device with only IPv6 results becomes IPv6, and the reverse.
							switch (device.URL.IPVersion)
							{
							case Url.IPVersionEn.Unknown:
								if (hasIpV4)
								{
									device.URL.IPVersion = Url.IPVersionEn.IPv4;
								}
								else
								{
									device.URL.IPVersion = Url.IPVersionEn.IPv6;
								}
								break;
							case Url.IPVersionEn.IPv4:
								if (!hasIpV4)
								{
									device.URL.IPVersion = Url.IPVersionEn.IPv6;
								}
								break;
							case Url.IPVersionEn.IPv6:
								if (!hasIpV6)
								{
									device.URL.IPVersion = Url.IPVersionEn.IPv4;
								}
								break;
							}
						}
					}
					// Reports success when at least one address of either family was applied.
					SendEvent(hostName, hasIpV4 || hasIpV6);
				}
				else
				{
					CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DnsUpdate.BeginGetHostAddressesCallback: Error resolve '" + hostName + "'");
					SendEvent(hostName, successful: false);
				}
			}
		}

		private static void SCReplaceDeviceItem_Finished(SCReplaceDeviceItem scReplaceDeviceItem, bool success)
		{
			// Detaches first, so the handler runs once per item even if the item signals again.
			scReplaceDeviceItem.finished -= SCReplaceDeviceItem_Finished;
			if (m_scReplaceDeviceItem.ContainsKey(scReplaceDeviceItem))
			{
				scReplaceDeviceItem.Dispose();
				m_scReplaceDeviceItem.Remove(scReplaceDeviceItem);
				// Reports the new URL's domain as updated once the tracked item is disposed and
				// removed.
				SendEvent(scReplaceDeviceItem.NewUrl.DomainName, successful: true);
			}
		}
	}
}
