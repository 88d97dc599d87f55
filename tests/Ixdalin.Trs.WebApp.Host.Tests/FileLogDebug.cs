using System;
using Microsoft.Extensions.Logging;
namespace Ixdalin.Trs.WebApp.Host.Tests {
 public sealed class FileLogProvider : ILoggerProvider { public ILogger CreateLogger(string c) => new L(c); public void Dispose(){}
  sealed class L(string c) : ILogger { public IDisposable BeginScope<T>(T s) => null; public bool IsEnabled(LogLevel l) => l >= LogLevel.Warning;
   public void Log<T>(LogLevel l, EventId e, T s, Exception ex, Func<T, Exception, string> f) { lock(typeof(L)) System.IO.File.AppendAllText("/tmp/webhost-h8.log", $"{l} {c}: {f(s, ex)} {ex}\n"); } } } }
