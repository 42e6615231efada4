/*
 * Finds the glove receivers that show up as USB serial ports, opens each one, and keeps them
 * sorted into a left and a right slot. Scan queries WMI for Plug and Play devices and takes the
 * COM port from each matching name. It opens ports not seen before, drops ports missing for longer
 * than a grace period, and then fills each hand slot from the hand the receivers report. Opened
 * devices are subscribed, so their reads are forwarded through DeviceRead and their property
 * changes raise a ReceiverType change. Dropped ones are unsubscribed, disposed and announced
 * through DeviceDisconnect. Vibration, calibration and packet-loss calls look up the device in the
 * hand slot and send nothing to an empty slot.
 */
using System.ComponentModel;
using System.IO.Ports;
using VelbeDor.Events;
using VelbeDor.Models;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using System.Windows.Interop;
using VelbeDor.Setting;
using System.Text.RegularExpressions;
using System.Management;

namespace VelbeDor.Services
{
    public class DeviceManager : ModelBase, IDeviceManager
    {

        private readonly ILogger<DeviceManager> _logger;

        /// <summary>
        /// Holds exactly the Left and Right keys, which the constructor seeds. A value is null
        /// while no receiver is assigned to that hand, and Scan rewrites both values on every run.
        /// </summary>
        private readonly ConcurrentDictionary<HandType, DeviceModel> _devices = [];

        /// <summary>
        /// Every opened receiver, keyed by the COM port name taken from its friendly name, for
        /// example "COM3". A port is added only after it opens and is removed once it misses scans
        /// for longer than the grace period.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceModel> _devicesByDevId = [];

        /// <summary>
        /// How long a device may go unseen in a scan before it counts as lost.
        /// </summary>
        private static readonly TimeSpan DeviceScanLostGracePeriod = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Glove names from the latest WMI query, written through the out parameter on each Scan;
        /// null until the first Scan runs.
        /// </summary>
        private string[] GloveNames;

        private readonly object _scanLock = new object();

        /// <summary>
        /// Per-hand switches checked by SendVibration and SendVibration_V2. Both start enabled and
        /// are changed only by SetVibrationEnable.
        /// </summary>
        private bool LeftVibration = true;
        private bool RightVibration = true;
        /// <summary>
        /// 接收器模式：1对2 或 1对1
        /// </summary>
        public ReceiverType ReceiverType
        {
            get
            {
                // Returns the type of the first receiver the enumeration yields that is
                // adapter-connected and reports OneToOne or OneToTwo; receivers in any other state
                // are skipped.
                foreach (var device in _devicesByDevId.Values)
                {
                    if (device != null && device.ConnectStatus == DeviceConnectStatus.AdapterConnected)
                    {
                        if (device.ReceiverType == ReceiverType.OneToOne)
                        {
                            return ReceiverType.OneToOne;
                        }
                        else if (device.ReceiverType == ReceiverType.OneToTwo)
                        {
                            return ReceiverType.OneToTwo;
                        }
                    }
                }

                return ReceiverType.OneToTwo; // 默认返回1对2模式
            }
        }


        public event DeviceReadEventHandler? DeviceRead;
        /// <summary>
        /// Raised by Scan after a lost port is disposed, with the disposed device as both sender
        /// and argument.
        /// </summary>
        public event DeviceDisconnectEventHandler? DeviceDisconnect;

        /// <summary>
        /// Each member name is a WMI class name. GetHarewareInfo builds its query from the enum's
        /// text, so renaming a member changes the class that is queried; Scan queries
        /// Win32_PnPEntity.
        /// </summary>
        public enum HardwareEnum
        {
            // 硬件
            Win32_Processor,  //CPU 处理器
            Win32_PhysicalMemory,  //物理内存条
            Win32_Keyboard,  //键盘
            Win32_PointingDevice,  //点输入设备，包括鼠标。
            Win32_FloppyDrive,  //软盘驱动器
            Win32_DiskDrive,  //硬盘驱动器
            Win32_CDROMDrive,  //光盘驱动器
            Win32_BaseBoard,  //主板
            Win32_BIOS,  //BIOS 芯片
            Win32_ParallelPort,  //并口
            Win32_SerialPort,  //串口
            Win32_SerialPortConfiguration,  //串口配置
            Win32_SoundDevice,  //多媒体设置，一般指声卡。
            Win32_SystemSlot,  //主板插槽 (ISA & PCI & AGP)
            Win32_USBController,  //USB 控制器
            Win32_NetworkAdapter,  //网络适配器
            Win32_NetworkAdapterConfiguration,  //网络适配器设置
            Win32_Printer,  //打印机
            Win32_PrinterConfiguration,  //打印机设置
            Win32_PrintJob,  //打印机任务
            Win32_TCPIPPrinterPort,  //打印机端口
            Win32_POTSModem,  //MODEM
            Win32_POTSModemToSerialPort,  //MODEM 端口
            Win32_DesktopMonitor,  //显示器
            Win32_DisplayConfiguration,  //显卡
            Win32_DisplayControllerConfiguration,  //显卡设置
            Win32_VideoController,  //显卡细节。
            Win32_VideoSettings,  //显卡支持的显示模式。

            // 操作系统
            Win32_TimeZone,  //时区
            Win32_SystemDriver,  //驱动程序
            Win32_DiskPartition,  //磁盘分区
            Win32_LogicalDisk,  //逻辑磁盘
            Win32_LogicalDiskToPartition,  //逻辑磁盘所在分区及始末位置。
            Win32_LogicalMemoryConfiguration,  //逻辑内存配置
            Win32_PageFile,  //系统页文件信息
            Win32_PageFileSetting,  //页文件设置
            Win32_BootConfiguration,  //系统启动配置
            Win32_ComputerSystem,  //计算机信息简要
            Win32_OperatingSystem,  //操作系统信息
            Win32_StartupCommand,  //系统自动启动程序
            Win32_Service,  //系统安装的服务
            Win32_Group,  //系统管理组
            Win32_GroupUser,  //系统组帐号
            Win32_UserAccount,  //用户帐号
            Win32_Process,  //系统进程
            Win32_Thread,  //系统线程
            Win32_Share,  //共享
            Win32_NetworkClient,  //已安装的网络客户端
            Win32_NetworkProtocol,  //已安装的网络协议
            Win32_PnPEntity  //即插即用设备
        }

        public DeviceManager(ILogger<DeviceManager> logger)
        {
            _logger = logger;
            // Both keys exist from the start, so the indexer in GetDevices and the TryGetValue
            // lookups always find them, even before any scan.
            _devices.TryAdd(HandType.Left, null);
            _devices.TryAdd(HandType.Right, null);
        }


        /// <summary>
        /// Every device added to _devicesByDevId is subscribed here. UnsubscribeDevice must run
        /// before it is disposed so that no handler outlives it.
        /// </summary>
        private void SubscribeDevice(DeviceModel device)
        {
            device.OnDeviceRead += OnDeviceRead;
            device.PropertyChanged += OnDevicePropertyChanged;
        }

        private void UnsubscribeDevice(DeviceModel device)
        {
            device.OnDeviceRead -= OnDeviceRead;
            device.PropertyChanged -= OnDevicePropertyChanged;
        }

        /// <summary>
        /// Raised after each Scan and CloseDevice and on relevant device property changes, whether
        /// or not the computed ReceiverType actually differs.
        /// </summary>
        private void NotifyReceiverTypeChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReceiverType)));
        }

        private void Disconnect(DeviceModel deviceModel)
        {
            DeviceDisconnect?.Invoke(deviceModel, new DeviceDisconnectEventArgs(deviceModel));
        }

        /// <summary>
        /// 扫描接收器：打开新出现的串口，移除超时未出现的串口，按设备上报的左右手排列
        /// </summary>
        /// <returns>[0] 左手，[1] 右手，没有时为 null</returns>
        public IList<DeviceModel> Scan()
        {
            // Called from several Task.Run threads (load and every USB change), so one scan at a
            // time.
            lock (_scanLock)
            {
                // One timestamp serves the whole scan, so every port found in this pass gets the
                // same LastScanTime, and the lost check below compares against it.
                DateTime now = DateTime.Now;
                // Only names of devices whose DeviceID matches the receiver IDs come back here;
                // the glove name list lands in GloveNames as a side effect.
                foreach (string name in GetHarewareInfo(HardwareEnum.Win32_PnPEntity, "Name", out GloveNames))
                {
                    // The friendly name ends with the port, e.g. "USB-SERIAL CH340 (COM3)".
                    Match match = Regex.Match(name, @"\((COM\d+)\)");
                    if (!match.Success) continue;
                    // Group 1 is the port name alone, for example "COM3" out of "(COM3)", and
                    // serves as the dictionary key.
                    string port = match.Groups[1].Value;
                    // Known ports are not reopened; only their last-seen time is refreshed below.
                    if (!_devicesByDevId.TryGetValue(port, out DeviceModel device))
                    {
                        device = new DeviceModel(port, _logger) { FirstScanTime = now };
                        try
                        {
                            device.OpenDevice();
                        }
                        catch (Exception e)
                        {
                            // A port that cannot be opened yet (busy, still enumerating) is tried
                            // again on the next scan.
                            _logger.LogError(e.ToString());
                            device.Dispose();
                            continue;
                        }
                        SubscribeDevice(device);
                        // The device is recorded and subscribed only once OpenDevice has
                        // succeeded, so a failing port leaves no entry behind.
                        _devicesByDevId[port] = device;
                    }
                    device.LastScanTime = now;
                }

                // ConcurrentDictionary allows removal while its values are being enumerated. With
                // the 3 second grace period, a port last seen at 10.0 s survives a scan at 12.0 s
                // and is removed by one at 13.5 s.
                foreach (DeviceModel device in _devicesByDevId.Values)
                {
                    if (now - device.LastScanTime > DeviceScanLostGracePeriod)
                    {
                        _devicesByDevId.TryRemove(device.DeviceIdentifier, out _);
                        UnsubscribeDevice(device);
                        device.Dispose();
                        // Subscribers receive the device after it is disposed, so they can use its
                        // identity but not its port.
                        Disconnect(device);
                    }
                }

                // The hand comes from the glove's serial number, so it can change after the port
                // is opened; a receiver whose glove is linked wins over one that is not.
                foreach (HandType hand in new[] { HandType.Left, HandType.Right })
                {
                    // A hand with no receiver reporting it gets null. Among several candidates,
                    // the one with the highest HandConnectStatus value is taken.
                    _devices[hand] = _devicesByDevId.Values.Where(d => d.HandType == hand)
                        .OrderByDescending(d => d.HandConnectStatus).FirstOrDefault();
                }

                NotifyReceiverTypeChanged();
                return GetDevices();
            }
        }

        /// <summary>
        /// 获取首次连接时的设别，顺序为左，右
        /// </summary>
        /// <returns></returns>
        public List<DeviceModel> GetDevices()
        {
            // Always holds two entries, left then right, and either may be null. A new list is
            // built on each call, so callers can keep it.
            List<DeviceModel> devices = [];
            devices.Add(_devices[HandType.Left]);
            devices.Add(_devices[HandType.Right]);
            return devices;
        }

        public string[] GetGloveNames()
        {
            return GloveNames;
        }

        /// <summary>
        /// 获取电脑硬件信息
        /// </summary>
        /// <param name="hardType">硬件类型</param>
        /// <param name="propKey">硬件的详细参数</param>
        /// <returns></returns>
        private string[] GetHarewareInfo(HardwareEnum hardType, string propKey, out string[] device_names)
        {
            // Fills two lists in one pass: receiver port names for the first set of DeviceIDs and
            // glove names for the second, each skipping composite parent entries.
            List<string> serialDeviceNames = new List<string>();
            List<string> device_names_list = new List<string>();
            try
            {
                // The query text comes from the enum name, for example select * from
                // Win32_PnPEntity.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from " + hardType))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        // Devices without the requested property are skipped before their DeviceID
                        // is read.
                        if (mo.Properties[propKey].Value != null)
                        {  
                            if (mo.Properties["DeviceID"].Value.ToString().Contains("VID_1A86&PID_7523") || mo.Properties["DeviceID"].Value.ToString().Contains("VID_1A85&PID_7524") || mo.Properties["DeviceID"].Value.ToString().Contains("VID_1A86&PID_0001") || mo.Properties["DeviceID"].Value.ToString().Contains("VID_1209&PID_0001"))
                            {
                                string serialDeviceName = mo.Properties[propKey].Value.ToString();
                                if (!serialDeviceName.Contains("Composite"))
                                {
                                    serialDeviceNames.Add(serialDeviceName);
                                }

                            }

                            if (mo.Properties["DeviceID"].Value.ToString().Contains("VID_1915&PID_521F"))
                            {
                                string device_name_str = mo.Properties[propKey].Value.ToString();
                                if (!device_name_str.Contains("Composite")&& !device_name_str.Contains("Verbundgerät"))
                                {
                                    device_names_list.Add(device_name_str);
                                }
                           
                            }
                        }
                    }
                }

                device_names = device_names_list.ToArray();
                return serialDeviceNames.ToArray();
            }
            catch (Exception e)
            {
                // Any exception ends the enumeration, and both lists keep whatever was gathered
                // before it, so a scan can see a partial set of ports.
                _logger.LogError(e.ToString());
                device_names = device_names_list.ToArray();
                return serialDeviceNames.ToArray();
            }
        }

        /// <summary>
        /// 设备属性变更事件
        /// </summary>
        private void OnDevicePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // 当连接方式或连接状态发生变化时，重新通知接收器类型
            if (e.PropertyName == nameof(DeviceModel.ReceiverType) ||
                e.PropertyName == nameof(DeviceModel.ConnectStatus) ||
                e.PropertyName == nameof(DeviceModel.HandType))
            {
                NotifyReceiverTypeChanged();
            }
        }

        private void OnDeviceRead(object? sender, DeviceReadEventArgs e)
        {
            // The original device stays the sender, so listeners can tell which receiver produced
            // the data.
            DeviceRead?.Invoke(sender, e);
        }

        /// <summary>
        /// 关闭已打开的设备
        /// </summary>
        public void CloseDevice()
        {
            // 释放已有设备
            foreach (var kv in _devices)
            {
                // Each assigned receiver is unsubscribed before disposal so that no late event
                // reaches this manager.
                if (kv.Value != null)
                {
                    UnsubscribeDevice(kv.Value);
                    kv.Value.Dispose();
                    // The key is kept with a null value rather than removed, so GetDevices and the
                    // lookups still find both hands.
                    _devices[kv.Key] = null!;
                }
            }

            // 触发接收器类型更新事件
            NotifyReceiverTypeChanged();
        }

        /// <summary>
        /// 下发手套震动
        /// </summary>
        /// <param name="hand">指向左右手，左0右1</param>
        /// <param name="address">震动马达地址，0大拇指，1食指，2中指，3无名指，4小指</param>
        /// <param name="time">震动时间 单位ms</param>
        /// <param name="stren">震动频率 单位hz</param>
        public bool SendVibration(HandType hand, byte address, byte time, byte stren)
        {
            // TryGetValue always succeeds for Left and Right because the constructor seeds both
            // keys. The method therefore returns true even when that slot is null and nothing is
            // sent; false means vibration is turned off for that hand.
            if (_devices.TryGetValue(hand, out var device))
            {
                if (hand == HandType.Left && !LeftVibration) return false;
                if (hand == HandType.Right && !RightVibration) return false;
                device?.Pc2Mcu_SendVibration(1, address, time, stren);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Uses the same hand lookup and vibration switches as SendVibration, passing rate,
        /// strength and time through to the device's second vibration command.
        /// </summary>
        public bool SendVibration_V2(HandType hand, byte address, short rate, short stren, short time)
        {
            if (_devices.TryGetValue(hand, out var device))
            {
                if (hand == HandType.Left && !LeftVibration) return false;
                if (hand == HandType.Right && !RightVibration) return false;
                device?.Pc2Mcu_SendVibration_V2(1, address, rate, stren, time);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 下发控制器校准指令 
        /// </summary>
        /// <param name="hand">0左1右</param>
        /// <param name="calibraiton_type">0挥动校准1单指轻击校准2将手放在阻挠面上的校准3重置校准4仅保存磁场校准结果</param>
        public bool ControllerCalibration(HandType hand, byte calibraiton_type)
        {
            // Ignores the vibration switches. Like the vibration calls, it returns true for an
            // empty Left or Right slot.
            if (_devices.TryGetValue(hand, out var device))
            {
                device?.Pc2Mcu_ControllerCalibration(calibraiton_type);
                return true;
            }
            return false;
        }

        public void SetVibrationEnable(HandType handType, bool enable)
        {
            // Any hand value other than Left sets the right-hand switch.
            if (handType == HandType.Left)
            {
                LeftVibration = enable;
            }
            else {
                RightVibration = enable;
            }
        }

        public int GetPacketLoss(HandType hand)
        {
            if (_devices.TryGetValue(hand, out var device))
            {
                // An empty slot reports zero loss, the same as a device that has no loss.
                return device?.GetPacketLoss() ?? 0;
            }
            else
            {
                return 0;
            }
        }

    }


}
