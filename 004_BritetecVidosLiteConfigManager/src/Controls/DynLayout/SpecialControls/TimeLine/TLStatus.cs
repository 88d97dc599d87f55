namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine
{
    /// <summary>
    /// State of the timeline control at one moment: live video or recording, playing or not, and
    /// the wind direction.
    /// </summary>
    public class TLStatus
    {
        public TLStatus(TLModeEn mode, bool play, TLBackFwStatusEn backFwStatus)
        {
            Mode = mode;
            Play = play;
            BackFwStatus = backFwStatus;
        }

        public TLModeEn Mode { get; }
        public bool Play { get; }
        public TLBackFwStatusEn BackFwStatus { get; }
    }
}
