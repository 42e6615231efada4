using Aliyun.OSS;

namespace VelbeDor.Services;

public sealed partial class TelemetryService
{
    /// <summary>
    /// Creates the store client from the OssClientInfo settings when there is none yet.
    /// </summary>
    private void EnsureOssClientUnsafe()
    {
        _ossClient ??= new OssClient(
            OssClientInfo.OssClientInfo.GetEndpoint(),
            OssClientInfo.OssClientInfo.GetAccessKeyId(),
            OssClientInfo.OssClientInfo.GetAccessKeySecret());
    }
}
