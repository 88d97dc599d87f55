/*
 * What the recording scheduler
 * (SharedSettingsRS) needs of the recording profiles: the two recordings of a camera (Mode, as
 * indexes of SharedSettingsRS.RecordingRunning) and the name a profile gets when the devices give
 * none ("Profile n") or differ (the layout's multiple-values text).
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public static class RecordingProfiles3
    {
        public enum Mode
        {
            NormalQuality = 0,
            HighQuality = 1,
            Num = 2
        }

        private static string tr(string text)
        {
            return Translator.Translate("RecordingProfiles", text);
        }

        public static string GetProfileName(int profile, bool multiple)
        {
            return multiple ? DynLayoutTools.MultipleText_tr : string.Format(tr("Profile {0}"), profile);
        }
    }
}
