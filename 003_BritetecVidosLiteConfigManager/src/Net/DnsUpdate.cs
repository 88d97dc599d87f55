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

		private static CLock m_lock;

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
				Dns.BeginGetHostAddresses(domainName, BeginGetHostAddressesCallback, domainName);
			}
			catch (Exception ex)
			{
				CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DnsUpdate.UpdateHostAddress: '" + domainName + "' " + ex.Message);
				SendEvent(domainName, successful: false);
			}
		}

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
				string text = "";
				if (ar.AsyncState != null)
				{
					text = ar.AsyncState.ToString();
				}
				if (ar.IsCompleted)
				{
					IPAddress[] array = null;
					try
					{
						array = Dns.EndGetHostAddresses(ar);
					}
					catch (Exception ex)
					{
						CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DnsUpdate.BeginGetHostAddressesCallback: '" + text + "' " + ex.Message);
						SendEvent(text, successful: false);
						return;
					}
					if (text.Length == 0 || array == null || array.Length == 0)
					{
						SendEvent(text, successful: false);
						return;
					}
					IEnumerable<IDevice> deviceListByDomainName = DeviceManager.GetDeviceListByDomainName(text);
					if (deviceListByDomainName.Count() == 0)
					{
						SendEvent(text, successful: false);
						return;
					}
					bool flag = false;
					bool flag2 = false;
					IPAddress[] array2 = array;
					foreach (IPAddress iPAddress in array2)
					{
						string text2 = iPAddress.ToString();
						if (text2 == null || text2.Length == 0)
						{
							continue;
						}
						switch (iPAddress.AddressFamily)
						{
						case AddressFamily.InterNetwork:
							{
								foreach (IDevice item in deviceListByDomainName)
								{
									item.URL.IpAddressV4 = text2;
								}
								flag = true;
								break;
							}
						case AddressFamily.InterNetworkV6:
							{
								foreach (IDevice item2 in deviceListByDomainName)
								{
									item2.URL.IpAddressV6 = text2;
								}
								flag2 = true;
								break;
							}
						}
					}
					if (flag || flag2)
					{
						foreach (IDevice item3 in deviceListByDomainName)
						{
							switch (item3.URL.IPVersion)
							{
							case Url.IPVersionEn.Unknown:
								if (flag)
								{
									item3.URL.IPVersion = Url.IPVersionEn.IPv4;
								}
								else
								{
									item3.URL.IPVersion = Url.IPVersionEn.IPv6;
								}
								break;
							case Url.IPVersionEn.IPv4:
								if (!flag)
								{
									item3.URL.IPVersion = Url.IPVersionEn.IPv6;
								}
								break;
							case Url.IPVersionEn.IPv6:
								if (!flag2)
								{
									item3.URL.IPVersion = Url.IPVersionEn.IPv4;
								}
								break;
							}
						}
					}
					SendEvent(text, flag || flag2);
				}
				else
				{
					CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DnsUpdate.BeginGetHostAddressesCallback: Error resolve '" + text + "'");
					SendEvent(text, successful: false);
				}
			}
		}

		private static void SCReplaceDeviceItem_Finished(SCReplaceDeviceItem scReplaceDeviceItem, bool success)
		{
			scReplaceDeviceItem.finished -= SCReplaceDeviceItem_Finished;
			if (m_scReplaceDeviceItem.ContainsKey(scReplaceDeviceItem))
			{
				scReplaceDeviceItem.Dispose();
				m_scReplaceDeviceItem.Remove(scReplaceDeviceItem);
				SendEvent(scReplaceDeviceItem.NewUrl.DomainName, successful: true);
			}
		}
	}
}
