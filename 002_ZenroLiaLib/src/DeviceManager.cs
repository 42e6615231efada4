/*
 * Tracks devices by port name in a concurrent map filled by ScanAsync. A scan enumerates port
 * names and creates and connects a device for each port not yet tracked. It keeps the device if
 * its state carries the Identifying flag. It then removes and disconnects every tracked device
 * whose LastUpdate is older than DeviceDataTimeout milliseconds.
 */
using System.Collections.Concurrent;

namespace ZenroLiaLib
{
    public class DeviceManager
    {
        private readonly IDeviceEnumerator _deviceEnumerator;
        private Func<string, IDevice>? _createDevice;
        private readonly ConcurrentDictionary<string, IDevice> _devices;
        /// <summary>
        /// Returns an array copy, so enumerating it is unaffected by later scans.
        /// </summary>
        public IEnumerable<IDevice> Devices => _devices.Values.ToArray();
        public int DeviceDataTimeout { get; set; }
        /// <param name="deviceEnumerator">设备枚举器</param>
        /// <param name="createDevice">设备创建函数</param>
        /// <param name="deviceDataTimeout">设备超时时间</param>
        public DeviceManager(IDeviceEnumerator deviceEnumerator, Func<string, IDevice>? createDevice = null, int deviceDataTimeout = 1200)
        {
            _deviceEnumerator = deviceEnumerator;
            _createDevice = createDevice;
            _devices = new ConcurrentDictionary<string, IDevice>();
            DeviceDataTimeout = deviceDataTimeout;
        }

        public async Task ScanAsync()
        {
            var ports = await _deviceEnumerator.EnumerateDeviceAsync();
            foreach (var port in ports)
            {
                if (_devices.ContainsKey(port))
                    continue;
                // Without a factory, every new port yields null and is only logged.
                var dev = _createDevice?.Invoke(port);
                if (dev == null)
                {
                    Console.WriteLine("设备创建结果为空，请检查创建函数");
                    continue;
                }
                // The returned state is ignored; the check below reads State, and Connected and
                // Reading both contain the Identifying flag.
                dev.Connect();
                // Only devices that reached at least Identifying are kept; one that is not is
                // disconnected unless it already is, so a link it opened is closed, and its port is
                // tried again next scan.
                if (dev.State.HasFlag(DeviceState.Identifying))
                    _devices.TryAdd(port, dev);
                else if (dev.State != DeviceState.Disconnected)
                    dev.Disconnect();
            }
            // 移除超时设备
            var remove = 
                from x in _devices.Values 
                where (DateTime.Now - x.LastUpdate > TimeSpan.FromMilliseconds(DeviceDataTimeout))
                select x.PortName;
            // With the default of 1200 ms, a device whose LastUpdate is 1.5 s old is removed and
            // disconnected.
            foreach (var item in remove)
            {
                // If the port is already gone, removed is null and nothing is disconnected.
                _devices.TryRemove(item, out var removed);
                if (removed != null)
                    removed.Disconnect();
            }
        }
    }
}
