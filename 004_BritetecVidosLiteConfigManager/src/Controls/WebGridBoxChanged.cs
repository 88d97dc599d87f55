namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Which grid has been changed?
    /// </summary>
    /// <param name="grid"></param>
    public delegate void WebGridBoxChanged(WebGridBoxEditor grid);
}
