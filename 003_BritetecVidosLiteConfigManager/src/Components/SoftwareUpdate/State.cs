/*
 * Names the stages of a software update, with None at zero and Available last at 5.
 */
namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate
{
    public enum State
    {
        None = 0,
        Downloading = 1,
        Uploading = 2,
        Flashing = 3,
        Rebooting = 4,
        Available = 5
    }
}
