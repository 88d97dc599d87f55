/*
 * A protocol manager reads
 * and writes the values of page controls for one id prefix ("rcpp:", "xpath:", "bicom:" ...).
 * ProtocolManagerCollection holds one of each kind for a resource view; it takes every
 * ProtocolManager class with a constructor (IResourceView), the program's own first, then those
 * of the other loaded assemblies. ProtocolManagerTools rewrites value ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public abstract class ProtocolManager
    {
        public const int DefaultIoTaskTimeout = 10000;

        protected IResourceView m_resourceView;

        protected ProtocolManager(IResourceView resourceView)
        {
            m_resourceView = resourceView;
        }

        /// <summary>The id prefix this manager handles, e.g. "rcpp:".</summary>
        public abstract string Protocol { get; }

        public abstract void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null);

        public abstract void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null);

        public virtual void LoadValue(IDynControl dynControl, IIoTarget ioTarget)
        {
            LoadValue(dynControl.Info.ID, dynControl.GetValueOptions(null), ioTarget, dynControl);
        }

        public virtual string GetRawValue(string command, int streamID, IIoTarget ioTarget, IDynControl dynControl)
        {
            return null;
        }

        /// <summary>Milliseconds an IO task of the given session may take.</summary>
        public virtual int IoTaskTimeout(uint SID)
        {
            return DefaultIoTaskTimeout;
        }

        public IIoTarget Targets
        {
            get { return m_resourceView?.Targets; }
        }

        public CM_Resource ResourceType
        {
            get { return m_resourceView.Resource; }
        }

        public ISystemConfig CurrentISystemConfig
        {
            get { return m_resourceView?.CurrentISystemConfig; }
        }

        /// <summary>True when the value goes to each video input rather than to each device.</summary>
        public bool IsVideoLineMode(ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl)
        {
            if (dynControl != null) return dynControl.TargetMode == TargetMode.VideoInputs;
            return ioTarget != null && ioTarget.SelectionMode == TargetMode.VideoInputs;
        }

        /// <summary>The index a control's index control (index tab) selects, or -1.</summary>
        public int GetIdIndex(IDynControl dynControl)
        {
            return dynControl?.IndexCtrl != null ? dynControl.IndexCtrl.IdIndex : -1;
        }

        public virtual void Shutdown() { }
    }

    public class ProtocolManagerCollection
    {
        private readonly Dictionary<string, ProtocolManager> m_managers = new Dictionary<string, ProtocolManager>();

        public ProtocolManagerCollection(IResourceView resourceView)
        {
            var assemblies = new[] { typeof(ProtocolManager).Assembly }
                .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(ProtocolManager).Assembly && !a.IsDynamic));
            foreach (var t in assemblies.SelectMany(GetTypes)
                .Where(IsProtocolManager))
            {
                var ctor = t.GetConstructor(new[] { typeof(IResourceView) });
                if (ctor == null) continue;
                var pm = (ProtocolManager)ctor.Invoke(new object[] { resourceView });
                if (!string.IsNullOrEmpty(pm.Protocol) && !m_managers.ContainsKey(pm.Protocol))
                    m_managers.Add(pm.Protocol, pm);
            }
        }

        // a type whose fields name a missing assembly (the WPF splash under Mono) cannot be checked: not a manager
        private static bool IsProtocolManager(Type t)
        {
            try { return !t.IsAbstract && typeof(ProtocolManager).IsAssignableFrom(t); }
            catch (TypeLoadException) { return false; }
        }

        internal static Type[] GetTypes(System.Reflection.Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        public IEnumerable<ProtocolManager> Managers
        {
            get { return m_managers.Values; }
        }

        /// <summary>The manager for the prefix of the id (up to and with the first ':'), or null.</summary>
        public ProtocolManager Get(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            int pos = id.IndexOf(':');
            if (pos < 0) return null;
            ProtocolManager pm;
            m_managers.TryGetValue(id.Substring(0, pos + 1), out pm);
            return pm;
        }

        public void Shutdown()
        {
            foreach (var pm in m_managers.Values) pm.Shutdown();
        }
    }

    public static class ProtocolManagerTools
    {
        /// <summary>
        /// The value id with another number descriptor: "rcpp:00241430n0" with 3 gives
        /// "rcpp:00241430n3"; parameters after 'p' are kept.
        /// </summary>
        public static string ConvertValueID(string id, ushort numDescr)
        {
            if (string.IsNullOrEmpty(id)) return id;
            int start = id.IndexOf(':') + 1;
            int n = id.IndexOf('n', start);
            if (n < 0) return id;
            int end = id.IndexOf('p', n + 1);
            return id.Substring(0, n + 1) + numDescr + (end < 0 ? string.Empty : id.Substring(end));
        }
    }
}
