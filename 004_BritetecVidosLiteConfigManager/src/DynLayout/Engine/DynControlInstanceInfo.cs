/*
 * What a control knows about its
 * place in the layout: value id, control id, absolute CID (segments joined by '/'), label,
 * translation context, layout node, page and script sources. ProtocolManager() picks the handler
 * for the id's prefix from the page's resource view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynControlInstanceInfo
    {
        public const char CidSeparator = '/';

        public string ID { get; set; }
        public string ControlID { get; set; }
        public string AbsoluteCID { get; set; }
        private string m_label;
        /// <summary>The control's label; a page may change it while it runs (LabelChanged).</summary>
        public string Label { get { return m_label; } set { m_label = value; LabelChanged?.Invoke(); } }
        /// <summary>Raised when Label is set: the row that shows the label takes the new text.</summary>
        public event Action LabelChanged;
        public string TranslationContext { get; set; }
        public ConfigXmlNode ConfigXmlNode { get; set; }
        public LogicDynTabPage IDynParentControl { get; set; }
        public Dictionary<Methods, ConfigXmlCsSrc> CsSrc { get; set; } = new Dictionary<Methods, ConfigXmlCsSrc>();
        public DBControls.CellInfo Cell { get; set; }
        public ControlFlags Flags { get; set; }
        public int StreamID { get; set; }
        public Dictionary<string, string> RuntimeAttributes { get; } = new Dictionary<string, string>();

        public ISynchronizeInvoke Sync
        {
            get { return IDynParentControl?.Sync; }
        }

        public bool IsDeviceProtected
        {
            get { return IDynParentControl?.IResourceView?.Protected ?? false; }
        }

        public ProtocolManager ProtocolManager()
        {
            var rv = IDynParentControl?.IResourceView;
            if (rv == null || rv.ProtocolManagerCollection == null) return null;
            return rv.ProtocolManagerCollection.Get(ID);
        }

        public string ToAbsoluteCID(string relativeCID)
        {
            return ToAbsoluteCID(AbsoluteCID, relativeCID);
        }

        /// <summary>
        /// Joins a CID to a base CID: a CID starting with '/' is absolute, each "../"
        /// steps one segment up.
        /// </summary>
        public static string ToAbsoluteCID(string baseCID, string relativeCID)
        {
            if (string.IsNullOrEmpty(relativeCID)) return baseCID;
            if (relativeCID[0] == CidSeparator) return relativeCID;
            bool rooted = baseCID != null && baseCID.Length > 0 && baseCID[0] == CidSeparator;
            var parts = (baseCID ?? string.Empty).Split(CidSeparator).Where(p => p.Length > 0).ToList();
            foreach (var seg in relativeCID.Split(CidSeparator))
            {
                if (seg == "..")
                {
                    if (parts.Count > 0) parts.RemoveAt(parts.Count - 1);
                }
                else if (seg != "." && seg.Length > 0)
                    parts.Add(seg);
            }
            return (rooted ? CidSeparator.ToString() : string.Empty) + string.Join(CidSeparator.ToString(), parts);
        }
    }
}
