namespace Britetec.VidosLite.ConfigManager.Net
{
    public enum FilterActionEnum
    {
        Unknown,
        Allow,
        Deny
    }

    /// <summary>
    /// Delivers a received response
    /// </summary>
    /// <param name="response">The response</param>
    internal delegate void SendResponse(AdvHttpClientResponse response);
}
