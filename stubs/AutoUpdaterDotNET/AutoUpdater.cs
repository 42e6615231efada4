// Stand-in for the AutoUpdater.NET package (namespace AutoUpdaterDotNET), which no registry here
// serves; only the members VelbeDor calls. Start fetches the update XML
// (<item><version/><url/><mandatory/></item>), compares its version with the installed assembly's
// and raises CheckForUpdateEvent on the caller's synchronisation context; DownloadUpdate saves the
// installer to DownloadPath and starts it. There is no built-in dialog, so ReportErrors changes
// nothing.
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Xml.Linq;

namespace AutoUpdaterDotNET;

public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

public class Mandatory
{
    public bool Value { get; set; }
}

public class UpdateInfoEventArgs : EventArgs
{
    public Exception? Error { get; set; }
    public bool IsUpdateAvailable { get; set; }
    public Mandatory Mandatory { get; set; } = new();
    public string? CurrentVersion { get; set; }
    public Version? InstalledVersion { get; set; }
    public string? DownloadURL { get; set; }
}

public static class AutoUpdater
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    public static event CheckForUpdateEventHandler? CheckForUpdateEvent;
    public static string? DownloadPath { get; set; }
    public static bool ReportErrors { get; set; }

    public static void Start(string appCast, Assembly? myAssembly = null)
    {
        var args = new UpdateInfoEventArgs { InstalledVersion = (myAssembly ?? Assembly.GetEntryAssembly())?.GetName().Version };
        var context = SynchronizationContext.Current;
        _ = Task.Run(async () =>
        {
            try
            {
                var item = XDocument.Parse(await Http.GetStringAsync(appCast)).Root!;
                args.CurrentVersion = (string?)item.Element("version");
                args.DownloadURL = (string?)item.Element("url");
                args.Mandatory.Value = (bool?)item.Element("mandatory") ?? false;
                args.IsUpdateAvailable = Version.Parse(args.CurrentVersion!) > args.InstalledVersion;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                // A request that failed or timed out comes to the caller as a WebException, which
                // it reads as an unreachable server.
                args.Error = new WebException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            if (context == null)
                CheckForUpdateEvent?.Invoke(args);
            else
                context.Post(_ => CheckForUpdateEvent?.Invoke(args), null);
        });
    }

    /// <summary>Returns true once the installer is saved and started, so the caller can exit.</summary>
    public static bool DownloadUpdate(UpdateInfoEventArgs args)
    {
        var uri = new Uri(args.DownloadURL!);
        var file = Path.Combine(DownloadPath ?? Path.GetTempPath(), Path.GetFileName(uri.LocalPath));
        File.WriteAllBytes(file, Http.GetByteArrayAsync(uri).GetAwaiter().GetResult());
        Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        return true;
    }
}
