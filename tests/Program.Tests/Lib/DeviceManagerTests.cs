/*
 * Tests how DeviceManager scans ports, using an in-memory port list and TestDevice, whose Connect
 * and Disconnect only set its state. Each test runs ScanAsync once or twice. It then checks which
 * devices the manager keeps, how often Disconnect ran and how many devices the factory built.
 * Together they show four cases: a listed port is connected on the first scan; a silent device is
 * dropped and closed on the next scan; a failed port gets a new device on the next scan; and a
 * device left in LinkUp is closed rather than kept.
 */
using Xunit;
using ZenroLiaLib;

namespace Program.Tests.Lib;

public class DeviceManagerTests
{
    /// <summary>
    /// Gives back the same names on every enumeration, so each scan sees the same ports.
    /// </summary>
    class Ports(params string[] names) : IDeviceEnumerator
    {
        public Task<IEnumerable<string>> EnumerateDeviceAsync() => Task.FromResult<IEnumerable<string>>(names);
    }

    // A device whose Connect ends in the given state.
    class TestDevice : DefaultDevice
    {
        /// <summary>
        /// Counts Disconnect calls so a test can check that a dropped device was closed exactly
        /// once.
        /// </summary>
        public int Disconnects;
        public TestDevice(string port, DeviceState connected) : base(port)
        {
            Connect = () => State = connected;
            Disconnect = () => { Disconnects++; return State = DeviceState.Disconnected; };
        }
        /// <summary>
        /// Moves LastUpdate a minute into the past, which is old enough for the next scan to drop
        /// the device, as the first test checks.
        /// </summary>
        public void GoSilent() => LastUpdate = DateTime.Now.AddMinutes(-1);
    }

    [Fact]
    public async Task ConnectsNewPortAndDropsSilentDevice()
    {
        var created = new List<TestDevice>();
        var manager = new DeviceManager(new Ports("COM5"), port => { created.Add(new TestDevice(port, DeviceState.Connected)); return created[^1]; });
        await manager.ScanAsync();
        var device = Assert.Single(manager.Devices);
        Assert.Same(created[0], device);
        Assert.Equal(DeviceState.Connected, device.State);

        created[0].GoSilent();
        await manager.ScanAsync();
        Assert.Empty(manager.Devices);
        Assert.Equal(1, created[0].Disconnects);
        // Only one device was ever built, so the scan that dropped the silent device did not build
        // a new one for COM5 in the same pass.
        Assert.Single(created);
    }

    [Fact]
    public async Task RetriesPortThatFailed()
    {
        // The first device built ends Disconnected and the second ends Connected; a third factory
        // call would throw, because Dequeue on an empty queue throws.
        var states = new Queue<DeviceState>([DeviceState.Disconnected, DeviceState.Connected]);
        var manager = new DeviceManager(new Ports("COM5"), port => new TestDevice(port, states.Dequeue()));
        await manager.ScanAsync();
        Assert.Empty(manager.Devices);
        // The second scan builds a fresh device for the same port rather than reusing the failed
        // one.
        await manager.ScanAsync();
        Assert.Equal(DeviceState.Connected, Assert.Single(manager.Devices).State);
    }

    [Fact]
    public async Task DisconnectsDeviceItDoesNotKeep()
    {
        // A link that came up without the device being identified is not kept, so it is closed.
        var device = new TestDevice("COM5", DeviceState.LinkUp);
        var manager = new DeviceManager(new Ports("COM5"), port => device);
        await manager.ScanAsync();
        Assert.Empty(manager.Devices);
        Assert.Equal(1, device.Disconnects);
    }
}
