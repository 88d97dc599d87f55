namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Delegate passing the WebGridBoxEditor that changed.
    /// </summary>
    public delegate void WebGridBoxChanged(WebGridBoxEditor grid);
}
