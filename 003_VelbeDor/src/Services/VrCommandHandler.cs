/*
 * Carries out the write commands a VR client sends. Handle switches on the command type, and each
 * branch returns true or false, which the pipe read loop turns into an acknowledgement. Space-pose
 * commands first build a pose and post it as JSON to a local settings endpoint. They then persist
 * the selected index, the custom flag and, for explicit values, the raw value string into the app
 * configuration, and ask an open ControllerWindow to reload. The skeleton-only toggle posts only
 * its own flag, CloseMenu hides the window, and controller input is forwarded per hand to
 * CalibrationManager. All window work is queued on the WPF dispatcher, so it runs after the method
 * has returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using VelbeDor.Models;
using VelbeDor.Views.Controller;
using VelbeDor.Setting;

namespace VelbeDor.Services
{
    /// <summary>
    /// 执行 VR 客户端经命名管道下发的写操作命令。
    /// </summary>
    public class VrCommandHandler
    {
        /// <summary>
        /// Every pose and skeleton-only update is posted here; a failed post is logged, and only
        /// the skeleton-only path turns it into a false result.
        /// </summary>
        private const string SettingsEndpoint = "http://127.0.0.1:53060/udcap_settings";
        /// <summary>
        /// Used both to serialize and to deserialize VrPoseSettings, so snake_case names are what
        /// SetSpaceValues expects in incoming payloads and what the endpoint receives; for example
        /// RightXOffsetPosition becomes right_x_offset_position.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
        };

        /// <summary>
        /// Used as a locator for ControllerWindow and CalibrationManager at command time; when
        /// GetService returns null, those branches do nothing or return false.
        /// </summary>
        private readonly IServiceProvider _services;
        private readonly ILogger<VrCommandHandler> _logger;

        public VrCommandHandler(IServiceProvider services, ILogger<VrCommandHandler> logger)
        {
            _services = services;
            _logger = logger;
        }

        /// <summary>
        /// 执行一条命令。
        /// </summary>
        public bool Handle(VrCommand command)
        {
            // A null command yields false without logging anything.
            if (command == null)
            {
                return false;
            }

            // Any exception from a branch, such as from config access, is logged and reported as
            // false rather than escaping to the pipe read loop.
            try
            {
                switch (command.Type)
                {
                    case VrCommandType.SetSpacePreset:
                        return SetSpacePreset(command.PresetIndex);
                    case VrCommandType.SetSpaceValues:
                        return SetSpaceValues(command.Payload);
                    case VrCommandType.SetSkeletonOnly:
                        return SetSkeletonOnly(command.SkeletonOnly);
                    case VrCommandType.CloseMenu:
                        return CloseMenu();
                    case VrCommandType.InjectControllerInput:
                        return InjectControllerInput(command.ControllerInput);
                    // Unrecognised types are answered as failures instead of throwing.
                    default:
                        _logger.LogDebug("忽略未知 VR 命令: {Type}", command.Type);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "VR 命令执行失败: {Type}", command?.Type);
                return false;
            }
        }

        /// <summary>
        /// The range 0–4 covers the four built-in plans plus the custom slot, since CustomIndex is
        /// 4.
        /// </summary>
        private bool SetSpacePreset(int presetIndex)
        {
            if (presetIndex < 0 || presetIndex > 4)
            {
                _logger.LogDebug("空间定位预设索引越界: {Index}", presetIndex);
                return false;
            }

            VrPoseSettings pose = null;
            // The custom slot rebuilds the pose from the stored comma-separated string. With fewer
            // than 12 parsable numbers, pose stays null and nothing is posted, yet the index is
            // still saved and the method returns true.
            if (presetIndex == VrSpacePresets.CustomIndex)
            {
                var raw = ParseCsvFloats(AppConfigStore.AppSettings["VRSpaceCustomValueStr"]);
                if (raw.Count >= 12)
                {
                    pose = VrSpacePresets.RawToInternal(raw);
                }
            }
            else
            {
                // Only indices 0–3 reach this branch, and those are exactly the ones GetPlan
                // serves.
                pose = VrSpacePresets.RawToInternal(VrSpacePresets.GetPlan(presetIndex));
            }

            if (pose != null)
            {
                PostPoseSettings(pose);
            }

            // Config is written even when the post failed, because PostPoseSettings handles its
            // own errors; VRSpaceCustom is "true" only for index 4.
            var config = AppConfigStore.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            config.AppSettings.Settings["VRSpaceSelectedIndex"].Value = presetIndex.ToString(CultureInfo.InvariantCulture);
            config.AppSettings.Settings["VRSpaceCustom"].Value = presetIndex == VrSpacePresets.CustomIndex ? "true" : "false";
            config.Save();

            _logger.LogInformation("已应用空间定位预设: {Index}", presetIndex);
            // Runs after Save so the window reloads the values just written. Queued like the
            // window work it starts, so where WPF cannot load (tests) the preset is still acked.
            _ = Task.Run(RefreshSettingWindow);
            return true;
        }

        /// <summary>
        /// Builds the same envelope SetSpaceValues builds, enabling the driver section alongside
        /// the new pose; errors are logged here and never reach the caller.
        /// </summary>
        private void PostPoseSettings(VrPoseSettings pose)
        {
            try
            {
                var envelope = new Dictionary<string, object>
                {
                    ["driver_UDCAP"] = new
                    {
                        enable = true,
                    },
                    ["pose_settings"] = pose,
                };
                // SnakeCaseLower only renames the pose properties; dictionary keys such as
                // driver_UDCAP and pose_settings pass through unchanged.
                var json = JsonSerializer.Serialize(envelope, JsonOptions);
                HttpRequestHelper.Post(SettingsEndpoint, json);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "空间定位预设上报 {Endpoint} 失败", SettingsEndpoint);
            }
        }

        /// <summary>
        /// Splits on commas and keeps only the parts that parse as invariant-culture floats, so a
        /// bad entry shifts later values down instead of leaving a gap. The trailing comma written
        /// by BuildCustomValueString leaves an empty last part, which is skipped. Example:
        /// "0.10,abc,-0.05," gives [0.1, -0.05].
        /// </summary>
        private static List<float> ParseCsvFloats(string raw)
        {
            var list = new List<float>(12);
            // Null, empty or blank input gives an empty list, which callers treat as too short to
            // use.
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

        /// <summary>
        /// Applies an explicit pose sent as snake_case JSON. The pose is posted and then stored as
        /// the custom preset, so later snapshots and switches to index 4 reproduce it. A blank
        /// payload, invalid JSON or a literal null returns false before anything is posted or
        /// saved.
        /// </summary>
        private bool SetSpaceValues(string payload)
        {
            if (string.IsNullOrWhiteSpace(payload))
            {
                return false;
            }

            VrPoseSettings pose;
            try
            {
                pose = JsonSerializer.Deserialize<VrPoseSettings>(payload, JsonOptions);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "空间定位数值反序列化失败");
                return false;
            }

            if (pose == null)
            {
                return false;
            }

            // Unlike a bad payload, a failed post here is only logged; the values are still saved
            // and the call still returns true.
            try
            {
                var envelope = new Dictionary<string, object>
                {
                    ["driver_UDCAP"] = new
                    {
                        enable = true,
                    },
                    ["pose_settings"] = pose,
                };
                var json = JsonSerializer.Serialize(envelope, JsonOptions);
                HttpRequestHelper.Post(SettingsEndpoint, json);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "空间定位数值上报 {Endpoint} 失败", SettingsEndpoint);
            }

            var config = AppConfigStore.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            config.AppSettings.Settings["VRSpaceSelectedIndex"].Value = VrSpacePresets.CustomIndex.ToString(CultureInfo.InvariantCulture);
            config.AppSettings.Settings["VRSpaceCustom"].Value = "true";
            // Stored in raw order, so ParseCsvFloats followed by RawToInternal recovers this pose.
            config.AppSettings.Settings["VRSpaceCustomValueStr"].Value = BuildCustomValueString(pose);
            config.Save();

            _logger.LogInformation("已设置空间定位数值");
            // The reload is queued on the dispatcher, so it runs after config.Save above has
            // written the values.
            RefreshSettingWindow();
            return true;
        }

        /// <summary>
        /// Posts only the driver section's skeleton_only flag, handed to HttpRequestHelper as an
        /// object rather than a prepared JSON string. A failed post returns false and skips the
        /// window refresh.
        /// </summary>
        private bool SetSkeletonOnly(bool enabled)
        {
            try
            {
                // 只上报手骨模式，不经过 SetSpacePreset。预设会改写空间定位数值；
                // 这里只是切换一项独立开关，不应该覆盖当前的空间定位数值。
                var envelope = new Dictionary<string, object>
                {
                    ["driver_UDCAP"] = new Dictionary<string, object>
                    {
                        ["skeleton_only"] = enabled,
                    }
                };
                HttpRequestHelper.Post(SettingsEndpoint, envelope);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "手骨模式切换上报 {Endpoint} 失败", SettingsEndpoint);
                return false;
            }

            _logger.LogInformation("已切换手骨模式: {Enabled}", enabled);
            RefreshSkeletonOnlySettingWindow();
            return true;
        }

        /// <summary>
        /// Queues the hide on the UI thread and returns true at once, so the result does not show
        /// whether a window existed or was hidden. With no WPF application, nothing is queued.
        /// </summary>
        private bool CloseMenu()
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (_services.GetService(typeof(ControllerWindow)) is ControllerWindow window)
                    {
                        // 只隐藏窗口，驱动保持运行。
                        window.Hide();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "关闭设置页失败");
                }
            }));
            _logger.LogInformation("已关闭设置页");
            return true;
        }

        /// <summary>
        /// 处理“控制器按键注入”命令。
        /// 仅在 Steam(OpenGloves) 传输模式下生效；按请求的手（左、右或双手）
        /// 通过 CalibrationManager.InjectControllerInput() 注入按键，并按 HoldMs 保持。
        /// </summary>
        private bool InjectControllerInput(VrControllerInputRequest request)
        {
            // A zero button mask has nothing to press, so the request fails early.
            if (request == null || request.Buttons == 0)
            {
                return false;
            }

            // StreamIndex 0 is the only transport where injection goes ahead; any other value
            // fails without touching calibration.
            if (OSCManager.StreamIndex != 0)
            {
                _logger.LogDebug("非 Steam(OpenGloves) 模式，忽略控制器按键注入");
                return false;
            }

            var calibration = _services.GetService(typeof(CalibrationManager)) as CalibrationManager;
            if (calibration == null)
            {
                return false;
            }

            // The result is true if either hand accepted, so for Both a single accepted hand
            // counts as success. A Hand value other than Left, Right or Both injects nothing and
            // returns false.
            bool accepted = false;
            if (request.Hand == VrInputHand.Left || request.Hand == VrInputHand.Both)
            {
                accepted |= calibration.InjectControllerInput(HandType.Left, request.Buttons, request.HoldMs);
            }
            if (request.Hand == VrInputHand.Right || request.Hand == VrInputHand.Both)
            {
                accepted |= calibration.InjectControllerInput(HandType.Right, request.Buttons, request.HoldMs);
            }

            _logger.LogInformation("控制器按键注入: Hand={Hand}, Buttons={Buttons}, HoldMs={HoldMs}, Accepted={Accepted}",
                request.Hand, request.Buttons, request.HoldMs, accepted);

            return accepted;
        }

        /// <summary>
        /// 通知已打开的控制器窗口重新读取手骨模式开关。
        /// </summary>
        private void RefreshSkeletonOnlySettingWindow()
        {
            // Only a currently visible window is reloaded; a hidden or unresolved window is left
            // alone, and errors are logged instead of propagating out of the dispatcher callback.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (_services.GetService(typeof(ControllerWindow)) is not ControllerWindow window)
                    {
                        return;
                    }
                    if (window.IsVisible)
                    {
                        window.ReloadSkeletonOnly();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "刷新控制器窗口手骨模式开关失败");
                }
            }));
        }

        /// <summary>
        /// Inverse of RawToInternal: Z positions and Y degrees are negated back so the string is in
        /// raw order, and each value is formatted with two decimals and followed by a comma.
        /// Example: RightZOffsetPosition 0.05 is written as "-0.05", which RawToInternal later
        /// turns back into 0.05; 0.123 would be stored as "0.12".
        /// </summary>
        private static string BuildCustomValueString(VrPoseSettings s)
        {
            return s.RightXOffsetPosition.ToString("F2", CultureInfo.InvariantCulture) + "," +
                   s.RightYOffsetPosition.ToString("F2", CultureInfo.InvariantCulture) + "," +
                   (-s.RightZOffsetPosition).ToString("F2", CultureInfo.InvariantCulture) + "," +
                   s.RightXOffsetDegrees.ToString("F2", CultureInfo.InvariantCulture) + "," +
                   (-s.RightYOffsetDegrees).ToString("F2", CultureInfo.InvariantCulture) + "," +
                   s.RightZOffsetDegrees.ToString("F2", CultureInfo.InvariantCulture) + "," +
                   s.LeftXOffsetPosition.ToString("F2", CultureInfo.InvariantCulture) + "," +
                   s.LeftYOffsetPosition.ToString("F2", CultureInfo.InvariantCulture) + "," +
                   (-s.LeftZOffsetPosition).ToString("F2", CultureInfo.InvariantCulture) + "," +
                   s.LeftXOffsetDegrees.ToString("F2", CultureInfo.InvariantCulture) + "," +
                   (-s.LeftYOffsetDegrees).ToString("F2", CultureInfo.InvariantCulture) + "," +
                   s.LeftZOffsetDegrees.ToString("F2", CultureInfo.InvariantCulture) + ",";
        }

        /// <summary>
        /// Makes a visible ControllerWindow re-read the space values; with no WPF application the
        /// call does nothing.
        /// </summary>
        private void RefreshSettingWindow()
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (_services.GetService(typeof(ControllerWindow)) is not ControllerWindow window)
                    {
                        return;
                    }
                    if (window.IsVisible)
                    {
                        window.ReloadVRSettingDisplay();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "刷新空间定位窗口失败");
                }
            }));
        }
    }
}
