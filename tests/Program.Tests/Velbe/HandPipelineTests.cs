/*
 * Feeds the left glove's text frames through a DeviceModel that is wired into a DeviceManager by
 * reflection, then reads back what CalibrationManager makes of them: statuses, sensor ranges,
 * joint angles, glove input data, joystick state and settings. xUnit builds a new instance for
 * each test, so every test gets its own config folder, device manager and status list. Most tests
 * run Calibrate first, which gives every sensor the range 100 to 1100, so a reading of 600 is at
 * half travel.
 */
using System.Reflection;
using GloveInputLib;
using Microsoft.Extensions.Logging.Abstractions;
using VelbeDor.Events;
using VelbeDor.Models;
using VelbeDor.Services;
using Xunit;
using static VelbeDor.Models.CalibrationDataModel;

namespace Program.Tests.Velbe;

/// <summary>
/// Glove frames go as the program sends them: DeviceModel.ReadData, DeviceManager (the device
/// subscribed as Scan does it for a port), CalibrationManager, the hand's CalibrationDataModel.
/// A frame is 12 bend sensors, joystick x and y, the key bits, then the rest of the 30 values.
/// </summary>
[Collection("AppConfigStore")]
public class HandPipelineTests
{
    private readonly CalibrationManager _manager;
    /// <summary>
    /// Frames reach this glove only through ReadData; no serial port is opened here.
    /// </summary>
    private readonly DeviceModel _glove = new DeviceModel("COM9", NullLogger<DeviceManager>.Instance);
    /// <summary>
    /// Every status the Calibration event reports, in order; the first test compares the whole
    /// list.
    /// </summary>
    private readonly List<CalibrationStatus> _statuses = new();

    public HandPipelineTests()
    {
        // Each instance gets a new temporary data folder and AppConfigStore reloads from it, so
        // settings saved by one test are not read by the next.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        AppConfigStore.Reload();
        var devices = new DeviceManager(NullLogger<DeviceManager>.Instance);
        // Calls the private SubscribeDevice as the port scan would, so the manager hears this
        // glove's frames.
        typeof(DeviceManager).GetMethod("SubscribeDevice", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(devices, new object[] { _glove });
        _manager = new CalibrationManager(NullLogger<CalibrationManager>.Instance, devices);
        // Subscribed before any status change, so Step1 is the first entry.
        _manager.Calibration += (_, e) => _statuses.Add(e.Status);
    }

    private void Send(int sensors, int joyX = 0, int joyY = 0, int keys = 0, int index = -1)
    {
        // Builds 30 values: indexes 0 to 11 are the bend sensors, 12 to 14 are joystick x, y and
        // the key bits, and 15 to 29 are zeros.
        var values = Enumerable.Repeat(sensors, 12).Concat(new[] { joyX, joyY, keys }).Concat(new int[15]).ToArray();
        // Sensor 5 is the index finger's middle joint in the angle checks; the default of -1
        // leaves all 12 sensors equal.
        if (index >= 0)
            values[5] = index;
        _glove.ReadData(string.Join(",", values), DateTime.Now, HandType.Left);
    }

    /// <summary>
    /// The three poses: open hand (sensors 100), fist (1100), open again; then working at 600.
    /// </summary>
    private void Calibrate()
    {
        int[] poses = { 100, 1100, 100 };
        for (int status = 0; status < 3; status++)
        {
            // Statuses 0, 1 and 2 are the pose steps; the frame sent while a step is set is the
            // pose that step records.
            _manager.SetCalibrationStatus(status);
            Send(poses[status]);
        }
        // Status 3 ends calibration, and only after that do frames produce angles.
        _manager.SetCalibrationStatus(3);
    }

    [Fact]
    public void ThePosesLeadToCompletedAndTheAnglesLieBetweenThem()
    {
        Calibrate();
        Send(600);

        Assert.Equal(new[] { CalibrationStatus.Step1, CalibrationStatus.Step2, CalibrationStatus.Step3, CalibrationStatus.Completed }, _statuses);
        Assert.Equal(100.0, _manager.GetCalibrationInfoMin(HandType.Left)[4]);
        Assert.Equal(1100.0, _manager.GetCalibrationInfoMax(HandType.Left)[4]);
        // (600 − 100) / (1100 − 100) = 0.5.
        Assert.Equal(0.5, _manager.GetCalibrationInfoRuntime(HandType.Left)[4]);
        float[] angles = _manager.GetCalibrationData1(HandType.Left);
        // The frame has 30 values but the angle array has 31.
        Assert.Equal(31, angles.Length);
        // Thumb tip, index middle joint, index base pitch and spread, middle finger spread.
        Assert.Equal(new[] { -30f, -50f, -45f, 7.5f, 0f }, new[] { angles[0], angles[5], angles[6], angles[7], angles[11] });
        string[] text = _manager.GetCalibrationData(HandType.Left).Split(',');
        // The text form is comma-separated with two decimals.
        Assert.Equal("-50.00", text[5]);

        _manager.SetDegreeParameter(HandType.Left, 1.5f, BoneType.Index2, EulerType.Pitch, ParamType.Coefficient);
        _manager.SetDegreeParameter(HandType.Left, 10, BoneType.Index2, EulerType.Pitch, ParamType.Offset);
        Send(600);
        // This matches the earlier -50 scaled by the coefficient and then offset: -50 × 1.5 + 10 =
        // -65.
        Assert.Equal(-65f, _manager.GetCalibrationData1(HandType.Left)[5]);
    }

    [Fact]
    public void ARecalibrationLeftAtTheFirstPoseKeepsTheCompletedOne()
    {
        Calibrate();
        Send(600);
        // Starting a recalibration records 300 as the open-hand pose.
        _manager.SetCalibrationStatus(0);
        Send(300);
        // The first pose page's Exit button puts the completed status back.
        _manager.SetCalibrationStatus(3);
        Send(600);

        // The angle is still -50, so the completed calibration's ranges stay in force and the 300
        // pose is dropped.
        Assert.Equal(-50f, _manager.GetCalibrationData1(HandType.Left)[5]);
    }

    [Fact]
    public void ASettingSetThroughTheManagerReadsBackAndOutlivesTheModel()
    {
        // One frame first, so the manager holds the left hand's model when the settings go in.
        Send(0);
        Assert.True(_manager.SetTriggerValue(HandType.Left, 60));
        _manager.SetDegreeParameter(HandType.Left, 0.25f, BoneType.Ring2, EulerType.Pitch, ParamType.Balance);
        Assert.Equal(60, _manager.GetTriggerValue(HandType.Left));
        Assert.Equal(0.25f, _manager.GetDegreeParameter1(HandType.Left, BoneType.Ring2, EulerType.Pitch, ParamType.Balance));

        // Kept in the config: a manager without the hand's model and a new model read them.
        Assert.Equal(60, new CalibrationManager(NullLogger<CalibrationManager>.Instance, new DeviceManager(NullLogger<DeviceManager>.Instance)).GetTriggerValue(HandType.Left));
        // A fresh model for the same hand reads the balance back from the config.
        var hand = new CalibrationDataModel(HandType.Left);
        hand.DisconnectGloveLink();
        Assert.Equal(0.25f, hand.GetDegreeParameter(BoneType.Ring2, EulerType.Pitch, ParamType.Balance));
    }

    [Fact]
    public void InputDataFollowsTheSwitchesAndRanges()
    {
        Calibrate();
        _manager.SetTriggerValueMin(HandType.Left, 20);
        _manager.SetTriggerValue(HandType.Left, 50);
        _manager.SetGrabValue(HandType.Left, 50);
        _manager.SetGrabValueMax(HandType.Left, 100);
        _manager.SetDeadZone(HandType.Left, 0.15f);
        _manager.SetTriggerOn(HandType.Left, true);
        _manager.SetGrabOn(HandType.Left, true);
        _manager.SetThumbOn(HandType.Left, true);

        // Index middle joint at 40 % of its travel, the other fingers at 60 %.
        Send(700, joyX: 50, keys: 4, index: 500);
        InputData input = _manager.GetGloveInputData(HandType.Left);
        // The 40 % reading sits between the minimum of 20 and the trigger value of 50: (40 − 20) /
        // (50 − 20) = 2/3. It is below 50, so the trigger button stays off.
        Assert.Equal(2f / 3, input.trgValue, 3);
        Assert.False(input.trgButton);
        // At 60 % the fingers pass the grab value of 50 but not the maximum of 100, so there is
        // touch without grab.
        Assert.True(input.grabTouch);
        Assert.False(input.grab);
        // Joystick x 50 reads 0.5, and key bit 4 is the joystick button.
        Assert.Equal((0.5f, 0f, true), (input.joyX, input.joyY, input.joyButton));
        Assert.Equal(0.6f, input.flexion[4 * 2 + 1], 3);

        // A sensor value of 1100 is the top of every range.
        Send(1100, joyX: 10);
        input = _manager.GetGloveInputData(HandType.Left);
        Assert.Equal((1f, true, true), (input.trgValue, input.trgButton, input.grab));
        // An x of 10 would read 0.1, which is inside the 0.15 dead zone, so it becomes 0.
        Assert.Equal(0f, input.joyX);

        _manager.SetTriggerOn(HandType.Left, false);
        _manager.SetThumbOn(HandType.Left, false);
        Send(1100, joyX: 80);
        input = _manager.GetGloveInputData(HandType.Left);
        // With the trigger and thumb switches off, the trigger and joystick are zero; grab is
        // still on and still reports.
        Assert.Equal((0f, false, 0f), (input.trgValue, input.trgButton, input.joyX));
        Assert.True(input.grab);
    }

    [Fact]
    public void TheJoystickTakesItsCentreAndRangeAndTheKeysActOncePerPress()
    {
        // The stick rests at 2000 on both axes; CalibrationCenterData takes this as the centre.
        Send(0, joyX: 2000, joyY: 2000);
        CalibrationDataModel hand = _manager.GetDeviceCalibrationData(HandType.Left);
        _manager.SetThumbOn(HandType.Left, true);
        _manager.SetDeadZone(HandType.Left, 0);
        _manager.CalibrationCenterData(HandType.Left);
        _manager.StartCalibrationRangeData(HandType.Left);
        Send(0, joyX: 3000, joyY: 1000);
        Send(0, joyX: 1000, joyY: 3000);
        // The frames between Start and Stop give a range of 1000 to 3000 on both axes.
        _manager.StopCalibrationRangeData(HandType.Left);

        // Power and quick key pressed: the quick key turns the joystick off.
        Send(0, joyX: 2500, joyY: 1500, keys: 16 | 32);
        Assert.Equal(0f, _manager.GetGloveInputData(HandType.Left).joyX);
        Assert.True(hand.GetPowerKey());
        hand.SetPowerKey(false);
        Send(0, joyX: 2500, joyY: 1500, keys: 16 | 32);
        // The same keys are still held, so the cleared power key is not set again; a key acts on a
        // press, not while held.
        Assert.False(hand.GetPowerKey());
        // The quick key, still held, does not switch the joystick back on.
        Assert.False(_manager.GetThumbQuickEnabled(HandType.Left));

        Send(0, joyX: 2500, joyY: 1500);
        // The key is released in the previous frame, then pressed again, and the joystick comes
        // back on.
        Send(0, joyX: 2500, joyY: 1500, keys: 32);
        InputData input = _manager.GetGloveInputData(HandType.Left);
        Assert.True(_manager.GetThumbQuickEnabled(HandType.Left));
        // (2500 − 2000) / 1000 = 0.5 and (1500 − 2000) / 1000 = -0.5.
        Assert.Equal((0.5f, -0.5f), (input.joyX, input.joyY));
    }
}
