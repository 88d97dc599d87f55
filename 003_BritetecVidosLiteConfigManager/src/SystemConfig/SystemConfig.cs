/*
 * Keeps an in-memory model of a system configuration database as typed collections for devices,
 * storage, pools and, where supported, device groups, and keeps that model in step with the
 * database through change notifications. A changed path and value enter through OnDBChanged and go
 * to DatabaseChanged. DatabaseChanged either replaces a whole collection or patches a single
 * element in it, then records which collections changed in a shared flag object. A 100 ms timer
 * merges bursts of such changes into one collective event and a device reload. The same class
 * finds child servers among the devices and connects or disconnects them, converts databases to
 * device groups after asking the user, and switches device URLs between plain and overwritten form
 * around saves. ConnectAsync waits for the open event plus a quiet period of changes, while the
 * virtual defaults for Connect, GetValueAsNode, SetValue and similar members return empty or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    using System.Diagnostics;
    using System.Security;
    using System.Threading;
    using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
    using Net;
    using Resources.Devices;
    using Utility;
    using Britetec.SystemData;
    using System.Windows.Forms;
    using Dialogs;
    using Logging;
    using System.Xml;
    using System.Threading.Tasks;
    using System.Timers;
    using Resources;
    using RcppTools;
    using SCElements;
    using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

    /// <summary>
    /// Abstract base: each instance takes a runtime ID from a static counter and owns its
    /// collections, the change timer and the list of child server IDs.
    /// </summary>
    public abstract class SystemConfig : CloudConfig, ISystemConfig, ICloudConfig
    {
        /// <summary>
        /// Translates text under the fixed context "SystemConfig"; CheckDeviceGroups uses it for
        /// its dialog texts.
        /// </summary>
        internal static string tr(string text)
        {
            return Britetec.Translator.Translate("SystemConfig", text);
        }

        #region Events
        /// <summary>
        /// Raised with this config's ID as sender; AsyncConnection listens to it to learn whether a
        /// connection opened or failed.
        /// </summary>
        public event ConnectionStateChangedEvent connectionStateChanged;
        /// <summary>
        /// Carries per-path changes, change replies and the debounced collective change;
        /// OnDBChanged raises it even for rejected paths and while the database is closed.
        /// </summary>
        public event SCDBChangedEvent scDBChanged;
        public event LicenseInfoReadEvent licenseInfoRead;
        #endregion

        #region Properties
        public SCDBType Type
        {
            get
            {
                return m_type;
            }
        }
        /// <summary>
        /// Virtual; the base value is set by OnDBOpened and cleared by OnDBClosed.
        /// </summary>
        public virtual bool IsDBOpen
        {
            get
            {
                return m_dbIsOpen;
            }
        }

        /// <summary>
        /// Set when an Opened status event is sent and cleared by OnDBClosed.
        /// </summary>
        public bool IsDBInitialized
        {
            get
            {
                return m_isDBInitialized;
            }
        }

        /// <summary>
        /// True while CheckOpenChildServer scans the device list for child servers.
        /// </summary>
        public bool IsConnectingToChildServer
        {
            get
            {
                return m_connectingToChildServer;
            }
        }

        public SCDBConnectionStatus ConnectionStatus
        {
            get
            {
                return m_connectionStatus;
            }
        }

        public ReaderWriterLockSlim SafetyLock
        {
            get
            {
                return m_safetyLock;
            }
        }

        public Delegate[] InvocationListDbChanged
        {
            get
            {
                return scDBChanged.GetInvocationList();
            }
        }

        public virtual string ID
        {
            get
            {
                return m_id;
            }
            protected set
            {
                m_id = value;
            }
        }

        /// <summary>
        /// Write-only; when set, ReadOnly turns true, OnDBClosed skips refetching and Disconnect
        /// only clears the child list.
        /// </summary>
        public bool Shutdown
        {
            set
            {
                m_shutdown = value;
            }
        }

        public uint RuntimeID
        {
            get
            {
                return m_runtimeID;
            }
        }

        public SCDeviceCollection SCDeviceCollection
        {
            get
            {
                // Uses the indexer, so it relies on the constructor having created the devices
                // entry; after Dispose has cleared the dictionary the lookup throws
                // KeyNotFoundException.
                return m_collections[SCNodeType.devices] as SCDeviceCollection;
            }
        }

        public SCDeviceGroupCollection SCDeviceGroupCollection
        {
            get
            {
                // Device groups are only fetched when SupportDeviceGroups is true, so TryGetValue
                // is used and null is returned when the entry is absent.
                ISCCollection collection;
                if (m_collections.TryGetValue(SCNodeType.deviceGroups, out collection))
                {
                    return (SCDeviceGroupCollection)collection;
                }
                return null;
            }
        }

        public SCStorageCollection SCStorageCollection
        {
            get
            {
                return m_collections[SCNodeType.storage] as SCStorageCollection;
            }
        }

        public SCPoolsCollection SCPoolCollection
        {
            get
            {
                return m_collections[SCNodeType.pools] as SCPoolsCollection;
            }
        }

        public bool IsRootConfig
        {
            get
            {
                return m_isRootConfig;
            }
            set
            {
                m_isRootConfig = value;
            }
        }

        public virtual IDevice Device
        {
            get
            {
                return null;
            }
        }

        public virtual string Name
        {
            get
            {
                return "";
            }
        }

        public virtual string IpAddress
        {
            get
            {
                return "";
            }
        }

        public virtual bool ReadOnly
        {
            get
            {
                // Writable only while connected, open and not shutting down; if any one fails the
                // config is read-only and GetPermissionString reports "r-" whatever Permissions
                // says.
                return ConnectionStatus != SCDBConnectionStatus.Connected || !IsDBOpen || m_shutdown;
            }
        }

        public virtual string User
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public virtual bool IsPasswordProtected
        {
            get
            {
                return false;
            }
        }

        public virtual VrmLicenseInformation VrmLicenseInformation
        {
            get { return null; }
        }

        public List<string> ChildServers
        {
            get
            {
                // Returns a copy taken under the list lock, so callers such as
                // DisconnectChildServer can iterate while child servers are added or removed.
                List<string> childServers = null;
                lock (m_childServers)
                {
                    childServers = new List<string>(m_childServers);
                }
                return childServers;
            }
        }

        public bool SilentDisconnect
        {
            get
            {
                return m_silentDisconnect;
            }
        }

        public virtual bool IsBackupServer
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsStorageManagerFamily
        {
            get
            {
                return false;
            }
        }

        public virtual int ManagedRecordingInstance
        {
            get
            {
                return 0;
            }
        }

        public virtual bool SupportPools
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportDeviceGroups
        {
            get
            {
                return false;
            }
        }

        public virtual SecureString XmlString
        {
            get
            {
                return SecureStringTools.SecureString(string.Empty, false);
            }
        }

        /// <summary>
        /// GetPermissionString reads this only when the config is not read-only.
        /// </summary>
        protected virtual SCDBPermissions Permissions
        {
            get
            {
                return SCDBPermissions.ReadWrite;
            }
        }

        public virtual SCDBEncryption Encryption
        {
            get
            {
                return SCDBEncryption.Default;
            }
        }
        #endregion

        #region private members
        /// <summary>
        /// Shared between OnDBChanged, OnSynchronized and the timer handler, which lock on this
        /// object before changing its fields.
        /// </summary>
        protected DBCollectiveChangedFlag m_dbChanged = new DBCollectiveChangedFlag();
        /// <summary>
        /// Writers disable and re-enable it, which restarts the 100 ms interval, so ticks fall only
        /// after a pause in changes.
        /// </summary>
        private System.Timers.Timer m_dbChangedTimer;
        /// <summary>
        /// Static counter that gives each instance its own runtime ID for log lines, starting at
        /// 100.
        /// </summary>
        private static uint s_runtimeID = 100;
        private uint m_runtimeID;

        protected bool m_silentDisconnect;
        protected bool m_shutdown;
        protected SCDBType m_type;
        protected bool m_dbIsOpen;
        protected bool m_isRootConfig;
        protected bool m_isDBInitialized;
        protected bool m_disposed;
        protected bool m_connectingToChildServer;

        /// <summary>
        /// Path prefixes that DatabaseChanged ignores; filled in the constructor.
        /// </summary>
        private List<string> m_ignorePathChanges = new List<string>();
        /// <summary>
        /// Path suffixes that PathShouldBeIgnored checks for every caller, before it looks at the
        /// configManager switch.
        /// </summary>
        private List<string> m_ignoreEndPathChanges = new List<string>();
        SCDeviceGroupConverter m_deviceGroupConverter;

        /// <summary>
        /// The recursion policy lets a thread that already holds the lock take it again instead of
        /// getting a LockRecursionException.
        /// </summary>
        protected ReaderWriterLockSlim m_safetyLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        protected SCDBConnectionStatus m_connectionStatus = SCDBConnectionStatus.Disconnected;
        /// <summary>
        /// Monitor target that guards replacing collections and walking the device list; a C# lock
        /// is reentrant, so FetchConfig can call CheckOpenChildServer, which takes the same lock
        /// again on the same thread.
        /// </summary>
        protected CLock m_scFetchLock = new CLock();

        private string m_id = string.Empty;
        /// <summary>
        /// One collection per node type; Fetch replaces a collection whole, and the update methods
        /// patch it in place.
        /// </summary>
        private Dictionary<SCNodeType, ISCCollection> m_collections = new Dictionary<SCNodeType, ISCCollection>();
        protected List<string> m_childServers = new List<string>();

        /// <summary>
        /// Path that HandleAlreadyConnected reports as changed.
        /// </summary>
        protected const string XPathDevices = "/system/devices";

        /// <summary>
        /// Every collection flagged true (added or removed); HandleAlreadyConnected replays it so
        /// that listeners rebuild all views.
        /// </summary>
        protected static Dictionary<SCNodeType, bool> AllCollections = new Dictionary<SCNodeType, bool>{
            { SCNodeType.devices, true },
            { SCNodeType.pools, true },
            { SCNodeType.storage, true },
            { SCNodeType.deviceGroups, true }
        };
        #endregion
        #region Public Methods
        public SystemConfig(IOAuth2 auth = null)
            : base(auth)
        {
            // The first instance in a process gets 100, the next 101. Empty collections are then
            // built from an empty string so the property getters find their keys before any
            // database is read. SupportDeviceGroups is virtual, so a derived override answers here
            // before the derived constructor body has run.
            m_runtimeID = GetIncrementRuntimeID();

            // init local structs to read local xml string
            if (SupportDeviceGroups) Fetch<SCDeviceGroupCollection>("");
            Fetch<SCDeviceCollection>("");
            Fetch<SCStorageCollection>("");
            Fetch<SCPoolsCollection>("");

            m_dbChangedTimer = new System.Timers.Timer();
            m_dbChangedTimer.Elapsed += new ElapsedEventHandler(OnDBChangedTimerEvent);
            // The handler disables the timer while it runs and re-enables it in finally.
            m_dbChangedTimer.Interval = 100;
            m_dbChangedTimer.Start();
            // Changes under these prefixes never reach the collections when PathShouldBeIgnored is
            // called with configManager true, as DatabaseChanged does.
            m_ignorePathChanges.Add("/system/backup");
            m_ignorePathChanges.Add("/system/config");
            m_ignorePathChanges.Add("/system/users");
        }

        public static uint GetIncrementRuntimeID()
        {
            // A postfix increment returns the current value and then advances the counter.
            return s_runtimeID++;
        }

        // Determine which paths should be ignored when DB changes are made
        public bool PathShouldBeIgnored(string path, bool configManager)
        {
            // Suffix checks apply to every caller; the prefix checks below apply only when
            // configManager is true. Example: "/system/users/user[@id='7']" is ignored when
            // configManager is true, but when it is false the path passes unless a suffix matches.
            foreach (string pattern in m_ignoreEndPathChanges)
            {
                if (path.EndsWith(pattern))
                {
                    return true;
                }
            }
            // Default DB changes should trigger updates
            // It is up to SystemConfigServer and ConfigManager to decide to send SC changed event
            if (!configManager)
            {
                return false;
            }
            foreach (string pattern in m_ignorePathChanges)
            {
                if (path.StartsWith(pattern))
                {
                    return true;
                }
            }
            return false;
        }

        // Check if database value changed, update collections accordingly
        // Returns true if collection was changed
        private bool DatabaseChanged(string path, object value, out Dictionary<SCNodeType, bool> collections)
        {
            // Keys are collection node types. The bool is true when elements were added or removed
            // and false when only content changed. An ignored path returns false with an empty
            // map.
            collections = new Dictionary<SCNodeType, bool>();
            if (PathShouldBeIgnored(path, true))
            {
                return false;
            }
            bool addedOrRemoved = false;
            // Device groups are fetched again in full whenever the path mentions them, and are
            // always reported as a content-only change (false).
            if (SupportDeviceGroups && path.Contains("deviceGroups"))
            {
                Fetch<SCDeviceGroupCollection>();
                collections.Add(SCNodeType.deviceGroups, false);
            }
            // Each of these calls returns false at once when the path does not start with that
            // collection's parent XPath.
            if (UpdateCollection<SCDeviceCollection, SCDevice>(path, value, out addedOrRemoved))
            {
                collections.Add(SCNodeType.devices, addedOrRemoved);
            }
            if (UpdateCollection<SCStorageCollection, SCiSCSI>(path, value, out addedOrRemoved))
            {
                collections.Add(SCNodeType.storage, addedOrRemoved);
            }
            if (UpdateCollection<SCPoolsCollection, SCPool>(path, value, out addedOrRemoved))
            {
                collections.Add(SCNodeType.pools, addedOrRemoved);
            }
            if (collections.Count != 0)
            {
                return true;
            }
            return false;
        }

        // Create single structure node from DB changes
        private XmlElement XmlNodeFromDB(string path, object value, string targetNode, out bool topLevelAttrib)
        {
            // Builds a detached element tree for one changed path, starting at the first segment
            // that begins with targetNode. Example: "/system/devices/device[@id='5']/name" with
            // value "cam" and targetNode "device[" gives a "device" element marked
            // incomplete="true", with "@id='5'" handed to SCUtils.AddAttribute, and a child "name"
            // whose text is "cam".
            string[] nodes = path.Split('/');
            int startNode = -1;
            // Finds the first segment that begins with targetNode. After that, topLevelAttrib is
            // true only when exactly one segment follows it and that segment starts with "@", as
            // in ".../device[@id='5']/@name".
            for (int i = 0; i < nodes.Length; ++i)
            {
                if (nodes[i].StartsWith(targetNode))
                {
                    startNode = i;
                    break;
                }
            }
            // Check for identifier of attribute only in values added at root-level
            topLevelAttrib = ((nodes.Length == (startNode + 2)) && !string.IsNullOrEmpty(nodes[startNode + 1]) && nodes[startNode + 1][0] == '@');
            XmlDocumentFragment fragment = SCFactory.Instance.Doc.CreateDocumentFragment();
            // A null value leaves the fragment empty, so the method returns null; the update
            // methods read a null node as a removal or as a deeper child change.
            if (value != null)
            {
                try
                {
                    XmlElement cur = null;
                    for (int i = startNode; i < nodes.Length; ++i)
                    {
                        if (!string.IsNullOrEmpty(nodes[i]))
                        {
                            // Attribute segments are applied to the element built so far; only the
                            // last segment gets the value, and earlier ones get null.
                            if (nodes[i][0] == '@')
                            {
                                if (!SCUtils.AddAttribute(cur, nodes[i], (i == nodes.Length - 1) ? value : null))
                                {
                                    TraceUtil.TraceWarning("Skipping attribute since handling incomplete - " + path);
                                    // Attribute handling still incompleet, continue trough outer For to skip remaining part of path
                                    continue;
                                }
                            }
                            else
                            {
                                // Set node if "[" and "]" found as attributes
                                int posId = nodes[i].IndexOf("[");
                                int posIdEnd = nodes[i].IndexOf("]");
                                string nodeName = ((posId != -1) ? nodes[i].Substring(0, posId) : nodes[i]);
                                bool valueApplied = false;
                                XmlElement newNode = null;
                                // At the last segment the value is first tried as XML. If it
                                // parses to exactly one element named like the segment, that
                                // element becomes the node as it is. Plain text parses to a text
                                // node, which fails this test, so a warning is logged and the
                                // fallback below is used. Text that is not well-formed throws
                                // here; the catch logs the exception and the method returns null.
                                if (i == nodes.Length - 1)
                                {
                                    XmlDocumentFragment frag = SCFactory.Instance.Doc.CreateDocumentFragment();
                                    frag.InnerXml = value.ToString();
                                    if (frag.ChildNodes.Count == 1 && frag.FirstChild.LocalName == nodeName)
                                    {
                                        valueApplied = true;
                                        newNode = frag.FirstChild as XmlElement;
                                    }
                                    else
                                    {
                                        // Complete path reached, but data read not valid, won't read any more, empty fragment and break to fetch real data
                                        fragment.RemoveAll();
                                        TraceUtil.TraceWarning("Not added from db, read value - " + path);
                                    }
                                }
                                if (!valueApplied)
                                {
                                    // Fallback element. Segments before the last are marked
                                    // incomplete="true", so the update code can tell partial data
                                    // from a full node.
                                    newNode = SCFactory.Instance.Doc.CreateElement("", nodeName, "");
                                    // set incomplete attribute
                                    if (i < nodes.Length - 1) newNode.SetAttribute("incomplete", "true");
                                    // A bracketed predicate such as "device[@id='5']" has its
                                    // "@id='5'" part handed to SCUtils.AddAttribute on the new
                                    // element.
                                    if ((posId != -1) && (posIdEnd != -1))
                                    {
                                        if (nodes[i][posId + 1] == '@')
                                        {
                                            if (!SCUtils.AddAttribute(newNode, nodes[i].Substring(posId + 1, posIdEnd - (posId + 1)), null))
                                            {
                                                TraceUtil.TraceWarning("Skipping attribute since complete not available - " + path);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                // Chains each new element under the previous one, so the tree
                                // mirrors the path.
                                if (cur != null)
                                {
                                    cur.AppendChild(newNode);
                                }
                                cur = newNode;
                                // Values that start with "<" are parsed as inner XML; anything
                                // else is stored as text, so markup characters in plain text are
                                // escaped.
                                if (!valueApplied && (i == (nodes.Length - 1)))
                                {
                                    // Set value of node is set to -> note can only be set to values that are valid XML
                                    if (value.ToString().Length > 0 && value.ToString().StartsWith("<"))
                                    {
                                        cur.InnerXml = value.ToString();
                                    }
                                    else
                                    {
                                        cur.InnerText = value.ToString();
                                    }
                                }
                            }
                        }
                    }
                    // Walks up from the deepest element to the top and copies that tree into the
                    // result fragment, replacing whatever the fragment held before.
                    System.Xml.XmlNode root = cur;
                    while (cur != null && (cur.ParentNode != null))
                    {
                        root = cur.ParentNode;
                        cur = cur.ParentNode as XmlElement;
                    }
                    fragment.InnerXml = root.OuterXml;
                }
                catch (Exception e)
                {
                    TraceUtil.TraceException(e);
                }
            }
            // Null when nothing was built or when an exception was caught.
            return fragment.FirstChild as XmlElement;
        }

        // Extrackt atribute value from xpath
        // param path for example '/system/users/user["id" =12345 ]'
        public static bool GetAttrFromXPath(string XPath, string targetParent, string targetNode, string attr, out string attribValue)
        {
            // Tries four prefixes in order: the parent path and node with a single quote, then
            // with a double quote, then the node alone with either quote. Example: parent "/a",
            // node "device", attr "id", path "/a/device[@id='42']/x". The prefix "/a/device[@id='"
            // ends at index 15 and the first "]" is at 18, so the length is 18-(15+1)=2, which
            // gives "42" without the closing quote.
            attribValue = string.Empty;
            string[] searches = {
                string.Format("{0}/{1}[@{2}='", targetParent, targetNode, attr),
                string.Format("{0}/{1}[@{2}=\"", targetParent, targetNode, attr),
                string.Format("/{0}[@{1}='", targetNode, attr),
                string.Format("/{0}[@{1}=\"", targetNode, attr),
            };
            int pos = -1;
            int found = 0;
            for (int i = 0; i < searches.Length; ++i)
            {
                pos = XPath.IndexOf(searches[i]);
                if (pos != -1)
                {
                    found = i;
                    break;
                }
            }
            if (pos != -1)
            {
                int end = XPath.IndexOf(']', (pos + searches[found].Length));
                // Without a closing bracket after the value the method returns false, and
                // attribValue stays empty.
                if (end < 0)
                {
                    return false;
                }
                attribValue = XPath.Substring(pos + searches[found].Length, (end - (pos + searches[found].Length + 1)));
                return true;
            }
            return false;
        }

        private XmlElement GetCollectionElement(SCNodeType nodeType, string path, object value, string root)
        {
            // Returns a replacement for the whole collection, or null when the change must be
            // applied element by element. Two exact matches count. At the parent path, the value
            // is searched for the wrapper tags of the node and their inner XML is taken. At the
            // collection's own XPath, the value is parsed as a single element, or else used as
            // inner XML. When the path equals both, the second result wins.
            string currentRoot = SCUtils.XPath(nodeType);
            string nodeName = SCUtils.NodeNamesByTypes[nodeType];
            XmlElement replacement = null;
            if (path == root)
            {
                //Exact match
                //try to resolve XML input
                if (value == null || string.IsNullOrEmpty(value.ToString()))
                {
                    // A null or empty value at the parent path yields an empty collection element.
                    replacement = SCFactory.Instance.Doc.CreateElement(nodeName);
                    replacement.InnerXml = "";
                }
                else
                {
                    string valstr = value.ToString();
                    string begin = "<" + nodeName + ">";
                    string end = "</" + nodeName + ">";
                    int pbegin = valstr.IndexOf(begin);
                    int pend = valstr.IndexOf(end);

                    // Unless both tags are present and in order, replacement stays null here, and
                    // the caller falls back to element updates.
                    if ((pbegin != -1) && (pend != -1) && (pend > pbegin))
                    {
                        replacement = SCFactory.Instance.Doc.CreateElement(nodeName);
                        replacement.InnerXml = valstr.Substring(pbegin + begin.Length, pend - (pbegin + begin.Length));
                    }
                }
            }
            if (path == currentRoot)
            {
                //Exact match
                //try to resolve XML input
                if (value != null)
                {
                    XmlDocumentFragment frag = SCFactory.Instance.Doc.CreateDocumentFragment();
                    frag.InnerXml = value.ToString();
                    if (frag.ChildNodes.Count == 1 && frag.FirstChild != null && frag.FirstChild.LocalName == nodeName)
                    {
                        replacement = frag.FirstChild as XmlElement;
                    }
                }
                // Allways create a node, when no valid XML was given use value as inner data
                if (replacement == null)
                {
                    replacement = SCFactory.Instance.Doc.CreateElement(nodeName);
                    replacement.InnerXml = (value != null) ? value.ToString() : ""; ;
                }
            }
            return replacement;
        }

        private bool UpdateCollection(string path, object value, ISCCollection parentCollection, string parentXPath)
        {
            // Variant for collections nested inside an element. A whole-collection replacement
            // returns Update's result. Otherwise the change counts only when the element path both
            // added or removed a member and succeeded.
            if (!path.StartsWith(parentXPath))
            {
                return false;
            }
            System.Xml.XmlElement replacement = GetCollectionElement(parentCollection.NodeType, path, value, parentXPath);
            if (replacement != null)
            {
                return (parentCollection as ISCXmlElement).Update(replacement, true);
            }
            bool addedOrRemoved = false;
            bool updated = UpdateSingleSCElement(path, value, out addedOrRemoved, parentCollection, parentXPath);
            return addedOrRemoved && updated;
        }

        private bool UpdateCollection<Tparent, T>(string path, object value, out bool addedOrRemoved)
            where Tparent : class, ISCCollection, new()
            where T : class, ISCXmlElement, new()
        {
            // Top-level variant; the fresh Tparent instance only supplies the node type used to
            // look up paths.
            addedOrRemoved = false;
            Tparent tparent = new Tparent();
            string parentXPath = string.Empty;
            SCUtils.GetParentXPath(tparent.NodeType, ref parentXPath, false);
            string currentRoot = SCUtils.XPath(tparent.NodeType);
            if (!path.StartsWith(parentXPath))
            {
                return false;
            }
            // When the path is the collection's own XPath and nothing is loaded yet, the whole
            // collection is fetched from the database and reported as added or removed.
            if (path == currentRoot)
            {
                //Exact match
                if (!m_collections.ContainsKey(tparent.NodeType) || (m_collections[tparent.NodeType].Count == 0))
                {
                    Fetch<Tparent>();
                    addedOrRemoved = true;
                    return true;
                }
            }
            System.Xml.XmlElement replacement = GetCollectionElement(tparent.NodeType, path, value, parentXPath);
            if (replacement != null)
            {
                return (m_collections[tparent.NodeType] as ISCXmlElement).Update(replacement, true);
            }
            // Unlike the nested variant, either a membership change or a successful content update
            // counts as a change.
            bool updated = UpdateSingleSCElement<Tparent, T>(path, value, out addedOrRemoved);
            return addedOrRemoved || updated;
        }

        protected bool GetDbNodeData(string path, object value, SCNodeType collectionNodeType, SCNodeType nodeType, out string attrID, out string attrIDname, out XmlElement dbNode, string parentXPath = null)
        {
            // Gets the ID attribute name for the element type, reads its value from the path's
            // predicate and builds the changed subtree. The parent XPath comes from the node type
            // unless the caller passes one, as nested collections do. Returns false, with no node,
            // when the path has no matching ID predicate.
            dbNode = null;
            attrID = string.Empty;
            attrIDname = string.Empty;
            string parent = parentXPath;
            if (string.IsNullOrEmpty(parentXPath))
            {
                SCUtils.GetParentXPath(nodeType, ref parent, false);
            }
            SCUtils.GetIDName(nodeType, collectionNodeType, out attrIDname);
            // ID attribute not present, we can't handle it
            if (!GetAttrFromXPath(path, parent, SCUtils.NodeNamesByTypes[nodeType], attrIDname, out attrID))
            {
                return false;
            }
            bool tmp;
            // Targets the first segment that starts with the element name and "[", so the tree
            // begins at the element itself and not at its parents.
            dbNode = XmlNodeFromDB(path, value, SCUtils.NodeNamesByTypes[nodeType] + "[", out tmp);
            return true;
        }

        // node was structure data of some structure appended to collection or removed from nonempty collection
        // Also it overwrites given attribute values
        protected bool UpdateCollectionOfElement(string path, string attrIDname, ISCXmlElement collection, XmlElement dbNode)
        {
            // create collection containing xml doc
            if (path.EndsWith("@" + attrIDname))
            {
                // A path that ends in the ID attribute itself carries no element data, so nothing
                // is added.
                TraceUtil.TraceWarning("Skipping complete not contains attribute");
                // pathh contains attribute only, reserve attribute field
                return false;
            }
            // Collection name
            string collectionXMLName = SCUtils.NodeNamesByTypes[collection.NodeType];
            // Wraps the single element in an element named after the collection and marks the
            // wrapper with SetCompleat(false), so that only this one element is handed to
            // collection.Update.
            XmlElement collectionXML = SCFactory.Instance.Doc.CreateElement(collectionXMLName);
            // Store element name value for the update function
            collectionXML.SetCompleat(false);
            // appent data to collection for update method
            collectionXML.AppendChild(dbNode);
            return collection.Update(collectionXML, true);
        }

        protected bool UpdateSingleSCElement(string path, object value, out bool addedOrRemoved, ISCCollection parentCollection, string parentXPath)
        {
            // Handles single elements of nested collections. An unknown ID adds the built node. A
            // known ID with a value updates the element. With a null value, the element is removed
            // if the path ends at it; otherwise the deeper child is processed.
            addedOrRemoved = false;
            if (path.StartsWith(parentXPath))
            {
                string attrID;
                string attrIDname = string.Empty;
                XmlElement dbNode = null;
                if (!GetDbNodeData(path, value, parentCollection.NodeType, parentCollection.CollectionElement.NodeType, out attrID, out attrIDname, out dbNode, parentXPath))
                {
                    return false;
                }
                // An unknown ID is treated as an addition; with a null value nothing is added, but
                // the change is still reported as added or removed.
                ISCXmlElement item = parentCollection.GetById(attrID);
                if (item == null)
                {
                    if (dbNode != null)
                    {
                        UpdateCollectionOfElement(path, attrIDname, parentCollection, dbNode);
                    }
                    addedOrRemoved = true;
                    return true;
                }
                // No path after ID found, replace complete data in collection (Currently no remove possible at this level, comming soon)
                if (dbNode != null)
                {
                    return item.Update(dbNode, true);
                }
                // Currently only incomplete nodes part should have a quite "long" path
                if (!IsRemovePossible(path, parentXPath))
                {
                    // Rebuilds the element's own XPath, for example "/p/child[@id='3']", so
                    // ProcessChildElement can cut off the part of the path that lies inside the
                    // element.
                    return ProcessChildElement(path, string.Format("{0}/{1}[@{2}='{3}']", parentXPath, SCUtils.NodeNamesByTypes[parentCollection.CollectionElement.NodeType], attrIDname, attrID), value, item);
                }
                else
                {
                    parentCollection.Remove(item.ID);
                    addedOrRemoved = true;
                    return true;
                }
            }
            return true;
        }

        private bool IsRemovePossible(string path, string parentXPath)
        {
            return (path.Length <= (parentXPath.Length + 1) || (path.IndexOf('/', parentXPath.Length + 1) == -1));
        }

        private bool TryUpdateNode(ISCXmlElement item, string path, object value)
        {
            // Exceptions from the element's own TryUpdate are logged and treated as no update, so
            // one bad child path does not abort the whole change.
            bool updated = false;
            try
            {
                updated = item.TryUpdate(path, value);
            }
            catch (Exception e)
            {
                TraceUtil.TraceException(e);
            }
            return updated;
        }

        private bool ProcessChildElement(string path, string elementXPath, object value, ISCXmlElement item)
        {
            // Callers only get here when the path runs past the element, so a path no longer than
            // elementXPath plus its slash is treated as an invalid state.
            if (path.Length <= (elementXPath.Length + 1))
            {
                // Should not be possible 
                throw new InvalidOperationException();
            }
            bool addedOrRemoved = false;
            if (item is ISCCollection)
            {
                // For a nested collection, the segment right after the element is checked against
                // the collection's member name. Splitting on brackets, "=", "@" and quotes turns
                // "child[@id='5']" into seven parts ("child", "", "id", "", "5", "", "") and a
                // bare "child" into one; these are the only two shapes accepted.
                string nodeName = SCUtils.NodeNamesByTypes[(item as ISCCollection).CollectionElement.NodeType];
                int collIndex = elementXPath.Length + 1;
                if (path.Length > collIndex)
                {
                    int collIndexEnd = path.IndexOf('/', collIndex);
                    string collNodeName = (collIndexEnd != -1) ? path.Substring(collIndex, collIndexEnd - collIndex) : path.Substring(collIndex);
                    string[] splits = collNodeName.Split("[]=@\"\'".ToCharArray());
                    if (splits.Length == 7 || splits.Length == 1)
                    {
                        if (splits[0] == nodeName)
                        {
                            addedOrRemoved = UpdateCollection(path, value, item as ISCCollection, elementXPath);
                        }
                    }
                }
            }
            // The path relative to the element, such as "name" for "/p/d[@id='1']/name", is always
            // offered to the element as well, and a successful update counts as a change.
            if (TryUpdateNode(item, path.Substring(elementXPath.Length + 1), value))
            {
                addedOrRemoved = true;
            }
            return addedOrRemoved;
        }

        protected bool UpdateSingleSCElement<Tparent, T>(string path, object value, out bool addedOrRemoved)
        where Tparent : class, ISCXmlElement, new()
        where T : class, ISCXmlElement, new()
        {
            // Same flow as the nested variant, plus re-indexing when the ID itself changes and
            // detecting membership changes by counting members.
            T t = new T();
            Tparent tparent = new Tparent();
            addedOrRemoved = false;
            SCCollection<T> coll = m_collections[tparent.NodeType] as SCCollection<T>;
            string parentXPath = string.Empty;
            SCUtils.GetParentXPath(t.NodeType, ref parentXPath, false);
            if (path.StartsWith(parentXPath))
            {
                string attrID;
                string attrIDname = string.Empty;
                XmlElement dbNode = null;
                if (!GetDbNodeData(path, value, tparent.NodeType, t.NodeType, out attrID, out attrIDname, out dbNode))
                {
                    return false;
                }
                // Lookup by ID; null means the element is new.
                T item = coll[attrID];
                if (item == null)
                {
                    if (dbNode != null)
                    {
                        UpdateCollectionOfElement(path, attrIDname, coll, dbNode);
                    }
                    addedOrRemoved = true;
                    return true;
                }
                // No path after ID found, replace complete data in collection (Currently no remove possible at this level, comming soon)
                if (dbNode != null)
                {
                    // If the incoming node carries a different ID, the element is removed, given
                    // the new ID and added back, so the collection's lookup by ID stays correct;
                    // this counts as added or removed.
                    if (!string.IsNullOrEmpty(attrIDname) && dbNode.HasAttribute(attrIDname))
                    {
                        string newID = dbNode.GetAttribute(attrIDname);
                        if (newID != item.ID)
                        {
                            // reindex the element
                            coll.Remove(item);
                            item.DbXML.SetAttribute(attrIDname, newID);
                            coll.Add(item);
                            addedOrRemoved = true;
                            return true;
                        }
                    }
                    // For nested collections, the member count before the update leaves out
                    // incomplete members, while the count after it includes all of them. Example:
                    // 3 members, 1 of them incomplete, give 2 before; 3 after the update reports
                    // added or removed.
                    int collCount = 0;
                    int newCollCount = 0;
                    var xin = item as ISCCollection;
                    if (xin != null)
                    {
                        collCount = xin.Count - xin.IncompleteCount;
                    }
                    bool updateRes = item.Update(dbNode, true);
                    if (xin != null)
                    {
                        newCollCount = xin.Count;
                    }
                    addedOrRemoved = (collCount != newCollCount);

                    // A content change still counts as a membership change when the path contains
                    // any entry from the element's BelongsTo list.
                    if (!addedOrRemoved)
                    {
                        foreach (string belongsTo in item.BelongsTo)
                        {
                            if (path.Contains(belongsTo))
                            {
                                addedOrRemoved = true;
                                break;
                            }
                        }
                    }
                    return updateRes;
                }
                // Currently only incomplete nodes part should have a quite "long" path
                if (!IsRemovePossible(path, parentXPath))
                {
                    // A deeper path with a null value goes to ProcessChildElement; only a reported
                    // change returns true, otherwise the method falls through to false.
                    addedOrRemoved = ProcessChildElement(path, string.Format("{0}/{1}[@{2}='{3}']", parentXPath, SCUtils.NodeNamesByTypes[t.NodeType], attrIDname, attrID), value, item);
                    // Item has been changed, trigger changes
                    if (addedOrRemoved)
                    {
                        return true;
                    }
                }
                else
                {
                    // A null value at the element itself removes the element.
                    coll.Remove(item);
                    addedOrRemoved = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empty in the base class; DBOpenReload calls it, and so does OnDBChanged for paths ending
        /// in "/minfwversion".
        /// </summary>
        public virtual void CheckDatabase(IEnumerable<IDevice> devices = null)
        {
        }

        // First level function to call on different thread, we fetch config in constructor
        protected void CheckDeviceGroups()
        {
            // Skipped for CBS databases, for configs without device-group support, and for
            // databases whose group collection already has elements.
            if (Type == SCDBType.CBS)
            {
                return;
            }
            if (!SupportDeviceGroups)
            {
                return;
            }
            if (SCDeviceGroupCollection != null && SCDeviceGroupCollection.Elements != null && SCDeviceGroupCollection.Elements.Count() > 0)
            {
                // group collection present, no need for convert
                return;
            }
            // Check if any device has group set to value not existing in DeviceGroupList
            bool needConvert = false;
            // Conversion is needed only when some device names a group that the group collection
            // cannot resolve.
            foreach (var device in SCDeviceCollection.Elements)
            {
                if (!string.IsNullOrEmpty(device.Group))
                {
                    if (SCDeviceGroupCollection.GetGroup(device.Group) == null)
                    {
                        needConvert = true;
                        break;
                    }
                }
            }
            if (!needConvert)
            {
                // No groups -> no conversion needed
                return;
            }
            // Blocks this thread on a topmost dialog. Cancel closes the main window through
            // DeviceManager.SynchronizingObject.BeginInvoke, which queues the close on that
            // object's thread instead of closing from here.
            DialogResult result = TopMostMessageBox.Show(tr("Database have old format. Do you want to convert it to the new format?\n\nWarning: Old Configuration Manager versions does not work properly with the new version.\n\nClick 'OK' to convert the database.\nClick 'Cancel' to close application.")
                , tr("Old database format"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (result == DialogResult.Cancel)
            {
                // Close
                EventHandler window = (_, __) =>
                {
                    GlobalState.Instance.MainWindow.Close();
                };
                DeviceManager.SynchronizingObject.BeginInvoke(window);

                return;
            }
            // The converter receives this config and converts the database. The application then
            // starts its own executable again with "--wait 3" and closes the main window the same
            // way. If the process cannot be started, the error is shown and the window stays open.
            m_deviceGroupConverter = new SCDeviceGroupConverter(this);
            m_deviceGroupConverter.ConvertDbToDeviceGroups();
            result = TopMostMessageBox.Show(tr("Database conversion finished. Application will now be restarted"), tr("Converting database"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            try
            {
                Process.Start(Application.ExecutablePath, string.Format("--wait {0}", 3));
                // Close
                EventHandler window = (_, __) =>
                {
                    GlobalState.Instance.MainWindow.Close();
                };
                DeviceManager.SynchronizingObject.BeginInvoke(window);
            }
            catch (Exception e)
            {
                TopMostMessageBox.Show(tr("Error restarting application: ") + e.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void CheckOpenChildServer()
        {
            // Without a device collection there is nothing to scan. The busy flag stays raised
            // until the scan and the connects have finished.
            if (!m_collections.ContainsKey(SCNodeType.devices) || m_collections[SCNodeType.devices] == null)
            {
                return;
            }
            m_connectingToChildServer = true;

            // Servers to connect are gathered under the fetch lock and connected only after it is
            // released.
            List<SystemConfigServer> connectServers = new List<SystemConfigServer>();
            lock (m_scFetchLock)
            {
                foreach (SCDevice device in (m_collections[SCNodeType.devices] as SCDeviceCollection).Devices)
                {
                    // Only devices of the storage manager family can be child servers; a device
                    // whose URL ID equals this config's ID is logged and skipped, so a config
                    // never becomes its own child.
                    if (RcppDevice.IsStorageManagerFamilyT(DeviceTypes.GetType(device.Type)))
                    {
                        if (device.URL.ID == ID)
                        {
                            CmLog.Log(LoggingType.Error, "SystemConfig.CheckOpenChildServer: '" + ID + "', Runtime ID: " + (RuntimeID).ToString() + " Child server found with same ID as master!");
                            continue;
                        }
                        IUrl url = device.URL;
                        // Reuses the device manager's device for this URL ID or creates one, then
                        // copies the username and password from the database entry and notes
                        // whether either differed.
                        var d = DeviceManager.GetDeviceByUrlID(url.ID);
                        if (d == null)
                        {
                            d = Resources.Devices.Device.Create(device, null);
                        }
                        bool parametersChanged = false;
                        if (d.URL.Username != url.Username)
                        {
                            parametersChanged = true;
                            d.URL.Username = url.Username;
                        }
                        if (!SecureStringTools.IsEqual(d.URL.SecurePassword, url.SecurePassword))
                        {
                            parametersChanged = true;
                            d.URL.SecurePassword = url.SecurePassword;
                        }

                        SystemConfigServer childServer = null;
                        bool add = false;
                        // A known child is looked up in SystemConfigCollection; if it is no longer
                        // there, childServer stays null and the branch below creates it again.
                        if (m_childServers.Contains(d.URL.ID))
                        {
                            childServer = (SystemConfigServer)SystemConfigCollection.Get(d.URL.ID);
                            add = true;
                        }
                        // An existing child is left alone while it is open or not disconnected,
                        // while it is unreachable with ZombieTTL past MaxTTL, or while it is
                        // online with unchanged credentials; otherwise it is queued for
                        // reconnecting.
                        if (childServer != null)
                        {
                            // Only if not connecting
                            if (childServer.IsDBOpen ||
                                childServer.ConnectionStatus != SCDBConnectionStatus.Disconnected ||
                                (childServer.Device.Status == DeviceStatus.Unreachable && childServer.Device.ZombieTTL > childServer.Device.MaxTTL) ||
                                (childServer.Device.Status == DeviceStatus.Online && !parametersChanged))
                            {
                                continue;
                            }
                            add = true;
                        }
                        else if (d.RcppDeviceClass != null)
                        {
                            // A new child is created only when d.RcppDeviceClass is set; it is
                            // registered in SystemConfigCollection and its ID is added to
                            // m_childServers once.
                            childServer = new SystemConfigServer(d, false);
                            SystemConfigCollection.Add(childServer);
                            lock (m_childServers)
                            {
                                if (!m_childServers.Contains(childServer.ID))
                                {
                                    m_childServers.Add(childServer.ID);
                                }
                            }
                            add = true;
                        }
                        if (add && childServer != null)
                        {
                            connectServers.Add(childServer);
                        }
                    }
                }
            }

            // Disconnect children not present in DB anymore
            var disconnectFrom = new List<string>();
            // Children whose ID no longer resolves through SystemConfigCollection.GetSCDevice are
            // gathered under the lock, then disconnected silently and removed outside it.
            lock (m_childServers)
            {
                foreach (var childSrvID in m_childServers)
                {
                    if (SystemConfigCollection.GetSCDevice(childSrvID) == null)
                    {
                        disconnectFrom.Add(childSrvID);
                    }
                }
            }
            foreach (var srvID in disconnectFrom)
            {
                var server = SystemConfigCollection.Get(srvID);
                if (server != null)
                {
                    server.Disconnect(true);
                }
                SystemConfigCollection.Remove(srvID, true);
                lock (m_childServers)
                {
                    m_childServers.Remove(srvID);
                }
            }

            // Connect (if DB loaded from server, connect to child server of parent server)
            foreach(var server in connectServers)
            {
                // Connect is called after the fetch lock has been released.
                server.Connect();
            }
            m_connectingToChildServer = false;
        }

        public void DisconnectChildServer()
        {
            // Iterates the ChildServers copy, disconnecting and unregistering each child, and
            // leaves m_childServers unchanged.
            foreach (string srvID in ChildServers)
            {
                ISystemConfig child = SystemConfigCollection.Get(srvID);
                if (child != null)
                {
                    child.Disconnect();
                    SystemConfigCollection.Remove(child, true);
                }
            }
        }

        public bool ContainsChildSystemConfig(string srvID)
        {
            // Checks direct children first, then asks each registered child in turn, so the ID of
            // a grandchild is found too.
            if (m_childServers.Count == 0)
            {
                return false;
            }
            if (m_childServers.Contains(srvID))
            {
                return true;
            }
            lock (m_childServers)
            {
                foreach (var csrvID in m_childServers)
                {
                    ISystemConfig s = SystemConfigCollection.Get(csrvID);
                    if (s != null)
                    {
                        if (s.ContainsChildSystemConfig(srvID))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        // Load database and reset devicemanager (use Timer to prevent burst)
        protected virtual void DBOpenReload(bool fetchConfig = true, bool isOpen = true)
        {
            // The order matters. Collections are fetched before devices are handed to the device
            // manager, the checks run on the fresh data, and the opened event comes last. The
            // timer handler calls this with both flags false, which refreshes devices without
            // fetching again or announcing an open.
            if (fetchConfig)
            {
                FetchConfig();
            }
            AddDevicesToDeviceManager();
            CheckDatabase();
            CheckDeviceGroups();
            if(isOpen)
            {
                SendConnectionStateChangedEvent(Config.DbStatus.Opened);
            }
        }

        protected void AddDevicesToDeviceManager()
        {
            if (!m_collections.ContainsKey(SCNodeType.devices) || m_collections[SCNodeType.devices] == null)
            {
                return;
            }
            // Both flags make the device manager collect device-added events. After the single
            // bulk add they are reset and the collected events are sent.
            SCUtil.DbParsing = true;
            List<SCDevice> devices = null;
            DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = true;
            lock (m_scFetchLock)
            {
                // Copies the device list under the fetch lock, so a concurrent Fetch cannot
                // replace the collection while it is being walked.
                devices = new List<SCDevice>((m_collections[SCNodeType.devices] as SCDeviceCollection).Devices);
            }
            var addDevices = new List<IDevice>();
            foreach (var device in devices)
            {
                try
                {
                    IDevice d = null;
                    // Don't look up by mac address when not present
                    // Already visible devices wouldn't be updated
                    if (string.IsNullOrEmpty(device.MAC))
                    {
                        d = DeviceManager.GetDeviceByUrlID(device.URL.ID);
                    }
                    else
                    {
                        d = DeviceManager.GetDeviceByUrlIDAndMacAddress(device.URL.ID, device.MAC);
                    }
                    if (d != null)
                    {
                        // has aleady been added by DeviceManager (happen if IgnoreSameIdCheck used in change list)
                        continue;
                    }
                    d = Resources.Devices.Device.Create(device, device.Name);
                    d.MacAddress = device.MAC;
                    d.Name = device.Name;
                    // Only the exact combined type AxCamera plus rcppDevice takes a cluster ID; a
                    // ClusterId that does not parse as uint leaves it unset.
                    if (d.Type == (DeviceType.AxCamera | DeviceType.rcppDevice))
                    {
                        uint clusterID;
                        if (uint.TryParse(device.ClusterId, out clusterID))
                        {
                            d.RcppDeviceClass.ClusterID = clusterID;
                        }
                    }
                    addDevices.Add(d);
                }
                catch (Exception e)
                {
                    // A failing device is logged and skipped, and the remaining devices are still
                    // added.
                    CmLog.Log(LoggingCategory.Error | LoggingCategory.Database, "AddDevicesToDeviceManager " + e.Message);
                }
            }
            DeviceManager.Add(addDevices);
            SCUtil.DbParsing = false;
            DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
            DeviceManager.SendEventsDeviceAdded();
        }

        // Get enum string(rw, r- or --) depending on backupserver state
        // Warning synce read/write is checke in first condition any access for connected
        // databases allways get readonly access permissions
        public string GetPermissionString()
        {
            if (ReadOnly)
            {
                return "r-";
            }
            else
            {
                // Example: connected, open and not shutting down with Permissions ReadOnly gives
                // "r-", and NoAccess gives "--"; a value outside the three cases falls through to
                // "--".
                switch (Permissions)
                {
                    case SCDBPermissions.ReadOnly:
                        return "r-";
                    case SCDBPermissions.ReadWrite:
                        return "rw";
                    case SCDBPermissions.NoAccess:
                        return "--";
                }
            }
            // Should not be possible
            return "--";
        }

        protected void OverwriteUrls()
        {
            // Runs after a save. For each device, the first "url" child of its XML is handed to
            // SecureStringTools.Overwrite when the device has a non-empty password. A URL that is
            // already overwritten stops the search for that device.
            foreach (SCDevice device in SCDeviceCollection.Elements)
            {
                foreach (var child in device.DbXML.ChildNodes)
                {
                    var c = child as System.Xml.XmlNode;
                    if (c.LocalName == "url")
                    {
                        if (SecureStringTools.IsOverwriten(c.InnerText))
                        {
                            break;
                        }
                        if (device.URL.SecurePassword.Length > 0)
                        {
                            SecureStringTools.Overwrite(c.InnerText);
                        }
                        break;
                    }
                }
            }
        }

        protected bool UrlsToPlainText()
        {
            // Do a node count check to be sure all devices are accounted for
            var deviceNodeList = GetValueAsNode(SCUtils.XPath(SCNodeType.devices));
            // Counts the children named like a device under the database's devices node. If the
            // count differs from the in-memory collection, the method returns false and the write
            // is skipped. With no devices node the count is 0, so only an empty collection passes.
            int dbDeviceCount = 0;
            if (deviceNodeList != null)
            {
                foreach (var child in deviceNodeList.ChildNodes)
                {
                    var c = child as System.Xml.XmlNode;
                    if (c.Name == SCUtils.NodeNamesByTypes[SCNodeType.device])
                    {
                        dbDeviceCount++;
                    }
                }
            }
            if (SCDeviceCollection.Elements.Count() != dbDeviceCount)
            {
                CmLog.Log(LoggingCategory.Database, "Invalid device count " + SCDeviceCollection.Elements.Count().ToString() + "/" + dbDeviceCount.ToString() + ", write skipped.");
                return false;
            }
            foreach (SCDevice device in SCDeviceCollection.Elements)
            {
                XmlNode urlNode = null;
                foreach (var child in device.DbXML.ChildNodes)
                {
                    var c = child as System.Xml.XmlNode;
                    if (c.LocalName == "url")
                    {
                        urlNode = c;
                        break;
                    }
                }
                if (urlNode != null)
                {
                    // If the in-memory URL is itself overwritten, there is no plain text to
                    // restore. A node that is overwritten as well gets a fixed placeholder URL and
                    // the device is updated from its XML; otherwise the node keeps its text.
                    if (SecureStringTools.IsOverwriten(device.URL.URL))
                    {
                        if (SecureStringTools.IsOverwriten(urlNode.InnerXml))
                        {
                            // This case should not happen anymore, but keep untill proved
                            urlNode.InnerXml = "https://1.1.1.1";
                            device.Update(device.DbXML, true);
                            CmLog.Log(LoggingCategory.Database, "Invalid URL found in database for device " + device.ID + ", setting to 0.0.0.0.");
                        }
                        else
                        {
                            CmLog.Log(LoggingCategory.Database, "Update of URL for device " + device.ID + " skipped.");
                        }
                    }
                    else
                    {
                        // Writes the plain URL into the node through SecureURL.UseUnsafe, which
                        // passes the URL string to the lambda.
                        device.URL.SecureURL.UseUnsafe((urlString) => urlNode.InnerXml = urlString);
                    }
                }
                else
                {
                    CmLog.Log(LoggingCategory.Database, "URL node not found for element " + device.ID + ", node skipped.");
                }
            }
            // Last pass: any device URL node still in overwritten form makes the method return
            // false, so the write does not go ahead.
            if (deviceNodeList != null)
            {
                foreach (var child in deviceNodeList.ChildNodes)
                {
                    var c = child as System.Xml.XmlNode;
                    if (c.Name == SCUtils.NodeNamesByTypes[SCNodeType.device])
                    {
                        foreach (var child1 in c.ChildNodes)
                        {
                            var c1 = child1 as System.Xml.XmlNode;
                            if (c1.Name == "url")
                            {
                                if (SecureStringTools.IsOverwriten(c1.InnerText))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        protected bool OnDbSave(SystemDataXML.WriteConfigAction action, ISystemDataPriv target)
        {
            // Before a write, URLs are turned into plain text, and the result decides whether the
            // write goes on; after the write, they are overwritten again. Every other action
            // returns true.
            if (action == SystemDataXML.WriteConfigAction.Before)
            {
                return UrlsToPlainText();
            }
            if (action == SystemDataXML.WriteConfigAction.After)
            {
                OverwriteUrls();
            }

            return true;
        }
        #endregion
        #region Event handling
        // DTS012441 CBS: In large setups (retail) database is changed many times, 
        // last database need to be aquired in order to keep dababase in sinc.
        // If timer not elapsed, it is triggerd again. For single update or updates with delay between
        // Event is triggerd shortly after last change event.
        private void OnDBChangedTimerEvent(Object source, ElapsedEventArgs e)
        {
            var timer = source as System.Timers.Timer;
            if (timer == null)
            {
                return;
            }
            // Disabled while the handler runs, so ticks never overlap; finally re-enables it, also
            // after the early returns.
            timer.Enabled = false;
            try
            {
                Dictionary<SCNodeType, bool> collectionsChanged = null;
                lock (m_dbChanged)
                {
                    // Suspend keep event for later requery
                    if (m_dbChanged.Suspend || !m_dbChanged.Value)
                        return;
                    // Changed during requery
                    if (m_dbChanged.Count > 0)
                    {
                        // A whole tick with no new change is needed. Example: one change at t=0
                        // sets Count to 1; the tick near 100 ms resets it to 0, and the tick near
                        // 200 ms finds 0 and sends the event.
                        m_dbChanged.Count = 0;
                        return;
                    }
                    // No changes since last requery
                    m_dbChanged.Value = false;
                    // A copy is taken before clearing, so the event carries this round's map while
                    // new changes start a fresh one.
                    collectionsChanged = new Dictionary<SCNodeType, bool>(m_dbChanged.ChangedCollections);
                    m_dbChanged.ChangedCollections.Clear();
                    // SC modified flag was changed
                    if (m_dbChanged.SCCheck)
                    {
                        // SCCheck skips one reload. Otherwise devices are handed to the device
                        // manager again, without fetching and without an opened event, while the
                        // flag lock is still held.
                        m_dbChanged.SCCheck = false;
                    }
                    else
                    {
                        DBOpenReload(false, false);
                    }
                }
                // Sent after the flag lock has been released.
                SendDBCollectiveChangedEvent(collectionsChanged);
            }
            finally
            {
                timer.Enabled = true;
            }
        }

        protected virtual void OnDBOpened()
        {
            // Marks the database open and connected before the reload, so listeners of the
            // reload's events see an open, connected config.
            m_dbIsOpen = true;
            m_connectionStatus = SCDBConnectionStatus.Connected;
            CmLog.Log(LoggingCategory.Database, "SystemConfig.OnDBOpened: '" + ID + "', Runtime ID: " + (RuntimeID).ToString());
            DBOpenReload();
        }

        protected void OnDBClosed(Config.DbStatus type = Config.DbStatus.Closed, string message = null)
        {
            // A second close while already disconnected does nothing, so the state event is sent
            // once per connection.
            if (m_connectionStatus == SCDBConnectionStatus.Disconnected)
            {
                return;
            }
            m_dbIsOpen = false;
            m_isDBInitialized = false;
            m_connectionStatus = SCDBConnectionStatus.Disconnected;
            // Unless shutting down, the collections are rebuilt from whatever GetValueAsNode now
            // returns; the base version returns null, which gives empty collections.
            if (!m_shutdown)
            {
                FetchConfig();
            }
            if (CmLog.Active.HasFlag(LoggingCategory.Database))
            {
                String sMessage = "SystemConfig.OnDBClosed: '" + ID + " ', Runtime ID: " + (RuntimeID).ToString();
                if (type != Config.DbStatus.Closed)
                {
                    sMessage += ", Error type: " + type.ToString() + ", msg: " + message;
                }
                CmLog.Log(LoggingCategory.Database, sMessage);
            }
            SendConnectionStateChangedEvent(type, message);
        }

        protected void OnDBChanged(string xpath, object value)
        {
            // The timer is held off while the change is applied and re-enabled at the end, which
            // also restarts its 100 ms interval.
            m_dbChangedTimer.Enabled = false;
            if (m_dbIsOpen)
            {
                if (CmLog.Active.HasFlag(LoggingCategory.Database))
                {
                    String sLog = "SystemConfig.OnDBChanged: '" + ID + "', Path received '" + xpath + "', value '" + ((value != null) ? value.ToString() : string.Empty) + "'";
                    CmLog.Log(LoggingCategory.Database, sLog);
                }
                Dictionary<SCNodeType, bool> collectionsChanged = null;
                bool changed = false;
                if (DatabaseChanged(xpath, value, out collectionsChanged))
                {
                    changed = true;
                    lock (m_dbChanged)
                    {
                        m_dbChanged.Value = true;
                        // Merging keeps true over false: if devices were first marked content-only
                        // and later added or removed, the entry becomes true, and a later false
                        // never clears it.
                        foreach (var kvp in collectionsChanged)
                        {
                            if (!m_dbChanged.ChangedCollections.ContainsKey(kvp.Key))
                            {
                                m_dbChanged.ChangedCollections.Add(kvp.Key, kvp.Value);
                            }
                            else if (kvp.Value)
                            {
                                m_dbChanged.ChangedCollections[kvp.Key] = kvp.Value;
                            }
                        }
                        // Count tells the timer that a change arrived since its last tick.
                        m_dbChanged.Count++;
                    }
                }
                if (CmLog.Active.HasFlag(LoggingCategory.Database))
                {
                    String sLog = "SystemConfig.OnDBChanged: '" + ID +
                    ((changed) ? "', Path accepted '" : "', Path rejected '");
                    CmLog.Log(LoggingCategory.Database, sLog + xpath + "'");
                }
                if (xpath.EndsWith("/minfwversion"))
                {
                    CheckDatabase();
                }
            }
            m_dbChangedTimer.Enabled = true;
            // The per-path event goes out on every call, also when the path was rejected or the
            // database is not open.
            SendDBChangedEvent(xpath);
        }

        protected void SendConnectionStateChangedEvent(Config.DbStatus status = Config.DbStatus.Closed, string message = "")
        {
            if (CmLog.Active.HasFlag(LoggingCategory.Database))
                CmLog.Log(LoggingCategory.Database, "SystemConfig.SendConnectionStateChangedEvent: '" + ID + "', Runtime ID: " + (RuntimeID).ToString() + ", status: " + status.ToString());

            // An Opened status always marks the database initialized and is always sent; any other
            // status is suppressed while a silent disconnect is in effect.
            if (status == Config.DbStatus.Opened)
            {
                m_isDBInitialized = true;
            }
            else if (m_silentDisconnect)
            {
                // Send nothing and react too nothing if silent disconnect, m_silentDisconnect should long be reseted by other disconnect events anyhow
                return;
            }
            if (connectionStateChanged != null)
            {
                connectionStateChanged(ID, new SCConnectEventArgs(status, message, this, IsRootConfig));
            }
        }

        protected void SendDBChangedEvent(string xpath)
        {
            if (scDBChanged != null)
            {
                scDBChanged(ID, new SCDBChangedEventArgs(SCDBChangedEventArgs.ActionEn.Changed, xpath));
            }
        }

        public void SendDBChangedByExternalEvent()
        {
            if (scDBChanged != null)
            {
                scDBChanged(ID, new SCDBChangedEventArgs(SCDBChangedEventArgs.ActionEn.ChangedByExternal));
            }
        }

        protected void SendDBChangeReplyEvent(string xpath, bool success)
        {
            if (scDBChanged != null)
            {
                scDBChanged(ID, new SCDBChangedEventArgs(SCDBChangedEventArgs.ActionEn.ChangeReply, xpath, success, null));
            }
        }

        protected void SendDBChangeReplyOEvent(string xpath, bool success, object oTag)
        {
            if (scDBChanged != null)
            {
                scDBChanged(ID, new SCDBChangedEventArgs(SCDBChangedEventArgs.ActionEn.ChangeReplyO, xpath, success, oTag));
            }
        }

        protected void SendDBCollectiveChangedEvent(Dictionary<SCNodeType, bool> collections)
        {
            if (CmLog.Active.HasFlag(LoggingCategory.Database))
                CmLog.Log(LoggingCategory.Database, "SystemConfig.SendDBCollectiveChangedEvent: '" + ID + "', Runtime ID: " + (RuntimeID).ToString());

            if (scDBChanged != null)
            {
                scDBChanged(ID, new SCDBChangedEventArgs(SCDBChangedEventArgs.ActionEn.CollectiveChanged, collections));
            }
        }

        protected void SendLicenseInfoReadEvent()
        {
            if (licenseInfoRead != null)
            {
                licenseInfoRead(ID);
            }
        }
        #endregion

        #region Mandatory methods
        /// <summary>
        /// Replays what a fresh open produces: the opened state, a change at the devices path, and
        /// a collective change with every collection flagged true.
        /// </summary>
        protected void HandleAlreadyConnected()
        {
            SendConnectionStateChangedEvent(Config.DbStatus.Opened, "");
            SendDBChangedEvent(XPathDevices);
            SendDBCollectiveChangedEvent(AllCollections);
        }

        //
        // Summary:
        //     Connect to config database
        public virtual void Connect()
        {
        }

        //
        // Summary:
        //     Connect to config database and wait for the connection result
        public async Task<Config.DbStatus> ConnectAsync()
        {
            // Returns Opened at once when already connected. Otherwise the helper subscribes
            // before Connect runs, so no early event is missed. The wait ends on failure, after
            // the changes have settled, or after 10000 ms.
            if (m_connectionStatus == SCDBConnectionStatus.Connected)
            {
                return Config.DbStatus.Opened;
            }
            using (AsyncConnection connection = new AsyncConnection(this))
            {
                try
                {
                    Connect();
                    // WaitAsync returns false on timeout, and the result is then whatever Status
                    // was last set: Closed at first, or Opened if the database opened but no quiet
                    // period ended. If no change at all follows the open, the call returns Opened
                    // after the timeout.
                    await connection.Semaphore.WaitAsync(10000);
                }
                catch
                {
                    // Exceptions from Connect or from the wait become UnknownError; leaving the
                    // using block then unsubscribes the helper.
                    connection.Status = Config.DbStatus.UnknownError;
                }
                return connection.Status;
            }
        }

        //
        // Summary:
        //     Disconnect from config database
        public override void Disconnect()
        {
            // The base disconnect runs first. During shutdown the child list is only cleared;
            // otherwise each child is disconnected with this config's silent flag and
            // unregistered, all under the list lock.
            base.Disconnect();
            if (m_shutdown)
            {
                m_childServers.Clear();
                return;
            }
            lock (m_childServers)
            {
                foreach (string srvID in m_childServers)
                {
                    ISystemConfig child = SystemConfigCollection.Get(srvID);
                    if (child != null)
                    {
                        child.Disconnect(m_silentDisconnect);
                        SystemConfigCollection.Remove(child, true);
                    }
                }
                m_childServers.Clear();
            }
        }

        //
        // Summary:
        //     Disconnect from system config silent
        //

        public virtual void Disconnect(bool silent)
        {
            m_silentDisconnect = silent; // Set here to 'oportunity' to capture and silently skip some events between disconnected and dbclosed event
        }

        public virtual void Dispose()
        {
            // Repeated calls return at once. Collections are detached from OnSynchronized before
            // they are disposed, so late callbacks do not reach this config; then the timer is
            // stopped and its handler removed.
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
            lock (m_scFetchLock)
            {
                foreach (ISCXmlElement collection in m_collections.Values)
                {
                    collection.synchronized -= OnSynchronized;
                    collection.Dispose();
                }
                m_collections.Clear();
            }
            if (m_dbChangedTimer != null)
            {
                m_dbChangedTimer.Stop();
                // A new delegate built from the same method and target compares equal, so this
                // removes the handler that the constructor added.
                m_dbChangedTimer.Elapsed -= new ElapsedEventHandler(OnDBChangedTimerEvent);
            }
            m_ignorePathChanges.Clear();
            m_ignoreEndPathChanges.Clear();
        }

        //
        // Summary:
        //     Flush device to local storage
        public virtual void Flush(bool force = false)
        {
        }

        //
        // Summary:
        //     Fetch system configuration from databse
        public virtual void FetchConfig(bool checkChildServer = false)
        {
            // Fetch order: device groups if supported, then devices, then the optional child
            // server check, which needs the fresh device list, then storage and pools. CBS
            // databases never check for child servers. The whole sequence holds the fetch lock,
            // which CheckOpenChildServer takes again on the same thread.
            lock (m_scFetchLock)
            {
                if (SupportDeviceGroups) Fetch<SCDeviceGroupCollection>();
                Fetch<SCDeviceCollection>();
                if (Type != SCDBType.CBS)
                {
                    if (checkChildServer)
                    {
                        CheckOpenChildServer();
                    }
                }
                Fetch<SCStorageCollection>();
                Fetch<SCPoolsCollection>();
            }
        }

        //
        // Summary:
        //     Get remote version of ID or path string from remote database
        //
        // Parameters:
        //   devices:
        //     Devices to check against SC
        public virtual string GetRemoteID(IEnumerable<IDevice> devices)
        {
            return null;
        }




        //
        // Summary:
        //     Get value from remote database
        //
        // Parameters:
        //   path:
        //     Path to value
        //
        //   defVal:
        //     Default value used if path can not be found
        public virtual string GetValue(string path, string defVal)
        {
            return "";
        }

        protected virtual XmlElement GetValueAsNode(string path)
        {
            return null;
        }

        //
        // Summary:
        //     Get value from remote database
        //
        // Parameters:
        //   path:
        //     Path to value
        //
        //   ok:
        //     Result of get operation TRUE on success
        public virtual string GetValue(string path, ref bool ok)
        {
            ok = false;
            return "";
        }

        public bool SetEscapedValue(string path, string val)
        {
            // Escapes XML special characters before writing, for example "a<b" becomes "a&lt;b".
            return SetValue(path, System.Security.SecurityElement.Escape(val));

        }

        //
        // Summary:
        //     Set value to remote database
        //
        // Parameters:
        //   path:
        //     Path to value
        //
        //   val:
        //     Value (object as string)
        public virtual bool SetValue(string path, string val)
        {
            return false;
        }

        //
        // Summary:
        //     Set value to remote database
        //
        // Parameters:
        //   path:
        //     Path to valu
        //
        //   val:
        //     Value (object as string)
        //
        //   o:
        //     Object passed with async function call
        public virtual bool SetValue(string path, string val, object oTag)
        {
            return false;
        }

        //
        // Summary:
        //     Remove value from remote database
        //
        // Parameters:
        //   path:
        //     Path to value
        public virtual bool RemoveValue(string path)
        {
            return false;
        }

        //
        // Summary:
        //     Remove value from remote database
        //
        // Parameters:
        //   path:
        //     Path to valu
        //
        //   o:
        //     Object passed with async function call
        public virtual bool RemoveValue(string path, object oTag)
        {
            return false;
        }

        // Summary:
        //     Serialize system configuration to string
        public new virtual string ToString()
        {
            return "";
        }

        public void SuspendDbChangedEvent(bool suspend)
        {
            // Set without taking the flag lock; while it is true, the timer handler leaves pending
            // changes in place for a later tick.
            m_dbChanged.Suspend = suspend;
        }

        public virtual ISystemData GetConfigFileRef()
        {
            return null;
        }


        //
        // Summary:
        //     Read license information from fetched device configuration
        public virtual void ReadLicenseInformation()
        {
        }

        //
        // Summary:
        //     Store used and available channel counter to vrm license information
        //
        // Parameters:
        //   licensedChannels:
        //     Summary number of licensed channels
        //
        //   usedChannels:
        //     Summary number of used Channels
        public virtual void SetVrmLicenseInformation(int licensedChannels, int usedChannels)
        {
        }
        #endregion

        public SCDevice GetDeviceByUrlID(string urlID)
        {
            // Null when no device collection exists, as after Dispose has cleared the collections.
            if (!m_collections.ContainsKey(SCNodeType.devices) || m_collections[SCNodeType.devices] == null)
            {
                return null;
            }
            return (m_collections[SCNodeType.devices] as SCDeviceCollection).GetDeviceByUrlID(urlID);
        }

        public SCDevice GetDeviceByMAC(string mac)
        {
            // Same guard as GetDeviceByUrlID; the MAC lookup itself is done by the device
            // collection.
            if (!m_collections.ContainsKey(SCNodeType.devices) || m_collections[SCNodeType.devices] == null)
            {
                return null;
            }
            return (m_collections[SCNodeType.devices] as SCDeviceCollection).GetDeviceByMAC(mac);
        }

        public virtual bool MakeBackup()
        {
            return true;
        }

        #region Private Methods
        private void GetChildsTypes(SCElements.ISCXmlElement target, ref List<SCNodeType> types)
        {
            // Collects the node type of an element and, for collections, of its member type,
            // recursively and without duplicates; member types are added before the collection's
            // own type.
            if (target is SCElements.ISCCollection)
            {
                GetChildsTypes((target as SCElements.ISCCollection).CollectionElement, ref types);
            }
            if (!types.Contains(target.NodeType))
            {
                types.Add(target.NodeType);
            }
        }

        // Synchronized callback from SCCollections or SCxxx elements (used to do server sync with local xml)
        private void OnSynchronized(SCElements.ISCXmlElement target)
        {
            string path;
            lock (m_dbChanged)
            {
                // Records a local sync as a pending change. The target's own collection, and every
                // collection whose type list contains the target's type, are flagged as added or
                // removed (true). Example: a member of a collection flags that collection, because
                // the member type is in the collection's type list.
                m_dbChangedTimer.Enabled = false;
                m_dbChanged.Value = true;
                // cllection mapping
                if ((target is SCElements.ISCCollection) && m_collections.ContainsKey(target.NodeType))
                {
                    if (!m_dbChanged.ChangedCollections.ContainsKey(target.NodeType))
                    {
                        m_dbChanged.ChangedCollections.Add(target.NodeType, true);
                    }
                }
                foreach (SCElements.ISCXmlElement coll in m_collections.Values)
                {
                    List<SCNodeType> types = new List<SCNodeType>();
                    GetChildsTypes(coll, ref types);

                    if (types.Contains(target.NodeType))
                    {
                        if (!m_dbChanged.ChangedCollections.ContainsKey(coll.NodeType))
                        {
                            m_dbChanged.ChangedCollections.Add(coll.NodeType, true);
                        }
                    }
                }
                m_dbChanged.Count++;
            }
            // The path is built after the lock is released, from the target's XML and its parent
            // element.
            path = SCUtils.XPath(target.NodeType, target.DbXML, target.DbXML.ParentNode as XmlElement);
            // Re-enabling restarts the 100 ms interval, as in OnDBChanged.
            m_dbChangedTimer.Enabled = true;
            SendDBChangedEvent(path);
        }

        private void Fetch<T>(string innerXML)
           where T : class, SCElements.ISCCollection, new()
        {
            // Builds a root element named after the collection, with the given inner XML; an empty
            // string gives an empty collection, which is what the constructor relies on.
            T t = new T();
            // Just root elemnt dummy
            XmlElement node = SCFactory.Instance.Doc.CreateElement("", SCUtils.NodeNamesByTypes[t.NodeType], "");
            node.InnerXml = innerXML;
            Fetch<T>(node);
        }

        private void Fetch<T>(XmlElement node)
            where T : class, SCElements.ISCCollection, new()
        {
            // A null node, such as the base GetValueAsNode returns, falls back to an empty
            // collection.
            if (node == null)
            {
                Fetch<T>("");
                return;
            }
            lock (m_scFetchLock)
            {
                T t = new T();
                // An existing collection is unhooked from OnSynchronized and disposed before the
                // new one takes its key, so only the current collection reports syncs.
                if (!m_collections.ContainsKey(t.NodeType))
                {
                    m_collections.Add(t.NodeType, null);
                }
                else
                {
                    m_collections[t.NodeType].synchronized -= OnSynchronized;
                    m_collections[t.NodeType].Dispose();
                }
                m_collections[t.NodeType] = t;
                // Create receives the node and this config; the handler is attached after Create,
                // so syncs raised during creation are not recorded.
                m_collections[t.NodeType].Create(node, this);
                m_collections[t.NodeType].synchronized += OnSynchronized;
            }
        }

        private void Fetch<T>()
           where T : class, SCElements.ISCCollection, new()
        {
            T t = new T();
            // Reads the collection's XPath through GetValueAsNode, which returns null in the base
            // class.
            Fetch<T>(GetValueAsNode(SCUtils.XPath(t.NodeType)));
        }
        #endregion

        #region Helper
        /// <summary>
        /// Empty class used only as a lock target.
        /// </summary>
        public class CLock { }

        public class CFlag
        {
            /// <summary>
            /// True while changes are waiting for the next collective event.
            /// </summary>
            public bool Value = false;
            /// <summary>
            /// Changes since the timer's last tick; a tick that finds it above zero resets it and
            /// waits for another tick.
            /// </summary>
            public int Count = 0;
            /// <summary>
            /// While true, the timer handler returns without touching pending changes.
            /// </summary>
            public bool Suspend = false;
        }

        protected class DBCollectiveChangedFlag : CFlag
        {
            /// <summary>
            /// When set, the next timer round clears it and skips the device reload.
            /// </summary>
            public bool SCCheck = false;
            /// <summary>
            /// Maps each collection type to its added-or-removed flag; OnDBChanged and
            /// OnSynchronized fill it, and the timer handler takes a copy and clears it.
            /// </summary>
            public Dictionary<SCNodeType, bool> ChangedCollections = new Dictionary<SCNodeType, bool>();
        }

        /// <summary>
        /// Helper for ConnectAsync: subscribes to both events in its constructor and releases a
        /// one-slot semaphore when the connection fails, or when the changes after the open have
        /// gone quiet.
        /// </summary>
        class AsyncConnection : IDisposable
        {
            private SystemConfig Config;
            private SemaphoreSlim m_semaphore;
            private CancellationTokenSource m_cts;
            private Stopwatch m_sw;

            public SemaphoreSlim Semaphore => m_semaphore;
            public Britetec.VidosLite.Config.DbStatus Status { get; internal set; }
            public AsyncConnection(SystemConfig config)
             {
                m_sw = new Stopwatch();
                m_sw.Start();
                CmLog.Log(LoggingCategory.Database, $"AsyncConnection {config.ID}");
                Config = config;
                // Starts with no free slot and a maximum of one, so WaitAsync blocks until the
                // first release; the CurrentCount checks keep a second release from exceeding the
                // maximum.
                m_semaphore = new SemaphoreSlim(0, 1);

                Status = Britetec.VidosLite.Config.DbStatus.Closed;
                config.connectionStateChanged += OnConnectionStateChanged;
                config.scDBChanged += OnDBChanged;
            }

            private void OnDBChanged(string srvID, SCDBChangedEventArgs e)
            {
                // At least get the final config when the database is connected.
                if (Status != Britetec.VidosLite.Config.DbStatus.Opened)
                {
                    return;
                }
                // Each change cancels the pending delay and starts a new one: 500 ms for the first
                // change, 250 ms for later ones. Example: changes at 0, 100 and 200 ms cancel the
                // first two delays, and the third finishes at 450 ms and releases the semaphore.
                bool isFirstChange = m_cts == null;
                m_cts?.Cancel();

                m_cts = new CancellationTokenSource();

                Task.Delay(isFirstChange ? 500 : 250, m_cts.Token).ContinueWith(t =>
                {
                    // Cancelled or faulted delays release nothing, so only the last delay of a
                    // burst gets through.
                    bool notCanceld = !t.IsCanceled && !t.IsFaulted;
                    CmLog.Log(LoggingCategory.Database, $"AsyncConnection DB changed last update {notCanceld}");
                    if (notCanceld)
                    {
                        m_sw.Stop();
                        CmLog.Log(LoggingCategory.Database, $"AsyncConnection DB changed last update time needed {m_sw.ElapsedMilliseconds}ms");
                        if (Semaphore.CurrentCount == 0)
                        {
                            Semaphore.Release();
                        }
                    }
                });
            }

            private void OnConnectionStateChanged(string srvID, SCConnectEventArgs e)
            {
                CmLog.Log(LoggingCategory.Database, $"Connect async {srvID} State changd: {e.Status.ToString()}");
                // Only the first state change is handled, because the handler unsubscribes itself.
                // Any status other than Opened stops listening for changes and releases the wait
                // at once.
                Config.connectionStateChanged -= OnConnectionStateChanged;

                Status = e.Status;
                if (Status != Britetec.VidosLite.Config.DbStatus.Opened)
                {
                    Config.scDBChanged -= OnDBChanged;
                    if (Semaphore.CurrentCount == 0)
                    {
                        Semaphore.Release();
                    }
                }
            }

            public void Dispose()
            {
                // Removes both handlers; removing a handler that is already gone leaves an event
                // unchanged.
                Config.connectionStateChanged -= OnConnectionStateChanged;
                Config.scDBChanged -= OnDBChanged;
            }
        }

        /// <summary>
        /// srvID is the sending config's ID, as passed by the Send methods.
        /// </summary>
        public delegate void ConnectionStateChangedEvent(string srvID, SCConnectEventArgs e);
        public delegate void DBChangeReplyEvent(string srvID, string xpath, bool success);
        public delegate void DBChangeReplyOEvent(string srvID, string xpath, bool success, object oTag);
        public delegate void DBChangedByExternalEvent(string srvID);
        public delegate void DBChangedEvent(string srvID, string xpath);
        public delegate void DBClosedEvent(string srvID);
        public delegate void DBCollectiveChangedEvent(string srvID, Dictionary<SCNodeType, bool> collectionsChanged);
        public delegate void DBConnectionLostEvent(string srvID, string message);
        public delegate void DBErrorOpenEvent(string srvID, Config.DbStatus type, string message);
        public delegate void DBOpenedEvent(string srvID);
        public delegate void LicenseInfoReadEvent(string srvID);
        public delegate void SCDBChangedEvent(string srvID, SCDBChangedEventArgs e);
        #endregion
    }
}
