/*
 * The span error of a recording
 * storage (FsSpanReader.FsSpan.error) and its display text.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public static class StorageStatus
    {
        public enum Error
        {
            SPAN_OK = 0
        }

        public static string GetErrorString(Error error)
        {
            return Translator.Translate("StorageStatus", error.ToString());
        }
    }
}
