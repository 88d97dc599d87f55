/*
 * Tag numbers of the tagged VCA configuration that the VCA pages look up by name.
 */
namespace Britetec.VidosLite.ConfigManager
{
    public static class VcaTags
    {
        /// <summary>One tag per named object-detector profile (VcaSODDetectorName).</summary>
        public const uint ROIProfileCount = 0x0C98;
    }
}
