using System.Collections.Concurrent;
using System.Net;
using Xunit;

namespace Program.Tests.Velbe;

/// <summary>
/// Plays the SteamVR driver's settings address on loopback (127.0.0.1:53060): keeps each posted
/// path and body and answers 200.
/// </summary>
public sealed class DriverSettingsListener : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly BlockingCollection<(string Path, string Body)> _posts = new();

    public DriverSettingsListener()
    {
        _listener.Prefixes.Add("http://127.0.0.1:53060/");
        _listener.Start();
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                using (var reader = new StreamReader(context.Request.InputStream))
                    _posts.Add((context.Request.Url!.AbsolutePath, await reader.ReadToEndAsync()));
                context.Response.Close();
            }
        });
    }

    /// <summary>The next post, waited for up to 10 s.</summary>
    public (string Path, string Body) Next()
    {
        Assert.True(_posts.TryTake(out var post, TimeSpan.FromSeconds(10)), "no post reached the driver's settings address");
        return post;
    }

    public int Count => _posts.Count;

    public void Dispose() => _listener.Close();
}
