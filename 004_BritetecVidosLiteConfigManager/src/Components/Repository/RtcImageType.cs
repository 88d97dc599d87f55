namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// The different image types of a Ixdalin Rtc package
    /// </summary>
    public enum RtcImageType
    {
        /// <summary>
        /// Not encrypted
        /// </summary>
        Plain,

        /// <summary>
        /// Ixdalin encrypted images
        /// </summary>
        Encrypted,

        /// <summary>
        /// Onvif encrypted
        /// </summary>
        Onvif
   }
}
