using System.IO.Ports;


namespace VelbeDor.Models
{
    /// <summary>
    /// 设备状态
    /// </summary>
    public enum DeviceConnectStatus
    {
        Init = 0, //初始化
        AdapterConnected = 1,//配接器已连接
    }

    /// <summary>
    /// 错误代码
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Unknown is -1 and success is 0; failure codes start at 10001.
        /// </summary>
        UDE_ERROR_UNKNOW = -1,
        UDE_ERROR_SUCCESS = 0,
        UDE_ERROR_INIT_FAILED = 10001, //初始化失败
        UDE_ERROR_PARAMETERS_NULL = 10002, //参数都是空
        UDE_ERROR_DEVICE_CONNECTED = 10003, //设备已连接
        UDE_ERROR_DEVICE_DISCONNECTED = 10004, //设备已断开
    }

    /// <summary>
    /// 手连接状态
    /// </summary>
    public enum HandConnectStatus
    {
        /// <summary>
        /// With -1 first, the remaining members count from 0: HandConnected 0 up to NormalWorking
        /// 5.
        /// </summary>
        HandDisconnected = -1, //设备已断开
        HandConnected,//手已连接
        SerialNumError,//序列号错误
        VersionError,//版本号错误
        DataConnecting,//数据传输中
        PendingCalibration,//待校正
        NormalWorking,//正常工作
    }
}
