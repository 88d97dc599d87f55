namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Event fired whenever a tree resource view wants to set a status message.
    /// </summary>
    public delegate void SendStatusMsgEvent(int index, string msg);
}
