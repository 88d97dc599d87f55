
/*
 * On load, picks the ShutterTime and MaxExposure choice lists by video region: the NTSC lists when
 * $g4ad_isntsc converts to true, and the PAL lists otherwise.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_E50866F4C5672C14537DB7EC314066816C376EBE__OnLoad ()
        {
            if (ConvertToBool(GetSysVal("$g4ad_isntsc")))
            {
                // NTSC region
                SetValueMap(
                    "1=60x|2=30x|4=15x|8=7.5|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000",
                    "ShutterTime");

                // MaxExposure offers only keys 4, 8, 15 and 30 from the ShutterTime list, leaving
                // out 1, 2 and every fractional time.
                SetValueMap(
                    "4=15x|8=7.5x|15=4x|30=2x",
                    "MaxExposure");
            }
            else
            {
                // PAL region
                SetValueMap(
                    "1=50x|2=25x|3=16.7x|6=8.3|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000",
                    "ShutterTime");

                // The PAL counterpart offers keys 3, 6, 12 and 25, leaving out 1, 2 and the
                // fractional times.
                SetValueMap(
                    "3=16.7x|6=8.3x|12=4x|25=2x",
                    "MaxExposure");

            }
        }
    }
}
