/*
 * Derives a target orientation from one sample: the headset's up direction and the line from left
 * hand to right hand, made perpendicular to up, form an orthonormal frame. TryComputeOffsets then
 * expresses each hand's rotation against that frame as Euler angles in degrees. AngleDegrees
 * compares two rotations, and the limit constants are exposed for callers.
 */
using System;
using System.Numerics;

namespace ZenroLia.Model;

public static class SpaceOffsetMath {
    /// <summary>
    /// Compared with the hand-to-hand distance after removing the part along head up, so hands
    /// stacked vertically fail even when far apart.
    /// </summary>
    public const float MinHandSeparationMeters = 0.12f;
    public const float MaxMotionDegrees = 20f;
    public const float MaxMotionMeters = 0.05f;
    public const float VerifyThresholdDegrees = 5f;

    /// <summary>
    /// Fails with an identity target and a message when up is non-finite or near zero, a hand
    /// position is non-finite, or the hands are too close.
    /// </summary>
    public static bool TryBuildTarget(SpaceSample sample, out Quaternion target, out string? error) {
        target = Quaternion.Identity;
        Vector3 up = Vector3.Transform(Vector3.UnitY, sample.HmdRotation);
        if (!IsFinite(up) || up.LengthSquared() < 1e-8f) { error = "头显姿态无效"; return false; }
        up = Vector3.Normalize(up);
        Vector3 axis = sample.RightPosition - sample.LeftPosition;
        if (!IsFinite(axis)) { error = "手部位置无效"; return false; }
        // Removes the component along up. Example: axis (0.3, 0.1, 0) with up (0, 1, 0) gives x
        // (0.3, 0, 0), length 0.3, which passes.
        Vector3 x = axis - up * Vector3.Dot(axis, up);
        if (x.Length() < MinHandSeparationMeters) { error = "双手间距过小"; return false; }
        x = Vector3.Normalize(x);
        // With x (1, 0, 0) and up (0, 1, 0) the cross product is (0, 0, 1), completing the frame.
        Vector3 z = Vector3.Normalize(Vector3.Cross(x, up));
        target = FromAxes(x, up, z);
        error = null;
        return true;
    }

    public static bool TryComputeOffsets(SpaceSample sample, out VrPoseRotationOffset offsets, out Quaternion target, out string? error) {
        offsets = default;
        if (!TryBuildTarget(sample, out target, out error)) return false;
        Quaternion left = ComposeOffset(sample.LeftRotation, target);
        Quaternion right = ComposeOffset(sample.RightRotation, target);
        offsets = new(ToEulerDegrees(left), ToEulerDegrees(right));
        return true;
    }

    /// <summary>
    /// The absolute dot treats q and -q as the same rotation, the clamp keeps acos defined under
    /// rounding, and 57.2957795 converts radians to degrees, giving 0 to 180.
    /// </summary>
    public static float AngleDegrees(Quaternion a, Quaternion b) =>
        MathF.Acos(Math.Clamp(MathF.Abs(Quaternion.Dot(Quaternion.Normalize(a), Quaternion.Normalize(b))), 0, 1)) * 2f * 57.2957795f;

    /// <summary>
    /// Builds the rotation whose matrix columns are x, y and z, choosing the branch with the
    /// largest diagonal term so the divisor s stays away from zero. The axes should be orthonormal.
    /// </summary>
    public static Quaternion FromAxes(Vector3 x, Vector3 y, Vector3 z) {
        float m00 = x.X, m01 = y.X, m02 = z.X, m10 = x.Y, m11 = y.Y, m12 = z.Y, m20 = x.Z, m21 = y.Z, m22 = z.Z;
        float trace = m00 + m11 + m22; Quaternion q;
        if (trace > 0) { float s = MathF.Sqrt(trace + 1) * 2; q = new((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s); }
        else if (m00 > m11 && m00 > m22) { float s = MathF.Sqrt(1 + m00 - m11 - m22) * 2; q = new(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
        else if (m11 > m22) { float s = MathF.Sqrt(1 + m11 - m00 - m22) * 2; q = new((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s); }
        else { float s = MathF.Sqrt(1 + m22 - m00 - m11) * 2; q = new((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s); }
        return Quaternion.Normalize(q);
    }

    private static readonly bool UseRightComposition = false;
    private static readonly Vector3 EulerSign = Vector3.One;
    public enum EulerOrder { Xyz, Zyx }
    private static readonly EulerOrder Order = EulerOrder.Xyz;

    /// <summary>
    /// With UseRightComposition false this returns inverse(raw) × target.
    /// </summary>
    private static Quaternion ComposeOffset(Quaternion raw, Quaternion target) {
        Quaternion inv = Quaternion.Inverse(Quaternion.Normalize(raw));
        return UseRightComposition ? Quaternion.Normalize(target * inv) : Quaternion.Normalize(inv * target);
    }

    private static Vector3 ToEulerDegrees(Quaternion q) {
        q = Quaternion.Normalize(q);
        var (x, y, z) = Decompose(q, Order);
        return new Vector3(x, y, z) * EulerSign * 57.2957795f;
    }

    /// <summary>
    /// Rebuilds the rotation matrix from q and extracts angles in the chosen order. Near gimbal
    /// lock, where the sine term's magnitude reaches 0.999999, the third angle is set to 0 and the
    /// first absorbs the combined turn.
    /// </summary>
    private static (float X, float Y, float Z) Decompose(Quaternion q, EulerOrder order) {
        float m00 = 1 - 2 * (q.Y * q.Y + q.Z * q.Z), m01 = 2 * (q.X * q.Y - q.W * q.Z), m02 = 2 * (q.X * q.Z + q.W * q.Y);
        float m10 = 2 * (q.X * q.Y + q.W * q.Z), m11 = 1 - 2 * (q.X * q.X + q.Z * q.Z), m12 = 2 * (q.Y * q.Z - q.W * q.X);
        float m20 = 2 * (q.X * q.Z - q.W * q.Y), m21 = 2 * (q.Y * q.Z + q.W * q.X), m22 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
        if (order == EulerOrder.Xyz) {
            float y = MathF.Asin(Math.Clamp(m02, -1, 1));
            return MathF.Abs(m02) < 0.999999f ? (MathF.Atan2(-m12, m22), y, MathF.Atan2(-m01, m00)) : (MathF.Atan2(m21, m11), MathF.CopySign(MathF.PI / 2, m02), 0);
        }
        float a = MathF.Asin(Math.Clamp(-m20, -1, 1));
        return MathF.Abs(m20) < 0.999999f ? (MathF.Atan2(m21, m22), a, MathF.Atan2(m10, m00)) : (MathF.Atan2(-m12, m11), MathF.CopySign(MathF.PI / 2, -m20), 0);
    }

    /// <summary>
    /// Rejects NaN and infinite components.
    /// </summary>
    private static bool IsFinite(Vector3 v) => float.IsFinite(v.X) && float.IsFinite(v.Y) && float.IsFinite(v.Z);
}
