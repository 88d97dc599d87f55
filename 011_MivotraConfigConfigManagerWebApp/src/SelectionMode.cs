/*
 * Whether the host acts on all cameras or only selected ones.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public enum SelectionMode
    {
        AllCameras = 0,
        SelectedCameras
    }
}
