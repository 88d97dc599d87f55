/*
 * One VCA profile of a moving
 * camera in ConfProfileAlgoNameList; preset 0: the profile is on no preset.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfProfileAlgoNameItem
    {
        public byte profilenumber;
        public byte preset;
        public PresetAlgorithmType algotype;
        public string profilename;
    }
}
