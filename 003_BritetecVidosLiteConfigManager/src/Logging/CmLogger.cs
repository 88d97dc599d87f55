/*
 * Connects Microsoft.Extensions.Logging calls to the application's CmLog web-server log. Each
 * message is prefixed with the bracketed category name, and its level is mapped onto the smaller
 * LoggingType set before it is forwarded.
 */
using System;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Microsoft.Extensions.Logging;

namespace Britetec.VidosLite.ConfigManager.Logging;

public class CmLogger : ILogger
{
    private readonly string m_categoryName;
    private readonly LoggingCategory m_category;

    public CmLogger(string categoryName, LoggingCategory category)
    {
        m_categoryName = categoryName;
        m_category = category;
    }

    /// <summary>
    /// No scope object is created, so any scope state passed in is discarded.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state)
    {
        return null;
    }

    /// <summary>
    /// Every level reports as enabled, so this logger filters nothing out.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel)
    {
        return true;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (formatter == null)
        {
            throw new ArgumentNullException(nameof(formatter));
        }

        string message = $"[{m_categoryName}] " + formatter(state, exception);

        // Critical and Error both become Error, and Trace and Debug both become Debug; any other
        // level, including LogLevel.None, falls back to Info.
        LoggingType cmType = LoggingType.Info;
        switch (logLevel)
        {
            case LogLevel.Critical:
                cmType = LoggingType.Error;
                break;

            case LogLevel.Debug:
                cmType = LoggingType.Debug;
                break;

            case LogLevel.Error:
                cmType = LoggingType.Error;
                break;

            case LogLevel.Information:
                cmType = LoggingType.Info;
                break;

            case LogLevel.Trace:
                cmType = LoggingType.Debug;
                break;

            case LogLevel.Warning:
                cmType = LoggingType.Warning;
                break;

            default:
                cmType = LoggingType.Info;
                break;
        }

        CmLog.LogWebServer(m_categoryName, cmType, message);
    }
}
