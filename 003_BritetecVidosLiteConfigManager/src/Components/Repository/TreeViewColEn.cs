namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public enum TreeViewCol
    {
        Undefined = -1,
        IpAddress = 0,
        Status = 1,
        Progress = 2,
        IpAddressTarget = 3
    }

    /// <summary>
    /// What to browse Directory/File
    /// </summary>
    public enum BrowseType
    {
        /// <summary>
        /// File
        /// </summary>
        File = 0,
        /// <summary>
        /// Directory
        /// </summary>
        Dir = 1,
        /// <summary>
        /// Nothing
        /// </summary>
        None = 2
    }
}
