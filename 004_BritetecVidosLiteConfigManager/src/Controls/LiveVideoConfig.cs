/*
 * How a live video view is to show a camera's analytics: the plug-in and its detector mode, the
 * overlays and display modes, the configuration bytes to load (ByteConfig) and the plug-in
 * options. The VCA pages hand it to the snapshot view as a value.
 */
using System.Collections.Generic;
using PhotonFlowLib;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class LiveVideoConfig
    {
        public uint PluginID { get; set; }
        public VcaConfig.DetectorModes DetectorModes { get; set; }
        public bool SupportVcaConfig { get; set; }
        public VcaDisplayModesEnum VcaDisplayModes { get; set; }
        public OverlayModeEnum OverlayMode { get; set; }
        public bool ContextMenuEnabled { get; set; }
        public byte[] ByteConfig { get; set; }
        public Dictionary<string, string> Options { get; set; }
    }
}
