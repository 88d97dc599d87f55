/*
 * Exposes the host's SelectionMode: all cameras or selected ones only.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IHostBehavior
    {
        SelectionMode SelectionMode { get; }
    }
}
