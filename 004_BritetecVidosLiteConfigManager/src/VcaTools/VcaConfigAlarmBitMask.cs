/*
 * The viproc alarm bit mask item of a VCA configuration container (the value of RCP+ command
 * 0x0A23). A new mask holds the default bits (those ViprocAlarm.SetDefault forces).
 */
namespace Britetec.VidosLite.ConfigManager
{
    public class VcaConfigAlarmBitMask : VcaConfigTag
    {
        public VcaConfigAlarmBitMask()
            : this(new byte[] { 0x82, 0x00, 0xff, 0xff })
        {
        }

        public VcaConfigAlarmBitMask(byte[] mask)
            : base((uint)VcaConfiguration.Tags.AlarmMask, mask)
        {
        }

        public byte[] Mask => Data;
    }
}
