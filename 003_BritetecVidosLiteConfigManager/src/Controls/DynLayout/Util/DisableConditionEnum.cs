/*
 * Flag bits for the conditions that disable a control; bits are combined with |.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
    [Flags]
    public enum DisableConditionEnum
    {
        None = 0x00,
        DisableIfNoRights = 0x01,
        MultipleDevices = 0x02,
        NotConnected_VSDK = 0x04,
        Protected = 0x08,
        HdRecordingActive1 = 0x100,
        HdRecordingActive2 = 0x200,
        /// <summary>
        /// HdRecordingActive is 0x300, the union of both channel bits. So
        /// HasFlag(HdRecordingActive) needs both bits set, while masking with &amp; gives nonzero
        /// if either bit is set.
        /// </summary>
        HdRecordingActive = 0x300,
        HdRecordingActiveChannel1 = HdRecordingActive1,
        HdRecordingActiveChannel2 = HdRecordingActive2
    }
}
