/*
 * Slider handlers turn a slider position into pitch calibration values for the finger bones of one
 * hand. Each handler first writes the slider value into a label. It then compares the bone-name
 * label against localized resource strings to find the selected bone. Finally it passes the value
 * to the shared _CalibrationManager through SetDegreeParameter, together with the hand, bone,
 * Pitch axis and parameter kind. The offset handler sends whole numbers, while the balance
 * handlers send the slider value divided by 100, and selecting a bone numbered 2 writes the value
 * to that bone and to the bone numbered 3 of the same finger.
 */
using System.Windows;
using VelbeDor.Models;
using VelbeDor.Services;

namespace VelbeDor.Setting
{
    public partial class HandSettingWindow
    {
        /// <summary>
        /// Sets the right hand's pitch offset for whichever bone Text_Bone_R_Pitch_Name currently
        /// shows. The label text, not the sender, decides the target bone, so that label must name
        /// the intended bone before the slider moves. When _CalibrationManager is null, the
        /// null-conditional operator skips every call and only the displayed number changes.
        /// </summary>
        public void Slider_R_Pitch_Offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates toward zero, so a slider value of 12.9 shows as 12 and -3.6 shows
            // as -3. The same truncated integer is what gets sent to the calibration manager
            // below.
            Text_R_Pitch_Offset.Text = ((int)e.NewValue).ToString();

            // Each check formats the resource found under the key into a string and compares it to
            // the label text with ordinal string equality, so a match depends on the current
            // localized text. FindResource throws if the key cannot be found. The checks are
            // separate ifs rather than else-ifs, so all fifteen run on every change, and if two
            // resources held the same text both branches would fire.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb3")}")
            {
                // Selecting Thumb3 changes Thumb3 alone.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb2")}")
            {
                // Selecting Thumb2 writes the same offset to Thumb3 first and then to Thumb2, so
                // both bones end with equal values. Selecting Thumb3 later sets Thumb3 on its own
                // and overwrites the value it shared with Thumb2.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Thumb2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb1")}")
            {
                // Thumb1 is set by itself, as is every bone numbered 1 in these handlers.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Index1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Index2")}")
            {
                // Index2 uses the same pairing as Thumb2: Index3 is written first, then Index2,
                // both with the same whole-number offset.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Index2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Index3")}")
            {
                // Index3 on its own touches only Index3.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Middle1")}")
            {
                // Middle1 gets the offset alone.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Middle1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Middle2")}")
            {
                // Selecting Middle2 updates Middle3 and then Middle2 with one value.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Middle2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Middle3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Ring1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Ring1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Ring2")}")
            {
                // Ring2 pairs with Ring3 in the same order: Ring3 first, then Ring2.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Ring2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Ring3")}")
            {
                // Ring3 alone is set when it is the selected bone.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Pinky1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky2")}")
            {
                // Pinky2 writes Pinky3 before Pinky2, keeping the pair equal.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Pinky2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky3")}")
            {
                // This is the last of the fifteen checks. When the label holds none of these
                // texts, no calibration value changes and only the number label was updated.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (int)e.NewValue, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
        }

        /// <summary>
        /// Sets the left hand's pitch balance for the bone named in Text_Bone_L_Pitch_Name. It uses
        /// the same bone matching and pairing as the right offset handler. It differs in two ways:
        /// it sends ParamType.Balance, and it sends a fractional value instead of an integer.
        /// </summary>
        public void Slider_L_Pitch_Balance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label shows the truncated integer with a percent sign, so 45.7 displays as 45%.
            Text_L_Pitch_Balance.Text = ((int)e.NewValue).ToString() + "%";
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb3")}")
            {
                // The double is cast to float before dividing by 100, so the manager receives a
                // fraction. A slider value of 45.7 sends about 0.457, and 100 sends 1.0. The label
                // above drops the fractional part while this value keeps it.
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb2")}")
            {
                // Thumb2 again sets Thumb3 and then Thumb2 to the same balance fraction.
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Thumb2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Index1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Index2")}")
            {
                // Index3 and Index2 receive the same fraction when Index2 is selected.
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Index2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Index3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Middle1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Middle1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Middle2")}")
            {
                // Middle3 is written before Middle2, as in the offset handler.
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Middle2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Middle3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Ring1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Ring1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Ring2")}")
            {
                // Ring2 pairs with Ring3 here as in the other handlers.
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Ring2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Ring3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Pinky1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Pinky2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky3")}")
            {
                // As in the offset handler, a label that matches none of the checks leaves every
                // balance value unchanged.
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
        }

        /// <summary>
        /// This is the right-hand version of the left balance handler. It reads
        /// Text_Bone_R_Pitch_Name, the same label the right offset handler reads, so both
        /// right-hand sliders act on whichever bone that one label names.
        /// </summary>
        public void Slider_R_Pitch_Balance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The display rule matches the left side, so 80.4 shows as 80%.
            Text_R_Pitch_Balance.Text = ((int)e.NewValue).ToString() + "%";
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb3")}")
            {
                // Passes HandType.Right with the value divided by 100, so a slider at 25 sends
                // 0.25 for Thumb3.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb2")}")
            {
                // Selecting Thumb2 writes Thumb3 before Thumb2, matching the offset handler and
                // the left balance handler.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Thumb2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Index1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Index2")}")
            {
                // Index3 is written first, then Index2, with the same fraction.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Index2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Index3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Middle1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Middle1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Middle2")}")
            {
                // Middle3 then Middle2 receive the value together.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Middle2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Middle3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Ring1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Ring1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Ring2")}")
            {
                // Ring3 and Ring2 share one balance when Ring2 is chosen.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Ring2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Ring3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Pinky1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky2")}")
            {
                // Pinky3 then Pinky2 get the same fraction.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Pinky2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky3")}")
            {
                // This is the final check. When _CalibrationManager is null, this call and every
                // earlier one in the method is skipped without raising an error.
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue / 100, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            }
        }
    }
}
