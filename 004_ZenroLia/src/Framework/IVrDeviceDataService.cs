/*
 * Contract for the HUD's device link: Start and Stop it, receive status and server commands
 * through events, request status, or send a VrCommand whose Task reports a bool.
 */
namespace ZenroLia.Framework
{
    /// <summary>
    /// VR HUD 使用的设备数据通信服务接口。
    /// </summary>
    public interface IVrDeviceDataService
    {
        event Action<VrDeviceStatus>? StatusUpdated;
        event Action<VrServerCommand>? ServerCommandReceived;

        bool IsConnected { get; }

        void Start();
        void Stop();

        Task<VrDeviceStatus> RequestStatusAsync();
        Task<bool> SendCommandAsync(VrCommand command, CancellationToken cancellationToken = default);
    }
}
