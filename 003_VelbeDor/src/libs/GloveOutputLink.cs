using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using VelbeDor.Models;
using VelbeDor.Services;
using VR_Driver.libs;

namespace VelbeDor.libs
{
    /// <summary>
    /// Haptics from the SteamVR driver to the glove, the counterpart of GloveInputLink: reads the
    /// driver's Output records (duration in s, frequency in Hz, amplitude 0-1) for one hand from the
    /// pipe vrapplication\output\lorritra\v2\{left,right} and sends each to the glove. A timer
    /// reconnects every 2 s until Dispose.
    /// </summary>
    public class GloveOutputLink
    {
        private readonly HandType _handType;
        private readonly ILogger<MainWindow> _logger;
        private readonly DeviceManager _deviceManager;
        private readonly string _pipeName;
        private readonly Timer _timer;
        private NamedPipeClientStream? _pipe;
        private volatile bool _disposed;

        public GloveOutputLink(HandType handType, ILogger<MainWindow> logger, MainWindow mainWindow, DeviceManager deviceManager, CalibrationManager calibrationManager)
        {
            _handType = handType;
            _logger = logger;
            _deviceManager = deviceManager;
            _pipeName = @"vrapplication\output\lorritra\v2\" + (handType == HandType.Right ? "right" : "left");
            _timer = new Timer(OnConnect, null, 0, 2000);
        }

        private void OnConnect(object? state)
        {
            if (_disposed || _pipe != null)
                return;

            var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.In);
            try
            {
                // Short timeout: the driver may not be running; the next tick tries again.
                pipe.Connect(50);
            }
            catch (Exception)
            {
                pipe.Dispose();
                return;
            }
            _pipe = pipe;
            Task.Run(() => ReadOutputs(pipe));
        }

        private void ReadOutputs(NamedPipeClientStream pipe)
        {
            byte[] buffer = new byte[Marshal.SizeOf<Output>()];
            try
            {
                while (!_disposed)
                {
                    pipe.ReadExactly(buffer);
                    Output output = MemoryMarshal.Read<Output>(buffer);
                    // SendVibration_V2 takes the strength in thousandths and the time in ms.
                    _deviceManager.SendVibration_V2(_handType, 2, (short)output.frequency, (short)(output.amplitude * 1000), (short)(output.duration * 1000));
                }
            }
            catch (Exception ex)
            {
                // The driver closed the pipe (or this link was disposed): reconnect on the next tick.
                _logger.LogDebug(ex, "Haptics pipe {Pipe} closed", _pipeName);
            }
            finally
            {
                pipe.Dispose();
                _pipe = null;
            }
        }

        public void Dispose()
        {
            _disposed = true;
            _timer.Dispose();
            _pipe?.Dispose();
        }
    }
}
