/*
 * Storage account kinds with fixed codes; no member has the value three or four.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public enum ConfAccountSettingsTypeEn
    {
        None = 0,
        FTP = 1,
        Dropbox = 2,
        AmazonS3 = 5,
        AmazonKinesis = 6,
    }
}
