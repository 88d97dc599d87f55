namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Delegate passing the IResourceView given as the source of the finished save.
    /// </summary>
    public delegate void SaveDoneEvent(IResourceView source);
}
