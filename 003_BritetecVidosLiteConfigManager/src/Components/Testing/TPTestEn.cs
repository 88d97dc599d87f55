/*
 * Names test actions for starting the app, stopping it and loading a database, with None as zero.
 */
namespace Britetec.VidosLite.ConfigManager.Components.Testing
{
    public enum TPTestEn
    {
        None = 0,
        StartApp = 1,
        StopApp = 2,
        LoadDatabase = 3
    }
}
