/*
 * Contract for the device manager: scan for devices, list them and their glove names, close the
 * device, report the receiver type, and raise read, disconnect and property-change events.
 */
using System.Collections.Generic;
using System.ComponentModel;
using VelbeDor.Events;
using VelbeDor.Models;


namespace VelbeDor.Services
{
    public interface IDeviceManager : INotifyPropertyChanged
    {
        ReceiverType ReceiverType { get; }
        IList<DeviceModel> Scan();
        List<DeviceModel> GetDevices();
        string[] GetGloveNames();
        void CloseDevice();
        event DeviceReadEventHandler? DeviceRead;
        event DeviceDisconnectEventHandler? DeviceDisconnect;
    }
}
