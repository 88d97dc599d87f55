/*
 * Generic ILogger<T> adapter that builds one non-generic CmLogger from the given category name and
 * logging category and passes scopes, level checks and log entries to it unchanged.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Britetec.VidosLite.ConfigManager.Logging;

public class CmLogger<T> : ILogger<T>
{
    private readonly CmLogger m_innerLogger;

    public CmLogger(string categoryName, LoggingCategory category)
    {
        m_innerLogger = new CmLogger(categoryName, category);
    }

    public IDisposable? BeginScope<TState>(TState state)
    {
        return m_innerLogger.BeginScope(state);
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return m_innerLogger.IsEnabled(logLevel);
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        m_innerLogger.Log(logLevel, eventId, state, exception, formatter);
    }
}
