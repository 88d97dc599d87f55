namespace Britetec.VidosLite.ConfigManager.OnlineUpdate
{
    /// <summary>
    /// Result of an update check
    /// </summary>
    public enum CheckUpdateStatus
    {
        UpdateAvailable,
        UpToDate,
        Error
    }
}
