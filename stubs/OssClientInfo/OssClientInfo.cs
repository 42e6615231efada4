// Stand-in for the maker's private settings helper (namespace OssClientInfo), which is not public;
// only the members VelbeDor calls. It says where the update server and the telemetry store are.
// Each value is read from an environment variable and defaults to this machine: the update server
// at 127.0.0.1 (test server 127.0.0.1:8080), the store in a local folder (see stubs/Aliyun.OSS).
namespace OssClientInfo;

public static class IPInfo
{
    /// <summary>host[:port] of the update server.</summary>
    public static string GetUpdateIPAddress() => Settings.Read("OSSCLIENTINFO_UPDATE_HOST", "127.0.0.1");

    public static string GetUpdateIPAddress_Test() => Settings.Read("OSSCLIENTINFO_UPDATE_HOST_TEST", "127.0.0.1:8080");
}

public static class OssClientInfo
{
    public static string GetEndpoint() => Settings.Read("OSSCLIENTINFO_OSS_ENDPOINT",
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OssClientInfo", "oss"));

    public static string GetAccessKeyId() => Settings.Read("OSSCLIENTINFO_OSS_KEY_ID", "");

    public static string GetAccessKeySecret() => Settings.Read("OSSCLIENTINFO_OSS_KEY_SECRET", "");

    public static string GetBucketName() => Settings.Read("OSSCLIENTINFO_OSS_BUCKET", "telemetry");
}

internal static class Settings
{
    internal static string Read(string name, string fallback) =>
        Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : fallback;
}
