namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Lists target kinds; Unknown comes last at 2, not zero, so the default value is Devices.
    /// </summary>
    public enum TargetMode
    {
        Devices,
        VideoInputs,
        Unknown,
    }
}
