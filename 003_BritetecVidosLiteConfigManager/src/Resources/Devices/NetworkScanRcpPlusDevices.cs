using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using Ixdalin.StoreManagerUI;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Implements the INetworkScanner Interface for Dependency Injection, calls NetworkScanner(s) of CM
    /// </summary>
    public class NetworkScanRcpPlusDevices : INetworkScanner
	{
		public static int ScanMode { get; set; } = 0; // 1 = IPv4, 2 = IPv6

		public delegate void NetworkScanEvent();
		public static event NetworkScanEvent networkScanBegin;

		public delegate void NetworkScanDoneEvent(IEnumerable<IDevice> devices);
		public static event NetworkScanDoneEvent networkScanDone;

		private static readonly System.Timers.Timer m_updateTimer = new System.Timers.Timer();
		private static IpFilter m_ipFilter = new IpFilter();
		private static System.Threading.Tasks.Task m_callbackTask = null;
		private static readonly SemaphoreSlim m_semaphore = new SemaphoreSlim(1, 1);
		private static int m_suspendCount = 0;
		private static readonly SCReplaceDeviceItemCollection m_scReplaceDeviceItemCollection = new SCReplaceDeviceItemCollection();
		private static DateTime m_lastScan = DateTime.MinValue;
		private static IDevice m_autodetectXmlDevice = null;
		private static List<AutodetectItem> m_autodetectXmlItems = new List<AutodetectItem>();
		private static bool FirstScan
		{
			get
			{
				return (m_lastScan == DateTime.MinValue);
			}
		}
		private static bool IsShutdown
		{
			get
			{
				return (m_updateTimer.Enabled == false);
			}
		}
		/// <summary>
		/// Gets or sets the Interval we check if an already found device is reachable again.
		/// </summary>
		/// <value>The interval property</value>
		public static int Interval
		{
			get
			{
				return (int)m_updateTimer.Interval;
			}
			set
			{
				m_updateTimer.Interval = value;
			}
		}
		/// <summary>
		/// Gets Date/Time when a network scan has finished
		/// </summary>
		public static DateTime DateTimeOfLastScan
		{
			get
			{
				return m_lastScan;
			}
		}
		/// <summary>
		/// To be used when loading a resource
		/// ResourceItemSource contains the configuration with the selected filters
		/// </summary>
		public static IpFilter IpFilter
		{
			get
			{
				return m_ipFilter;
			}
			set
			{
				m_ipFilter = value;
			}
		}
		/// <summary>
		/// Gets true while a scan is running, false otherwise
		/// </summary>
		public static bool Running
		{
			get
			{
				return (m_semaphore.CurrentCount == 0);
			}
		}

		public NetworkScanRcpPlusDevices()
		{
		}

		/// <summary>
		/// Init the network scan. 
		/// This will scan in the given interval for new devices. 
		/// </summary>
		public static void Init(double interval = 30000)
		{
			m_updateTimer.Interval = interval;
			m_updateTimer.Elapsed -= UpdateTimerEvent;
			m_updateTimer.Elapsed += UpdateTimerEvent;
			m_updateTimer.Enabled = true;
		}

		/// <summary>
		/// The network scan may be suspended while the client is processing its own device scan. 
		/// A client suspends the network scan by calling Suspend and releases the lock by calling Resume.
		/// Suspend/Resume calls must be balanced in order to work properly, i. e. for each Suspend call there must be a corresponding Resume call. 
		/// The client that suspended the network scan must take care of restarting the scan by calling Scan.
		/// </summary>
		public static void Suspend()
		{
			lock (m_semaphore)
			{
				m_suspendCount++;
			}
		}

		/// <summary>
		/// The network scan may be resumed by calling Resume. 
		/// This releases the lock obtained by calling Suspend. 
		/// Calling Resume at a time when the scanner has not been suspended has no effect.
		/// </summary>
		public static void Resume()
		{
			lock (m_semaphore)
			{
				if (m_suspendCount > 0)
				{
					m_suspendCount--;
				}
			}
		}

		/// <summary>
		/// Shutting down the IP Scanner updates. 
		/// Stopping to check for devices which became unreachable and devices which can be discovered again.
		/// </summary>
		public static void Shutdown()
		{
			m_updateTimer.Enabled = false;
			m_scReplaceDeviceItemCollection.Clear();

            // Remove also the handler
            if (m_autodetectXmlDevice != null && m_autodetectXmlDevice.RcppDeviceClass != null)
            {
                m_autodetectXmlDevice.RcppDeviceClass.loadAutodetectXmlResponse -= RcppDeviceClass_loadAutodetectXmlResponse;
            }
        }

		/// <summary>
		/// Scan calls NetworkScan (NetworkScanDLL)
		/// </summary>
		private static void ScanRcpp()
		{
			// rcppTargetTxFlags (flags passed through to the Discovery Set (DLL) to determine what RCPP+ discoveries are sent over the network)
			int rcppTargetTxFlags = 0x06;

			switch (ScanMode)
			{
				case 1:
					rcppTargetTxFlags |= 0x08; // IPv4
					break;
				case 2:
					rcppTargetTxFlags |= 0x40; // IPv6
					break;
			}

			// rcppDeviceType (restrict the discovered Devices to only those with the device type given, 0xFF = any device type)
			byte rcppDeviceType = 0xFF;			
			byte rcppTargetFlags = 0x00; // rcppTargetFlags (qualifiers on the discovery)

			NetworkScanner.triggerScan(rcppTargetTxFlags, rcppDeviceType, rcppTargetFlags, NetworkScanCallback, null/*Task callbackTask*/); 
		}

        private static void ScanRcppUdpRelay()
        {
              RcpUnicastUdpDeviceDiscovery.Instance.Scan();
        }

		private static void ScanAutodetectXML()
		{
			if (Settings.Settings.NetworkScanAutodetectXmlDevice && Settings.Settings.NetworkScanAutodetectXmlDeviceURL.Length > 0)
			{
				if (m_autodetectXmlDevice == null)
				{
					// Search for this 
					m_autodetectXmlDevice = DeviceManager.GetDeviceByUrl(Settings.Settings.NetworkScanAutodetectXmlDeviceURL);
					if (m_autodetectXmlDevice == null)
					{
						m_autodetectXmlDevice = CreateUnkownDevice();
						if (m_autodetectXmlDevice.RcppDeviceClass != null)
						{
							m_autodetectXmlDevice.RcppDeviceClass.loadAutodetectXmlResponse += RcppDeviceClass_loadAutodetectXmlResponse;
						}
					}
					else
					{
						if (m_autodetectXmlDevice != null)
						{
							if (m_autodetectXmlDevice.RcppDeviceClass != null)
							{
								m_autodetectXmlDevice.RcppDeviceClass.loadAutodetectXmlResponse += RcppDeviceClass_loadAutodetectXmlResponse;
							}
						}
					}
				}
				// Get the XML content
				if (m_autodetectXmlDevice != null)
				{
					if (m_autodetectXmlDevice.RcppDeviceClass != null)
					{
						m_autodetectXmlDevice.RcppDeviceClass.LoadAutodetectXml();
						return;
					}
				}
				GetDevicesListByHttp();
			}
		}

        /// <summary>
        /// If no device is set for device autodetect url,
        /// the device list is loaded by HTTP and a device
        /// for the autodetect url is created.
        /// </summary>
        private static void GetDevicesListByHttp()
        {
            Task.Run(async () =>
            {
                Url url = new Britetec.VidosLite.ConfigManager.RcppTools.Url(Settings.Settings.NetworkScanAutodetectXmlDeviceURL);

                HttpClientHandler httpClientHandler = new HttpClientHandler()
                {
                    Proxy = ProxyConfig.Instance.Proxy
                };

                using (HttpClient httpClient = new HttpClient(httpClientHandler))
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    try
                    {
                        string responseBody = await httpClient.GetStringAsync(url.URL);
                        AutodetectXmlCollection autodetectXmlCollection = new AutodetectXmlCollection();
                        autodetectXmlCollection.Parse(responseBody);
                        ParseDevicesList(autodetectXmlCollection);
                        if (m_autodetectXmlDevice == null)
                        {
                            m_autodetectXmlDevice = CreateUnkownDevice();
                            if (m_autodetectXmlDevice.RcppDeviceClass != null)
                            {
                                m_autodetectXmlDevice.RcppDeviceClass.loadAutodetectXmlResponse += RcppDeviceClass_loadAutodetectXmlResponse;
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Do Nothing - The Request probably timed out or was cancelled.
                    }
                }
            });
        }

        private static IDevice CreateUnkownDevice()
        {
            IDevice device = null;
            device = Device.Create(DeviceType.Unknown, Settings.Settings.NetworkScanAutodetectXmlDeviceURL, new Url(Settings.Settings.NetworkScanAutodetectXmlDeviceURL));
            DeviceManager.Add(device);
            device.LoadInitialValues(LoadInitialValuesMode.All, null);
            return device;
        }

        /// <summary>
        /// Starts a new network scan.
        /// </summary>
        public static void Scan()
		{
			if (IsShutdown)
			{
				return;
			}
			// If we can take the lock, run the scan
			if (m_semaphore.Wait(0))
			{
				if (networkScanBegin != null)
				{
					// Notify the listeners on the synchronizing object
					DeviceManager.SynchronizingObject.BeginInvoke(networkScanBegin, null);
				}
                // Scan RCPP UDP relay

                if (!string.IsNullOrEmpty(Settings.Settings.NetworkScanRcpRelayHost))
                {
                    ScanRcppUdpRelay();
                }
                // Scan AutoDetect.xml link like "http://192.168.5.20:8000/DeviceAutodetect.xml"
                if (Settings.Settings.NetworkScanAutodetectXmlDevice)
				{
					ScanAutodetectXML();
				}
				// Scan VSDK
				if (Settings.Settings.NetworkScanVSDK && NetworkScanVSDK.IsDetecting == false)
				{
					NetworkScanVSDK.Start();
				}
				// Scan Onvif
				if (Settings.Settings.NetworkScanONVIF)
				{
					OnvifDiscovery.Instance.Scan();
				}
				// Scan Onvif Unicast
				OnvifDiscoveryUnicast.Instance.Scan();
				// Scan ESeries
				if (Settings.Settings.NetworkScanESeries)
				{
					NetworkScanESeriesDevice.Scan();
				}
				// Scan R-Series
				if (Settings.Settings.NetworkScanDivarAN3k5)
				{
					DivarAN3k5kDiscovery.Instance.Scan();
				}
				// Scan RCPP
				if (Settings.Settings.NetworkScanRcpp == true)
				{
					ScanRcpp();
				}
				else
				{
					System.Threading.Tasks.Task.Delay(5000).ContinueWith(t =>
								 {
									 NetworkScanCallback(null, null, null);
								 }
								);
				}
			}
		}

		/// <summary>
		/// Rebuilds the Configmanger device list.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="hdr">Header.</param>
		/// <param name="ris">Ris.</param>
		private static void NetworkScanCallback(object obj, RcpHeader hdr, RcpInputStream ris)
		{
			if (IsShutdown)
			{
				m_semaphore.Release();
				return;
			}
			// Check if the callback task is not running
			if (m_callbackTask != null)
			{
				switch (m_callbackTask.Status)
				{
					case System.Threading.Tasks.TaskStatus.RanToCompletion:
					case System.Threading.Tasks.TaskStatus.Faulted:
						// If it's no longer running then continue
						break;
					default:
						// Task is running so bailout
						return;
				}
			}

			// Check if the scanner is no longer suspended, otherwise release the lock and return
			lock (m_semaphore)
			{
				if (m_suspendCount > 0)
				{
					m_semaphore.Release();
					return;
				}
			}

			// Start the thread and when compelted release the lock
			m_callbackTask = Utility.TaskFactory.Instance.Factory.StartNew(() => { ThreadNetworkScanCallback(false); });
			m_callbackTask.ContinueWith(t => m_semaphore.Release());
		}

		private static void ThreadNetworkScanCallback(bool skipRcpp)
		{
			if(IsShutdown)
			{
				return;
			}
			PerformanceDebugLogger.Log("NetworkScanRcpPlusDevices.ThreadNetworkScanCallback begin", PerformanceDebugLogger.PerformanceLoggerSource.Other);
			int wait = 0;
			int maxTimout = Math.Max(OnvifDiscoveryUnicast.Instance.MaxJobTimeout, Math.Max(OnvifDiscovery.Instance.MaxJobTimeout, DivarAN3k5kDiscovery.Instance.MaxJobTimeout));
			int maxWait = maxTimout / 100;

			while (OnvifDiscoveryUnicast.Instance.JobsRunning
					|| OnvifDiscovery.Instance.JobsRunning
					|| DivarAN3k5kDiscovery.Instance.JobsRunning
					|| NetworkScanVSDK.IsDetecting
					)
			{
				wait++; 
				Thread.Sleep(100);
				if (wait > maxWait)
					break;
			}

			if (IsShutdown)
			{
				return;
			}
			List<IDevice> newDevices = new List<IDevice>();
			DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = true;
      Dictionary<string, List<NsDevice>> nsDeviceByIpAddress = new Dictionary<string, List<NsDevice>>(); // index IP-Address based - key = IP Address
      Dictionary<string, DuplicateMAC> assignedMAC = new Dictionary<string, DuplicateMAC>(); // Not used at the moment
			Log("#### Network scan Callback ####");

			#region Parse the devices found (Scan) by the NetworkScanner

			int nextDevInfoIdx = 0;
			XmlDeviceDetails xmlDeviceDetails = null;

			// Parse the device informations for the found devices in the index
			while (GetParseXmlDeviceDetails(ref xmlDeviceDetails, ref nextDevInfoIdx))
			{
				if (IsShutdown)
				{
					NetworkScanner.releaseDetailBuffers();
					DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
					return;
				}
				if (xmlDeviceDetails != null)
				{
					NsDevice nsDevice = new NsDevice();
					nsDevice.DeviceType = DeviceType.AnalogCamera_ESD;
					nsDevice.DeviceClassType = DeviceClassType.Rcpp;
					nsDevice.XmlDevDet = xmlDeviceDetails;
					nsDevice.Hardware = xmlDeviceDetails.DeviceTypeGUI;

					FinishAddNsDevice(nsDevice, nsDeviceByIpAddress, assignedMAC);
				}
			}
			// Release the buffers when the NMS is stopped
			NetworkScanner.releaseDetailBuffers();
			#region Autodetect XML devices

			// Add the devices listed in the autodetect XML

			if (m_autodetectXmlDevice != null)
			{
				lock (m_autodetectXmlItems)
				{
					foreach (AutodetectItem item in m_autodetectXmlItems)
					{
						NsDevice nsDevice = new NsDevice();

						nsDevice.DeviceType = DeviceType.AnalogCamera_ESD;
						nsDevice.DeviceClassType = DeviceClassType.Rcpp;
						xmlDeviceDetails = new XmlDeviceDetails(item);
						nsDevice.Hardware = item.Name;
						nsDevice.XmlDevDet = xmlDeviceDetails;
                        FinishAddNsDevice(nsDevice, nsDeviceByIpAddress, assignedMAC);
                    }

					m_autodetectXmlItems.Clear();
				}
			}
            #endregion
            #region Scan for Onvif devices

            List<NsDevice> onvifDevices = OnvifDiscoveryUnicast.Instance.GetClearDevicesList();

            foreach (NsDevice onvifDevice in onvifDevices)
            {
                FinishAddNsDevice(onvifDevice, nsDeviceByIpAddress, assignedMAC);
            }
            onvifDevices = OnvifDiscovery.Instance.GetClearDevicesList();
            foreach (NsDevice onvifDevice in onvifDevices)
            {
                FinishAddNsDevice(onvifDevice, nsDeviceByIpAddress, assignedMAC);
            }

			#endregion
			#region Scan for Divar devices

			// Scan for new divar devices
			List<NsDevice> divarDevices = DivarAN3k5kDiscovery.Instance.GetClearDevicesList();
			foreach (NsDevice divarDevice in divarDevices)
			{
				FinishAddNsDevice(divarDevice, nsDeviceByIpAddress, assignedMAC);
			}
			#endregion
			#region Scan for RCP UDP relay
			// Scan for new rcp devices
			List<NsDevice> rcpDevices = RcpUnicastUdpDeviceDiscovery.Instance.GetClearDevicesList();
			foreach (NsDevice rcpDevice in rcpDevices)
			{
				FinishAddNsDevice(rcpDevice, nsDeviceByIpAddress, assignedMAC);
			}
			#endregion
			#region Scan for VSDK devices
			// Scan for new VSDK devices
			foreach (NsDevice vsdkDevice in NetworkScanVSDK.Devices)
			{
				XmlDeviceDetails detailDevice = new XmlDeviceDetails();
				detailDevice.PhysAddress = vsdkDevice.MacAddress;
				detailDevice.SWVersion = vsdkDevice.SWVersion;
				vsdkDevice.XmlDevDet = detailDevice;

				List<NsDevice> deviceByIpAddr = null;
				if (nsDeviceByIpAddress.TryGetValue(vsdkDevice.URL.IpAddress, out deviceByIpAddr))
				{
					deviceByIpAddr.Add(vsdkDevice);
				}
				else
				{
					deviceByIpAddr = new List<NsDevice>();
					deviceByIpAddr.Add(vsdkDevice);
					nsDeviceByIpAddress.Add(vsdkDevice.URL.IpAddress, deviceByIpAddr);
				}
				// Add the NsDevice to the mac address dictionary
				DuplicateMAC duplicateMAC = null;
				if (assignedMAC.TryGetValue(vsdkDevice.MacAddress, out duplicateMAC))
				{
					duplicateMAC.NsDevice.Add(vsdkDevice);
				}
				else
				{
					duplicateMAC = new DuplicateMAC();
					duplicateMAC.NsDevice.Add(vsdkDevice);
					assignedMAC.Add(vsdkDevice.MacAddress, duplicateMAC);
				}

			}
			#endregion
			#region Scan for E-Series

			// Scan for new iscsi devices
			foreach (NsDevice nseDevice in NetworkScanESeriesDevice.Devices)
			{
				XmlDeviceDetails detailDevice = new XmlDeviceDetails();
				detailDevice.PhysAddress = nseDevice.MacAddress;
				nseDevice.XmlDevDet = detailDevice;

				List<NsDevice> deviceByIpAddr = null;
				if (nsDeviceByIpAddress.TryGetValue(nseDevice.URL.IpAddress, out deviceByIpAddr))
				{
					deviceByIpAddr.Add(nseDevice);
				}
				else
				{
					deviceByIpAddr = new List<NsDevice>();
					deviceByIpAddr.Add(nseDevice);
					nsDeviceByIpAddress.Add(nseDevice.URL.IpAddress, deviceByIpAddr);
				}

				// Add the NsDevice to the mac address dictionary
				DuplicateMAC duplicateMAC = null;
				if (assignedMAC.TryGetValue(nseDevice.MacAddress, out duplicateMAC))
				{
					duplicateMAC.NsDevice.Add(nseDevice);
				}
				else
				{
					duplicateMAC = new DuplicateMAC();
					duplicateMAC.NsDevice.Add(nseDevice);
					assignedMAC.Add(nseDevice.MacAddress, duplicateMAC);
				}
			}
            #endregion
            #endregion

            #region Start detailed examination of the single devices

            int foundNewDevices = 0;

			foreach (KeyValuePair<string, List<NsDevice>> kvp in nsDeviceByIpAddress)
			{
				int curIpID = -1; // current ip id on the same infrastructure (ip), had to be optimized: every time we find a new device on this same Ip, increment the id to make the next ID unique

				foreach (NsDevice nsDevice in kvp.Value)
				{
					foundNewDevices++;
					curIpID++;
					
					if (IsShutdown)
					{
						DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
						return;
					}
					if (m_ipFilter.Allow(nsDevice.URL.IpAddress, nsDevice.DeviceType) == false)
					{
						continue;
					}
					// The AutodetectURL device hasn't a device type
					if(nsDevice.XmlDevDet == null)
					{  
						// Do not show the AutodetectURL device
						continue;
					}
					else
					{
						if(nsDevice.DeviceType == DeviceType.Unknown)
                        {
							continue;
                        }
					}

					if(	nsDevice.XmlDevDet.RcpPort != 0
						|| nsDevice.XmlDevDet.HttpPort != 0
						|| nsDevice.XmlDevDet.HttpsPort != 0
						)
                    {
						// Variable to store the device which is currently handled in the network scan callback.
						IDevice device = null;

						// Handling some special cases
						ushort rcpPort = nsDevice.DeviceClassType == DeviceClassType.Onvif ? (ushort)1756 : nsDevice.XmlDevDet.RcpPort;
						List<IDevice> duplicateDevices = DeviceManager.GetDeviceListByMacAddress(nsDevice.MacAddress,
																										rcpPort,
																										nsDevice.XmlDevDet.HttpPort,
																										nsDevice.XmlDevDet.HttpsPort,
																										nsDevice.URL.Port,
																										nsDevice.URL.Protocol).ToList();
						List<IDevice> foundDevices = new List<IDevice>();
						List<IDevice> intersectedDevices = new List<IDevice>();

						if (nsDevice.XmlDevDet != null)
						{
							List<IDevice> foundDevIpV4 = new List<IDevice>();
							List<IDevice> foundDevIpV6 = new List<IDevice>();
							if (!string.IsNullOrEmpty(nsDevice.URL.IpAddressV4))
							{
								foundDevIpV4 = DeviceManager.GetDeviceListByIpAddress(nsDevice.URL.IpAddressV4, nsDevice.XmlDevDet.RcpPort, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, nsDevice.URL.Port, nsDevice.URL.Protocol).ToList();
							}
							if (!string.IsNullOrEmpty(nsDevice.URL.IpAddressV6))
							{
								foundDevIpV6 = DeviceManager.GetDeviceListByIpAddress(nsDevice.URL.IpAddressV6, nsDevice.XmlDevDet.RcpPort, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, nsDevice.URL.Port, nsDevice.URL.Protocol).ToList();
							}
							if (duplicateDevices.Count > 0)
							{
								// search from duplicate devices a device at IPv4 or a device at IPv6 found
								foreach (IDevice dev in duplicateDevices)
								{
									if (foundDevIpV4.Contains(dev) || foundDevIpV6.Contains(dev))
									{
										intersectedDevices.Add(dev);
									}
								}
							}
							else
							{
								// no device with this MAC: use the devices found at IPv4 and IPv6
								foundDevices.AddRange(foundDevIpV4);
								foundDevices.AddRange(foundDevIpV6);
								foundDevices = foundDevices.Distinct().ToList();
							}
						}
						else
						{
							foundDevices = DeviceManager.GetDeviceListByIpAddress(nsDevice.URL.IpAddress, nsDevice.XmlDevDet.RcpPort, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, nsDevice.URL.Port, nsDevice.URL.Protocol).ToList();
						}

						if (duplicateDevices.Count > 0 && intersectedDevices.Count == 0)
						{
							// case: dual stack device 
							// found .186 (v4) and fd16:ce36:55a5:aa93:f204:4dff:fea3:6508 (v6) 
							// & IPv4 is used by another device so IPv6 must be used
							foreach (IDevice d in duplicateDevices)
							{
								if (d.URL.IPVersion == RcppTools.Url.IPVersionEn.IPv6)
								{
									d.URL.IpAddressV4 = nsDevice.URL.IpAddressV4;
									intersectedDevices.Add(d);
								}
							}
						}

						if (CmLog.IsDiscoveryLogActive(DiscoveryDetails.DeviceDetails))
						{
							string xmlDeviceInfo = "";
							if (nsDevice.XmlDevDet != null && nsDevice.DeviceClassType == DeviceClassType.Rcpp)
							{
								xmlDeviceInfo = string.Format(", device type:{0}, unit name:{1}, rcpp port:{2}, http port:{3}, https port:{4}, HWVersion:{5}, DeviceTypeIDs:{6}, SubmodelType:{7}",
									string.IsNullOrEmpty(nsDevice.XmlDevDet.DeviceTypeGUI) ? "" : "\"" + nsDevice.XmlDevDet.DeviceTypeGUI + "\"",
									string.IsNullOrEmpty(nsDevice.XmlDevDet.UnitName) ? "" : "\"" + nsDevice.XmlDevDet.UnitName + "\"",
									nsDevice.XmlDevDet.RcpPort,
									nsDevice.XmlDevDet.HttpPort,
									nsDevice.XmlDevDet.HttpsPort,
									nsDevice.XmlDevDet.HWVersion,
									nsDevice.XmlDevDet.DeviceTypeIDs,
									nsDevice.XmlDevDet.VariantID);
							}
							else if (nsDevice.DeviceClassType == DeviceClassType.Onvif)
							{
								xmlDeviceInfo = string.Format(", Manufacturer:{0}", nsDevice.Manufacturer);
							}
							else if (nsDevice.DeviceClassType == DeviceClassType.Iscsi)
							{
								xmlDeviceInfo = string.Format(", SerialNumber:{0}, Name{1}", nsDevice.SerialNumber, nsDevice.Name);
							}

							string debugInfo = string.Format("Network scan, device: {0}  IPv4: {1}, IPv6: {2}, MAC-Address: {3}, DeviceClassType:{4}{5}",
									curIpID,
									nsDevice.URL.IpAddressV4,
									nsDevice.URL.IpAddressV6,
									nsDevice.MacAddress,
									nsDevice.DeviceClassType.ToString(),
									xmlDeviceInfo);
							Log(debugInfo);
						}

						if (duplicateDevices.Count == 0)
						{
							bool singleResult = (foundDevices.Count == 1);

							if (singleResult)
							{
								// might be replaceable device (changed ip-address)
								// or: possible multi ip-address (dual stack) device
								//		--> this must be resolved because it influences the GUI & service
								IDevice foundDev = foundDevices[0];
								ushort foundPort = nsDevice.URL.Port;
								singleResult = ((nsDevice.TryGetPortByProtocol(foundDev.URL.Protocol, out foundPort) == true) && (foundDev.URL.Port == foundPort));
								if (kvp.Key == "192.168.0.1" && kvp.Value.Count > 1)
								{
									singleResult = false; // can't handle this right!
								}
							}

							if (singleResult)
							{
								// device may have been connected on a different infrastructure/ip address?
								device = foundDevices[0];

								// Allows to get type by the discovery for legacy RCP-Devices only
								// for iscsi devices, the add overwrite this value so we exepct here always unknown
								{
									switch (device.DeviceClassType)
									{
										case DeviceClassType.Unknown:
										case DeviceClassType.Rcpp:
											device.Type = nsDevice.DeviceType;
											break;
										case DeviceClassType.Iscsi:
											var eseriesType = TypeCollection.get(device.Type);
											if (eseriesType.IscsiDeviceType == default(ISCSIDeviceType) || eseriesType.IscsiDeviceType == ISCSIDeviceType.NetApp_UnknownESeries)
											{
												device.Type = TypeCollection.get(nsDevice.IscsiDeviceType).Devicetype;
											}
											break;
									}
								}

								if (!string.IsNullOrEmpty(nsDevice.MacAddress))
								{
									device.MacAddress = nsDevice.MacAddress;
								}
								bool changed = SetXmlDeviceDetails(device, nsDevice.XmlDevDet);

								// Just in case it was offline and is back, reset the counter
								device.ZombieTTL = -1;
							}
						}
						else
						{
                            string nsGUID = nsDevice.XmlDevDet != null ? GuidTools.FormatGUID(nsDevice.XmlDevDet.DeviceGuid) : string.Empty;
                            nsGUID = nsGUID ?? string.Empty;

							Func<string,bool> checkGUID = (guid) =>
							{
								bool skipCheckEmptyGUID = string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(nsGUID);
								bool skipCheckDiffGUID = guid.Length != nsGUID.Length;
								bool skipCheckDefaultGUID = SCUtil.ValidID(guid) || SCUtil.ValidID(nsGUID); // default GUID, don't use the ID for compare!
								bool check = skipCheckEmptyGUID || skipCheckDiffGUID || skipCheckDefaultGUID || (guid == nsGUID);
								return check;
							};
							IEnumerable<IDevice> remainingDevices = new List<IDevice>();
							if (intersectedDevices.Count > 0)
							{
								device = intersectedDevices[0];
								if (intersectedDevices.Count > 1)
								{
									// multiple found: use the one with same Guid
									if(nsDevice.XmlDevDet != null)
									{ 
										List<IDevice> intersectedByGuid = intersectedDevices.Where(d =>
										{
											bool check = checkGUID(d.GUID);
											return check;
										}).ToList();
										if (intersectedByGuid.Count == 1)
										{
											device = intersectedByGuid[0];
										}
									}
								}
								remainingDevices = duplicateDevices.Where(dmp => dmp != device).ToList();
							}
							else
							{
								if (duplicateDevices.Count > 0)
								{
									device = duplicateDevices[0];
									if (duplicateDevices.Count > 1)
									{
										// multiple found: use the one with same Guid
										if (nsDevice.XmlDevDet != null)
										{
											List<IDevice> foundByGuid = duplicateDevices.Where(d =>
											{
												bool check = checkGUID(d.GUID);
												return check;
											}).ToList();
											if (foundByGuid.Count == 1)
											{
												device = foundByGuid[0];
											}
										}

									}
									remainingDevices = duplicateDevices;
								}
							}

							// Update Ip-Address on the rest of the types duplicateDevices objects
							IEnumerable<IDevice> secondaryDevices = remainingDevices.Where(d =>
							{
								bool check = checkGUID(d.GUID);
								return check;
							});
							foreach (IDevice replaceDevice in secondaryDevices)
							{
								UpdateIPaddress(replaceDevice, nsDevice);
							}
						}
						IDevice newDev = FinishHandleDevice(device, nsDevice, curIpID);
						if (newDev != null)
						{
							newDevices.Add(newDev);  // better create a list containing the IDevices to get passed to the event
						}
					}
				}
			}

			Log(string.Format("Network scan, {0} devices found.", foundNewDevices));

			#endregion

			#region Deprecate legacy devices

			List<IDevice> DeviceToRemove = new List<IDevice>();

			Britetec.VidosLite.ConfigManager.Controls.IResourceView myResourceView = 
			GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices);
			IEnumerable<IDevice> ListSelectedDevices = myResourceView.Targets.Devices;

			foreach (IDevice device in DeviceManager.Devices)
			{
				if (IsShutdown)
				{
					DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
					return;
				}

				int nextTTL = device.ZombieTTL + 1;
				int maxTTL = device.MaxTTL;

				// If the device is currently edited or if a firmware is running then
				// hold it at the max TTL - 1
				if (ListSelectedDevices.Contains(device) || HasActiveFirmwareUpdate(device))
				{
					if (nextTTL >= maxTTL)
					{
						nextTTL = maxTTL - 1;
					}
				}
				device.ZombieTTL = nextTTL;

				if (device.ZombieTTL > 0 && device.ZombieTTL <= maxTTL && CmLog.IsDiscoveryLogActive(DiscoveryDetails.IncrementZombieTTL))
				{
					Log(string.Format("Network scan, Increment ZombieTTL. URL: {0}, MAC: {1}, DeviceClassType: {2}, name: {3}, ZombieTTL: {4}",
							device.URL.URL, device.MacAddress, device.DeviceClassType, device.Name, device.ZombieTTL));
				}

				if ((device.ZombieTTL >= maxTTL) && (RemovingAllowed(device)))
				{
					DeviceToRemove.Add(device);
				}
			}
			if (DeviceToRemove.Count > 0)
			{
				foreach (IDevice device in DeviceToRemove)
				{
					if (IsShutdown)
					{
						DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
						return;
					}
					if (CmLog.IsDiscoveryLogActive(DiscoveryDetails.RemoveZombieDevice))
					{
						Log(string.Format("Network scan, remove zombie device. URL: {0}, MAC: {1}, DeviceClassType: {2}, name: {3}",
								device.URL.URL, device.MacAddress, device.DeviceClassType, device.Name));
					}
				}
				if (!IsShutdown)
				{
					DeviceManager.Remove(DeviceToRemove);
				}
			}
			#endregion

			DeviceManager.CheckDuplicateAddresses();
			DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
			DeviceManager.SendEventsDeviceAdded();

			// Send event for NDS
			DeviceManager.SynchronizingObject.BeginInvoke((Action)(() => { networkScanDone?.Invoke(newDevices); }), null);

			nsDeviceByIpAddress.Clear();
			assignedMAC.Clear();

			m_lastScan = DateTime.Now;
		}

		/// <summary>
		/// Removing of a device from DeviceManager only if not edit it, not firmware-update and not currently added to a new system
		/// </summary>
		/// <returns><c>true</c>, if remove device from DeviceManager was allowed, <c>false</c> otherwise.</returns>
		/// <param name="device">Device.</param>
		private static bool RemovingAllowed(IDevice device)
		{
			if (device.KeepDeviceInDeviceManagerWhileUnreachable)
			{
				return false;
			}
			if (HasActiveFirmwareUpdate(device))
			{
				return false;
			}
			// * ID329076, device may be 'unreachable' that is why the user is going to add (again) into another configuration
			//	 prevent removing of the device to handle hassle free
			if (SystemConfigCollection.DeviceIncludedInAnyConfig(device))
			{
				return false;
			}

			return true;
		}

		private static bool HasActiveFirmwareUpdate(IDevice device)
		{
			bool isInFirmwareUpdate = false;
			if (device.FirmwareUpdate != null)
			{
				FirmwareUpdateState state = device.FirmwareUpdate.State;
				if (state != FirmwareUpdateState.Idle)
				{
					isInFirmwareUpdate = true;
				}
			}
			return isInFirmwareUpdate;
		}

		/// <summary>
		/// This method updates device ip address: to the new network found ip address
		/// This method checks if there is an SC for the system configuration with root device included, the device
		/// will be updated if the user chooses to do so in resources-> system configuration -> ip address (right-mouse-click-menu)
		/// </summary>
		/// <param name="devToUpdate">device which gets updated</param>
		/// <param name="nsDevice">discovered network device</param>
		private static void UpdateIPaddress(IDevice devToUpdate, NsDevice nsDevice)
		{
			UpdateIPaddress(devToUpdate, nsDevice.URL, nsDevice.XmlDevDet);
		}

        public static void UpdateIPaddress(IDevice devToUpdate, Url nsUrl, XmlDeviceDetails details = null)
        {
            Log("Network scan, device: Update IP Address in Root DB");

            // Hier wird geschaut ob es eine SC gibt für diese DeviceId, diese wird dann upgedated wenn der User das will
            bool notInDB = false;
            var scs = ConfigsToUpdate(devToUpdate.URL.ID, devToUpdate.MacAddress, nsUrl.ID, out notInDB);
            if (scs.Count > 0 || notInDB)
            {
                Log("Network scan, device: IP address changed. Set the new IP-Address - allowed");

                // Replace ID before updating details!!!
                if (nsUrl.IpAddress == "192.168.0.1" || devToUpdate.URL.IpAddress != nsUrl.IpAddress)
                {
                    m_scReplaceDeviceItemCollection.ReplaceUrl(devToUpdate, nsUrl, false, true, scs);
                }
                if (details != null)
                {
                    SetXmlDeviceDetails(devToUpdate, details);
                }
            }
            else
            {
                // Replace ID before updating details!!!
                if (devToUpdate.URL.IpAddress != nsUrl.IpAddress)
                {
                    devToUpdate.URL.IpAddress = nsUrl.IpAddress;
                }
            }
        }

		private static bool FinishAddNsDevice(NsDevice nsDevice, Dictionary<string, List<NsDevice>> nsDeviceByIpAddress, Dictionary<string, DuplicateMAC> assignedMAC)
		{
			// Prepare Url and port for single devices
			switch (nsDevice.DeviceClassType)
			{
				case DeviceClassType.DivarAN3k5k:
					// NHD device can still have HTTP disabled
					SetPort(nsDevice.URL, 0, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, false, DivarAN3k5kDevice.SupportHttps(nsDevice.DeviceType, nsDevice.SWVersion));
					break;
				case DeviceClassType.Onvif:
					// https does not work without authentication
					SetPort(nsDevice.URL, 0, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, false, nsDevice.XmlDevDet.HTTPSPortEnabled);
					break;
				default:
					if(nsDevice.XmlDevDet.UnitIpAddress != null)
					{ 
						nsDevice.URL.IpAddressV4 = nsDevice.XmlDevDet.UnitIpAddress;
					}
					if(nsDevice.XmlDevDet.UnitIpv6Address != null)
					{
						nsDevice.URL.IpAddressV6 = nsDevice.XmlDevDet.UnitIpv6Address;
					}
					SetPort(nsDevice.URL, nsDevice.XmlDevDet.RcpPort, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort);
					break;
			}

			if (nsDevice.DeviceClassType == DeviceClassType.Rcpp)
			{
				nsDevice.SetTypes();
			}
			// Prepare the dictionary by IP-Address based
			if (ScanMode == 2 /*IPv6*/ && nsDevice.URL.IsValidIpAddressV6 == true /*discovery happened in ipv6 address space*/)
			{
				nsDevice.URL.IPVersion = RcppTools.Url.IPVersionEn.IPv6;
			}

			List<NsDevice> deviceByIpAddr = null;
			if (nsDeviceByIpAddress.TryGetValue(nsDevice.URL.IpAddress, out deviceByIpAddr))
			{
				deviceByIpAddr.Add(nsDevice);
			}
			else
			{
				deviceByIpAddr = new List<NsDevice>();
				deviceByIpAddr.Add(nsDevice);
				nsDeviceByIpAddress.Add(nsDevice.URL.IpAddress, deviceByIpAddr);
			}

			#region Prepare the dictionary inexed by Mac-Address

			if (string.IsNullOrEmpty(nsDevice.XmlDevDet.PhysAddress) == false)
			{
				nsDevice.MacAddress = nsDevice.XmlDevDet.PhysAddress;
			}

			// Add the NsDevice to the mac address dictionary
			DuplicateMAC duplicateMAC = null;
			if (assignedMAC.TryGetValue(nsDevice.MacAddress, out duplicateMAC))
			{
				duplicateMAC.NsDevice.Add(nsDevice);
			}
			else
			{
				duplicateMAC = new DuplicateMAC();
				duplicateMAC.NsDevice.Add(nsDevice);
				assignedMAC.Add(nsDevice.MacAddress, duplicateMAC);
			}
			#endregion

			onDeviceDetected?.Invoke(nsDevice);

			return true;
		}

		private static IDevice FinishHandleDevice(IDevice device, NsDevice nsDevice, int curIpID)
		{
			if (device != null)
			{
				// device was already in local database with same ip address
				if (device.DeviceClassType != nsDevice.DeviceClassType)
				{
					// possible here: changed ip to other device type within same infrastructure
					// consider this as new device and leave so ip-changed handling may work
					return device;
				}

				if (CmLog.IsDiscoveryLogActive(DiscoveryDetails.DeviceExists))
				{
					Log(string.Format("Network scan, device exists. curIpID: {0}, URL: {1}, MAC: {2}, DeviceClassType: {3}, name: {4}",
							curIpID, device.URL.URL, device.MacAddress, device.DeviceClassType, device.Name));
				}

				SetXmlDeviceDetails(device, nsDevice.XmlDevDet);

				if (device.DeviceClassType == DeviceClassType.Onvif || device.DeviceClassType == DeviceClassType.Iscsi)
				{
					// the name might change
					if (!string.IsNullOrEmpty(nsDevice.Name) && nsDevice.Name != device.Name)
					{
						device.Name = nsDevice.Name;
					}
				}

				// Just in case it was offline and is back, reset the counter
				device.ZombieTTL = -1;
			}
			else
			{
				// new system - device does not exist in IDeviceManager
				if (CmLog.IsDiscoveryLogActive(DiscoveryDetails.NewDevice))
				{
					Log(string.Format("Network scan, new device. curIpID: {0}, URL: {1}, MAC: {2}, DeviceClassType: {3}",
							curIpID, nsDevice.URL.URL, nsDevice.MacAddress, nsDevice.DeviceClassType));
				}

				if (string.IsNullOrEmpty(nsDevice.XmlDevDet.HWVersion) == false && nsDevice.DeviceClassType == DeviceClassType.Rcpp)
				{
					// let RCP detect for existing device types first, then create a new one!
					if (nsDevice.DeviceType == DeviceType.Unknown || nsDevice.DeviceType == DeviceType.AnalogCamera_ESD)
					{
						nsDevice.DeviceType = DeviceTypes.CreateNewDeviceType(nsDevice.XmlDevDet.HWVersion, nsDevice.XmlDevDet.ProductID, nsDevice.XmlDevDet.VariantID, nsDevice.Hardware, nsDevice.XmlDevDet);
					}
				}

				switch (nsDevice.DeviceType)
				{
					// To display a new device for the MCS, provider via AutodetectURL we need to create an IscsiDevice manually
					// with the max resoure template to get enough channels visible.
					case DeviceType.AnalogCamera_Motorola:
						device = new IscsiDevice(DeviceType.AnalogCamera_Mcs, ISCSIDeviceType.MSS_DIP_67K_R2, nsDevice.URL.ID, nsDevice.URL);
						break;
					case DeviceType.AnalogCamera_Mcs:
						device = new IscsiDevice(DeviceType.AnalogCamera_Mcs, nsDevice.IscsiDeviceType, nsDevice.Name, nsDevice.URL);
						break;
					default:
						device = Device.Create(nsDevice.DeviceType, nsDevice.URL.IpAddress, nsDevice.URL); 
						break;
				}

				if (device.Type == DeviceType.AnalogCamera_ESD)
				{
					if (!string.IsNullOrEmpty(nsDevice.Hardware))
					{
						// ID316507: Device Manager: recorders are not discovered
						// For usage of the user-friendly hardware name the DeviceType may stay at Unknown
						DTPlatform platformType = device.TypeInfo.Platform;
						ConfDeviceCapabilities confDeviceCaps;
						if (device.Capabilities != null && device.Capabilities.TryGetRcpp(out confDeviceCaps))
						{
							platformType = confDeviceCaps.PlatformType;
						}
						device.RcppDeviceClass.SetDeviceTypeInfo(new DeviceTypeInfo(device.TypeInfo, (uint)DeviceType.Unknown, nsDevice.Hardware, platformType));
                    }
				}

				device.MacAddress = nsDevice.MacAddress;
				device.ZombieTTL = -1;

				if (nsDevice.XmlDevDet != null)
				{
					SetPort(ref device, nsDevice.XmlDevDet.RcpPort, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort);
				}

				if (nsDevice.Name != null && device.Name != nsDevice.Name)
				{
					device.Name = nsDevice.Name;
				}

				bool result = SetXmlDeviceDetails(device, nsDevice.XmlDevDet);

				if (FirstScan == false)
				{
					device.SendPropertyChangedEvent(DBProperty.FontBold);
				}

				DeviceManager.Add(device);

				// ID367501: Edit Device: system entry in device details displays desynchronized with SC name if configuration was renamed
				// update url regarding sc url.name - e. g. user renamed the scs right before discovery had added the devcices...
				SCDevice scDev = SystemConfigCollection.GetSCDevice(device.URL.ID);
				if(scDev != null && scDev.URL.URL.Length > 0)
				{
					// must update url.name and device.URL to the one stored in SC
					if(!device.URL.Equals(scDev.URL))
					{ 
						device.SetUrl(scDev.URL);
					}
				}
			}

			switch (device.DeviceClassType)
			{
				case DeviceClassType.Divar:
				case DeviceClassType.DiBos:
				case DeviceClassType.Bvms:
					if (nsDevice.ProgID != null)
					{
						// ID340056: GetFirstNetworkCodingDevice referrs to device with no progID and thus produces an error
						// just in case it was set to empty string somehow, reset it
						if (((VsdkDevice)device).ProgID.Length == 0)
						{
							((VsdkDevice)device).ProgID = nsDevice.ProgID;
						}
					}
					break;
				case DeviceClassType.Onvif:
					// Get a set of frontend information by manufaturer and hardware type
					device.OnvifDeviceClass.SetTypeDetails(nsDevice.Manufacturer, nsDevice.Hardware);
					break;
				case DeviceClassType.Iscsi:
					if (!string.IsNullOrEmpty(nsDevice.SerialNumber))
					{
						device.SerialNumber = nsDevice.SerialNumber;
					}
					break;
			}
			return device;
		}
		
		/// <summary>
		/// Gets the parse xml device details.
		/// </summary>
		/// <returns>bool</returns>
		/// <param name="xmlDeviceDetails">Xml device details.</param>
		/// <param name="index">Index.</param>
		private static bool GetParseXmlDeviceDetails(ref XmlDeviceDetails xmlDeviceDetails, ref int index)
		{
			string resultString = NetworkScanner.getDeviceInfo(index);
			index++;

			if (resultString == null)
			{
				return false;
			}

			xmlDeviceDetails = XmlDeviceDetails.ParseXmlDeviceDetails(resultString.TrimEnd(new char[] { '\0' }));

			return true;
		}

		/// <summary>
		/// Sets the port of the device.
		/// </summary>
		/// <param name="device">Device.</param>
		/// <param name="rcppPort">Rcpp port.</param>
		/// <param name="httpPort">Http port.</param>
		/// <param name="httpsPort">Https port.</param>
		public static void SetPort(ref IDevice device, ushort rcppPort, ushort httpPort, ushort httpsPort)
		{
			if (device.RcppDeviceClass == null)
			{
				return;
			}

			SetPort(device.URL, rcppPort, httpPort, httpsPort);
		}

		/// <summary>
		/// Sets protocol and port of the url to the first available protocol.
		/// </summary>
		/// <param name="url">Url.</param>
		/// <param name="rcppPort">Rcpp port.</param>
		/// <param name="httpPort">Http port.</param>
		/// <param name="httpsPort">Https port.</param>
		public static void SetPort(Url url, ushort rcppPort, ushort httpPort, ushort httpsPort, bool useRcppPort = true, bool useHttps = true)
		{
			var portMap = new Dictionary<string, ushort>();
			if(Utility.CMSecurity.DefaultProtocol == "https")
			{
				if (useHttps) portMap.Add("https", httpsPort);
				portMap.Add("http", httpPort);
			}
            else
			{
				portMap.Add("http", httpPort);
				if (useHttps) portMap.Add("https", httpsPort);
			}

			if(useRcppPort) portMap.Add("rcpp", rcppPort);

			// Set to first available protocol
			foreach (var kvp in portMap.Where(kvp => kvp.Value != 0))
			{
				// kvp.Key == protocol, kvp.Value == port
				if (url.Protocol == null || (portMap.ContainsKey(url.Protocol) && portMap[url.Protocol] == 0))
				{
					url.Protocol = kvp.Key;
				}
				if(url.Protocol == kvp.Key && url.Port != kvp.Value)
				{
					url.Port = kvp.Value;
				}
			}
			if(url.Protocol == null)
			{
				if(useHttps)
				{
					url.Protocol = CMSecurity.DefaultProtocol;
				}
                else
				{
					url.Protocol = "http";
				}
			}
		}

		/// <summary>
		/// Sets the xml device details.
		/// </summary>
		/// <returns>bool</returns>
		/// <param name="device">Device.</param>
		/// <param name="xmlDevDet">Xml device det.</param>
		private static bool SetXmlDeviceDetails(IDevice device, XmlDeviceDetails xmlDevDet)
		{

			if (device == null)
			{
				return false;
			}
			if (xmlDevDet == null)
			{
				return false;
			}
			switch (device.DeviceClassType)
			{
				case DeviceClassType.DivarAN3k5k:
				case DeviceClassType.Onvif:
					// always update
					device.XmlDeviceDetails = xmlDevDet;
					break;
				default:
					// The disered xml data was given
					if (device.XmlDeviceDetails != null && device.XmlDeviceDetails.RawXmlString == xmlDevDet.RawXmlString)
					{
						// Nothing to do here
						return true;
					}
					if (xmlDevDet.ScanType == XmlDeviceDetails.ScanTypes.ONVIF && device.XmlDeviceDetails != null && device.XmlDeviceDetails.ScanType == XmlDeviceDetails.ScanTypes.RCPP)
					{
						// The device was previously discovered via RCPP, and now via Onvif. The RCPP XMLDeviceDetails are more reliable than the ONVIF. Those only contain IPv6 attributes which are required to select the right device and avoid duplications.
						return true;
					}
					// Set it
					device.XmlDeviceDetails = xmlDevDet;
					break;
			}
			ConfDeviceCapabilities confDeviceCaps;
			if (xmlDevDet.DeviceCapabilities != null && device.RcppDeviceClass != null)
			{
				if (device.RcppDeviceClass.ConfDeviceCapabilities == null)
				{
					device.RcppDeviceClass.ConfDeviceCapabilities = new ConfDeviceCapabilities();
				}
				// ID316166: Karte fehlt beim Abrufen der veränderten System Configuration
				// be sure to update DeviceTree IO cards whenever device capabilities are being set, so binding list gets updated (GUI)
				if (device.Capabilities.TryGetRcpp(out confDeviceCaps) && confDeviceCaps.AsciiHex.Length == 0) // to not break massdownload and ptl-replacement mechanism, limit to raw data once is a good idea...
				{
					confDeviceCaps.Set(null, xmlDevDet.DeviceCapabilities, !device.RcppDeviceClass.LoadBicomCameraFeatures);
					device.CreateCameras();
				}
			}

			if (xmlDevDet.SWVersion != null)
			{
				if (device.SWVersion != xmlDevDet.SWVersion)
				{
					device.SWVersion = xmlDevDet.SWVersion;
				}
			}
			// Is set after SetUrl
			if (xmlDevDet.UnitIpAddress != null)
			{
				// ID 320907: Discovery dummy IP-Address causes String with IPv4-address instead of null?
				if (string.IsNullOrEmpty(device.URL.IpAddressV4))
				{
					device.URL.IpAddressV4 = xmlDevDet.UnitIpAddress;
				}
			}
			if (xmlDevDet.UnitIpv6Address != null)
			{
				if (string.IsNullOrEmpty(device.URL.IpAddressV6) || (device.URL.IpAddressV6 != xmlDevDet.UnitIpv6Address))
				{
					device.OnUrlChangedEventHandlerEnabled = device.URL.IPVersion == RcppTools.Url.IPVersionEn.IPv6 ? true : false; // on dualstack we need to take over if the device listens from ipv6 interface
					device.URL.IpAddressV6 = xmlDevDet.UnitIpv6Address;
					device.OnUrlChangedEventHandlerEnabled = true;
				}
			}

			// Names with differentiation: 'local©','	','daylight™','local™','local°'	respectively origin device = daylï¿½
			if (!string.IsNullOrEmpty(xmlDevDet.UnitName) && device.Name != xmlDevDet.UnitName)
			{
				bool check = (device.Name.Length != xmlDevDet.UnitName.Length);
				if (!check)
				{
					check = (xmlDevDet.UnitName != device.Name.Replace('&','_').Replace('<', '_').Replace('>', '_'));
				}
				if (check) // Device Name may contain encoded XML characters, these must not be interpreted
				{
						device.Name = xmlDevDet.UnitName;
				}
			}

			// Set the ports depending on the device class
			switch (device.DeviceClassType)
			{
				case DeviceClassType.Rcpp:
					SetPort(ref device, xmlDevDet.RcpPort, xmlDevDet.HttpPort, xmlDevDet.HttpsPort);
					break;
				case DeviceClassType.DivarAN3k5k:
					// 'DivarAN3k5kDiscovery' set the right ports
					break;
				case DeviceClassType.Onvif:
					// Set ports according to what was gotten from device capabilities
					if (device.OnvifDeviceClass.OnvifDeviceInfo.TLS == OnvifSecurityMode.None)
					{
						SetPort(ref device, xmlDevDet.RcpPort, xmlDevDet.HttpPort, xmlDevDet.HttpsPort);
					}
					else
					{
						if (xmlDevDet.HTTPSPortEnabled == false)
						{
							xmlDevDet.HTTPSPortEnabled = true;
							xmlDevDet.HttpsPort = 443;
						}
                    }
					break;
				default:
					break;
            }

			#region RCPP Handling
			if(device.RcppDeviceClass == null)
			{
				return false;
			}

			var rcppDevice = device as RcppDevice;
			if (xmlDevDet.OnvifProfiles != null && rcppDevice != null)
			{
				// Onvif profiles are processed during RCPPDevice.Refresh
				return true;
			}

			if (xmlDevDet.HWVersion != null)
			{
				rcppDevice.HWVersion = xmlDevDet.HWVersion;
			}
			if (device.RcppDeviceClass != null && device.Type == DeviceType.AnalogCamera_ESD)
			{
				rcppDevice.CreateNewDeviceType(xmlDevDet.DeviceTypeGUI);
			}
			if (device.RcppDeviceClass != null && rcppDevice.ClusterID != xmlDevDet.ClusterId)
			{
				rcppDevice.ClusterID = xmlDevDet.ClusterId;
			}
			if (device.IsStorageManagerFamily == true)
			{
				// ID328937: ID: License info are not filled in connection scan
				// Set license counter 'user for and total counters', if there're counters available
				var sc = SystemConfigCollection.Get(device.URL.ID);
	            if (sc != null && xmlDevDet.IsSetLicenses == true)
				{
					sc.SetVrmLicenseInformation((int)xmlDevDet.LicensesTotal, (int)xmlDevDet.LicensesUsed);
				}

				device.IsBackupServer = xmlDevDet.MasterServer != null && xmlDevDet.MasterServer != "0.0.0.0" ? true : false;
			}
			if (xmlDevDet.ClusterGroupSettings != null)
			{
				device.AddClusterGroupSettings(xmlDevDet.ClusterGroupSettings);
			}
			if (xmlDevDet.UnitSubnetMask != null)
			{
				RcpPlusValue subnetMask = device.GetDeviceValue(RcppMetadata.DevUnitSubnetMask);
				if (subnetMask == null || (subnetMask != null && subnetMask.GetString() != xmlDevDet.UnitSubnetMask))
				{
					rcppDevice.AddRcppValue(RcppCommands.So_unit_subnet_mask, 0 /*0-based index of RCPP command*/, xmlDevDet.UnitSubnetMask);
				}
			}
			if (xmlDevDet.UnitGatewayIp != null)
			{
				RcpPlusValue gatewayIp = device.GetDeviceValue(RcppMetadata.DevUnitGatewayIp);
				if (gatewayIp == null || (gatewayIp != null && gatewayIp.GetString() != xmlDevDet.UnitGatewayIp))
				{
					rcppDevice.AddRcppValue(RcppCommands.So_unit_gateway_ip, 0 /*0-based index of RCPP command*/, xmlDevDet.UnitGatewayIp);
				}
			}

			if (rcppDevice.TypeInfo.Protocol.HasFlag(DTProtocol.BiCom))
			{
				rcppDevice.SetBicomFrontendID(xmlDevDet.CameraFrontendId);
			}
			if (xmlDevDet.DeviceTypeGUI != null)
			{
				RcpPlusValue devType = device.GetDeviceValue(RcppMetadata.DevTypeGUIString);
				if (devType == null)
				{
					rcppDevice.AddRcppValue(RcppCommands.Sl_device_hardware_ID, 0/*0-based index of RCPP command*/, xmlDevDet.DeviceTypeGUI);
				}
			}
			// ID 325495 - Each AN4K firmware update loads and uploads AutoDetect.xml again
			if (xmlDevDet.DeviceTypeIDs != null && xmlDevDet.DeviceTypeIDs.Length > 0)
			{
				rcppDevice.AddRcppValue(RcppCommands.Sl_CPS_DEVICE_GROUP_ID, 0, Ut.ParseAsciiHexToByteArr(xmlDevDet.DeviceTypeIDs, 0, 0), null, false);
			}

			if (device.Camera.Count == 0 && device.Capabilities != null && device.Capabilities.TryGetRcpp(out confDeviceCaps))
			{
				if (confDeviceCaps.NbrVideoIn > 0)
				{
					SortedList<int, ISubDevice> devices = new SortedList<int, ISubDevice>();
					for (int i = 1; i <= confDeviceCaps.NbrVideoIn; i++)
					{
						string name = "Camera " + i;
						Camera camera = new Camera(i, name, device);
						devices.Add(i, camera);
					}
					device.UpdateCameras(devices);
				}
			}
            #endregion
            return true;
		}
		
		/// <summary>
		/// Gets the SC that have to be updated
		/// there are IP changes for a device that was not added in a configuration prior, return empty Collection
		/// there is ip change, return list with SC that have to be updated
		/// </summary>
		/// <returns>The list with all the SC.Collection</returns>
		public static List<ISystemConfig> ConfigsToUpdate(string deviceIdOld, string mac, string deviceIdNew, out bool notInDB)
		{
			notInDB = true;

			List<ISystemConfig> scs = new List<ISystemConfig>();
			bool dbEnable = Settings.Settings.DBUpdateIpAddress;

			if (SystemConfigCollection.RootSystemConfig == null)
			{ 
				return scs;
			}
			foreach (var scser in SystemConfigCollection.SystemDataServerDictionary.Where(x => x.Value.Type == SCDBType.File))
			{
				List<SCDevice> dev = scser.Value.SCDeviceCollection.GetDevicesByUrlID(deviceIdOld).Where(scdev => (string.IsNullOrEmpty(scdev.MAC) || scdev.MAC == mac)).ToList();
				List<SCDevice> devnew = scser.Value.SCDeviceCollection.GetDevicesByUrlID(deviceIdNew).Where(scdev => (string.IsNullOrEmpty(scdev.MAC) || scdev.MAC == mac)).ToList();
				if (dev.Count != 0)
				{
					notInDB = false;
				}
				if (dbEnable && dev.Count != 0 && devnew.Count == 0)
				{ 
					scs.Add(scser.Value);
				}
			}
			return scs;
		}

		private static void Log(string msg)
		{
			CmLog.Log(LoggingCategory.DiscoveryRCPP, msg);
		}

		private static void UpdateTimerEvent(object source, ElapsedEventArgs e)
		{
			if (Settings.Settings.ContinuousNetworkScan == false)
			{
				return;
			}
			Scan();
		}

		private static void RcppDeviceClass_loadAutodetectXmlResponse(IDevice device, CMEventArgs e)
		{
			AutodetectXmlCollection autodetectXmlCollection = (AutodetectXmlCollection)e.Result;
			ParseDevicesList(autodetectXmlCollection);
		}

		private static void ParseDevicesList(AutodetectXmlCollection autodetectXmlCollection)
		{
			if (autodetectXmlCollection == null)
			{
				return;
			}

			lock (m_autodetectXmlItems)
			{
				m_autodetectXmlItems.Clear();
				autodetectXmlCollection.GetListCopy(ref m_autodetectXmlItems);            
            }
		}

		#region INetworkScanner Implementation

		private class DuplicateMAC
		{
			public List<NsDevice> NsDevice = new List<NsDevice>();

			public DuplicateMAC()
			{

			}
		}

		private static event Action<NsDevice> onDeviceDetected;

		public Task<INetworkScanDevice> Detect(INetworkScanIdentifiers nsi, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<INetworkScanDevice>();

			Action<NsDevice> onDevice = null;
            onDevice = (nsDevice) =>
            {
                if (nsDevice == null)
                { 
					return;
                }
				if (nsi.MacAddress != null && string.IsNullOrEmpty(nsDevice.MacAddress) == false)
				{
					byte[] nsiMAC = System.Net.NetworkInformation.PhysicalAddress.Parse(nsDevice.MacAddress).GetAddressBytes();
					if (nsi.MacAddress.SequenceEqual(nsiMAC) == false)
					{
						// nope
						return;
					}
				}

				if (nsi.Guid != Guid.Empty && nsDevice.XmlDevDet != null && string.IsNullOrEmpty(nsDevice.XmlDevDet.DeviceGuid) == false)
				{
					Guid nsGuid = Guid.Parse(GuidTools.FormatGUID(nsDevice.XmlDevDet.DeviceGuid));
					if(nsi.Guid != nsGuid)
					{
						// nope
						return;
					}
				}

				if (nsi.ClusterID >= 0
					&& nsDevice.XmlDevDet != null
					&& nsDevice.XmlDevDet.ClusterId != (ulong)nsi.ClusterID)
				{
					// nope
					return;
				}

                onDeviceDetected -= onDevice;
                tcs.TrySetResult(nsDevice.XmlDevDet);
            };
            onDeviceDetected += onDevice;

			cancellationToken.Register(() =>
			{
				onDeviceDetected -= onDevice;
				tcs.TrySetCanceled();
			});

			return tcs.Task;
		}

		#endregion
	}
}
