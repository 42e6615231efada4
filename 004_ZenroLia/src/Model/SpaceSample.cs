/*
 * Bundles the left and right positions and rotations with the headset rotation as one immutable
 * value.
 */
using System.Numerics;

namespace ZenroLia.Model;

public readonly record struct SpaceSample(
    Vector3 LeftPosition,
    Quaternion LeftRotation,
    Vector3 RightPosition,
    Quaternion RightRotation,
    Quaternion HmdRotation
);
