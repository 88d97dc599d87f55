namespace Britetec.VidosLite.ConfigManager.Controls {
    /// <summary>
    /// Represents the different modes of the cover that can be shown, if only one control is disabled (for example when using a system device that is unplugged)
    /// </summary>
    public enum DisabledControlCoverMode {
        /// <summary>
        /// Just overlay the whole control with a gray translucent overlay
        /// </summary>
        Overlay,

        /// <summary>
        /// Show a small icon on the lower right corner of the control
        /// </summary>
        IconOnlyRight
    }
}
