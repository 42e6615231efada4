/*
 * Gives byte codes for the PC/MCU packet protocol, grouped in nested structs by field: data type,
 * device id, body address and command. It also gives check_num, an additive checksum over a frame
 * buffer. The defaults in Mcu2PcProto match these codes: MCU device, General address, ADC_IMU_16
 * command and AngleAndAbduceData type. Because the codes are const bytes, callers can write them
 * straight into frame bytes or match them in a switch.
 */
using System;

namespace VelbeDor.Models
{
    [Serializable()]
    static class Pc2McuProto
    {
        /// <summary>
        /// Adds buffer[2] through buffer[size - 2] into one byte, so the first two bytes and the
        /// final byte of the frame are left out of the sum.
        /// </summary>
        public static byte check_num(byte[] buffer, int size)
        {
            // The byte sum wraps modulo 256; for example, bytes 200 and 100 leave 44.
            byte allSum = 0;
            // If size is below 4 the loop never runs and the result is 0; buffer must hold at
            // least size - 1 bytes.
            for (int i = 2; i < size - 1; i++)
            {
                allSum += buffer[i];
            }
            return allSum;
        }
        /* Datatype ID */
        public struct DataType
        {
            /// <summary>
            /// Code 1 is the DataType default in Mcu2PcProto.
            /// </summary>
            public const byte AngleAndAbduceData = 1;
            public const byte AngleData = 2;
            public const byte IMUData = 3;
            public const byte AbduceData = 4;
            public const byte AccelerationData = 5;
            public const byte GyroData = 6;
            public const byte OffsetData = 7;
            public const byte AllData = 200;
            public const byte OtherData = 255;

        }
        /* DeviceID ID */
        public struct DeviceID
        {
            /// <summary>
            /// MCU, 10, is the DeviceID default in Mcu2PcProto.
            /// </summary>
            public const byte PC = 160;
            public const byte MCU = 10;
        }
 
        /* HumanAddress ID */
        public struct HumanAddress
        {
            /// <summary>
            /// General, 1, is the Address default in Mcu2PcProto.
            /// </summary>
            public const byte General = 1;
            public const byte LeftHand = 2;
            public const byte RightHand = 3;
            public const byte LeftKneecap = 4;
            public const byte RightKneecap = 5;
            public const byte OtherAddress = 255;
        }

        public struct CommandType
        {
            /// <summary>
            /// ADC_IMU_16, 1, is the CommandType default in Mcu2PcProto.
            /// </summary>
            public const byte ADC_IMU_16 = 1;
            public const byte IMU_16 = 2;
            public const byte BUTTON_STATUS_INFO = 3; // PC 读取手套按键状态
            public const byte SHAKE_CONTROLLER_COMMAND = 4;
            public const byte BATTERY_VOLTAGE_DATA = 5; // PC 读取手套电池电量
            public const byte DEVICE_SERIAL_NUM = 6; // PC 读取手套设备序列号
            /// <summary>
            /// PC 获取手套连接Link的状态
            /// </summary>
            public const byte LINK_STATUS = 7;
            /// <summary>
            /// PC 修改手套 无线 通道
            /// 修改通 需要重启手套
            /// </summary>
            public const byte SET_CHANNEL = 8;
            /// <summary>
            /// PC 获取手套 无线 通道
            /// </summary>
            public const byte GET_CHANNEL = 9;
            /// <summary>
            /// 手套误差标校， mcu使用IMU计算9轴误差数值 通知 pc是否完成
            /// </summary>
            public const byte CalibrationState9 = 10;

            /// <summary>
            /// PC 获取手套设备信息
            /// </summary>
            public const byte GET_DEVICE_INFO = 11;
            /// <summary>
            /// PC 获取手套设备配对状态
            /// </summary>
            public const byte PAIRING_MODE = 12;

            public const byte PAIRING_MODE_1TO2 = 30;
            public const byte HEARTBEAT_INFO = 104; // pc 发送 心跳包 
            public const byte CONTROLLER_CALIBRATION = 204;
            public const byte SHAKE_CONTROLLER_COMMAND_V2 = 206; // 指令 2 版本 震动
            public const byte STOP_SEND_DATA_COMMAND = 160; // pc 发送 停止接收数据包
            public const byte SetHz = 200; // pc 发送 设置 IMU 频率 100 ? 200 ? 
            // DebugAngleX的最后一个字节，为数据元素个数 Count
            public const byte DebugAngle1 = 0xC9;
            public const byte DebugAngle2 = 0xCA;
            public const byte DebugAngle3 = 0xCB;

            public const byte DebugAngle4 = 0xCC;
            public const byte DebugAngle5 = 0xCD;
            public const byte DebugAngle6 = 0xCE;

            public const byte DebugAngle7 = 0xCF;
            /// <summary>
            /// The STRING_ codes 0xD0 to 0xD2 sit between DebugAngle7 and DebugAngle11 in the same
            /// numeric run.
            /// </summary>
            public const byte STRING_ADC_DATA = 0xD0;

            public const byte STRING_ADC_IMU_DATA = 0xD1;
            public const byte STRING_IMU_DATA = 0xD2;
            public const byte DebugAngle11 = 0xD3;
            public const byte DebugAngle12 = 0xD4;
            /// <summary>
            /// The DebugAbduce codes continue the run from 0xD5 to 0xD7.
            /// </summary>
            public const byte DebugAbduce1 = 0xD5;
            public const byte DebugAbduce2 = 0xD6;
            public const byte DebugAbduce3 = 0xD7;
        }
    }
}
