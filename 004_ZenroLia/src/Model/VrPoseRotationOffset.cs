using System.Numerics;

namespace ZenroLia.Model;

/// <summary>
/// 左右 VR 手柄的位姿旋转偏移。
/// </summary>
public readonly record struct VrPoseRotationOffset(Vector3 Left, Vector3 Right);
