/*
 * Keeps an in-memory XML document with a root element "system" that mirrors the server's
 * configuration database. Construction starts an asynchronous login. The login reply checks
 * certificate trust and the reply status, reads the backup flag and the permission level from
 * optional reply fields, subscribes to server events, and reports the outcome through the feedback
 * callback. SetElement and RemoveElement never touch the local document; they only send requests.
 * The local copy changes when a config-changed event reaches messageCallback, which applies it
 * through SetElementLocal or RemoveElementLocal and then raises DatabaseChanged. Every read and
 * local write goes through the ReaderWriterLockSlim supplied by the caller, while lock(this) keeps
 * subscription, blocking sends and disconnect from interleaving.
 */
using System;
using System.Linq;
using System.Xml;
using System.Threading;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Net.Security;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.SystemData
{
    // ******************************************************************************
    public class SystemDataServerClient : ISystemDataPriv {

        /// <summary>
        /// Looks the text up in Translator under the context "SystemDataServerClient"; it is used
        /// for user-facing messages such as the connection-lost text.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("SystemDataServerClient", text);
        }

        public delegate void ConnectionLostEvent(string message);

        public event ConnectionLostEvent ConnectionLost;
        public event DatabaseChangedEvent DatabaseChanged;
        public delegate void ChangeReplyEvent(string xpath, bool success);
        public event ChangeReplyEvent ChangeReply;
        public delegate void ChangeReplyOEvent(string xpath, bool success, object o);
        public event ChangeReplyOEvent ChangeReplyO;
        /// <summary>
        /// Both accessors are empty, so any handler added here is discarded and this event never
        /// fires.
        /// </summary>
        public event UnitNameChangedEvent UnitNameChanged { add { } remove { } }
        public event DBChangedByExternalEvent ExternalDatabaseChanged;

        /// <summary>
        /// Passed as the state object of an asynchronous set request, so that SetElementResponse
        /// can tell which path a reply belongs to and can hand back the caller's object.
        /// </summary>
        public class CTag
        {
            public string STag = "";
            public object OTag = null;

            public CTag()
            {
            }

            public CTag(string sTag)
            {
                STag = sTag;
            }

            public CTag(string sTag, object oTag)
            {
                STag = sTag;
                OTag = oTag;
            }
        }

        /// <summary>
        /// The local mirror of the database; every XPath in this class is evaluated relative to its
        /// DocumentElement.
        /// </summary>
        private XmlDocument xd=null;
        /// <summary>
        /// Owned by the caller and possibly shared with other objects; it guards every read and
        /// write of xd.
        /// </summary>
        private ReaderWriterLockSlim m_lock;
        private RcpClient m_client=null;
        /// <summary>
        /// Zero means no message callback is registered; Disconnect relies on this to unregister
        /// only once.
        /// </summary>
        private long m_messageCallbackId=0;
        /// <summary>
        /// Prevents a second subscribe or unsubscribe request from being sent to the server.
        /// </summary>
        private bool m_configEventSubscribed=false;      
        /// <summary>
        /// Set only from the login reply and reset by ConnectAsync; other code compares it with
        /// zero to decide whether to subscribe, unsubscribe or reconnect.
        /// </summary>
        private SCDBPermissions m_permissions = SCDBPermissions.NoAccess;        
        private bool m_isBackup = false;
        
        // ------------------------------------------------------------------
        public delegate void ServerConnectionFeedbackEvent(SystemDataServerClient serverClient, ServerConnectionFeedbackEnum status);
        
        public enum ServerConnectionFeedbackEnum
        {
            Unknown = 0,
            Failed,
            WrongPassword,
            Connected
        }
        
        /// <summary>
        /// Called once for every login reply, with Failed, WrongPassword or the result of reading
        /// the payload.
        /// </summary>
        private ServerConnectionFeedbackEvent m_connectionChangedHandler;

        private TrustLevel m_trustLevel;
        private ConnectionReqStatus m_connectionStatus;

        public bool IsBackup => m_isBackup;
        public SCDBPermissions XmlPermissions => m_permissions;
        public TrustLevel TrustLevel => m_trustLevel;
        public ConnectionReqStatus ConnectionReqStatus => m_connectionStatus;
       
        private Url m_url = new Url();

        // ******************************************************************************
        public SystemDataServerClient(Url url, ReaderWriterLockSlim syncObject, ServerConnectionFeedbackEvent cb)
        {
            // The caller passes the lock in, so several objects can serialize their access to this
            // document through the same lock.
            m_lock = syncObject;
            m_connectionChangedHandler = cb;
            m_url = url;

            // Starting with an empty root lets SelectNodes and createPath work before the server
            // sends any change event.
            xd = new XmlDocument();
            xd.AppendChild(xd.CreateElement("system"));

            // The login reply can arrive on another thread before the constructor's caller holds
            // the reference; the feedback callback receives the client as its first argument, so
            // the caller can still identify it.
            ConnectAsync();
        }

        /// <summary>
        /// Runs both for the first login and for the reconnect after RCP_CONNECTION_CLOSE, and each
        /// call creates a new RcpClient.
        /// </summary>
        private void ConnectAsync()
        {
            // This must run before permissions are reset, because UnsubscribeToConfigEvent sends
            // its request only while permissions are nonzero, and it must use the client that
            // existed before the replacement below.
            UnsubscribeToConfigEvent();
            m_permissions = SCDBPermissions.NoAccess;//no access until we login

            m_client = new RcpClient(m_url.URL, m_url.Credential, 0, 0);
            SecureStringTools.Use(m_url.SecurePassword, (password) => {
                RcpOutputStream outStream = new RcpOutputStream();
                outStream.writeWString(m_url.Username + ":" + password);
                outStream.writeULong(768);
                // The reply is handled by AsyncLoginResponse, which receives the same three
                // arguments as every other RCP callback in this class.
                m_client.sendRequest(0, OpCode.RCP_CONNECTION_LOGIN, outStream, AsyncLoginResponse);
            });
        }

        private void AsyncLoginResponse(object o, IRcpHeader hdr, RcpInputStream ins)
        {
            var certificates = m_client.GetRemoteCertificates();
            // Only the first remote certificate is checked against the URL's IP address, host and
            // domain name; the full chain is passed to EncryptionPassed on the next line.
            var errors = CMSecurity.GetSslPolicyErrors(certificates.FirstOrDefault(), m_url.IpAddress, m_url.Host, m_url.DomainName);

            m_connectionStatus = CMSecurity.EncryptionPassed(m_url.URL, certificates.FirstOrDefault(), certificates, errors, null, out m_trustLevel,
                out string reason);
            
            // Trust is checked before the login status, so an untrusted server is reported as
            // Failed even when the login itself succeeded.
            if (m_connectionStatus < ConnectionReqStatus.AllowedBySpecificExceptions)
            {
                m_permissions = SCDBPermissions.NoAccess;
                m_connectionChangedHandler(this, ServerConnectionFeedbackEnum.Failed);
                return;
            }

            if (hdr.status != 0)
            {
                m_permissions = SCDBPermissions.NoAccess;
                // A status of 0x20 is reported as WrongPassword and any other nonzero status as
                // Failed.
                ServerConnectionFeedbackEnum connectionStatus = (hdr.status == 0x20) ? ServerConnectionFeedbackEnum.WrongPassword : ServerConnectionFeedbackEnum.Failed;
                m_connectionChangedHandler(this, connectionStatus);
                return;
            }
            
            ServerConnectionFeedbackEnum status = ServerConnectionFeedbackEnum.Unknown;
            string isBackup = "";
            // The reply holds optional wide strings in a fixed order: server name, server type,
            // backup flag, start IP address and permission. Each read is guarded by available(),
            // so a shorter reply leaves the later fields unset, and only the backup flag and the
            // permission are kept. If no permission field is present, the NoAccess value set in
            // ConnectAsync stays.
            try
            {
                // server name ?
                if (ins.available() > 0)
                {
                    ins.readWString();
                }

                // server type
                if (ins.available() > 0)
                {
                    ins.readWString();
                }
                    
                // backup ?
                if (ins.available() > 0)
                {
                    isBackup = ins.readWString();
                }

                // start ip address
                if (ins.available() > 0)            
                {
                    ins.readWString();
                }

                // Permission
                if (ins.available() > 0)
                {
                    string permission = ins.readWString();
                    // An empty or unknown permission text falls back to NoAccess rather than
                    // keeping a partly parsed value.
                    if (string.IsNullOrEmpty(permission) ||
                        !Enum.TryParse(permission, out m_permissions))
                    {
                        m_permissions = SCDBPermissions.NoAccess;
                    }
                }
                status = ServerConnectionFeedbackEnum.Connected;
            }
            catch
            {
                // A read error marks the login as Failed. The backup parsing below and
                // SubscribeToConfigEvent still run, and whether the subscription is sent depends
                // only on whether a permission was parsed before the error.
                status = ServerConnectionFeedbackEnum.Failed;
            }

            // The backup text is read first as an integer, where any nonzero value means true, and
            // then as a case-insensitive bool. For example, "2" gives true, "0" gives false,
            // "True" gives true and "yes" gives false.
            m_isBackup = false;
            if (!string.IsNullOrEmpty(isBackup))
            {
                int backupvalue = 0;
                if (!int.TryParse(isBackup, out backupvalue))
                {
                    if (!bool.TryParse(isBackup.ToLower(), out m_isBackup))
                    {
                        m_isBackup = false;
                    }
                }
                else
                {
                    m_isBackup = backupvalue != 0;
                }
            }

            if (status == ServerConnectionFeedbackEnum.Connected)
            {
                // The message callback is registered only after a successful login. Its id is
                // stored under lock(this), so Disconnect does not see it half set.
                lock (this)
                {
                    m_messageCallbackId = m_client.subscribeMessageCallback(messageCallback, null, getEvents());
                }
            }

            SubscribeToConfigEvent();
            // The handler is called only after the subscriptions are in place, so a caller that
            // reacts to Connected already receives change events.
            m_connectionChangedHandler(this, status);
        }       

        /// <summary>
        /// Throws XmlException unless exactly one node matches. RequestLease relies on this to tell
        /// a missing node from a present one, and messageCallback catches it.
        /// </summary>
        private string GetElement(string path)
        {
            m_lock.EnterReadLock();
            string value = string.Empty;
            try
            {
                XmlNodeList l = xd.DocumentElement.SelectNodes(path);
                if (l.Count != 1)
                    throw new XmlException();
                value = l.Item(0).InnerXml;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
            return value;
        }

        /// <summary>
        /// Returns null when zero or several nodes match, or when the single match is not an
        /// element, such as an attribute.
        /// </summary>
        public XmlElement GetElementAsNode(string path)
        {
            XmlElement n = null;
            m_lock.EnterReadLock();
            try
            {
                XmlNodeList l = xd.DocumentElement.SelectNodes(path);
                if (l.Count == 1)
                    n = l.Item(0) as XmlElement;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
            return n;
        }
        
        /// <summary>
        /// Uses the same exactly-one rule as the throwing overload, but reports a failure through
        /// ok and returns an empty string.
        /// </summary>
        public string GetElement(string path, ref bool ok)
        {
            m_lock.EnterReadLock();
            string value = string.Empty;
            try
            {
                XmlNodeList l = xd.DocumentElement.SelectNodes(path);
                if (l.Count != 1)
                {
                    ok = false;
                    return value;
                }
                ok = true;
                value = l.Item(0).InnerXml;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
            return value;
        }
        
        public bool SetElement(string path, string value)
        {
            // These overloads always send without waiting and always return true. The server's
            // answer arrives later through ChangeReply and ChangeReplyO.
            this.SetElement(path, value, false);
            return true;
        }
        
        public bool SetElement(string path, string value,object oTag)
        {
            this.SetElement(path, value, false, oTag);
            return true;
        }
        
        public bool SetElement(string path, string value, bool wait)
        {
            this.SetElement(path, value, wait, null);
            return true;
        }
        
        /// <summary>
        /// Sends the path and value as RCP_CONFIG_SET. When wait is true, the call blocks on the
        /// reply under lock(this), so blocking writes from different threads are serialized. The
        /// local document changes only when the server echoes the change as an event.
        /// </summary>
        public void SetElement(string path, string value, bool wait, object oTag)
        {
            if (CmLog.Active.HasFlag(LoggingCategory.ContentDatabase))
                CmLog.Log(LoggingCategory.Database, string.Format("SystemDataServerClient.SetElement: Path=\"{0}\", value=\"{1}\"", path, value));
            
            RcpOutputStream outStr = new RcpOutputStream();
            RcpInputStream ins = new RcpInputStream();
            outStr.writeWString(path);
            outStr.writeWString(value);
            if (wait)
            {
                lock (this)
                {
                    m_client.sendRequest(0, OpCode.RCP_CONFIG_SET, outStr, ins);
                    ins.wait();
                }
            }
            else
            {
                // The CTag carries the path and the caller's object to SetElementResponse.
                m_client.sendRequest(0, OpCode.RCP_CONFIG_SET, outStr, SetElementResponse, new CTag(path, oTag));
            }
        }
        
        /// <summary>
        /// A missing state object becomes an empty CTag, so ChangeReply then gets an empty path.
        /// Only status 0 counts as success, and ChangeReplyO fires only when the caller supplied a
        /// tag object.
        /// </summary>
        private void SetElementResponse(object o, IRcpHeader hdr, RcpInputStream ins)
        {     
            CTag tag = null;
            if (o != null)
                tag = (CTag)o;
            if (tag == null)
                tag = new CTag();
            bool success = false;
            if (hdr.status == 0)
                success = true;
            if (ChangeReply != null)
                ChangeReply(tag.STag, success);
            if (ChangeReplyO != null)
                if (tag.OTag != null)
                    ChangeReplyO(tag.STag, success, tag.OTag);
        }
        
        /// <summary>
        /// Applies a server-side change to the local copy. A null value removes the node. If
        /// several nodes match, it throws XmlException. If none match, createPath builds the node,
        /// and createPath enters the write lock again while it is held here, so the shared lock
        /// must allow recursion.
        /// </summary>
        internal void SetElementLocal(string path, string value)
        {
            List<Callback> listCallback = new List<Callback>();
            if (value == null)
            {
                RemoveElementLocal(path);
                return;
            }
            XmlNode node;
            m_lock.EnterWriteLock();
            try
            {
                XmlNodeList l = xd.DocumentElement.SelectNodes(path);
                if (l.Count > 1)
                    throw new XmlException();
                if (l.Count == 0)
                {
                    node = createPath(path);
                }
                else
                {
                    node = l.Item(0);                    
                }
                //only if value is an xml tag
                if (value.StartsWith("<" + node.Name) &&  node is XmlElement xnode)
                {
                    //replace path with value                    
                 

                    XmlDocumentFragment docFragment = xd.CreateDocumentFragment();
                    // This branch runs only when the value starts with "<" followed by the node's
                    // name and the node is an element. The value is parsed as a whole replacement
                    // element, and the existing element is updated in place. For example, for
                    // <camera id="1" x="2"> and a value of <camera id="5">…</camera>, x is
                    // removed, id becomes 5 and the children are replaced. A value such as
                    // <cameraX/> matches the prefix but finds no camera element in the fragment,
                    // so nothing changes. Every other value goes to the else branch and simply
                    // replaces the node's InnerXml.
                    docFragment.InnerXml = value;

                    var validNode = docFragment.SelectSingleNode(node.Name);
                    if(validNode is XmlElement xValidNode)
                    {
                        //remove attributes that are no part of the valid node
                        List<string> removeable = new List<string>();
                        foreach(XmlAttribute attribute in xnode.Attributes)
                        {
                            if (!xValidNode.HasAttribute(attribute.Name))
                                removeable.Add(attribute.Name);
                        }
                        foreach (string attr in removeable)
                            xnode.RemoveAttribute(attr);

                        //set attribute values and childs
                        foreach(XmlAttribute attribute in xValidNode.Attributes)
                        {
                            xnode.SetAttribute(attribute.Name, attribute.Value);
                        }
                        xnode.InnerXml = xValidNode.InnerXml;
                    }
                   
                    docFragment.RemoveAll();
                    docFragment = null;
                }
                else
                {
                    //simply override the content of value
                    node.InnerXml = value;
                }
            }
            finally
            {
                m_lock.ExitWriteLock();
            }


            //the events of the local changes			
            foreach(Callback callback in listCallback)
                callback(path, value, this);

            // Raised after the write lock is released, so handlers can read the document without
            // blocking.
            if (DatabaseChanged != null)
                DatabaseChanged(path, value);        
        }
        
        // ******************************************************************************
        public bool RemoveElement(string path)
        {            
            // A deletion is sent as the value "<delete>". When the server echoes that value,
            // messageCallback routes it to RemoveElementLocal.
            this.SetElement(path, "<delete>");
            return true;
        }
        
        public bool RemoveElement(string path, object oTag)
        {            
            this.SetElement(path, "<delete>", false, oTag);
            return true;
        }
        
        /// <summary>
        /// Removes every matching node, unlike SetElementLocal, which requires at most one match.
        /// DatabaseChanged fires with a null value even when nothing matched.
        /// </summary>
        private void RemoveElementLocal(string path)
        {
            m_lock.EnterWriteLock();
            try
            {
                XmlNodeList l = xd.DocumentElement.SelectNodes(path);
                foreach (XmlNode node in l )
                    node.ParentNode.RemoveChild(node);
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
            
            if (DatabaseChanged != null)
                DatabaseChanged(path, null);
        }
        private XmlNode createPath(string path)
        {
            XmlNode result;
            m_lock.EnterWriteLock();
            try
            {
                XmlElement e;
                int i = path.LastIndexOf('/');
                string pPath = path.Substring(0, i);
                XmlNodeList l = xd.DocumentElement.SelectNodes(pPath);
                if(l.Count == 0)
                {
                    e = createPath(pPath) as XmlElement;
                }
                else
                {
                    e = l.Item(0) as XmlElement;
                }    
                
                string node = path.Substring(i+1);
                int j = node.IndexOf('[');
                string[] parts = new string[3];
                if (j >= 0)
                {
                    //get parts of the node
                    if (node[j + 1] == '@')
                    {
                        // With a step such as cam[@id='3'] and at most six parts, the split yields
                        // "cam", "", "id", "", "3", "]", so parts[2] is the attribute name and
                        // parts[4] is its value. Double quotes split the same way.
                        parts = node.Split("[]=@\"'".ToCharArray(), 6);
                        node = parts[0];
                    }
                }
                if (node.StartsWith("@"))
                {
                    node = node.Substring(1);
                    XmlAttribute a = xd.CreateAttribute(node);
                    e.SetAttributeNode(a);
                    result = a;
                }
                else
                {
                    result = xd.CreateElement(node);
                    if (j >= 0)
                    {
                        XmlAttribute a = xd.CreateAttribute(parts[2]);
                        a.Value = parts[4];
                        var el = result as XmlElement;
                        if (el != null)
                            el.SetAttributeNode(a);
                    }
                    e.AppendChild(result);                    
                }
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
            
            return result;
        }

        // ******************************************************************************
        public void Logout()
        {
            // Logging out and disconnecting do the same thing here.
            Disconnect();
        }
        
        // ******************************************************************************
        public void messageCallback(object ob, IRcpHeader hdr, RcpInputStream payload)
        {
            // Dispatches the opcodes listed in getEvents. Any exception, such as an XmlException
            // from a path that matches several nodes, is written to the console and swallowed, so
            // a single bad event does not break the callback.
            try
            {
                switch (hdr.opCode)
                {
                    case OpCode.RCP_BM_EVENT_FORMAT_STATUS:
                        // The static event is copied to a local variable before the null check, so
                        // a handler removed concurrently does not cause a null call.
                        var formatEvent = ReceivedFormatStatus;
                        if (formatEvent != null)
                        {
                            var formatStatus = new FormatStatus(ob, hdr, payload);
                            formatEvent(formatStatus);
                        }
                        break;
                    case OpCode.RCP_BM_EVENT_BACKUP_STATUS:
                        var backupStatus = new BackupStatus(hdr, payload);
                        var backupEvent = ReceivedBackupStatus;
                        if (backupEvent != null)
                        {
                            backupEvent(backupStatus);
                        }
                        break;
                    case OpCode.RCP_BM_GET_CURRENT_JOB:
                        var runIngBackupEvent = ReceivedCurrentJobsEvent;
                        if(runIngBackupEvent != null)
                        {
                            runIngBackupEvent(ob, hdr, payload);
                        }
                        break;
                    case OpCode.RCP_CONFIG_CHANGED_EVENT:
                        {
                            string xpath = payload.readWString();
                            string value = payload.readWString();                          
                            
                            // A value of exactly "<delete>" means removal, mirroring
                            // RemoveElement.
                            if (value != "<delete>")
                                SetElementLocal(xpath, value);
                            else
                                RemoveElementLocal(xpath);

                            // When this user owns a lease node that changed, a local expiry is
                            // stored at three quarters of the lease duration. For example, a
                            // duration of 60 gives 45 seconds from now, stored as a UTC file time.
                            // The localexp node exists only in the local copy, and RequestLease
                            // reads it when an exclusive lease is requested.
                            if (xpath.EndsWith("lease") && RequestLease(xpath,false) == LeaseState.Owner)
                            {
                                int seconds = (int)(int.Parse(GetElement(xpath + "/duration")) * 0.75);
                                long expirationTime = DateTime.Now.AddSeconds(seconds).ToFileTimeUtc();
                                SetElementLocal(xpath + "/localexp", expirationTime.ToString());
                            }
                        }
                        break;
                    // Raises ConnectionLost and then logs in again while permissions are nonzero.
                    // ConnectAsync resets the permissions to NoAccess, so a later close triggers
                    // another attempt only after a login that granted permissions.
                    case OpCode.RCP_CONNECTION_CLOSE:
                        FireConnectionLost(tr("Connection to server lost."));
                        if (m_permissions != 0)
                        {
                            //try to reconnect, in case server is only restarting, as long as we have permissions
                            ConnectAsync();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Britetec.Util.Logger.Console("SystemDataServerClient.messageCallback: " + ex.Message);
            }
        }
        
        /// <summary>
        /// If no lease node exists, it returns Owner, because nothing guards the path. Otherwise it
        /// returns Owner when the owner text equals this user's name, Occupied when the owner
        /// differs and Free when there is no owner node. With exclusive set, a missing or past
        /// local expiry causes an empty value to be sent to the lease path and sets localexp five
        /// seconds ahead, so repeated calls within those five seconds send nothing. The returned
        /// state is the one read before that request.
        /// </summary>
        public LeaseState RequestLease(string path, bool exclusive)
        {
            if (!path.EndsWith("/lease"))
                path = path + "/lease";
            try
            {
                GetElement(path);
            }
            catch (XmlException)
            {
                return LeaseState.Owner;
            }

            LeaseState leasestate;
            try
            {
                if (GetElement(path + "/owner") == m_url.Username)
                    leasestate = LeaseState.Owner;
                else
                    leasestate = LeaseState.Occupied;
            }
            catch (XmlException)
            {
                leasestate = LeaseState.Free;
            }

            try
            {
                if (exclusive)
                {
                    try
                    {
                        var exp = long.Parse(GetElement(path + "/localexp"));
                        if (exp < DateTime.Now.ToFileTimeUtc())
                        {
                            SetElement(path, "", false);
                            SetElementLocal(path + "/localexp", DateTime.Now.AddSeconds(5).ToFileTimeUtc().ToString());
                        }
                    }
                    catch (XmlException)
                    {
                        SetElement(path, "", false);
                        SetElementLocal(path + "/localexp", DateTime.Now.AddSeconds(5).ToFileTimeUtc().ToString());
                    }
                }
            }
            catch (XmlException)
            { }

            return leasestate;
        }
        

        /// <summary>
        /// Hands the whole document's serialized XML to the action; the action runs only when a
        /// document exists.
        /// </summary>
        public void SecureUseXmlstring(Action<string> action)
        {
            var localXml = xd as XmlDocument;
            if(localXml != null)
            {
                string content;
                m_lock.EnterReadLock();
                try
                {
                    content = localXml.OuterXml;
                }
                finally
                {
                    m_lock.ExitReadLock();
                }
                action(content);
            }
        }

        
        /// <summary>
        /// These are the opcodes passed to subscribeMessageCallback. An opcode handled in
        /// messageCallback's switch reaches it only if it is listed here.
        /// </summary>
        private OpCode[] getEvents()
        {
            OpCode[] events = new OpCode[] { OpCode.RCP_BM_EVENT_FORMAT_STATUS, 0, 0, 0, 0, 0 };
            events[1] = OpCode.RCP_BM_EVENT_BACKUP_STATUS;
            events[2] = OpCode.RCP_CONFIG_CHANGED_EVENT;
            events[3] = OpCode.RCP_BM_EVENT_FORMAT_STATUS;
            events[4] = OpCode.RCP_BM_GET_CURRENT_JOB;
            events[5] = OpCode.RCP_CONNECTION_CLOSE;
            return events;
        }        
        
        /// <summary>
        /// Takes lock(this) like the subscription in AsyncLoginResponse. The callback id is reset,
        /// so a second call does not unregister again, and the config unsubscribe is sent while the
        /// client is still connected.
        /// </summary>
        private void Disconnect()
        {
            lock (this)
            {
                if (m_messageCallbackId != 0)
                {
                    if (m_client != null)
                        m_client.unsubscribeMessageCallback(m_messageCallbackId);
                    m_messageCallbackId = 0;
                }
                UnsubscribeToConfigEvent();
                m_client?.disconnect();
            }
        }
        
        private void UnsubscribeToConfigEvent()
        {
            if (m_configEventSubscribed)
            {
                // The flag is cleared even when no request is sent, so a later
                // SubscribeToConfigEvent can subscribe again.
                m_configEventSubscribed = false;
                if (m_permissions != 0)
                {                   
                    //only unsubscribe if authorization gave permission for it
                    RcpOutputStream outStr = new RcpOutputStream();
                    // This is the same argument string that SubscribeToConfigEvent sends.
                    outStr.writeWString("00000300");
                    m_client.sendRequest(0, OpCode.RCP_CONFIG_UNSUBSCRIBE, outStr);
                }
            }
        }
        
        
        private void SubscribeToConfigEvent()
        {
            // The flag is set only when a request is actually sent, so a login without permissions
            // leaves it false and a later login can still subscribe.
            if (!m_configEventSubscribed && m_permissions != 0)
            {
                m_configEventSubscribed = true;
                
                //only subscribe if authorization gave permission for it
                RcpOutputStream outStr = new RcpOutputStream();
                outStr.writeWString("00000300");
                m_client.sendRequest(0, OpCode.RCP_CONFIG_SUBSCRIBE, outStr);	
            }
        }
        
        
        private void FireConnectionLost(string info)
        {
            ConnectionLost?.Invoke(info);
        }

        public delegate void ServerConnectionChangedEvent(string newIp, string oldIp);

        public enum ServerTypes
        {
            unknown = 0,
            VRM = 1,
            VidosServer = 2
        }

        public delegate void GetCurrentlyRunningBackupsEvent(object obj, IRcpHeader rcpHeader, RcpInputStream input);
        /// <summary>
        /// These events are static, so every connected client raises them, and a subscriber
        /// receives backup, format and job events from all servers.
        /// </summary>
        public static event GetCurrentlyRunningBackupsEvent ReceivedCurrentJobsEvent;

        public delegate void ReceivedFormatStatusEvent(FormatStatus formatStatus);
        public static event ReceivedFormatStatusEvent ReceivedFormatStatus;
        public delegate void ReceivedBackupStatusEvent(BackupStatus backupStatus);
        public static event ReceivedBackupStatusEvent ReceivedBackupStatus;
        public delegate void UnitNameChangedEvent(SystemDataServerClient client);
    }
}
