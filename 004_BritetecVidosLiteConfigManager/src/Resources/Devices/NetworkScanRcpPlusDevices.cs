/*
 * Runs periodic and on-demand discovery of network video devices and merges the results into
 * DeviceManager. A timer or a caller invokes Scan, which takes a one-slot semaphore without
 * waiting and starts every enabled discovery source. The RCP+ scanner's completion callback, or a
 * 5-second delay when RCP+ scanning is off, reaches NetworkScanCallback, which runs
 * ThreadNetworkScanCallback on a task and releases the semaphore when that task ends. That pass
 * waits for the other sources, gathers their records through FinishAddNsDevice, matches each
 * against stored devices by MAC, IP and GUID, updates or creates devices, ages unseen ones by
 * ZombieTTL, and raises networkScanDone. All state is static, Init must run first, and DetectAsync
 * waits for one device by listening to the records as they are gathered.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using StM = Mivotra.StoreManagerUI;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Photonflow;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	/// <summary>
	/// Only Detect and DetectAsync are instance members; every other member is static, so all
	/// instances share one timer, one semaphore and one scan pipeline.
	/// </summary>
	public class NetworkScanRcpPlusDevices : INetworkScanner
	{
		#region delegate declarations

		public delegate void NetworkScanEvent();
		/// <summary>
		/// Raised through DeviceManager.SynchronizingObject.BeginInvoke, and only by a Scan call
		/// that actually acquired the semaphore.
		/// </summary>
		public static event NetworkScanEvent? networkScanBegin;

		public delegate void NetworkScanDoneEvent(IEnumerable<IDevice> devices);
		/// <summary>
		/// Raised once per completed processing pass with every device FinishHandleDevice returned,
		/// which covers matched existing devices as well as newly created ones; a pass cut short by
		/// shutdown never raises it.
		/// </summary>
		public static event NetworkScanDoneEvent? networkScanDone;

		/// <summary>
		/// Raised on the processing thread for each record gathered by FinishAddNsDevice, before IP
		/// filtering and port checks, so listeners can see records that the pass later skips.
		/// </summary>
		private static event Action<NsDevice>? onDeviceDetected;

		#endregion

		#region Private members

		/// <summary>
		/// Its Enabled flag also serves as the run switch: IsShutdown reads it, so nothing scans
		/// before Init or after Shutdown.
		/// </summary>
		private static readonly System.Timers.Timer m_updateTimer = new System.Timers.Timer();

		/// <summary>
		/// Consulted for every gathered record; records it rejects are neither matched, created nor
		/// updated.
		/// </summary>
		private static IpFilter m_ipFilter = new IpFilter();
		/// <summary>
		/// The last processing task; NetworkScanCallback refuses to start another while this one
		/// has not finished.
		/// </summary>
		private static Task m_callbackTask = null!;
		/// <summary>
		/// One slot means at most one scan in flight. Scan takes it, and it is given back either by
		/// the continuation of the processing task or by the suspended or shut-down path. The same object is the
		/// lock for m_suspendCount.
		/// </summary>
		private static readonly SemaphoreSlim m_semaphore = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Counter changed by Suspend and Resume under the semaphore's lock; any value above zero
		/// makes the callback skip processing.
		/// </summary>
		private static int m_suspendCount = 0;
		/// <summary>
		/// Used by UpdateIPaddress to rewrite device URLs inside stored configurations; cleared on
		/// Shutdown.
		/// </summary>
		private static readonly SCReplaceDeviceItemCollection m_scReplaceDeviceItemCollection = new SCReplaceDeviceItemCollection();
		/// <summary>
		/// Set only at the very end of a full processing pass, so MinValue means no pass has
		/// completed yet.
		/// </summary>
		private static DateTime m_lastScan = DateTime.MinValue;

		/// <summary>
		/// Device that serves the autodetect XML list; once set it is reused by later scans and
		/// enables merging of m_autodetectXmlItems.
		/// </summary>
		private static IDevice m_autodetectXmlDevice = null!;
		/// <summary>
		/// Filled by ParseDevicesList from either the device response or the HTTP fetch, and
		/// drained by the processing pass; both sides lock on the list itself.
		/// </summary>
		private static List<AutodetectItem> m_autodetectXmlItems = new List<AutodetectItem>();

		/// <summary>
		/// While true, newly created devices are added without the bold-font property event.
		/// </summary>
		private static bool FirstScan { get { return m_lastScan == DateTime.MinValue; } }
		/// <summary>
		/// True before Init and after Shutdown; every stage checks it and drops its work when it
		/// turns true.
		/// </summary>
		private static bool IsShutdown { get { return !m_updateTimer.Enabled; } }

		#endregion Private members

		#region public properties

		/// <summary>Gets or sets the interval.</summary>
		/// <value>The interval.</value>
		public static int Interval
		{
			get
			{
				// The timer keeps the interval as a double in milliseconds; the cast drops any
				// fraction.
				return (int)m_updateTimer.Interval;
			}

			set
			{
				// System.Timers.Timer rejects intervals that are zero or negative with an
				// ArgumentException.
				m_updateTimer.Interval = value;
			}
		}

		/// <summary>Gets the date time of last scan.</summary>
		/// <value>The date time of last scan.</value>
		public static DateTime DateTimeOfLastScan { get { return m_lastScan; } }

		/// <summary>
		/// Gets or sets the ip filter.
		/// </summary>
		/// <value>
		/// The ip filter.
		/// </value>
		public static IpFilter IpFilter { get { return m_ipFilter; } set { m_ipFilter = value; } }

		/// <summary>
		/// Gets whether network scan is currently running
		/// </summary>
		public static bool Running { get { return m_semaphore.CurrentCount == 0; } }

		/// <summary>
		/// 0 keeps the base RCP+ scan flags, 1 and 2 each add one extra flag bit in ScanRcpp, and 2
		/// also makes FinishAddNsDevice switch records with a valid IPv6 address to IPv6.
		/// </summary>
		public static int ScanMode { get; set; } = 0;

		#endregion

		#region static methods

		/// <summary>Initializes the <see cref="NetworkScanRcpPlusDevices" /> class.</summary>
		/// <param name="interval">The interval.</param>
		public static void Init(double interval = 30000)
		{
			// Removing the handler before adding it keeps repeated Init calls from subscribing
			// UpdateTimerEvent twice.
			m_updateTimer.Interval = interval;
			m_updateTimer.Elapsed -= UpdateTimerEvent;
			m_updateTimer.Elapsed += UpdateTimerEvent;
			// Enabling the timer clears IsShutdown; the first timer-driven scan comes one interval
			// later and repeats every interval after that.
			m_updateTimer.Enabled = true;
		}

		/// <summary>
		/// Suspends the background job.
		/// </summary>
		public static void Suspend()
		{
			lock (m_semaphore)
			{
				// Suspending does not stop discovery sources already started; it only makes the
				// next callback skip merging and hand the semaphore back.
				m_suspendCount++;
			}
		}

		/// <summary>
		/// Resume the background job.
		/// </summary>
		public static void Resume()
		{
			lock (m_semaphore)
			{
				// The count never goes below zero, so extra Resume calls leave it at zero.
				if (m_suspendCount > 0)
				{
					m_suspendCount--;
				}
			}
		}

		/// <summary>
		/// Stops this instance.
		/// </summary>
		public static void Shutdown()
		{
			// Disabling the timer flips IsShutdown, so a running pass returns at its next check.
			m_updateTimer.Enabled = false;
			m_scReplaceDeviceItemCollection.Clear();
			if (m_autodetectXmlDevice != null && m_autodetectXmlDevice.RcppDeviceClass != null)
			{
				// Only the event handler is detached; m_autodetectXmlDevice itself stays set.
				m_autodetectXmlDevice.RcppDeviceClass.loadAutodetectXmlResponse -= RcppDeviceClass_loadAutodetectXmlResponse;
			}
		}

		private static void ScanRcpp()
		{
			// Base flag set for the RCP+ scanner; ScanMode may add one more bit below.
			int flags = 0x6;
			switch (ScanMode)
			{
				case 1:
					flags = flags | 8;
					break;
				case 2:
					flags = flags | 64;
					break;
				default:
					break;
			}
			// NetworkScanCallback is handed to the scanner as its completion callback, which is
			// what normally starts the processing pass.
			NetworkScanner.triggerScan(flags, 0xFF, 0, NetworkScanCallback, null);
		}

		private static void ScanRcppUdpRelay()
		{
			// Called by Scan only when a relay host is configured; its records are picked up later
			// through GetClearDevicesList.
			RcpUnicastUdpDeviceDiscovery.Instance.Scan();
		}

		private static void ScanAutodetectXML()
		{
			// Both the switch and a non-empty URL are required; otherwise no autodetect list is
			// requested.
			if (Settings.Settings.NetworkScanAutodetectXmlDevice && Settings.Settings.NetworkScanAutodetectXmlDeviceURL.Length > 0)
			{
				// The serving device is resolved only once; later scans skip straight to loading
				// the list.
				if (m_autodetectXmlDevice == null)
				{
					m_autodetectXmlDevice = DeviceManager.GetDeviceByUrl(Settings.Settings.NetworkScanAutodetectXmlDeviceURL);

					if (m_autodetectXmlDevice == null)
					{
						m_autodetectXmlDevice = CreateUnkownDevice();
						if (m_autodetectXmlDevice.RcppDeviceClass != null)
						{
							m_autodetectXmlDevice.RcppDeviceClass.loadAutodetectXmlResponse += RcppDeviceClass_loadAutodetectXmlResponse;
						}
					}
					else if (m_autodetectXmlDevice != null && m_autodetectXmlDevice.RcppDeviceClass != null)
					{
						// Subscribed once, when the device is first resolved; Shutdown detaches
						// the handler.
						m_autodetectXmlDevice.RcppDeviceClass.loadAutodetectXmlResponse += RcppDeviceClass_loadAutodetectXmlResponse;
					}
				}
				// A device with an RCP+ class loads the list itself and answers through
				// RcppDeviceClass_loadAutodetectXmlResponse; otherwise the list is fetched over
				// HTTP.
				if (m_autodetectXmlDevice != null && m_autodetectXmlDevice.RcppDeviceClass != null)
				{
					m_autodetectXmlDevice.RcppDeviceClass.LoadAutodetectXml();
				}
				else
				{
					GetDevicesListByHttp();
				}
			}
		}

		private static void GetDevicesListByHttp()
		{
			// Started without awaiting, so Scan continues at once and the list normally reaches a
			// later processing pass.
			_ = Task.Run(async () =>
			{
				var url = new Url(Settings.Settings.NetworkScanAutodetectXmlDeviceURL);
				// Requests go through the proxy held by ProxyConfig.
				var handler = new HttpClientHandler
				{
					Proxy = ProxyConfig.Instance.Proxy
				};

				using var client = new HttpClient(handler);
				// A timeout surfaces from HttpClient as TaskCanceledException, an
				// OperationCanceledException, which the empty catch below absorbs; no other
				// exception is caught here.
				client.Timeout = TimeSpan.FromSeconds(10);

				try
				{
					var xml = await client.GetStringAsync(url.URL);

					AutodetectXmlCollection autodetectXmlItems = new AutodetectXmlCollection();
					// The parsed items are copied into m_autodetectXmlItems under its lock by
					// ParseDevicesList.
					autodetectXmlItems.Parse(xml);
					ParseDevicesList(autodetectXmlItems);
					// Setting the field is what lets the processing pass merge the items, since
					// that pass merges them only when the field is not null.
					m_autodetectXmlDevice ??= CreateUnkownDevice();
				}
				catch (OperationCanceledException)
				{
				}
			});
		}

		private static IDevice CreateUnkownDevice()
		{
			// The device gets DeviceType.None and takes the configured URL both as its name and as
			// its address.
			IDevice device = Device.Create(DeviceType.None, Settings.Settings.NetworkScanAutodetectXmlDeviceURL,
						  new Url(Settings.Settings.NetworkScanAutodetectXmlDeviceURL));
			DeviceManager.Add(device);
			device.LoadInitialValues(LoadInitialValuesMode.All);
			return device;
		}

		/// <summary>Scans the devices in the network and adds them to the device collection.</summary>
		public static void Scan()
		{
			// Wait(0) never blocks: if a scan is in flight or the scanner is shut down, the call
			// simply returns and nothing is queued.
			if (IsShutdown || !m_semaphore.Wait(0))
				return;

			if (networkScanBegin != null)
				DeviceManager.SynchronizingObject.BeginInvoke(networkScanBegin, null);

			if (!string.IsNullOrEmpty(Settings.Settings.NetworkScanRcpRelayHost))
			{
				ScanRcppUdpRelay();
			}

			// scan xml file device
			if (Settings.Settings.NetworkScanAutodetectXmlDevice)
			{
				ScanAutodetectXML();
			}

			// scan photonflow (RF Radar)
			if (Settings.Settings.NetworkScanPhotonFlow && !NetworkScanPhotonFlow.IsDetecting)
			{
				NetworkScanPhotonFlow.Start();
			}

			if (Settings.Settings.NetworkScanONVIF)
			{
				OnvifDiscovery.Instance.Scan();
			}

			// Unicast ONVIF discovery runs on every scan, whatever the ONVIF setting says.
			OnvifDiscoveryUnicast.Instance.Scan();

			// scan ESeries
			if (Settings.Settings.NetworkScanESeries)
			{
				NetworkScanESeriesDevice.Scan();
			}

			// scan Divar AN3000/5000
			if (Settings.Settings.NetworkScanDivarAN3k5)
			{
				DivarAN3k5kDiscovery.Instance.Scan();
			}

			if (Settings.Settings.NetworkScanRcpp)
			{
				ScanRcpp();
			}
			else
			{
				// Without RCP+ scanning there is no scanner callback, so the processing pass is
				// started after a fixed 5 seconds with null arguments, which the callback does not
				// read.
				Task.Delay(5000).ContinueWith((t) => { NetworkScanCallback(null!, null!, null!); });
			}
		}

		private static void NetworkScanCallback(object obj, IRcpHeader hdr, RcpInputStream ris)
		{
			// Returns without starting a processing pass and gives back the slot taken by Scan.
			if (IsShutdown)
			{
				m_semaphore.Release();
				return;
			}

			if (m_callbackTask != null)
			{
				// A previous task in any state other than completed or faulted, including running
				// or canceled, makes this call return without processing.
				switch (m_callbackTask.Status)
				{
					case TaskStatus.RanToCompletion:
					case TaskStatus.Faulted:
						break;
					default:
						return;
				}
			}

			// checking in one lock because of potential synchrony problemsm because Scan can be triggered with multiple threads
			lock (m_semaphore)
			{
				// While suspended, the slot taken by Scan is given back here so a later tick can
				// scan again.
				if (m_suspendCount > 0)
				{
					m_semaphore.Release();
					return;
				}
			}
			// if network scan is switched off, release all blocking processes
			m_callbackTask = Utility.TaskFactory.Instance.Factory.StartNew(() =>
			{
				// false is passed as skipRcpp, which the pass does not read.
				ThreadNetworkScanCallback(false);
			});

			// ContinueWith without options runs on any completion, so the slot is freed even if
			// the pass throws.
			m_callbackTask.ContinueWith((t) => m_semaphore.Release());
		}

		private static void ThreadNetworkScanCallback(bool skipRcpp)
		{
			if (IsShutdown)
				return;

			PerformanceDebugLogger.Log("NetworkScanRcpPlusDevices.ThreadNetworkScanCallback begin", PerformanceDebugLogger.PerformanceLoggerSource.Other);
			int sleepCtr = 0;

			// Timeouts are divided by 100 to count 100 ms sleeps: with a largest timeout of 8000,
			// the loop below gives up after 81 sleeps, about 8 seconds.
			var maxJobTimeout = (int)(Enumerable.Max(new[] { OnvifDiscoveryUnicast.Instance.MaxJobTimeout, OnvifDiscovery.Instance.MaxJobTimeout, DivarAN3k5kDiscovery.Instance.MaxJobTimeout }) / 100);
			// Waits for the other sources to finish; RCP+ results are already buffered in
			// NetworkScanner.
			while (OnvifDiscoveryUnicast.Instance.JobsRunning || OnvifDiscovery.Instance.JobsRunning || DivarAN3k5kDiscovery.Instance.JobsRunning || NetworkScanPhotonFlow.IsDetecting)
			{
				sleepCtr++;
				Thread.Sleep(100);
				if (sleepCtr > maxJobTimeout)
					break;
			}

			if (IsShutdown)
				return;

			List<IDevice> newDevices = new List<IDevice>();
			// While set, DeviceManager.Add collects added devices instead of raising events; it is
			// reset and the collected events are flushed near the end of the pass.
			DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = true;
			// Groups every gathered record by its URL address; the matching loop below walks these
			// groups.
			Dictionary<string, List<NsDevice>> nsDeviceByIpAddress = new Dictionary<string, List<NsDevice>>();
			// Groups records by MAC; filled as records are gathered.
			Dictionary<string, DuplicateMAC> nsDeviceByMac = new Dictionary<string, DuplicateMAC>();

			Log("#### Network scan Callback ####");

			// Add NetworkScanner results to NsDevice collection
			int idx = 0;
			XmlDeviceDetails xmlDeviceDetails = null!;
			// GetParseXmlDeviceDetails advances idx on each call and returns false when the
			// scanner has no entry at that index.
			while (GetParseXmlDeviceDetails(ref xmlDeviceDetails!, ref idx))
			{
				if (IsShutdown)
				{
					NetworkScanner.releaseDetailBuffers();
					DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
					return;
				}

				// A null parse result is skipped, but the index has already moved on.
				if (xmlDeviceDetails != null)
				{
					FinishAddNsDevice(new NsDevice
					{
						DeviceType = DeviceType.RCPPlusType,
						DeviceClassType = DeviceClassType.Rcpp,
						XmlDevDet = xmlDeviceDetails,
						Hardware = xmlDeviceDetails.DeviceTypeGUI
					},
					nsDeviceByIpAddress, nsDeviceByMac);
				}
			}

			// Called only after all entries have been read, since they come from these buffers.
			NetworkScanner.releaseDetailBuffers();

			// The autodetect list is merged only once the serving device is known.
			if (m_autodetectXmlDevice != null)
			{
				// add autodetect.xml device list to NsDevice collection
				lock (m_autodetectXmlItems)
				{
					foreach (var autodetectItem in m_autodetectXmlItems)
					{
						var nsDevice = new NsDevice { DeviceType = DeviceType.RCPPlusType, DeviceClassType = DeviceClassType.Rcpp };
						xmlDeviceDetails = new XmlDeviceDetails(autodetectItem);
						nsDevice.Hardware = autodetectItem.Name;
						nsDevice.XmlDevDet = xmlDeviceDetails;
						FinishAddNsDevice(nsDevice, nsDeviceByIpAddress, nsDeviceByMac);
					}
					// Clearing means each received list is merged once; a list that arrives later
					// is merged by the next pass.
					m_autodetectXmlItems.Clear();
				}
			}

			// add ONVIF unicast results to NsDevice collection
			foreach (var nsDevice in OnvifDiscoveryUnicast.Instance.GetClearDevicesList())
			{
				FinishAddNsDevice(nsDevice, nsDeviceByIpAddress, nsDeviceByMac);
			}

			// add ONVIF multicast results to NsDevice collection
			foreach (var nsDevice in OnvifDiscovery.Instance.GetClearDevicesList())
			{
				FinishAddNsDevice(nsDevice, nsDeviceByIpAddress, nsDeviceByMac);
			}

			// add Divar AN3k5k results to NsDevice collection
			foreach (var nsDevice in DivarAN3k5kDiscovery.Instance.GetClearDevicesList())
			{
				FinishAddNsDevice(nsDevice, nsDeviceByIpAddress, nsDeviceByMac);
			}

			// add  RCPP Relay results to NsDevive collection
			foreach (var nsDevice in RcpUnicastUdpDeviceDiscovery.Instance.GetClearDevicesList())
			{
				FinishAddNsDevice(nsDevice, nsDeviceByIpAddress, nsDeviceByMac);
			}

			// add PhotonFlow results to NsDevice collection
			foreach (var nsDevice in NetworkScanPhotonFlow.Devices)
			{
				// fake details for eventual compatibility so CC no longer supported is not triggered
				XmlDeviceDetails details = new XmlDeviceDetails();
				// These records bypass FinishAddNsDevice, so no port setup is done and
				// onDeviceDetected is not raised for them; they are grouped inline under their own
				// address and MAC.
				details.PhysAddress = nsDevice.MacAddress;
				details.SWVersion = nsDevice.SWVersion;
				nsDevice.XmlDevDet = details;

				List<NsDevice>? nsDevices = null;
				if (nsDeviceByIpAddress.TryGetValue(nsDevice.URL.IpAddress, out nsDevices))
				{
					nsDevices.Add(nsDevice);
				}
				else
				{
					nsDevices = new List<NsDevice>();
					nsDevices.Add(nsDevice);
					nsDeviceByIpAddress.Add(nsDevice.URL.IpAddress, nsDevices);
				}

				// determine duplicate MACs and register them to VIP-Devices
				DuplicateMAC? mac = null;
				if (nsDeviceByMac.TryGetValue(nsDevice.MacAddress, out mac))
				{
					mac.NsDevice.Add(nsDevice);
				}
				else
				{
					mac = new DuplicateMAC();
					mac.NsDevice.Add(nsDevice);
					nsDeviceByMac.Add(nsDevice.MacAddress, mac);
				}
			}

			// add ESeries results to NsDevice collection
			foreach (var nsDevice in NetworkScanESeriesDevice.Devices)
			{
				// fake details for eventual compatibility so CC no longer supported is not triggered
				XmlDeviceDetails details = new XmlDeviceDetails();
				// Same inline grouping as for PhotonFlow records, but only the MAC is copied into
				// the details.
				details.PhysAddress = nsDevice.MacAddress;
				nsDevice.XmlDevDet = details;
				List<NsDevice>? nsDevices = null;
				if (nsDeviceByIpAddress.TryGetValue(nsDevice.URL.IpAddress, out nsDevices))
				{
					nsDevices.Add(nsDevice);
				}
				else
				{
					nsDevices = new List<NsDevice>();
					nsDevices.Add(nsDevice);
					nsDeviceByIpAddress.Add(nsDevice.URL.IpAddress, nsDevices);
				}

				// determine duplicate MACs and register them to iSCSI-Devices
				DuplicateMAC? mac = null;
				if (nsDeviceByMac.TryGetValue(nsDevice.MacAddress, out mac))
				{
					mac.NsDevice.Add(nsDevice);
				}
				else
				{
					mac = new DuplicateMAC();
					mac.NsDevice.Add(nsDevice);
					nsDeviceByMac.Add(nsDevice.MacAddress, mac);
				}
			}

			// nsDevCounter counts records across all address groups for the summary log; nsDevNo
			// is the index inside one group and appears in the per-device logs.
			int nsDevCounter = 0;
			foreach (var pair in nsDeviceByIpAddress)
			{
				int nsDevNo = -1;
				foreach (var nsDevice in pair.Value)
				{
					nsDevCounter += 1;
					nsDevNo += 1;

					if (IsShutdown)
					{
						DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
						return;
					}

					// exclude devices with no RCP{+} address or serial port address
					if (!m_ipFilter.Allow(nsDevice.URL.IpAddress, nsDevice.DeviceType) || nsDevice.XmlDevDet == null || nsDevice.DeviceType == DeviceType.None
							|| (nsDevice.XmlDevDet.RcpPort == 0 && nsDevice.XmlDevDet.HttpPort == 0 && nsDevice.XmlDevDet.HttpsPort == 0))
					{
						continue;
					}

					IDevice? device = null;

					// Check is device already in stateful database
					ushort rcpPort = (nsDevice.DeviceClassType == DeviceClassType.Onvif) ? (ushort)1756 : nsDevice.XmlDevDet.RcpPort;

					// Stored devices with this MAC, looked up together with the record's ports and
					// URL protocol.
					List<IDevice> devMac = DeviceManager.GetDeviceListByMacAddress(nsDevice.MacAddress, rcpPort,
						nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, nsDevice.URL.Port, nsDevice.URL.Protocol).ToList();

					// Check is another device in stateful database with the same IP
					List<IDevice> devIP = new List<IDevice>();
					List<IDevice> devMacIP = new List<IDevice>();
					// With MAC matches, only those also found at the record's IPv4 or IPv6 address
					// go into devMacIP; devIP is filled only when nothing matches by MAC.
					if (nsDevice.XmlDevDet != null)
					{
						// in XmlDeviceDetails are set either the IPv4 or IPv6 address is not set, the other one is set (LoadXmlDeviceDetails)
						List<IDevice> devIPv4 = new List<IDevice>();
						List<IDevice> devIPv6Addr = new List<IDevice>();
						if (!string.IsNullOrEmpty(nsDevice.URL.IpAddressV4))
						{
							devIPv4 = DeviceManager.GetDeviceListByIpAddress(nsDevice.URL.IpAddressV4, nsDevice.XmlDevDet.RcpPort,
							  nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, nsDevice.URL.Port, nsDevice.URL.Protocol).ToList();
						}
						if (!string.IsNullOrEmpty(nsDevice.URL.IpAddressV6))
						{
							devIPv6Addr = DeviceManager.GetDeviceListByIpAddress(nsDevice.URL.IpAddressV6, nsDevice.XmlDevDet.RcpPort,
							  nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, nsDevice.URL.Port, nsDevice.URL.Protocol).ToList();
						}

						if (devMac.Count > 0)
						{
							foreach (var item in devMac)
							{
								if (devIPv4.Contains(item) || devIPv6Addr.Contains(item))
								{   // the MAC and the IP address match
									devMacIP.Add(item);
								}
							}
						}
						else
						{
							devIP.AddRange(devIPv4);
							devIP.AddRange(devIPv6Addr);
							// A device can be found under both addresses, so duplicates are
							// dropped.
							devIP = devIP.Distinct().ToList();
						}
					}
					else
					{
						devIP = DeviceManager.GetDeviceListByIpAddress(nsDevice.URL.IpAddress, nsDevice.XmlDevDet.RcpPort,
							nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, nsDevice.URL.Port, nsDevice.URL.Protocol).ToList();
					}

					// When MAC matches exist but none matches by address, MAC matches stored with
					// IPv6 take the scanned IPv4 address and count as matched; IPv4-stored matches
					// are handled in the MAC branch below.
					if (devMac.Count > 0 && devMacIP.Count == 0)
					{
						// Devices with IPv6 by MAC address get the IPv4 address when found
						foreach (var item in devMac)
						{
							if (item.URL.IPVersion == Url.IPVersionEn.IPv6)
							{
								item.URL.IpAddressV4 = nsDevice.URL.IpAddressV4;
								devMacIP.Add(item);
							}
						}
					}


					// Logging only; the text depends on the record's class.
					if (Logging.CmLog.IsDiscoveryLogActive(DiscoveryDetails.DeviceDetails))
					{
						string t = "";
						if (nsDevice.XmlDevDet != null && nsDevice.DeviceClassType == DeviceClassType.Rcpp)
						{
							t = $", device type:{(string.IsNullOrEmpty(nsDevice.XmlDevDet.DeviceTypeGUI) ? "" : "\"" + nsDevice.XmlDevDet.DeviceTypeGUI + "\"")}" +
								$", unit name:{(string.IsNullOrEmpty(nsDevice.XmlDevDet.UnitName) ? "" : "\"" + nsDevice.XmlDevDet.UnitName + "\"")}" +
								$", rcpp port:{nsDevice.XmlDevDet.RcpPort}, http port:{nsDevice.XmlDevDet.HttpPort}, https port:{nsDevice.XmlDevDet.HttpsPort}" +
								$", HWVersion:{nsDevice.XmlDevDet.HWVersion}, DeviceTypeIDs:{nsDevice.XmlDevDet.DeviceTypeIDs}, SubmodelType:{nsDevice.XmlDevDet.VariantID}";
						}
						else if (nsDevice.DeviceClassType == DeviceClassType.Onvif)
						{
							t = $", Manufacturer:{nsDevice.Manufacturer}";
						}
						else if (nsDevice.DeviceClassType == DeviceClassType.Iscsi)
						{
							t = $", SerialNumber:{nsDevice.SerialNumber}, Name{nsDevice.Name}";
						}
						Log($"Network scan, device: {nsDevNo}  IPv4: {nsDevice.URL.IpAddressV4}, IPv6: {nsDevice.URL.IpAddressV6}, MAC-Address: {nsDevice.MacAddress}, DeviceClassType:{nsDevice.DeviceClassType}{t}");
					}

					if (devMac.Count == 0)
					{   // no device in stateful CM-DB found with same MAC address
						// An existing device is reused only when exactly one stored device sits at
						// the address and the record offers a port for that device's protocol
						// equal to its stored port. Example: a stored https device on 443 and a
						// record with HTTPS port 443 are merged; a record offering only HTTP leads
						// to a new device instead.
						bool refreshLiveDevice = (devIP.Count == 1);
						if (refreshLiveDevice)
						{
							IDevice dev = devIP[0];
							ushort devIp_port = nsDevice.URL.Port;

							refreshLiveDevice = refreshLiveDevice && nsDevice.TryGetPortByProtocol(dev.URL.Protocol, out devIp_port) && (dev.URL.Port == devIp_port);

							// no or default MAC do not verify clone device
							if (pair.Key == "192.168.0.1" && pair.Value.Count > 1)
								refreshLiveDevice = false;
						}
						if (refreshLiveDevice)
						{   // set new MAC for device, after cloning etc.
							device = devIP[0];
							// Stored devices of class None or Rcpp adopt the scanned type; iSCSI
							// devices change type only while their stored type is unknown.
							switch (device.DeviceClassType)
							{
								case DeviceClassType.None:
								case DeviceClassType.Rcpp:
									device.Type = nsDevice.DeviceType;
									break;
								case DeviceClassType.Iscsi:
									TypeInfo ti = TypeCollection.get(device.Type);
									if (ti.IscsiDeviceType == StM.ISCSIDeviceType.Unknown || ti.IscsiDeviceType == StM.ISCSIDeviceType.NetApp_UnknownESeries)
									{
										device.Type = TypeCollection.get(nsDevice.IscsiDeviceType).Devicetype;
									}
									break;
							}
							// A record without a MAC leaves the stored MAC unchanged.
							if (!string.IsNullOrEmpty(nsDevice.MacAddress))
							{
								device.MacAddress = nsDevice.MacAddress;
							}
							SetXmlDeviceDetails(device, nsDevice.XmlDevDet);
							// The aging step later in this pass adds one, so a device seen in this
							// pass ends the pass at ZombieTTL 0.
							device.ZombieTTL = -1;  // we want to keep this device, so set zombie state off
						}
					}
					else
					{   // one or more devices found in stateful CM-DB with same MAC address
						// FormatGUID may return null, which is mapped to an empty string below so
						// checkGUID can compare lengths.
						string nsGUID = (nsDevice.XmlDevDet != null) ? GuidTools.FormatGUID(nsDevice.XmlDevDet.DeviceGuid) : string.Empty;
						if (nsGUID == null)
						{
							nsGUID = string.Empty;
						}
						// Returns false only when both GUIDs are set, have equal length, neither
						// passes SCUtil.ValidID, and they differ. Example: two different
						// 36-character GUIDs, neither passing ValidID, give false; an empty stored
						// GUID always gives true.
						Func<string, bool> checkGUID = guid =>
						{
							// at least one of the two guids have to be not set
							//    they match -> return true
							// or both are set, then smaller and bigger have to match or one has to be the default guid -> return true
							// else -> return false
							// logic: first condition is true if one guid is not set, return true
							//		  second condition is true if the length of the guids differ, return true
							//        thrid condition is true of at least one of the guids has the default value, return true
							bool match = string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(nsGUID)
								|| guid.Length != nsGUID.Length || SCUtil.ValidID(guid) || SCUtil.ValidID(nsGUID) || (guid == nsGUID);
							return match;
						};
						IEnumerable<IDevice> remainingDevices = new List<IDevice>();
						// Address-and-MAC matches are preferred; among several, the GUID check
						// picks one only if exactly one passes, otherwise the first is kept.
						if (devMacIP.Count > 0)
						{
							device = devMacIP[0];
							if (devMacIP.Count > 1)
							{
								if (nsDevice.XmlDevDet != null)
								{   // check the GUID
									List<IDevice> check = devMacIP.Where(d => checkGUID(d.GUID)).ToList();
									if (check.Count == 1)
									{
										device = check[0];
									}
								}
							}
							// The other MAC matches, without the chosen device, are candidates for
							// an address update.
							remainingDevices = devMac.Where(dmp => dmp != device).ToList();
						}
						else if (devMac.Count > 0)
						{
							device = devMac[0];
							if (devMac.Count > 1)
							{
								if (nsDevice.XmlDevDet != null)
								{   // check the GUID
									List<IDevice> check = devMac.Where(d => checkGUID(d.GUID)).ToList();
									if (check.Count == 1)
									{
										device = check[0];
									}
								}
							}
							// Here the chosen device is part of the list, so its own stored
							// address is moved to the scanned one as well.
							remainingDevices = devMac;
						}

						// Only GUID-compatible devices get their address and stored configurations
						// updated.
						foreach (var dev in remainingDevices.Where(d => checkGUID(d.GUID)))
						{
							// such devices still have the IP of the last scan
							// and we assume that the other device was moved to another network
							// so we set the IP to be freed
							UpdateIPaddress(dev, nsDevice);
						}
					}

					// finish handle device
					IDevice? discoveredDevice = FinishHandleDevice(device, nsDevice, nsDevNo);
					// The list also receives matched existing devices, so networkScanDone reports
					// every handled device, not only new ones.
					if (discoveredDevice != null)
						newDevices.Add(discoveredDevice);
				}
			}

			Log($"Network scan, {nsDevCounter} devices found.");

			List<IDevice> removeDevices = new List<IDevice>();
			// Devices currently shown in the Devices view (every row of its table view) and the devices of the fixed root
			// (external-devices mode: the ones named with --device, which a scan need not find); these are never aged out.
			IEnumerable<IDevice> fDevs = GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices).Targets.Devices;
			if (GlobalState.Instance.MainWindow?.TryGetGridView(out var gridView) == true)
				fDevs = fDevs.Concat(gridView.AllTargets.Devices).ToList();
			if (SystemConfigCollection.RootSystemConfig is FixedRootSystemConfig fixedRoot)
				fDevs = fDevs.Concat(DeviceManager.Devices.Where(d => fixedRoot.GetDeviceByUrlID(d.URL.ID) != null)).ToList();
			// Remove unreachable devices if they are not displayed in Devices-Resource and they are not in any SystemConfigFile
			foreach (IDevice device in DeviceManager.Devices)
			{
				if (IsShutdown)
				{
					DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
					return;
				}

				// Every stored device ages by one per pass. Shown devices and devices with an
				// active firmware update are capped at MaxTTL-1. Example: with MaxTTL 3, an unseen
				// device goes 1, 2, 3 and is removed on the third missed pass if RemovingAllowed
				// agrees, while a shown one stays at 2.
				int nttl = device.ZombieTTL + 1;
				int mttl = device.MaxTTL;

				if (fDevs.Contains(device) || HasActiveFirmwareUpdate(device))
				{
					if (nttl >= mttl)
						nttl = mttl - 1;
				}

				device.ZombieTTL = nttl;
				// Logs only devices that were missed in this pass and have not passed MaxTTL.
				if (device.ZombieTTL > 0 && device.ZombieTTL <= mttl)
				{
					if (Logging.CmLog.IsDiscoveryLogActive(DiscoveryDetails.IncrementZombieTTL))
						Log($"Network scan, Increment ZombieTTL. URL: {device.URL.URL}, MAC: {device.MacAddress}, DeviceClassType: {device.DeviceClassType}, name: {device.Name}, ZombieTTL: {device.ZombieTTL}");
				}
				if (device.ZombieTTL >= mttl && RemovingAllowed(device))
				{
					removeDevices.Add(device);
				}
			}

			if (removeDevices.Count > 0)
			{
				foreach (var device in removeDevices)
				{
					if (IsShutdown)
					{
						DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
						return;
					}

					if (Logging.CmLog.IsDiscoveryLogActive(DiscoveryDetails.RemoveZombieDevice))
						Log($"Network scan, remove zombie device. URL: {device.URL.URL}, MAC: {device.MacAddress}, DeviceClassType: {device.DeviceClassType}, name: {device.Name}");
				}
				// Removal happens in one batch after logging, and only if no shutdown started
				// meanwhile.
				if (!IsShutdown)
					DeviceManager.Remove(removeDevices);
			}

			// delete obsolete devices
			DeviceManager.CheckDuplicateAddresses();

			// show new devices
			DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
			// Flushes the added events collected since CollectDevicesInsteadOfSendDeviceAddedEvent
			// was set at the start of the pass.
			DeviceManager.SendEventsDeviceAdded();

			// update progress and show result
			DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => networkScanDone?.Invoke(newDevices)), null);

			nsDeviceByIpAddress.Clear();
			nsDeviceByMac.Clear();
			// Stamped only after a complete pass, so FirstScan stays true until one finishes.
			m_lastScan = DateTime.Now;
		}

		// should remove unreachable device from DeviceManager
		private static bool RemovingAllowed(IDevice device)
		{
			// keep device if locked
			if (device.KeepDeviceInDeviceManagerWhileUnreachable)
				return false;

			// keep active FW update devices to get the update state updated
			if (HasActiveFirmwareUpdate(device))
				return false;

			// keep devices which are used in a config
			if (SystemConfigCollection.DeviceIncludedInAnyConfig(device))
				return false;

			// A device is removed only when it is not locked, has no active firmware update and is
			// in no configuration.
			return true;
		}

		// should determine whether a firmware update is in progress, in the relevant state
		private static bool HasActiveFirmwareUpdate(IDevice device)
		{
			// Any state other than Idle counts as active.
			if (device.FirmwareUpdate != null && device.FirmwareUpdate.State != FirmwareUpdateState.Idle)
				return true;

			return false;
		}

		private static void UpdateIPaddress(IDevice devToUpdate, NsDevice nsDevice)
		{
			// Passes the record's details so they are applied after the address update.
			UpdateIPaddress(devToUpdate, nsDevice.URL, nsDevice.XmlDevDet);
		}

		/// <summary>
		/// Update IP Address in Root DB
		/// </summary>
		/// <param name="devToUpdate"></param>
		/// <param name="nsUrl">IP address with new information for UrlID</param>
		/// <param name="details"></param>
		public static void UpdateIPaddress(IDevice devToUpdate, Url nsUrl, XmlDeviceDetails? details = null)
		{
			Log($"Network scan, device: Update IP Address in Root DB");
			bool notInDb;
			// Returns the file configurations to rewrite, and through notInDb whether the old ID
			// appears in none of them.
			var configs = ConfigsToUpdate(devToUpdate.URL.ID, devToUpdate.MacAddress, nsUrl.ID, out notInDb);
			// The replace collection is used when configurations need rewriting or the device is
			// in none; otherwise only the in-memory address changes.
			if (configs.Count > 0 | notInDb)
			{
				Log($"Network scan, device: IP address changed. Set the new IP-Address - allowed");
				// The URL is replaced when the address differs, and also when the scanned address
				// equals the fixed address checked here even if unchanged.
				if (nsUrl.IpAddress == "192.168.0.1" || devToUpdate.URL.IpAddress != nsUrl.IpAddress)    // removing check for default IP for e-series devices
				{
					m_scReplaceDeviceItemCollection.ReplaceUrl(devToUpdate, nsUrl, false, true, configs);
				}
				if (details != null)
				{
					SetXmlDeviceDetails(devToUpdate, details);
				}
			}
			else
			{
				// Reached when configurations hold the old ID but none was selected, for example
				// because updating is off or the new ID is already present.
				if (devToUpdate.URL.IpAddress != nsUrl.IpAddress)
				{
					devToUpdate.URL.IpAddress = nsUrl.IpAddress;
				}
			}
		}

		private static bool FinishAddNsDevice(NsDevice nsDevice, Dictionary<string, List<NsDevice>> nsDeviceByIpAddress, Dictionary<string, DuplicateMAC> assignedMAC)
		{
			// DivarAN3k5k and ONVIF records get no RCP+ port; their HTTPS use depends on
			// SupportHttps and HTTPSPortEnabled respectively. Other records first take their unit
			// addresses from the details.
			switch (nsDevice.DeviceClassType)
			{
				case DeviceClassType.DivarAN3k5k:
					SetPort(nsDevice.URL, 0, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, false, DivarAN3k5kDevice.SupportHttps(nsDevice.DeviceType, nsDevice.SWVersion));
					break;
				case DeviceClassType.Onvif:
					SetPort(nsDevice.URL, 0, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort, false, nsDevice.XmlDevDet.HTTPSPortEnabled);
					break;
				default:
					if (nsDevice.XmlDevDet.UnitIpAddress != null)
					{
						nsDevice.URL.IpAddressV4 = nsDevice.XmlDevDet.UnitIpAddress;
					}
					if (nsDevice.XmlDevDet.UnitIpv6Address != null)
					{
						nsDevice.URL.IpAddressV6 = nsDevice.XmlDevDet.UnitIpv6Address;
					}
					SetPort(nsDevice.URL, nsDevice.XmlDevDet.RcpPort, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort);
					break;
			}
			if (nsDevice.DeviceClassType == DeviceClassType.Rcpp)
			{	// must be called here because of the values for ports above
				nsDevice.SetTypes();
			}

			// In ScanMode 2, a record with a valid IPv6 address is switched to IPv6 before it is
			// grouped.
			if (ScanMode == 2 && nsDevice.URL.IsValidIpAddressV6)
				nsDevice.URL.IPVersion = Url.IPVersionEn.IPv6;

			List<NsDevice>? nsDevices = null;
			// The grouping key is read after the URL changes above, so it reflects the adjusted
			// address.
			if (nsDeviceByIpAddress.TryGetValue(nsDevice.URL.IpAddress, out nsDevices))
			{
				nsDevices.Add(nsDevice);
			}
			else
			{
				nsDevices = new List<NsDevice>();
				nsDevices.Add(nsDevice);
				nsDeviceByIpAddress.Add(nsDevice.URL.IpAddress, nsDevices);
			}
			// determine duplicate MACs and register them to RCP+ devices
			if (!string.IsNullOrEmpty(nsDevice.XmlDevDet.PhysAddress))
			{
				nsDevice.MacAddress = nsDevice.XmlDevDet.PhysAddress;
			}
			DuplicateMAC? mac = null;
			if (assignedMAC.TryGetValue(nsDevice.MacAddress, out mac))
			{
				mac.NsDevice.Add(nsDevice);
			}
			else
			{
				mac = new DuplicateMAC();
				mac.NsDevice.Add(nsDevice);
				assignedMAC.Add(nsDevice.MacAddress, mac);
			}

			// Raised for every gathered record, which is how DetectAsync sees devices as soon as
			// the pass collects them.
			onDeviceDetected?.Invoke(nsDevice);

			// Always true.
			return true;
		}

		private static IDevice? FinishHandleDevice(IDevice? device, NsDevice nsDevice, int curIpID)
		{
			if (device != null)
			{   // device found in stateful database
				// A stored device of a different class is returned untouched: no details, name or
				// ZombieTTL are updated, yet it still lands in the reported list.
				if (device.DeviceClassType != nsDevice.DeviceClassType)
				{
					return device;
				}

				// Logging only.
				if (Logging.CmLog.IsDiscoveryLogActive(DiscoveryDetails.DeviceExists))
					Log($"Network scan, device exists. curIpID: {curIpID}, URL: {device.URL.URL}, MAC: {device.MacAddress}, DeviceClassType: {device.DeviceClassType}, name: {device.Name}");

				SetXmlDeviceDetails(device, nsDevice.XmlDevDet);
				switch (device.DeviceClassType)
				{
					case DeviceClassType.Ipas_Storage:
					case DeviceClassType.Ipas_Network:
						// Storage and network devices take a non-empty scanned name that differs
						// from the stored one.
						if (!string.IsNullOrEmpty(nsDevice.Name) && (nsDevice.Name != device.Name))
						{
							device.Name = nsDevice.Name;
						}
						break;
				}

				// Marks the device as seen; the aging step brings it to 0.
				device.ZombieTTL = -1;
			}
			else
			{   // new device(s) found
				if (Logging.CmLog.IsDiscoveryLogActive(DiscoveryDetails.NewDevice))
					Log($"Network scan, new device. curIpID: {curIpID}, URL: {nsDevice.URL.URL}, MAC: {nsDevice.MacAddress}, DeviceClassType: {nsDevice.DeviceClassType}");

				// DeviceType is not set for HW-Version > 6
				if (!string.IsNullOrEmpty(nsDevice.XmlDevDet.HWVersion) && nsDevice.DeviceClassType == DeviceClassType.Rcpp)
				{
					// A generic or missing type is replaced by one built from the hardware
					// version, product, variant and hardware name.
					if (nsDevice.DeviceType == DeviceType.None || nsDevice.DeviceType == DeviceType.RCPPlusType)
					{
						nsDevice.DeviceType = DeviceTypes.CreateNewDeviceType(nsDevice.XmlDevDet.HWVersion, nsDevice.XmlDevDet.ProductID, nsDevice.XmlDevDet.VariantID, nsDevice.Hardware, nsDevice.XmlDevDet);
					}
				}

				// The 3020 type becomes a virtual iSCSI device, StoreManager records become iSCSI
				// devices, and all others go through Device.Create.
				switch (nsDevice.DeviceType)
				{
					// VRM system
					case DeviceType.vRecordingManagment_3020:
						// the 3020 MSS has no serial or RCP port to get the XML device details. So create virtual device with https support
						device = new IscsiDevice(DeviceType.StoreManager, StM.ISCSIDeviceType.MSS_DIP_67K_R2, nsDevice.URL.ID, nsDevice.URL);
						break;
					// iSCSI recorder
					case DeviceType.StoreManager:
						device = new IscsiDevice(DeviceType.StoreManager, nsDevice.IscsiDeviceType, nsDevice.Name, nsDevice.URL);
						break;
					default:
						device = Device.Create(nsDevice.DeviceType, nsDevice.URL.IpAddress, nsDevice.URL);
						break;
				}

				// For a generic RCP+ device with a hardware name, type info is rebuilt from that
				// name, using the capability platform when capabilities are available and the
				// type's platform otherwise.
				if (device.Type == DeviceType.RCPPlusType && !string.IsNullOrEmpty(nsDevice.Hardware))
				{
					// set platform defined by physical device
					var platform = device.TypeInfo.Platform;
					if ((device.Capabilities != null) && device.Capabilities.TryGetRcpp(out var cap))
						platform = cap.PlatformType;
					device.RcppDeviceClass!.SetDeviceTypeInfo(new DeviceTypeInfo(device.TypeInfo, 0u, nsDevice.Hardware, platform));
				}

				device.MacAddress = nsDevice.MacAddress;

				device.ZombieTTL = -1;  // we want to keep this device, so set zombie state off
									    // IMPORTANT: change url before adding device! Otherwise device will be added with its default url 
				if (nsDevice.XmlDevDet != null)
				{
					// SetPort(ref) changes the URL only for devices with an RCP+ class.
					SetPort(ref device, nsDevice.XmlDevDet.RcpPort, nsDevice.XmlDevDet.HttpPort, nsDevice.XmlDevDet.HttpsPort);
				}
				if (nsDevice.Name != null && device.Name != nsDevice.Name)
				{
					device.Name = nsDevice.Name;
				}

				SetXmlDeviceDetails(device, nsDevice.XmlDevDet);
				// After the first completed pass, new devices raise a bold-font property change so
				// they stand out.
				if (!FirstScan)
				{
					device.SendPropertyChangedEvent(new DBProperty[] { DBProperty.FontBold });
				}

				DeviceManager.Add(device);

				// Once added, a device whose ID is known in a configuration with a different,
				// non-empty URL adopts the stored URL.
				var conf = SystemConfigCollection.GetSCDevice(device.URL.ID);
				if (conf != null && conf.URL.URL.Length > 0 && !device.URL.Equals(conf.URL))
				{   // load state stored in configs
					device.SetUrl(conf.URL);
				}
			}

			// link default values from static device file
			switch (device.DeviceClassType)
			{
				case DeviceClassType.Divar:
				case DeviceClassType.DiBos:
				case DeviceClassType.Bvms:
					PhotonFlowDevice pfd = (PhotonFlowDevice)device;
					// The ProgID is filled from the record only while the device has none.
					if (nsDevice.ProgID != null && pfd.ProgID.Length == 0)
						pfd.ProgID = nsDevice.ProgID;
					break;
				case DeviceClassType.Onvif:
					// ONVIF devices take manufacturer and hardware from the record on every pass.
					device.OnvifDeviceClass!.SetTypeDetails(nsDevice.Manufacturer, nsDevice.Hardware);
					break;
				case DeviceClassType.Iscsi:
					if (!string.IsNullOrEmpty(nsDevice.SerialNumber))
					{
						// for finding GUID after change of handling them with stateful information
						device.SerialNumber = nsDevice.SerialNumber;
					}
					break;
			}

			return device;
		}

		/// <summary>
		/// Get device details of networkscan by NetworkScanner.getDeviceInfo(ref index)
		/// </summary>
		/// <param name="xmlDeviceDetails"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		private static bool GetParseXmlDeviceDetails(ref XmlDeviceDetails xmlDeviceDetails, ref int index)
		{
			// The caller's index is advanced on each call; a null entry ends the caller's loop.
			string devInfo2 = NetworkScanner.getDeviceInfo(index++);
			if (devInfo2 == null)
			{
				return false;
			}
			// parse out null termination
			xmlDeviceDetails = XmlDeviceDetails.ParseXmlDeviceDetails(devInfo2.TrimEnd('\0'));
			return true;
		}

		/// <summary>
		/// Update port information on the device URL
		/// </summary>
		/// <param name="device"></param>
		public static void SetPort(ref IDevice device, ushort rcppPort, ushort httpPort, ushort httpsPort)
		{
			// Devices without an RCP+ class keep their URL unchanged.
			if (device.RcppDeviceClass == null)
				return;

			SetPort(device.URL, rcppPort, httpPort, httpsPort);
		}

		public static void SetPort(Url url, ushort rcppPort, ushort httpPort, ushort httpsPort, bool useRcppPort = true, bool useHttps = true)
		{
			// Maps each scheme to its port; HTTPS is left out when useHttps is false and RCP+ when
			// useRcppPort is false.
			Dictionary<string, ushort> d = new Dictionary<string, ushort>();
			if (CMSecurity.DefaultProtocol == Url.SCHEME_HTTPS)
			{   // set in client in priority order
				if (useHttps)
					d.Add(Url.SCHEME_HTTPS, httpsPort);
				d.Add(Url.SCHEME_HTTP, httpPort);
			}
			else
			{   // set in client in priority order
				d.Add(Url.SCHEME_HTTP, httpPort);
				if (useHttps)
					d.Add(Url.SCHEME_HTTPS, httpsPort);
			}
			if (useRcppPort)
			{
				d.Add("rcpp", rcppPort);
			}

			foreach (var kvp in d.Where(kvp => kvp.Value != 0))
			{
				// For each nonzero port, the URL takes that scheme if it has no protocol yet or
				// its protocol maps to port 0, and then takes the port when the schemes match.
				// Example: protocol https with HTTPS port 0 and HTTP port 80 ends as http on 80. A
				// protocol missing from the map keeps its port.
				if ((url.Protocol == null) || (d.ContainsKey(url.Protocol) && (d[url.Protocol] == 0)))
				{   // URL protocol not yet defined, or not valid
					url.Protocol = kvp.Key;
				}
				if (url.Protocol == kvp.Key && url.Port != kvp.Value)
				{
					url.Port = kvp.Value;
				}
			}

			// All ports zero and no protocol yet: only a protocol is set, and the port is left
			// untouched.
			if (url.Protocol == null)
			{   // still no port, so set protocol only
				if (useHttps)
					url.Protocol = CMSecurity.DefaultProtocol;
				else
					url.Protocol = Url.SCHEME_HTTP;
			}
		}

		private static bool SetXmlDeviceDetails(IDevice device, XmlDeviceDetails xmlDevDet)
		{
			// Returns false for missing input and for devices without an RCP+ class, and true
			// otherwise; callers in this class ignore the result.
			if (device == null)
				return false;

			if (xmlDevDet == null)
				return false;

			// DivarAN3k5k and ONVIF devices always take the new details.
			if (device.DeviceClassType == DeviceClassType.DivarAN3k5k || device.DeviceClassType == DeviceClassType.Onvif)
			{
				device.XmlDeviceDetails = xmlDevDet;
			}
			else
			{
				// Identical raw XML returns early, so nothing below is refreshed.
				if ((device.XmlDeviceDetails != null) && (device.XmlDeviceDetails.RawXmlString == xmlDevDet.RawXmlString))
				{
					// we have already set the device details
					return true;
				}

				// Details from an ONVIF scan never replace details that came from an RCP+ scan.
				if (xmlDevDet.ScanType == XmlDeviceDetails.ScanTypes.ONVIF)
				{
					if (device.XmlDeviceDetails != null)
					{
						if (device.XmlDeviceDetails.ScanType == XmlDeviceDetails.ScanTypes.RCPP)
						{
							return true;
						}
					}
				}

				device.XmlDeviceDetails = xmlDevDet;
			}

			// Set capabilities in subdevice RcppDeviceClass
			if (xmlDevDet is { DeviceCapabilities: not null } && device.RcppDeviceClass != null)
			{
				// The container is created first because the capability step below relies on it.
				if (device.RcppDeviceClass.ConfDeviceCapabilities == null)
				{
					device.RcppDeviceClass.ConfDeviceCapabilities = new ConfDeviceCapabilities();
				}

				// Capabilities are applied and cameras created only while the RCP+ capability data
				// is still empty.
				if (device.Capabilities.TryGetRcpp(out var cc) && cc.AsciiHex.Length == 0)
				{
					cc.Set(null, xmlDevDet.DeviceCapabilities, !device.RcppDeviceClass.LoadBicomCameraFeatures);
					device.CreateCameras();
				}
			}
			if (xmlDevDet.SWVersion != null && device.SWVersion != xmlDevDet.SWVersion)
			{
				device.SWVersion = xmlDevDet.SWVersion;
			}

			// The IPv4 address is filled only when empty, while the IPv6 address below is replaced
			// whenever it differs.
			if (xmlDevDet.UnitIpAddress != null && string.IsNullOrEmpty(device.URL.IpAddressV4))
			{
				device.URL.IpAddressV4 = xmlDevDet.UnitIpAddress;
			}

			if (xmlDevDet.UnitIpv6Address != null && (string.IsNullOrEmpty(device.URL.IpAddressV6) || device.URL.IpAddressV6 != xmlDevDet.UnitIpv6Address))
			{   // we have already to set the first (new) IPv6 address here, because of encryption of password
				// The URL-changed handler runs for this write only if the device currently uses
				// IPv6, and is switched back on afterwards.
				device.OnUrlChangedEventHandlerEnabled = (device.URL.IPVersion == Url.IPVersionEn.IPv6);
				device.URL.IpAddressV6 = xmlDevDet.UnitIpv6Address;
				device.OnUrlChangedEventHandlerEnabled = true;
			}

			// update UnitName with result from unit
			if (!string.IsNullOrEmpty(xmlDevDet.UnitName) && device.Name != xmlDevDet.UnitName)
			{
				// Saving the replaced name may not be set default reason of renaming the decoder or encoder.
				// this will make the inconsistant with new configs
				bool rename = device.Name.Length != xmlDevDet.UnitName.Length;
				if (!rename)
					rename = xmlDevDet.UnitName != device.Name.Replace('&', '_').Replace('<', '_').Replace('>', '_');
				if (rename)
					device.Name = xmlDevDet.UnitName;
			}

			// must be done after device.ConfDeviceCapabilities = new ConfDeviceCapabilities();
			switch (device.DeviceClassType)
			{
				case DeviceClassType.Rcpp:
					SetPort(ref device, xmlDevDet.RcpPort, xmlDevDet.HttpPort, xmlDevDet.HttpsPort);
					break;
				case DeviceClassType.Onvif:
					// ONVIF devices that offer no TLS take the ports; otherwise the details are
					// marked HTTPS-enabled on the standard port, which changes the details object
					// passed in.
					if (device.OnvifDeviceClass!.OnvifDeviceInfo.TLS == Onvif.OnvifDeviceInfo.TLSEn.None)
					{
						SetPort(ref device, xmlDevDet.RcpPort, xmlDevDet.HttpPort, xmlDevDet.HttpsPort);
					}
					else
					{
						if (!xmlDevDet.HTTPSPortEnabled)
						{
							xmlDevDet.HTTPSPortEnabled = true;
							xmlDevDet.HttpsPort = Url.HTTPS_STD_PORT;
						}
					}
					break;
			}

			// Devices without an RCP+ class stop here with false.
			if (device.RcppDeviceClass == null)
			{
				return false;
			}

			RcppDevice? td = device as RcppDevice;
			// RCP+ devices whose details carry ONVIF profiles stop here.
			if ((xmlDevDet.OnvifProfiles != null) && (td != null))
			{
				return true;
			}

			if (xmlDevDet.HWVersion != null)
			{
				td!.HWVersion = xmlDevDet.HWVersion;
			}

			if (device.RcppDeviceClass != null)
			{
				if (device.Type == DeviceType.RCPPlusType)
				{
					// A generic RCP+ type is refined from the GUI type string.
					td!.CreateNewDeviceType(xmlDevDet.DeviceTypeGUI);
				}

				if (td!.ClusterID != xmlDevDet.ClusterId)
				{
					td.ClusterID = xmlDevDet.ClusterId;
				}

				// set Licenses for VRM, even Device-Capabilities unset
				if (device.IsStorageManagerFamily)
				{
					// Storage-manager devices store license counts in their configuration, and are
					// flagged as backup server when a master server other than the all-zero
					// address is reported.
					var sysCfg = SystemConfigCollection.Get(device.URL.ID);
					if (sysCfg != null && xmlDevDet.IsSetLicenses)
					{
						sysCfg.SetVrmLicenseInformation((int)xmlDevDet.LicensesTotal, (int)xmlDevDet.LicensesUsed);
					}
					device.IsBackupServer = (xmlDevDet.MasterServer != null && xmlDevDet.MasterServer != "0.0.0.0");
				}
			}

			if (xmlDevDet.ClusterGroupSettings != null)
			{
				device.AddClusterGroupSettings(xmlDevDet.ClusterGroupSettings);
			}

			if (xmlDevDet.UnitSubnetMask != null)
			{
				// Subnet mask and gateway are written as cached values only when missing or
				// different.
				var subnetmask = device.GetDeviceValue(0x7D);
				if (subnetmask == null || (subnetmask != null) && (subnetmask.GetString(0) != xmlDevDet.UnitSubnetMask))
				{
					td!.AddRcppValue((OpCode)0x007D1030, 0, xmlDevDet.UnitSubnetMask);
				}
			}
			if (xmlDevDet.UnitGatewayIp != null)
			{
				var gateway = device.GetDeviceValue(0x7F);
				if (gateway == null || (gateway != null) && (gateway.GetString(0) != xmlDevDet.UnitGatewayIp))
				{
					td!.AddRcppValue((OpCode)0x007F1030, 0, xmlDevDet.UnitGatewayIp);
				}
			}

			if (td!.TypeInfo.Protocol.HasFlag(DTProtocol.BiCom))
			{
				td.SetBicomFrontendID(xmlDevDet.CameraFrontendId);
			}
			// The GUI type is stored only when no value is cached yet.
			if (xmlDevDet.DeviceTypeGUI != null && device.GetDeviceValue(0xD040) == null)
			{
				td.AddRcppValue((OpCode)0xD0401030, 0, xmlDevDet.DeviceTypeGUI);
			}
			if (xmlDevDet.DeviceTypeIDs != null && xmlDevDet.DeviceTypeIDs.Length > 0)
			{
				// The ASCII-hex type IDs are converted to bytes and stored.
				td.AddRcppValue((OpCode)0x0B070C30, 0, Ut.ParseAsciiHexToByteArr(xmlDevDet.DeviceTypeIDs));
			}

			// if we have a device which has no cameras from discovery but apparently has cameras from the XML, then we create those cameras now even it's unnecessary (e.g. chameleon encoders)
			if (device.Camera.Count == 0 && device.Capabilities != null && device.Capabilities.TryGetRcpp(out var rcpCap) && rcpCap.NbrVideoIn > 0)
			{
				// Cameras are numbered from 1 to NbrVideoIn and named "Camera n".
				SortedList<int, ISubDevice> cameras = new SortedList<int, ISubDevice>();
				for (int camNumber = 1; camNumber <= rcpCap.NbrVideoIn; camNumber++)
				{
					var camName = $"Camera {camNumber}";
					cameras.Add(camNumber, new Camera(camNumber, camName, device));
				}
				device.UpdateCameras(cameras);
			}

			return true;
		}

		/// <summary>
		/// Get Configs to Update
		/// <param name="mac">Fake option</param>
		/// </summary>
		public static List<ISystemConfig> ConfigsToUpdate(string deviceIdOld, string mac, string deviceIdNew, out bool notInDB)
		{
			// notInDB starts true and turns false once any file configuration holds the old ID.
			notInDB = true;
			List<ISystemConfig> ret = new List<ISystemConfig>();
			bool update = Settings.Settings.DBUpdateIpAddress;
			// Without a root configuration the result is empty and notInDB stays true.
			if (SystemConfigCollection.RootSystemConfig == null)
				return ret;

			// Only configurations of type File are searched.
			foreach (var iconfig in SystemConfigCollection.SystemDataServerDictionary.Where(x => x.Value.Type == SCDBType.File))
			{
				// get all configs with IP address == devive.URL.ID with MAC == nsDevice.MacAddress
				var configs = iconfig.Value.SCDeviceCollection.GetDevicesByUrlID(deviceIdOld)
										.Where(scdev => string.IsNullOrEmpty(scdev.MAC) || scdev.MAC == mac).ToList();
				// get all configs with IP address == nsUrl where one is IP address is not set (!) and the other is set, means old and new IP is set always
				var configsNew = iconfig.Value.SCDeviceCollection.GetDevicesByUrlID(deviceIdNew)
										.Where(scdev => string.IsNullOrEmpty(scdev.MAC) || scdev.MAC == mac).ToList();

				if (configs.Count > 0)
				{
					notInDB = false;
				}
				// A configuration is selected only when updating is enabled, it holds the old ID
				// and it does not yet hold the new one. Example: old ID present, new ID absent and
				// the setting on gives one entry.
				if (update && configs.Count > 0 && configsNew.Count == 0)
					ret.Add(iconfig.Value);
			}
			return ret;
		}

		private static void Log(string msg)
		{
			// All messages from this class go to the DiscoveryRCPP category.
			CmLog.Log(LoggingCategory.DiscoveryRCPP, msg);
		}

		#endregion static methods

		#region Events

		private static void UpdateTimerEvent(object source, ElapsedEventArgs e)
		{
			// do not update in background, if update in background is deactivated
			if (!Settings.Settings.ContinuousNetworkScan)
				return;

			// Runs on a timer thread; when a scan is already in flight, Scan returns at once.
			Scan();
		}

		private static void RcppDeviceClass_loadAutodetectXmlResponse(IDevice device, CMEventArgs e)
		{
			// A null result is ignored by ParseDevicesList.
			ParseDevicesList((AutodetectXmlCollection)e.Result);
		}

		private static void ParseDevicesList(AutodetectXmlCollection autodetectXmlCollection)
		{
			if (autodetectXmlCollection == null)
				return;

			lock (m_autodetectXmlItems)
			{
				// Each received list replaces the previous one rather than adding to it.
				m_autodetectXmlItems.Clear();
				autodetectXmlCollection.GetListCopy(ref m_autodetectXmlItems);
			}
		}

		#endregion Events

		#region INetworkScanner implementation

		public Task<INetworkScanDevice?> Detect(INetworkScanIdentifiers nsi, CancellationToken cancellationToken)
		{
			// Uses the shared Scan and asks for a new scan every 5 seconds until a device matches.
			return DetectAsync(nsi, cancellationToken, Scan, 5_000);
		}

		internal async Task<INetworkScanDevice?> DetectAsync(INetworkScanIdentifiers nsi, CancellationToken cancellationToken, Action requestScan, int retryIntervalMs)
		{
			// An already canceled token throws before any handler is subscribed.
			cancellationToken.ThrowIfCancellationRequested();

			// Continuations run asynchronously, so the awaiting caller does not resume on the
			// processing thread inside the event.
			var tcs = new TaskCompletionSource<INetworkScanDevice?>(TaskCreationOptions.RunContinuationsAsynchronously);

			Action<NsDevice> onDevice = (NsDevice nsDevice) =>
			{
				if (nsDevice == null)
				{
					return;
				}

				// Each identifier is checked only when it is set and the record has the value; a
				// record lacking the value passes that check.
				if (nsi.MacAddress != null && !string.IsNullOrEmpty(nsDevice.MacAddress))
				{
					// MACs are compared as raw bytes after parsing the record's text form.
					var pa = PhysicalAddress.Parse(nsDevice.MacAddress);
					var mac = pa.GetAddressBytes();
					if (!nsi.MacAddress.SequenceEqual(mac))
					{
						return;
					}
				}

				if (nsi.Guid != Guid.Empty && nsDevice.XmlDevDet != null && !string.IsNullOrEmpty(nsDevice.XmlDevDet.DeviceGuid))
				{
					// The record's GUID is normalised by FormatGUID before parsing and comparing.
					var guid = Guid.Parse(GuidTools.FormatGUID(nsDevice.XmlDevDet.DeviceGuid));
					if (nsi.Guid != guid)
					{
						return;
					}
				}

				// A negative ClusterID means the cluster is not checked.
				if (nsi.ClusterID >= 0 && nsDevice.XmlDevDet != null && nsDevice.XmlDevDet.ClusterId != (ulong)nsi.ClusterID)
				{
					return;
				}

				// The first matching record completes the task with its details; later matches are
				// ignored by TrySetResult.
				tcs.TrySetResult(nsDevice.XmlDevDet);
			};

			// Subscribed before the first scan request so records from that pass are seen.
			onDeviceDetected += onDevice;

			using var delayCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			using CancellationTokenRegistration registration = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
			try
			{
				while (!tcs.Task.IsCompleted)
				{
					cancellationToken.ThrowIfCancellationRequested();

					// When a scan is already running, this request returns at once and the loop
					// waits for that pass instead.
					requestScan();

					if (!tcs.Task.IsCompleted)
						await Task.WhenAny(tcs.Task, Task.Delay(retryIntervalMs, delayCancellation.Token)).ConfigureAwait(false);
				}

				return await tcs.Task.ConfigureAwait(false);
			}
			finally
			{
				// Always detaches the handler, and cancels any pending delay.
				onDeviceDetected -= onDevice;
				delayCancellation.Cancel();
			}
		}
		#endregion INetworkScanner implementation

		/// <summary>
		/// Holds every record gathered under one MAC during a pass.
		/// </summary>
		private class DuplicateMAC
		{
			public List<NsDevice> NsDevice = new List<NsDevice>();
		}
	}
}
