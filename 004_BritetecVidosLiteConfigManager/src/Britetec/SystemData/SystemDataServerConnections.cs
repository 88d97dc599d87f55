/*
 * A Hashtable of SystemDataServerClient instances with a typed indexer, which raises events when a
 * client is added through Add or removed through Remove.
 */
using System.Collections;

namespace Britetec.SystemData
{
    // ******************************************************************************
    public class SystemDataServerConnections:Hashtable
    {
        public event ServerConnectionChangedEvent ServerConnectionAdded;
        public event ServerConnectionChangedEvent ServerConnectionRemoved;
        public new SystemDataServerClient this[object key]
        {
            // Returns null both for a missing key and for a value that is not a client. The setter
            // does not raise ServerConnectionAdded.
            get { return base[key] as SystemDataServerClient; }
            set { base[key] = value; }
        }

        public new void Add(object key, SystemDataServerClient value)
        {
            base.Add(key, value);                        
            if (this.ServerConnectionAdded != null)
                this.ServerConnectionAdded(key as string, value);
        }

        public override void Remove(object key)
        {
            // The client is fetched before removal so that the event can carry it. Removing a
            // missing key still raises the event, with a null client.
            SystemDataServerClient c = base[key] as SystemDataServerClient;
            base.Remove(key);
            if (this.ServerConnectionRemoved != null)
                this.ServerConnectionRemoved(key as string, c);
        }
        public delegate void ServerConnectionChangedEvent(string id, SystemDataServerClient client);
    }
}
