namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Called when an operation has finished
    /// </summary>
    /// <param name="success">True if the operation succeeded</param>
    /// <param name="statusInfo">Status of the operation</param>
    public delegate void Callback(bool success, StatusInfo statusInfo);

    /// <summary>
    /// Reports loading progress
    /// </summary>
    /// <param name="step">Current step</param>
    /// <param name="progress">Current progress</param>
    /// <param name="max">Maximum progress</param>
    public delegate void LoadProgress(int step, int progress, int max);

    /// <summary>
    /// Called when saving has finished
    /// </summary>
    /// <param name="reload">Indicates whether the values are to be reloaded</param>
    public delegate void SaveDone(bool reload);

    internal enum NSFilterEnum
    {
        ALL = 0,
        IXDALIN_ONLY = 1,
        ONVIF_ONLY = 2
    }

    public enum SchedulerControlMode
    {
        Recording = 0,
        VCA = 1,
        SceneMode = 2
    }
}
