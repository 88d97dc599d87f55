namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Interface for the Privacy Mask Tag
    /// </summary>
    public interface IConfPrivMskTag
    {
        /// <summary>
        /// Length of the tag
        /// </summary>
        ushort  Length { get; }

        /// <summary>
        /// Returns the complete configuration tag as a binary array
        /// </summary>
        byte[]  GetByteArray();
    }
}
