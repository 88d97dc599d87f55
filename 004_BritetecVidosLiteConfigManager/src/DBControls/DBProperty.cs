/*
 * The device properties the device
 * tree-grid shows in its columns and filters and sorts by.
 */
namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public enum DBProperty
    {
        Undefined,
        Name,
        Type,
        URL,
        UrlID,
        MacAddress,
        HWVersion,
        SWVersion,
        Platform,
        ProjectCodeName,
        CTN,
        ConfigJS,
        Status,
        Error,
        Warning,
        FontBold
    }
}
