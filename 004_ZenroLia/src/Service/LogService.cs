/*
 * Each level method and the Microsoft.Extensions.Logging Log call funnel into Write, which formats
 * one timestamped entry and appends it to the file under a lock; Debug alone skips Write. The same
 * instance serves as both the provider and the logger for every category.
 */
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ZenroLia.Framework;

namespace ZenroLia.Service;

/// <summary>
/// Logging service: Info and above are appended to %LocalAppData%\ZenroLia\ZenroLia.log; Debug goes only
/// to the debug output. It is also the ILoggerProvider (and its ILogger) for Microsoft.Extensions.Logging.
/// </summary>
[ServiceRegister(ParentType = typeof(ILogService), Lifetime = ServiceLifetime.Singleton)]
public sealed class LogService : ILogService, ILoggerProvider, ILogger
{
    private static readonly string LogPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenroLia", "ZenroLia.log");

    private readonly object _lock = new();

    public void Debug(string message) => System.Diagnostics.Debug.WriteLine(message);

    public void Info(string message) => Write("INF", message, null);

    public void Warn(string message) => Write("WRN", message, null);

    public void Warn(string message, Exception ex) => Write("WRN", message, ex);

    public void Error(string message, Exception ex) => Write("ERR", message, ex);

    /// <summary>
    /// Every category gets this same instance, so category names never reach the file.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => this;

    /// <summary>
    /// None is excluded separately because it is the highest level and would otherwise pass the
    /// comparison; Trace and Debug are dropped.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information && logLevel != LogLevel.None;

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        // The level tag here is the enum name, such as Warning, not the three-letter tags that
        // Info, Warn and Error write.
        if (IsEnabled(logLevel))
            Write(logLevel.ToString(), formatter(state, exception), exception);
    }

    public void Dispose()
    {
    }

    private void Write(string level, string message, Exception? ex)
    {
        // An exception's text follows the message on its own lines, and every entry ends with a
        // newline.
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{(ex is null ? "" : Environment.NewLine + ex)}{Environment.NewLine}";
        lock (_lock)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
                File.AppendAllText(LogPath, line);
            }
            catch (IOException)
            {
                // A line that cannot be written to the file does not affect the caller.
            }
        }
    }
}
