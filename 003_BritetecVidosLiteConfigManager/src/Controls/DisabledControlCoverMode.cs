namespace Britetec.VidosLite.ConfigManager.Controls
{
    public enum DisabledControlCoverMode
    {
        Overlay,        // The cover is comperable with grayed out
        IconOnlyRight,  // The cover is transparent and icon content is placed on the right side of the control
    }
}
