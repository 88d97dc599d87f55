using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
    [Flags]
    public enum DisableConditionEnum
    {
        MultipleDevices = 0x02,
        Protected = 0x08,
        HdRecordingActive1 = 0x100,
        HdRecordingActive2 = 0x200,
        HdRecordingActive = 0x300
    }
}
