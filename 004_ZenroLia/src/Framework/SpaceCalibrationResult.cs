/*
 * Carries a calibration outcome with message, pose offset and rotation error in degrees.
 */
using System.Numerics;
using System.Text.Json;
using System.Windows;
using ZenroLia.Model;
using Path = System.IO.Path;

namespace ZenroLia.Framework;

public sealed record SpaceCalibrationResult(bool Success, string Message, VrPoseSettings Offset, float RotationErrorDeg);
