/*
 * Provides an abstract base for XML configuration held in a local document. Subclasses supply how
 * the document is read, written and permission-checked. Instance SetElement and RemoveElement
 * change the document under the shared write lock, then call onDatabaseChanged, which schedules
 * WriteAsync and raises DatabaseChanged. The static GetElement, SetElement and RemoveElement
 * helpers work on any document without locking, so callers must hold the lock. The onWrite event
 * lets subscribers veto a write, which makes onWriteEvent throw IOException.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Logging;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;


namespace Britetec.SystemData
{
    // ******************************************************************************
    public abstract class SystemDataXML : ISystemConfigLocal
    {
        public enum WriteConfigAction { Before, After};

        /// <summary>
        /// Replaced by Reload, set to null by Disconnect and guarded by Lock for all access.
        /// </summary>
        internal XmlDocument XmlDocument;
        internal ReaderWriterLockSlim Lock;                
        internal abstract void WriteAsync();
        internal abstract void WriteSync(bool force);
        
        public event DBChangedByExternalEvent ExternalDatabaseChanged;          
        public event DatabaseChangedEvent DatabaseChanged;
        /// <summary>
        /// When several handlers are attached, only the last handler's return value decides whether
        /// the write may proceed.
        /// </summary>
        public event Func<WriteConfigAction, ISystemDataPriv, bool> onWrite;
        public event Action onWritten;

        public SystemDataXML(ReaderWriterLockSlim syncObject)
        {

            Lock = syncObject;

        }
        
        protected void onChangedByExternal(string changedby)
        {
            ExternalDatabaseChanged?.Invoke(changedby);
        }

        protected void onWriteEvent(WriteConfigAction action)
        {
            bool allownextwrite = true;
            if(onWrite != null)
            {
                // A vetoed write throws IOException whose message is the text of a default
                // InvalidOperationException.
                allownextwrite = onWrite(action, (ISystemDataPriv)this);
            }
            if (!allownextwrite)
                throw new IOException(new InvalidOperationException().Message);
            
        }

        protected void sendEventWritten()
        {
            onWritten?.Invoke();
        }
            
        /// <summary>
        /// Reads a fresh document under the write lock. If the read throws, the old document stays
        /// and the exception is rethrown. The IsWriteLockHeld checks keep the lock from being
        /// released twice on that path.
        /// </summary>
        public void Reload()
        {
            try
            {   
                Lock.EnterWriteLock();
                XmlDocument = ReadAsDocuemnt();
            }
            catch (Exception)
            {
                if(Lock.IsWriteLockHeld)
                    Lock.ExitWriteLock();
                throw;
            }
            finally
            {
                if (Lock.IsWriteLockHeld)
                    Lock.ExitWriteLock();
            }
        }

        
        public virtual void Disconnect()
        {
            Lock.EnterWriteLock();
            try
            {
                XmlDocument = null;
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }
        
        protected void onDatabaseChanged(string path,string value)
        {      
            // The file write is scheduled before handlers run. It is called only after the write
            // lock is released.
            WriteAsync();            
            DatabaseChanged?.Invoke(path, value);
        }
        
        /// <summary>
        /// Uses the first match, unlike the server client's exactly-one rule. A null document or a
        /// missing root element gives ok set to false and an empty string.
        /// </summary>
        public static string GetElement(XmlDocument document, string path, ref bool ok)
        {
            string value = string.Empty;
            if (document == null || document.DocumentElement == null)
            {
                ok = false;
                return value;
            }

            XmlNode node = document.DocumentElement.SelectSingleNode(path);
            if (node == null)
            {
                ok = false;
                return "";
            }
            ok = true;
            value = node.InnerXml;
            return value;
        }
        
        public string GetElement(string path, ref bool ok)
        {
            Lock.EnterReadLock();
            string value = string.Empty;
            try
            {
                value = GetElement(XmlDocument, path, ref ok);
            }
            finally
            {
                Lock.ExitReadLock();
            }
            return value;
        }
        
        public XmlElement GetElementAsNode(string path)
        {
            Lock.EnterReadLock();
            XmlElement n = null;
            try
            {
                n = XmlDocument.DocumentElement?.SelectSingleNode(path) as XmlElement;
            }
            finally
            {
                Lock.ExitReadLock();
            }
            return n;
        }
        
        /// <summary>
        /// Removes every matching node without locking; the instance overload holds the write lock
        /// around this call.
        /// </summary>
        public static void RemoveElement(XmlDocument document, string path)
        {
            XmlNodeList l = document.DocumentElement.SelectNodes(path);
            foreach (XmlNode node in l)
                node.ParentNode.RemoveChild(node);
        }
        
        public virtual bool RemoveElement(string path)
        {            
            Lock.EnterWriteLock();
            try
            {
                RemoveElement(XmlDocument, path);
            }
            finally
            {
                Lock.ExitWriteLock();
            }
            // The file write and DatabaseChanged happen even when no node matched.
            onDatabaseChanged(path, null);
            return true;
        }

        public bool RemoveElement(string path,object oTag)
        {
            return RemoveElement(path);
        }

        /// <summary>
        /// Returns true when the text has no '&amp;' or when the first '&amp;' is followed by ';'
        /// within the next five characters. For example, "a&amp;amp;b" has ';' at index 5, which is
        /// less than 1 + 6, so it is true, while "a &amp; b" is false.
        /// </summary>
        private static bool xcheck(string s)
        {
            int idx = s.IndexOf('&');
            if (idx < 0)
                return true;
            int idx2 = s.IndexOf(';', idx);
            return (idx2 > 0) && (idx2 < (idx+6));
        }
        
        public static bool SetElement(XmlDocument document, string path,string value,out XmlNode node)
        {
            node = null;
            if (CmLog.Active.HasFlag(LoggingCategory.ContentDatabase))
                CmLog.Log(LoggingCategory.Database, string.Format("SystemDataFileClient.SetElement: Path=\"{0}\", value=\"{1}\"", path, value));
                
            int i = 0;
            XmlNodeList l = null;
            try
            {
                // An error in the path expression is treated like zero matches and leads to
                // creating the path.
                l = document.DocumentElement.SelectNodes(path);
                i = l.Count;
            }
            catch (Exception)
            {}

            if (i == 0)
            {
                node = document.CreatePath(path);
            }
            else if (i > 1)
            {
                // When several nodes match, every match after the first is removed from its
                // parent.
                for (int j = 1; j < i; j++)
                {
                    node = l.Item(j);
                    if(node != null)
                        node.ParentNode.RemoveChild(node);
                }
                node = l.Item(0);
            }
            else
            {
                node = l.Item(0);
            }
            // Returns false without touching the node when the content is already equal.
            if (node.InnerXml == value)
                return false;
            node.InnerXml = value;
        
            //its the same node - fix for segments
            if (node.ChildNodes.Count == 1)
            {

                // When the value holds the whole element, the new single child has the node's own
                // name, for example <segment> receiving "<segment a='1'>…</segment>". The child
                // then replaces the node in its parent, so no nested element of the same name
                // remains. The node must have a parent for this to work.
                if (node.Name == node.FirstChild.Name)
                {
                    var topNode = node.FirstChild;
                    node.RemoveChild(topNode);
                    node.ParentNode.ReplaceChild(topNode, node);
                    node = topNode;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Returns whether the content changed, but WriteAsync and DatabaseChanged run in either
        /// case.
        /// </summary>
        public bool SetElement(string path,string value)
        {
            XmlNode node;
            bool retvalue = false;
            Lock.EnterWriteLock();
            try
            {                
                retvalue = SetElement(XmlDocument, path, value, out node);
            }
            finally
            {
                Lock.ExitWriteLock();
            }
            
            onDatabaseChanged(path, value);

            return retvalue;
        }

        public bool SetElement(string path, string value,object oTag)
        {
            // The tag is ignored and no reply event is raised.
            return SetElement(path, value);
        }
        
        /// <summary>
        /// This is the source that Reload reads.
        /// </summary>
        protected abstract XmlDocument ReadAsDocuemnt();
        
        public abstract SCDBPermissions XmlPermissions { get; }
    }
}
