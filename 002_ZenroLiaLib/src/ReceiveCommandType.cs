namespace ZenroLiaLib
{
    /// <summary>
    /// Values match byte 3 of a received frame.
    /// </summary>
    public enum ReceiveCommandType : byte
    {
        None = 0x00,
        ADC_IMU_16 = 0x01,  // ADC_IMU(16bit)
        BATTERY_VOLTAGE_DATA = 0x05,// Battery voltage data
        PAIRING_MODE = 0x0C, // Pairing mode
        RSSI = 0x1E, // Received signal strength
        GET_DEVICE_INFO_RESULT = 0x0B, // Get device info
        GET_CHANEL_RESULT = 0x09, // Get channel
        SET_CHANEL_RESULT = 0x08, //	Set channel
        LINK_STATUS = 0x07, // Get serial number
    }
}
