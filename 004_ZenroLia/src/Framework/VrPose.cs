/*
 * Pairs a position vector with a rotation quaternion as one immutable value.
 */
using System.Numerics;

namespace ZenroLia.Framework;

public readonly record struct VrPose(Vector3 Position, Quaternion Rotation);
