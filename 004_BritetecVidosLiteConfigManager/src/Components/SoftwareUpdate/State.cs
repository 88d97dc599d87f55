/*
 * Software update phases; None is 0, the default.
 */
namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate {
    public enum State {
        None,
        Downloading,
        Uploading,
        Flashing,
        Rebooting,
        Available
    }
}
