/*
 * What the privacy masks page and its controls share about the selected device: the device, its
 * firmware family and version steps, whether it is a dome, which mask command it takes and how
 * many zones it has.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.PrivacyMasks
{
    public class PMSharedValues
    {
        public IDevice Device { get; set; }
        public DeviceFirmwareType FwType { get; set; }
        public bool IsDome { get; set; }
        public bool BiComCmd_MaskedVideo { get; set; }
        public int ZoneCount { get; set; }
        public ushort PrivacyZoneMax { get; set; }

        public bool IsFwVersionBE450 { get; set; }
        public bool IsFwVersionBE550 { get; set; }
        public bool IsFwVersionBE552 { get; set; }
        public bool IsFwVersionBE560 { get; set; }
        public bool IsFwVersionBE570 { get; set; }
        public bool IsFwVersionBE572 { get; set; }
        public bool IsFwVersionBE580 { get; set; }
        public bool IsFwVersionBE590 { get; set; }
    }
}
