/*
 * Handler signatures that pair a sender with each event payload; IDeviceManager declares its
 * DeviceRead and DeviceDisconnect events with two of them.
 */
namespace VelbeDor.Events
{
    public delegate void CalibrationEventHandler(object sender, CalibrationEventArgs e);
    public delegate void DeviceDisconnectEventHandler(object sender, DeviceDisconnectEventArgs e);
    public delegate void DeviceReadEventHandler(object sender, DeviceReadEventArgs e);
    public delegate void GloveInputLinkEventHandler(object sender, GloveInputLinkEventArgs e);
}
