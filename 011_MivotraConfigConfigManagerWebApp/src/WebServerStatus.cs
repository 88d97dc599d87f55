/*
 * Lifecycle states of the web host, with explicit values from Inited=0 through Error=5.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public enum WebServerStatus
    {
        Inited = 0,
        Starting = 1,
        Ready = 2,
        Disposing = 3,
        Disposed = 4,
        Error = 5
    }
}
