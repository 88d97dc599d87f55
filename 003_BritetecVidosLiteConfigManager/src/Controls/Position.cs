namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Places something at the bottom or on the right; Bottom is zero and the default.
    /// </summary>
    public enum Position
    {
        Bottom,
        Right
    };
}
