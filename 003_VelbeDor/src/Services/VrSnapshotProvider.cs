/*
 * Builds the status snapshot that the pipe server pushes to the VR client every second. The space
 * part re-reads the selected preset index from app configuration, plus the stored value string for
 * the custom slot, and turns them into a pose through VrSpacePresets. The hand parts take the
 * first left and first right device from DeviceManager and map their connection state to
 * VrHandState. A failure in any part is logged, and that part is returned partly filled instead of
 * failing the whole snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Logging;
using VelbeDor.Models;

namespace VelbeDor.Services
{
    /// <summary>
    /// 按需组装 VR 客户端需要的只读状态快照。
    /// </summary>
    public class VrSnapshotProvider
    {
        private readonly DeviceManager _deviceManager;
        private readonly ILogger<VrSnapshotProvider> _logger;

        public VrSnapshotProvider(DeviceManager deviceManager, ILogger<VrSnapshotProvider> logger)
        {
            _deviceManager = deviceManager;
            _logger = logger;
        }

        /// <summary>
        /// 生成当前快照。
        /// </summary>
        public VrDeviceStatus Build()
        {
            var snapshot = new VrDeviceStatus
            {
                Space = BuildSpace()
            };

            var devices = _deviceManager.GetDevices();
            snapshot.Left = BuildHand(devices.FirstOrDefault(d => d != null && d.HandType == HandType.Left), HandType.Left);
            snapshot.Right = BuildHand(devices.FirstOrDefault(d => d != null && d.HandType == HandType.Right), HandType.Right);

            return snapshot;
        }

        private VrSpaceStatus BuildSpace()
        {
            var status = new VrSpaceStatus();
            try
            {
                var idx = 0;
                // A missing, non-numeric or out-of-range index falls back to 0, so for example "7"
                // reports preset 0.
                if (int.TryParse(AppConfigStore.AppSettings["VRSpaceSelectedIndex"], out var parsed) && parsed >= 0 && parsed <= 4)
                {
                    idx = parsed;
                }
                status.PresetIndex = idx;

                // Custom values with fewer than 12 numbers leave Pose unset.
                if (idx == VrSpacePresets.CustomIndex)
                {
                    var raw = ParseCsvFloats(AppConfigStore.AppSettings["VRSpaceCustomValueStr"]);
                    if (raw.Count >= 12)
                    {
                        status.Pose = VrSpacePresets.RawToInternal(raw);
                    }
                }
                else
                {
                    status.Pose = VrSpacePresets.RawToInternal(VrSpacePresets.GetPlan(idx));
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "构建空间定位状态快照失败");
            }

            return status;
        }

        /// <summary>
        /// Same rules as VrCommandHandler.ParseCsvFloats: unparsable parts and the trailing empty
        /// part are dropped.
        /// </summary>
        private static List<float> ParseCsvFloats(string raw)
        {
            var list = new List<float>(12);
            if (string.IsNullOrWhiteSpace(raw))
            {
                return list;
            }

            var parts = raw.Split(',');
            foreach (var part in parts)
            {
                if (float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                {
                    list.Add(v);
                }
            }

            return list;
        }

        private VrHandStatus BuildHand(DeviceModel device, HandType hand)
        {
            var status = new VrHandStatus();
            // No device for this hand gives a default status.
            if (device == null)
            {
                return status;
            }

            try
            {
                status.Battery = device.BatteryType;
                status.Rssi = device.RssiValue;

                // Whenever the adapter is not connected, the hand reports Disconnected whatever
                // its own status. With the adapter connected, any hand status not listed reports
                // AdapterConnected.
                if (device.ConnectStatus == DeviceConnectStatus.AdapterConnected)
                {
                    status.State = device.HandConnectStatus switch
                    {
                        HandConnectStatus.HandConnected => VrHandState.HandConnected,
                        HandConnectStatus.DataConnecting => VrHandState.HandConnected,
                        HandConnectStatus.PendingCalibration => VrHandState.Working,
                        HandConnectStatus.NormalWorking => VrHandState.Working,
                        _ => VrHandState.AdapterConnected
                    };
                }
                else
                {
                    status.State = VrHandState.Disconnected;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "构建 {Hand} 手状态快照失败", hand);
            }

            return status;
        }
    }
}
