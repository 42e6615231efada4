// The library's caller: finds the glove receivers, prints each one's serial number and latest
// angles for a few seconds, then disconnects them.
// Usage: ZenroLiaExample [port ...]   (ports are found through WMI on Windows)
using ZenroLiaHost;
using ZenroLiaLib;

IDeviceEnumerator ports = OperatingSystem.IsWindows() ? new WMIDeviceEnumerator() : new PortList(args);
var manager = new DeviceManager(ports, port => new OnWindowsDevice(port));
for (int i = 0; i < 10; i++)
{
    await manager.ScanAsync();
    foreach (var device in manager.Devices)
        Console.WriteLine($"{device.PortName}: SN {device.SN}, ADC {device.LatestADC}");
    await Task.Delay(500);
}
foreach (var device in manager.Devices)
    device.Disconnect();

// Ports named on the command line, where there is no WMI.
class PortList(string[] names) : IDeviceEnumerator
{
    public Task<IEnumerable<string>> EnumerateDeviceAsync() => Task.FromResult<IEnumerable<string>>(names);
}
