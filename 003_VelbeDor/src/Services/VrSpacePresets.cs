/*
 * Holds the four built-in space-offset plans and converts their raw 12-float form into
 * VrPoseSettings. In raw order, the first six values are the right hand's X, Y, Z position and X,
 * Y, Z degrees, and the last six are the left hand's, as RawToInternal reads them. Index 4 is the
 * custom slot and has no table; GetPlan only serves 0–3, so callers branch on CustomIndex first.
 */
using System;
using System.Collections.Generic;
using VelbeDor.Models;

namespace VelbeDor.Services
{
    public static class VrSpacePresets
    {
        /// <summary>
        /// The index whose values come from configuration instead of a table, shared by the handler
        /// and snapshot code.
        /// </summary>
        public const int CustomIndex = 4;

        public static readonly IReadOnlyList<float> Vive = new float[]
        {
            -0.1f, 0.1f, -0.05f, 45f, -85f, 0f,
            0.1f, 0.1f, -0.05f, 45f, 85f, 0f,
        };

        public static readonly IReadOnlyList<float> Tundra = new float[]
        {
            -0.09f, -0.09f, -0.04f, 60f, -60f, 105f,
            -0.09f, 0.09f, -0.04f, 60f, 60f, 75f,
        };

        public static readonly IReadOnlyList<float> Quest = new float[]
        {
            -0.1f, -0.1f, 0.02f, -35f, -20f, 0f,
            0.1f, -0.1f, 0.02f, -35f, 20f, 0f,
        };

        public static readonly IReadOnlyList<float> Utk = new float[]
        {
            0.09f, -0.07f, -0.07f, 220f, -11f, 80f,
            0.1f, -0.05f, 0.06f, 46f, -13f, -88f,
        };

        public static IReadOnlyList<float> GetPlan(int presetIndex)
        {
            return presetIndex switch
            {
                0 => Vive,
                1 => Tundra,
                2 => Quest,
                3 => Utk,
                _ => throw new ArgumentOutOfRangeException(nameof(presetIndex))
            };
        }

        /// <summary>
        /// Compares the first 12 values of raw with each plan after rounding both to two decimals,
        /// and returns the first match. A shorter raw list matches nothing, and on failure
        /// presetIndex is set to CustomIndex. Example: 0.1001 still matches a plan entry of 0.1.
        /// </summary>
        public static bool TryMatchPreset(IReadOnlyList<float> raw, out int presetIndex)
        {
            for (var i = 0; i < 4; i++)
            {
                var plan = GetPlan(i);
                if (raw.Count < plan.Count)
                {
                    continue;
                }

                var allMatch = true;
                for (var j = 0; j < plan.Count; j++)
                {
                    if (Math.Round(raw[j], 2) != Math.Round(plan[j], 2))
                    {
                        allMatch = false;
                        break;
                    }
                }

                if (allMatch)
                {
                    presetIndex = i;
                    return true;
                }
            }

            presetIndex = CustomIndex;
            return false;
        }

            /// <summary>
            /// 将原始序列转换为 VrPoseSettings（Z 位置与 Y 角度取反）。
            /// </summary>
            public static VrPoseSettings RawToInternal(IReadOnlyList<float> raw)
            {
                // Needs at least 12 entries, otherwise indexing throws, so callers check Count >=
                // 12 first. Example: plan 0 has raw[2] = -0.05 and raw[4] = -85, giving
                // RightZOffsetPosition 0.05 and RightYOffsetDegrees 85.
                return new VrPoseSettings
                {
                    RightXOffsetPosition = raw[0],
                    RightYOffsetPosition = raw[1],
                    RightZOffsetPosition = -raw[2],
                    RightXOffsetDegrees = raw[3],
                    RightYOffsetDegrees = -raw[4],
                    RightZOffsetDegrees = raw[5],
                    LeftXOffsetPosition = raw[6],
                    LeftYOffsetPosition = raw[7],
                    LeftZOffsetPosition = -raw[8],
                    LeftXOffsetDegrees = raw[9],
                    LeftYOffsetDegrees = -raw[10],
                    LeftZOffsetDegrees = raw[11],
                };
            }
        }
    }
