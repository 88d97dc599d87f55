namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Delegate with no parameters and no return value.
    /// </summary>
    public delegate void ResourceViewChanged();
}
