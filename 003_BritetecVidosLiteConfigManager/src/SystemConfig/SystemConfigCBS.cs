/*
 * Builds a read-only, in-memory XML system configuration from a remote server's REST API. Connect
 * resets the document to a system root with devices and deviceGroups, seeds company groups, and
 * first gets a bearer token through OAuth2 when one is needed (OnOauthResponse then re-enters
 * Connect). It requests the group tree, and OnResponse then pages through the device list: every
 * device becomes a placeholder device registered with DeviceManager and written into the XML. The
 * last page waits for pages handled in the background, then opens the database. A guard task ends
 * the attempt with a timeout. Accepted devices get UpdateDeviceUrl as a PreConnect hook that
 * fetches their relay URL.
 */
using DevComponents.DotNetBar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SystemConfigCBS : SystemConfig
    {
        private const string CbsUrlGroups = "/groups";
        private const string CbsUrlDevices = "/devices";
        private const string XPathDeviceGroups = "/system/deviceGroups";
        /// <summary>
        /// Page size sent as maxResult. Paging goes on while the server reports hasNext, and each
        /// next firstResult moves on by the number of entries actually received.
        /// </summary>
        const int ReqlistMaxResult = 20000; // we need all devices
        /// <summary>
        /// Sent as the type filter of the device request and also reused as the XML element name
        /// for each camera line in CreateDatabaseEntry.
        /// </summary>
        private const string ReqlistType = "camera";

        /// <summary>
        /// Background loop started by Connect that enforces the connection deadline; it ends when
        /// m_cts is cancelled, when the status becomes Disconnected, or on timeout.
        /// </summary>
        private System.Threading.Tasks.Task m_connectionTaskGuard;
        private CancellationTokenSource m_cts;

        /// <summary>
        /// Devices keyed by MAC address. Every access is locked because non-final pages are handled
        /// on pool threads; the same lock also covers the changes HandleDevices makes to the XML
        /// document.
        /// </summary>
        protected Dictionary<string, RemoteDeviceInfo> m_devices;
        protected SCCheck m_scCheck;

        private static int s_checkID = 0;

        #region properties

        /// <summary>
        /// For remote devices, the datebase may get updated as soon as it got connected to the device.
        /// The the UI does not convey this fact to the user, we indicate here that the db is never changed.
        /// </summary>
        public override bool ReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// For CBS Server this function returns the e-mail address of the OAuth2 user.
        /// </summary>
        public override string User
        {
            // Explicit credentials take precedence over the OAuth2 identity, and an empty string
            // is returned when neither exists; the setter ignores assignments.
            get
            {
                if (m_credentials != null)
                    return m_credentials.UserName;
                if (OAuth2 != null)
                    return OAuth2.EmailAddress;
                return "";
            }
            set { }
        }

        public override bool SupportDeviceGroups
        {
            get { return true; }
        }

        private string CbsUrlBasePath
        {
            get
            {
                // OAuth2 connections use the v3 path and credential-based ones v1; every request
                // URL is built as server plus this path plus the resource.
                if (OAuth2 == null)
                    return "/rest/video/v1";
                return "/rest/video/v3";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Callback for an OAuth2 token request. An error ends the connect attempt with that
        /// message. A token that arrives while not connected restarts Connect with it; while
        /// connected it only replaces the Bearer header.
        /// </summary>
        protected override void OnOauthResponse(string error, SecureString accessToken)
        {
            if (error != null)
            {
                SendConnectionStateChangedEvent(Config.DbStatus.OpenError, error);
                return;
            }
            if (m_connectionStatus != SCDBConnectionStatus.Connected)
                Connect(accessToken);
            else
            {
                if (accessToken != null)
                    SecureStringTools.UseUnsafe(accessToken, t =>
                    {
                        HttpClient.Headers.Authorization = new AuthenticationHeaderValue("Bearer", t);
                    });
            }
        }

        /// <summary>
        /// Tags each async request so that OnResponse knows which stage of the connect sequence a
        /// response belongs to.
        /// </summary>
        public enum HttpClientOperation
        {
            None,
            RequestHierarchyOfGroups,
            RequestListOfDevices
        }
        /// <summary>
        /// Passed as the request's user token and read back from the response. StartIndex is the
        /// firstResult of a device page; RemoID is the RemoteId header that was sent, if any.
        /// </summary>
        public class HttpClientToken
        {
            public HttpClientOperation Operation;
            public object Tag;
            public int StartIndex = 0;
            public string RemoID;
            public HttpClientToken(HttpClientOperation operation, string remoid = null, object tag = null, int startIndex = 0)
            {
                this.Operation = operation;
                this.RemoID = remoid;
                this.Tag = tag;
                this.StartIndex = startIndex;
            }
        }
        /// <summary>
        /// Company entry used to seed a top-level device group; its remoteId becomes both the id
        /// and the remoteId attribute of that group.
        /// </summary>
        public class CbsCompany
        {
            public string remoteId;
            public string role;
            public string name;
        }
        public class CbsTechPass
        {
            public string password;
            public string expiresAt;
            public int validityHours;
        }

        /// <summary>
        /// Configuration document served by GetValue; Connect replaces it with a fresh system root
        /// each time it runs.
        /// </summary>
        private XmlDocument m_xmlDocument = new XmlDocument();

        /// <summary>
        /// Deadline checked by the guard loop. It is set to now plus 60 seconds on connect and
        /// pushed to now plus 30 seconds after each device page that has a successor.
        /// </summary>
        private DateTime m_waitUntil = DateTime.Now;
        /// <summary>
        /// Background tasks that handle non-final device pages; the final page waits for all of
        /// them before the database is marked open.
        /// </summary>
        protected List<System.Threading.Tasks.Task> m_deviceTasks = new List<Task>();


        private class Attributes
        {
            public const string ID = "id";
            public const string NAME = "name";
            public const string REMOTEID = "remoteId";
        }

        // for binary import/export purposes only
        public SystemConfigCBS(NetworkCredential credentials, Net.IOAuth2 auth = null) : base(auth)
        {
            // The configuration's ID is taken from the server URL, so it is derived from the
            // server address.
            m_credentials = credentials;
            m_isRootConfig = true;
            m_type = SCDBType.CBS;

            var url = new Url(CbsUrlServer);
            this.ID = url.ID;

            m_devices = new Dictionary<string, RemoteDeviceInfo>();

            m_scCheck = new SCCheck(this);
        }
        /// <summary>
        /// OAuth2-only constructor; the chained constructor has already created m_scCheck, so the
        /// ?? keeps that instance.
        /// </summary>
        public SystemConfigCBS(Net.IOAuth2 auth) : this(null, auth)
        {
            m_scCheck = m_scCheck ?? new SCCheck(this);
        }

        /// <summary>
        /// Public entry point. When already connected it only runs the already-connected handling;
        /// otherwise it starts a fresh connect without a token, which may go through OAuth2 first.
        /// </summary>
        public override void Connect()
        {
            if (ConnectionStatus == SCDBConnectionStatus.Connected)
            {
                HandleAlreadyConnected();
                return;
            }
            Connect(null);
        }
        /// <summary>
        /// Resets all state and starts the asynchronous load. It rebuilds the XML skeleton, clears
        /// the devices, and seeds company groups when no RemoteID is set. It then either requests a
        /// token and returns until OnOauthResponse calls back, or sends the groups request and
        /// starts the timeout guard.
        /// </summary>
        private void Connect(SecureString accessToken)
        {
            m_connectionStatus = SCDBConnectionStatus.ConnectPending;

            // The skeleton is system with devices and deviceGroups children. Later code finds
            // these parents by XPath, so they must exist before any response arrives.
            m_xmlDocument = new XmlDocument();
            XmlElement systemxml = m_xmlDocument.CreateElement("system");
            m_xmlDocument.AppendChild(systemxml);

            XmlElement el = m_xmlDocument.CreateElement("devices");
            systemxml.AppendChild(el);
            el = m_xmlDocument.CreateElement("deviceGroups");
            systemxml.AppendChild(el);

            lock(m_devices)
            {
                m_devices.Clear();
                m_deviceTasks.Clear();
            }

            // With a RemoteID only that remote's groups are loaded, so company roots are seeded
            // only when RemoteID is null.
            InitGroups(RemoteID == null ? Companies.ToArray() : null);

            // Without a token yet, the OAuth2 flow is started and this call ends here;
            // OnOauthResponse later re-enters Connect with the token.
            if (OAuth2 != null && accessToken == null)
            {
                // we need the bearer token
                OAuth2.Connect(default(CancellationToken));
                return;
            }
            else if (accessToken != null)
            {
                // The token is plain text only inside the callback, where it becomes the Bearer
                // header for all later requests.
                SecureStringTools.UseUnsafe(accessToken, t =>
                {
                    HttpClient.Headers.Authorization = new AuthenticationHeaderValue("Bearer", t);
                });
            }


            // get the list of groups in an asynchronous manner and wait until completion
            m_cts = new CancellationTokenSource();
            HttpClientToken userToken = null;
            // When a RemoteID is set it is sent as a header and also kept in the token, so every
            // later device-page request carries it as well.
            if (RemoteID != null)
            {
                userToken = new HttpClientToken(HttpClientOperation.RequestHierarchyOfGroups, RemoteID, null);
                HttpClient.GetAsyncWithHeaders(CbsUrlServer + CbsUrlBasePath + CbsUrlGroups
                    , OnResponse, new Dictionary<string, string>() { { "RemoteId", RemoteID } }, userToken);
            }
            else
            {
                userToken = new HttpClientToken(HttpClientOperation.RequestHierarchyOfGroups, null, null);
                HttpClient.GetAsync(CbsUrlServer + CbsUrlBasePath + CbsUrlGroups
                    , OnResponse, userToken);
            }

            // The guard polls once a second. It exits when cancelled (after the last page or a
            // failed request) or when the status is Disconnected. Once m_waitUntil has passed it
            // reports a timeout instead.
            m_waitUntil = DateTime.Now.AddSeconds(60d);
            m_connectionTaskGuard = System.Threading.Tasks.Task.Run(async () =>
            {
                // a failed request has already ended the connect with its message
                while (!m_cts.Token.IsCancellationRequested && m_connectionStatus != SCDBConnectionStatus.Disconnected)
                {
                    // connection timeout
                    if (m_waitUntil < System.DateTime.Now)
                    {
                        SendConnectionStateChangedEvent(Config.DbStatus.OpenError, tr("Connection timeout."));
                        return;
                    }
                    try
                    {
                        if (!m_cts.Token.IsCancellationRequested)
                            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(1d));
                    }
                    catch (TaskCanceledException)
                    {
                        // is ok (if cancellation is requested during Task.Delay())
                    }
                }
            }, m_cts.Token);
        }

        /// <summary>
        /// Detaches the PreConnect hook from every device, so none calls back into this object,
        /// before the base disconnect, the closed notification and removal from the collection.
        /// </summary>
        public override void Disconnect()
        {
            Shutdown = true;

            // unbind pre-connect function
            lock(m_devices)
            {
                foreach(var d in m_devices)
                {
                    d.Value.Device.PreConnect = null;
                }
            }

            base.Disconnect();
            OnDBClosed(Config.DbStatus.Closed, null);
            // this is a remote database - its not supposed to survive without connection
            SystemConfigCollection.Remove(this, true);
        }
        /// <summary>
        /// The checker is disposed before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (m_disposed) return;
            
            m_scCheck.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// A device counts as subscribed only when the server accepted remote connection for it and
        /// it is currently connected.
        /// </summary>
        private bool DeviceSubscribed(RemoteDeviceInfo deviceInfo)
        {
            return (deviceInfo.RemoteConnectStatus == CbsRemoteConnectStatusEn.ACCEPTED) && deviceInfo.Connected;
        }

        /// <summary>
        /// Central callback for all requests in the connect sequence; responses that are incomplete
        /// or untagged are ignored. A groups response triggers the first device page. A device page
        /// with a successor extends the deadline, requests the next page and raises a change event.
        /// The final page waits for background pages, marks the database connected and opened,
        /// fetches the config and stops the guard.
        /// </summary>
        protected override void OnResponse(AdvHttpClientResponse r)
        {
            if (r == null || r.UserToken == null || !r.Completed)
                return;
            // Only the first untrusted response reports the error; later ones find the status
            // already Disconnected and return silently.
            if (!r.Error && TrustLevel == TrustLevel.NotTrusted)
            {
                if (m_connectionStatus != SCDBConnectionStatus.Disconnected)
                {
                    m_connectionStatus = SCDBConnectionStatus.Disconnected;
                    SendConnectionStateChangedEvent(Config.DbStatus.OpenError, tr("The certificate is not trusted."));
                }
                return;
            }
            var token = (HttpClientToken)r.UserToken;
            if (token == null)
                return;
            switch (token.Operation)
            {
                case HttpClientOperation.None:
                    break;
                case HttpClientOperation.RequestHierarchyOfGroups:
                    if (r.Error)
                    {
                        // Cancelling m_cts stops the guard loop, so no timeout error follows the
                        // request error.
                        m_cts?.Cancel();
                        m_connectionStatus = SCDBConnectionStatus.Disconnected;
                        SendConnectionStateChangedEvent(Config.DbStatus.OpenError, r.ErrorMessage);
                        return;
                    }
                    // Groups are parsed before the first device page is requested, because devices
                    // without a group id look up their company group in this tree.
                    ParseGroups(r.StringContent, token.RemoID);
                    GetNextListOfDevices(0, token.RemoID);
                    break;
                case HttpClientOperation.RequestListOfDevices:
                    if (r.Error)
                    {
                        m_cts?.Cancel();
                        m_connectionStatus = SCDBConnectionStatus.Disconnected;
                        SendConnectionStateChangedEvent(Config.DbStatus.OpenError, r.ErrorMessage);
                        return;
                    }
                    int deviceCount = 0;
                    // Example: a page at StartIndex 0 returns 20000 devices with hasNext set, so
                    // the next request asks for firstResult 20000.
                    if (ParseRequestListOfDevices(r.StringContent, out deviceCount))
                    {
                        // Each page that announces a successor gives the rest of the load another
                        // 30 seconds before the guard times out.
                        m_waitUntil = System.DateTime.Now.AddSeconds(30d);
                        GetNextListOfDevices(token.StartIndex + deviceCount, token.RemoID);
                        SendDBChangedEvent(XPathDevices);
                        break;
                    }

                    // Earlier pages were handled on pool threads; waiting here ensures all devices
                    // exist before the database is reported open.
                    System.Threading.Tasks.Task.WaitAll(m_deviceTasks.ToArray());

                    m_connectionStatus = SCDBConnectionStatus.Connected;
                    OnDBOpened();
                    FetchConfig(false);

                    // Stops the guard loop after a successful open.
                    m_cts?.Cancel();
                    break;
            }
        }

        private void GetNextListOfDevices(int startIndex = 0, string remoID = null)
        {
            // Builds a query such as ?firstResult=0&maxResult=20000&type=camera. The start index
            // also goes into the token so that the response handler can compute the next page.
            var arguments = string.Format("?firstResult={0}&maxResult={1}&type={2}", startIndex, ReqlistMaxResult, ReqlistType);
            var url = CbsUrlServer + CbsUrlBasePath + CbsUrlDevices + arguments;
            var headers = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(remoID))
                headers.Add("RemoteId", remoID);

            var userToken = new HttpClientToken(HttpClientOperation.RequestListOfDevices, remoID, null, startIndex);
            HttpClient.GetAsyncWithHeaders(url, OnResponse, headers, userToken);
        }
        /// <summary>
        /// Returns true only when the server reports more pages. count is the number of entries in
        /// this page, and 0 when the list is missing or parsing fails. A parse error or a null
        /// result returns false, which the caller treats as the last page.
        /// </summary>
        private bool ParseRequestListOfDevices(string response, out int count)
        {
            count = 0;

            DeviceListResponse dlr = null;
            try
            {
                // Case-insensitive matching lets camelCase JSON names bind to the PascalCase
                // properties of RemoteDeviceInfo.
                var options = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true };
                dlr = JsonSerializer.Deserialize<DeviceListResponse>(response, options);
            }
            catch (JsonException e)
            {
                CmLog.Log(LoggingCategory.Error, "Error parsing devices json data: " + e.Message + ". Data: " + StringTools.GetStringPrefix(response, 50, true));
                return false;
            }
            if (dlr == null) return false;

            if(dlr.devices != null)
            {
                count = dlr.devices.Count();
                // Non-final pages are handled in the background so the next page request goes out
                // at once. The final page is handled inline before the caller waits on the others.
                if (dlr.hasNext)
                {
                    m_deviceTasks.Add(System.Threading.Tasks.Task.Run(() => { HandleDevices(dlr.devices); }));
                }
                else
                {
                    HandleDevices(dlr.devices);
                }
            }
            return dlr.hasNext;
        }

        /// <summary>
        /// Adds each device that has a MAC not seen before and creates its device object. Entries
        /// without a MAC or with a known MAC are skipped, so the first occurrence wins.
        /// </summary>
        private void HandleDevices(List<RemoteDeviceInfo> devices)
        {
            lock (m_devices)
            {
                foreach (var device in devices)
                {
                    if (device != null && 
                        !string.IsNullOrEmpty(device.MacAddress) && !m_devices.ContainsKey(device.MacAddress))
                    {
                        m_devices.Add(device.MacAddress, device);
                        CreateRcppDevice(device);
                        device.Status = RemoteDeviceInfo.StatusEn.Done;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a placeholder remote video device whose provisional URL contains a fresh GUID,
        /// which is also stored as the details GUID; the real relay URL comes later from
        /// PreConnect. The device is marked Authenticated when the server reports it connected. One
        /// camera is created per line, then the XML entry is written and the device is registered
        /// with DeviceManager.
        /// </summary>
        private void CreateRcppDevice(RemoteDeviceInfo deviceInfo)
        {
            var guid = Guid.NewGuid().ToString();
           deviceInfo.Device = new RcppDevice(Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.RCPP_VIDEO_REMOTE, deviceInfo.FriendlyName,
                    new Url(string.Format("remote-portal.example/{0}", guid)));

            deviceInfo.Device.SetDeviceTypeInfo(new DeviceTypeInfo(deviceInfo.Device.TypeInfo, 0, deviceInfo.SubType, DTPlatform.Unknown));
            deviceInfo.Device.MacAddress = deviceInfo.MacAddress;
            deviceInfo.Device.RcppDeviceClass.LoadLocalHttpPort = false;
            deviceInfo.Device.XmlDeviceDetails = new XmlDeviceDetails();
            deviceInfo.Device.XmlDeviceDetails.DeviceGuid = guid;
            deviceInfo.Device.XmlDeviceDetails.DeviceTypeGUI = deviceInfo.SubType;
            deviceInfo.Device.Name = deviceInfo.FriendlyName;
            deviceInfo.Device.Status = DeviceStatus.Unreachable;
            // Cameras take their icon set from the subtype; every other device type gets the
            // client icon set.
            deviceInfo.Device.IconSet = deviceInfo.DeviceType == CbsDeviceTypeEn.CAMERA ?
                Resources.Devices.Device.GetIconSet(deviceInfo.SubType) : Resources.Devices.Device.IconIndexSet.Intelligent_Config_GUI_Client;

            // Only devices the server accepted for remote connect get the hook that fetches their
            // relay URL before connecting.
            if (deviceInfo.RemoteConnectStatus == CbsRemoteConnectStatusEn.ACCEPTED)
                deviceInfo.Device.PreConnect = UpdateDeviceUrl;

            if (deviceInfo.Connected)
            {
                deviceInfo.Device.Status = DeviceStatus.Authenticated;
                deviceInfo.Device.ZombieTTL = int.MinValue;
            }

            // NumLines of 3 yields cameras 1, 2 and 3, keyed by their number; null or 0 adds no
            // cameras here.
            if(deviceInfo.NumLines.HasValue)
            {
                if (deviceInfo.NumLines.Value > 0)
                {
                    var ci = new SortedList<int, ISubDevice>();
                    for (int cn = 1; cn <= deviceInfo.NumLines.Value; cn++)
                    {
                        var camera = new Camera(cn, deviceInfo.Device);
                        ci.Add(cn, camera);
                    }
                    deviceInfo.Device.UpdateCameras(ci);
                }
            }

            // The XML entry is written before the device is added to DeviceManager, still under
            // the caller's lock.
            CreateDatabaseEntry(deviceInfo, deviceInfo.Device, true);
            DeviceManager.Add(deviceInfo.Device);
        }

        protected override void OnDBOpened()
        {
            base.OnDBOpened();
        }

        /// <summary>
        /// A missing document, a missing node or a non-element node yields null.
        /// </summary>
        protected override XmlElement GetValueAsNode(string xpath)
        {
            var node = m_xmlDocument?.SelectSingleNode(xpath);
            return node as XmlElement;
        }
        /// <summary>
        /// Returns the trimmed inner text of the element at the path, or defVal when no such
        /// element exists; an existing empty element returns an empty string, not defVal.
        /// </summary>
        public override string GetValue(string path, string defVal)
        {
            XmlElement node = GetValueAsNode(path);
            var result = node?.InnerText.Trim();
            return result ?? defVal;
        }

        /// <summary>
        /// Lookup by MAC, the key HandleDevices stored; returns null when the MAC is unknown.
        /// </summary>
        public RemoteDeviceInfo GetDeviceInfo(string mac)
        {
            RemoteDeviceInfo deviceInfo = null;
            lock (m_devices)
            {
                if (!m_devices.TryGetValue(mac, out deviceInfo)) return null;
            }
            return deviceInfo;
        }

        /// <summary>
        /// Adds one top-level deviceGroup per company under deviceGroups, with its remoteId as both
        /// id and remoteId; FindRemoteRootNode later matches these nodes by id. A null array adds
        /// nothing.
        /// </summary>
        public void InitGroups(SystemConfigCBS.CbsCompany[] companies)
        {
            if (companies != null)
            {
                // build root
                var root = this.m_xmlDocument.SelectSingleNode(XPathDeviceGroups) as XmlElement;
                foreach (SystemConfigCBS.CbsCompany company in companies)
                {
                    var node = this.m_xmlDocument.CreateElement("deviceGroup");
                    node.SetAttribute("id", company.remoteId);
                    node.SetAttribute("name", company.name);
                    node.SetAttribute("remoteId", company.remoteId);
                    root.AppendChild(node);
                }
            }
        }

        public void ParseGroups(string jsonString, string remoteId)
        {
            var root = m_xmlDocument.SelectSingleNode(XPathDeviceGroups) as XmlElement;

            // A conversion error or an empty result leaves the group tree unchanged.
            JsonTools.GetXmlDocumentResult result = JsonTools.GetXmlDocumentFromString(jsonString);
            if (!string.IsNullOrEmpty(result.Error))
                return;

            // parse the json return data

            if (result.XmlDocument == null || result.XmlDocument.FirstChild == null)
                return;

            // Only direct item children of the converted root are top-level groups; nested ones
            // are reached through their children element.
            foreach (XmlNode node in result.XmlDocument.FirstChild.ChildNodes)
            {
                if (node.LocalName != "item")
                    continue;

                ParseGroups(root, node);
            }
        }

        /// <summary>
        /// helper function for ParseGroups(string), do not call directly
        /// </summary>
        /// <param name="root"></param>
        /// <param name="node"></param>
        /// <param name="parent"></param>
        private void ParseGroups(XmlElement root, XmlNode node, XmlElement parent = null)
        {
            // Recursive step: copies id, name and remoteId into a new deviceGroup and recurses
            // into child items with this group as their parent. Children are attached to this
            // group before the group itself is attached.
            var groupNode = root.OwnerDocument.CreateElement("deviceGroup");
            string remoID = string.Empty;

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.LocalName)
                {
                    case "id":
                    case "name":
                        groupNode.SetAttribute(child.LocalName, child.InnerText);
                        break;
                    case "remoteId":
                        remoID = child.InnerText;
                        groupNode.SetAttribute(child.LocalName, child.InnerText);
                        break;
                    case "children":
                        foreach (XmlNode itemNode in child.ChildNodes)
                        {
                            if (itemNode.LocalName != "item") continue;
                            ParseGroups(root, itemNode, groupNode);
                        }
                        break;
                }
            }

            // A top-level group goes under the company node whose id equals its remoteId; for
            // example remoteId R1 finds the company node with id R1. Without a match the group
            // goes directly under deviceGroups.
            if (parent == null)
                parent = FindRemoteRootNode(root, remoID);
            if (parent == null)
                parent = root;


            parent.AppendChild(groupNode);
        }

        /// <summary>
        /// Searches only the direct children of root and compares their id attribute; an empty id
        /// never matches, and the first match wins.
        /// </summary>
        private XmlElement FindRemoteRootNode(XmlElement root, string remoteID)
        {
            foreach(var node in root.ChildNodes)
            {
                var el = node as XmlElement;
                if (el != null)
                {
                    var remote = el.GetAttribute("id");
                    if (!string.IsNullOrEmpty(remote) && remote == remoteID)
                        return el;
                }
            }
            return null;
        }
 
        #endregion members

        /// <summary>
        /// Returns the RemoteId shared by all given devices. It returns null when any device's MAC
        /// is unknown or the devices belong to different remotes; an empty sequence also gives
        /// null.
        /// </summary>
        public override string GetRemoteID(IEnumerable<IDevice> devices)
        {
            string remoteID = null;
            lock (m_devices)
            {
                foreach (var d in devices)
                {
                    if (m_devices.TryGetValue(d.MacAddress, out RemoteDeviceInfo info))
                    {
                        if (remoteID == null)
                        {
                            remoteID = info.RemoteId;
                        }
                        else if (remoteID == info.RemoteId)
                        {
                            continue;
                        }
                        else
                        {
                            return null; // not same remoteID
                        }
                    }
                    else
                    {
                        return null;    // at least one could not be found
                    }
                }
            }
            return remoteID;
        }

        /// <summary>
        /// PreConnect hook that sends an empty JSON body to the device's relay_connections_admin
        /// endpoint with a 10 second timeout. It takes the https URL from the response and stores
        /// it on the device and its database entry. Failures are reported as device messages and
        /// leave the URL unchanged.
        /// </summary>
        private async Task UpdateDeviceUrl(IDevice device)
        {
            string url = CbsUrlServer + CbsUrlBasePath + "/devices/" + device.MacAddress.ToUpper() + "/relay_connections_admin";

            using(var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10d)))
            {
                var task = HttpClient.SendAsyncTask(url, new StringContent("", Encoding.UTF8, "application/json"),
                    null, null, null, cts.Token);
                // A null task means no request was sent, so the device is left as it is without a
                // message.
                if (task == null)
                    return;

                AdvHttpClientResponse result = await task.ConfigureAwait(false);
                if (result == null)
                {
                    device.SetMessage(Resources.Devices.Device.MessageType.Error, tr("Failed to get device URL"));
                    return;
                }
                if (result.Error)
                {
                    device.SetMessage(Resources.Devices.Device.MessageType.Error, result.ErrorMessage ?? tr("Error retrieving device URL"));
                    return;
                }
                if (string.IsNullOrEmpty(result.StringContent) || !result.StringContent.Contains("cloudAccessUri"))
                {
                    device.SetMessage(Resources.Devices.Device.MessageType.Error, tr("Invalid response from server"));
                    return;
                }

                // Stops before changing any URL once shutdown is flagged.
                if (m_shutdown) return;
                // The URL is cut from the raw text instead of being parsed as JSON: it runs from
                // the first https: up to the next double quote, which is the closing quote of the
                // JSON string.
                int ixId = result.StringContent.IndexOf("https:");
                var ixEnd = -1;
                if (ixId >= 0)
                {
                    ixEnd = result.StringContent.IndexOf("\"", ixId);
                }
                if(ixId == -1 || ixEnd == -1)
                {
                    device.SetMessage(Resources.Devices.Device.MessageType.Error, tr("Invalid URL"));
                    return;
                }

                string newUrl = result.StringContent.Substring(ixId, ixEnd - ixId);

                var nurl = new Url();
                // true = parse as a complete url so we get the appropriate suffix
                // (remote connections use a port based url style)
                bool ok = nurl.ParseUrl(newUrl, true);

                // find the corresponding database entry
                var scdevice = GetDeviceByUrlID(device.URL.ID);

                // always save to the device URL so the pre-connect function
                // can find the correct URL for updating
                device.URL.ParseUrl(newUrl, true);
                device.URL.Username = "cookie";

                // The database entry takes the new URL only when it parsed; device.URL is
                // overwritten either way, with user name cookie.
                if (ok)
                {
                    nurl.Username = "cookie";
                    scdevice?.SetUrl(nurl);
                }
                // The URL suffix, with its slashes trimmed, becomes the password (suffix /abc/
                // gives abc) and is copied into the database entry's URL.
                if(!string.IsNullOrEmpty(device.URL.Suffix))
                {
                    device.URL.Password = device.URL.Suffix.Trim(new char[] { '/' });
                    if (scdevice != null)
                        scdevice.UpdatableURL.SecurePassword = device.URL.SecurePassword;
                }
            }
        }

        /// <summary>
        /// Runs only when the database is open, the setting allows it, change events are not
        /// suspended and no check is running. The first check, or a check for specific devices,
        /// covers everything; later calls without devices check only the base range.
        /// </summary>
        public override void CheckDatabase(IEnumerable<IDevice> devices = null)
        {
            if (!this.IsDBOpen) return;
            if (!Settings.Settings.DBUpdateIpAddress)    // skip SCCheck for Remote Connections on demand
                return;

            if (m_dbChanged.Suspend) return;
            if (m_scCheck.CheckRunning.Any(active => active)) return;


            SCCheck.CheckRange range =  SCCheck.CheckRange.All;
            if (m_scCheck.CheckExecuted[0] && devices == null)
                range = SCCheck.CheckRange.Base;

            bool IsFullCheck = range == SCCheck.CheckRange.All;
            Action onFinished = null;
            // A full check suspends change events until it finishes, then re-enables them with the
            // SCCheck change flag set.
            if(IsFullCheck)
            {
                int checkID = s_checkID++;
                SuspendDbChangedEvent(true);
                onFinished = () =>
                {
                    this.m_dbChanged.SCCheck = true;       // forces database exporting
                    SuspendDbChangedEvent(false);
                };
            }

            m_scCheck.Check(range, devices, onFinished);
        }

        /// <summary>
        /// Appends a device element under devices with id, url, mac, name, type, typeids, one
        /// camera element per camera, and group, then marks the entry Done. When succeeded is false
        /// it only marks Error. Text values are escaped with SecurityElement.Escape before being
        /// stored.
        /// </summary>
        private void CreateDatabaseEntry(RemoteDeviceInfo deviceInfo, IDevice device, bool succeeded)
        {
            XmlElement devicexml;

            if (succeeded)
            {
                XmlElement parent = m_xmlDocument.SelectSingleNode(XPathDevices) as XmlElement;
                devicexml = m_xmlDocument.CreateElement("device");
                parent.AppendChild(devicexml);

                StringBuilder child = new StringBuilder();

                //
                // General device configuration data
                //
                devicexml.SetAttribute("id", device.GUID);

                // The URL text is only available inside the callback, so the url element is built
                // there.
                device.URL.UseUnsafe(url =>
                {
                    var xmlElement = m_xmlDocument.CreateElement("url");
                    xmlElement.InnerText = SecurityElement.Escape(url.ToString());
                    devicexml.AppendChild(xmlElement);
                });

                XmlElement node = m_xmlDocument.CreateElement("mac");
                node.InnerText = SecurityElement.Escape(deviceInfo.MacAddress);
                devicexml.AppendChild(node);

                node = m_xmlDocument.CreateElement("name");
                node.InnerText = SecurityElement.Escape(device.Name);
                devicexml.AppendChild(node);

                node = m_xmlDocument.CreateElement("type");
                node.InnerText = SecurityElement.Escape(device.TypeInfo.Name);
                devicexml.AppendChild(node);


                // HWVersion must be exactly 8 characters; its fifth and sixth characters become
                // the hardware value, otherwise 00. For example, 12345678 gives 0x56.
                string hwversion = "00";
                if (!string.IsNullOrEmpty(device.RcppDeviceClass.HWVersion) && device.RcppDeviceClass.HWVersion.Length == 8)
                {
                    hwversion = device.RcppDeviceClass.HWVersion.Substring(4, 2);
                }

                UInt32 productID;
                UInt32 variantID;
                UInt32 bicomType;
                device.RcppDeviceClass.TryGetDeviceTypeIDs(out productID, out variantID, out bicomType);

                node = m_xmlDocument.CreateElement("typeids");

                XmlElement child2 = m_xmlDocument.CreateElement("hardware");
                child2.InnerText = "0x" + hwversion;
                node.AppendChild(child2);

                child2 = m_xmlDocument.CreateElement("product");
                // Product and variant are written as at least two hex digits and bicom as at least
                // four, so 10 gives 0A and 000A.
                child2.InnerText = string.Format("{0:X2}", productID);
                node.AppendChild(child2);

                child2 = m_xmlDocument.CreateElement("variant");
                child2.InnerText = string.Format("{0:X2}", variantID);
                node.AppendChild(child2);

                child2 = m_xmlDocument.CreateElement("bicom");
                child2.InnerText = string.Format("{0:X4}", bicomType);
                node.AppendChild(child2);

                devicexml.AppendChild(node);

                //Cameras
                foreach (KeyValuePair<int, ISubDevice> pair in device.Camera)
                {
                    string name = SecurityElement.Escape(((Camera)pair.Value).Name);

                    XmlElement childx = m_xmlDocument.CreateElement(ReqlistType);
                    childx.SetAttribute("id", pair.Key.ToString());
                    XmlElement node2 = m_xmlDocument.CreateElement("name");
                    node2.InnerText = name;
                    childx.AppendChild(node2);
                    devicexml.AppendChild(childx);
                }

                // taken from cgi response
                string group = deviceInfo.GroupId;
                // A device without a group id goes into the company group whose id equals its
                // RemoteId; with no such group the group text is empty.
                if(group == null)
                {
                    var parent2 = m_xmlDocument.SelectSingleNode(XPathDeviceGroups) as XmlElement;
                    var anode2 = this.FindRemoteRootNode(parent2, deviceInfo.RemoteId);
                    group = anode2 != null ? anode2.GetAttribute("id") : string.Empty;
                }
                XmlElement groupNode = m_xmlDocument.CreateElement("group");
                groupNode.InnerText = SecurityElement.Escape(group);
                devicexml.AppendChild(groupNode);

                deviceInfo.Status = RemoteDeviceInfo.StatusEn.Done;
            }
            else
            {
                deviceInfo.Status = RemoteDeviceInfo.StatusEn.Error;
            }
        }

    }
}
