/*
 * Supplies loggers to Microsoft.Extensions.Logging that send every message to the WebServer
 * category; the generic overload names its logger after T's full type name.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Logging;

public class CmLogProviderWebServer : Microsoft.Extensions.Logging.ILoggerProvider
{
    public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
    {
        return new CmLogger(categoryName, LoggingCategory.WebServer);
    }

    public Microsoft.Extensions.Logging.ILogger<T> CreateLogger<T>()
    {
        return new CmLogger<T>(typeof(T).FullName!, LoggingCategory.WebServer);
    }

    public void Dispose()
    {
    }
}
