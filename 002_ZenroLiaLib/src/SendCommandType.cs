/*
 * Command bytes written at offset 3 by CommandDataBuilder.BuildMessage. Link status, channel,
 * device info and pairing share their values with ReceiveCommandType.
 */
namespace ZenroLiaLib
{
    public enum SendCommandType : byte
    {

        StartDataReceive = 0x01,
        StopDataReceive = 0xA0,
        GetSerialNum = 0x06,
        GetLinkStatus = 0x07,
        GetChannel = 0x09,
        SetChannel = 0x08,
        GetDeviceInfo = 0x0B,
        SendVibrationV1 = 0x04,
        SendVibrationV2 = 0xCE,
        OperatePairingMode = 0x0C,
        ControllerCalibration = 0xCC
    }
}
