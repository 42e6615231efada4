/*
 * Event payload naming the device model that disconnected; the constructor sets it once and it is
 * read-only afterwards.
 */
using VelbeDor.Models;

namespace VelbeDor.Events
{
    public class DeviceDisconnectEventArgs : EventArgs
    {
        public DeviceDisconnectEventArgs(DeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
        }

        public DeviceModel DeviceModel { get; }
    }

}
