/*
 * Turns pitch slider movements in the hand settings window into calibration writes. Each handler
 * first echoes the slider value into its text box. It then reads which bone name that hand's pitch
 * label currently shows and passes the value to _CalibrationManager.SetDegreeParameter for the
 * matching bone, always on the Pitch euler axis. Bones are identified by comparing the label text
 * with resource strings, so the label must have been filled from the same resources that
 * FindResource resolves here. Selecting a second joint also writes that finger's third joint,
 * while first and third joints are written alone.
 */
using System.Windows;
using VelbeDor.Services;
using VelbeDor.Models;

namespace VelbeDor.Setting
{
    /// <summary>
    /// HandSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HandSettingWindow : Window
    {
        /// <summary>
        /// Handles the left-hand pitch coefficient slider. The value is cast to float and sent with
        /// ParamType.Coefficient. Only the text is rounded, so a slider at 1.37 shows "1.4" while
        /// 1.37 is stored. Each branch below is a separate if, not else-if, so all fifteen resource
        /// lookups run on every change, and every branch whose string matches fires.
        /// </summary>
        public void Slider_L_Pitch_Coefficient_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // "F1" only formats the display to one decimal; it does not snap or round the value
            // that is stored below.
            Text_L_Pitch_Coefficient.Text = e.NewValue.ToString("F1");
            // FindResource throws when the key cannot be found, so a missing bone string ends the
            // handler before the later branches run. The interpolation turns the found resource
            // into its string form for an exact, case-sensitive comparison. If the label matches
            // none of the keys, only the text box above changes.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb3")}")
            {
                // Because of the null-conditional call, with no calibration manager the slider
                // still updates its text but nothing is stored.
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Selecting the second thumb joint writes the same coefficient to Thumb2 and Thumb3,
            // so the third joint follows the second.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Thumb2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Thumb1 is written alone; no other thumb joint changes with it.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // First finger joints are set alone, as with Thumb1, so the knuckle value never
            // spreads to the joints beyond it.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Index1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // The Index2 selection writes Index3 and then Index2 with the same value, so both
            // joints leave this call holding the same coefficient.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Index2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Index2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Choosing Index3 directly changes only that joint. A value set here after an Index2
            // change lets the third joint differ from the second until the Index2 slider moves
            // again.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Index3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // The middle finger follows the index pattern: joints 1 and 3 alone, joint 2 carrying
            // joint 3 with it.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Middle1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Middle1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Middle3 is written before Middle2, both with the slider's float value.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Middle2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Middle2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Middle3 alone, so it can be tuned apart from Middle2 after a pairing write.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Middle3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Ring1 alone, like the other first joints.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Ring1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Ring1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Ring2 also drags Ring3 to the same coefficient.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Ring2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Ring2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Ring3 alone, overriding what a Ring2 change last copied into it.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Ring3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Pinky1 alone.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Pinky1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Pinky2 writes Pinky3 first and then Pinky2, keeping the pair equal.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Pinky2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Pinky3 alone. This is the last of the fifteen checks; with no match, nothing was
            // written at all.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (float)e.NewValue, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
        }

        /// <summary>
        /// Right-hand counterpart of the left coefficient handler. It has the same bone mapping and
        /// the same second-joint pairing, but it reads Text_Bone_R_Pitch_Name and passes
        /// HandType.Right. The two hands therefore keep separate pitch coefficients, and moving
        /// this slider never touches left-hand values.
        /// </summary>
        public void slider_R_Pitch_Coefficient_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the right coefficient text box is updated; the shown value is rounded to one
            // decimal while the stored float is not.
            Text_R_Pitch_Coefficient.Text = e.NewValue.ToString("F1");
            // The right label is compared with the same resource keys as the left one, so both
            // labels must be filled from one set of bone strings.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // For the right thumb, Thumb3 is written before Thumb2, both with the same value.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Thumb2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Thumb1 and the other first joints change only themselves on this hand as well.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Index1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Index2 again pairs with Index3: writing the second joint also overwrites the third
            // with the same coefficient.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Index2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Index2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // A direct Index3 selection leaves Index2 untouched.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Index3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Middle1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Middle1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Middle2 copies the coefficient into Middle3 as well.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Middle2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Middle2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Middle3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Ring1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Ring1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Ring2 copies the coefficient into Ring3 as well.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Ring2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Ring2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Ring3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Pinky1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // Pinky2 copies the coefficient into Pinky3 as well.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Pinky2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
            // The last right-hand check. A label that matches none of the keys leaves right-hand
            // calibration unchanged.
            if (Text_Bone_R_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Right, (float)e.NewValue, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            }
        }

        /// <summary>
        /// Handles the left pitch offset slider. The slider double is cast to int, which drops the
        /// fraction toward zero: 12.7 becomes 12 and -3.9 becomes -3. That truncated whole number
        /// is both shown and sent with ParamType.Offset, so the displayed offset matches the stored
        /// one exactly. The coefficient handlers behave differently, showing a rounded value while
        /// storing the raw one.
        /// </summary>
        public void Slider_L_Pitch_Offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The text shows the truncated integer with no decimal part, matching what the calls
            // below pass.
            Text_L_Pitch_Offset.Text = ((int)e.NewValue).ToString();
            // Bone matching works as in the coefficient handlers: independent exact string checks
            // against the resource strings, with nothing written when no key matches.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb3")}")
            {
                // With no calibration manager attached, the offset text still changes but no
                // offset is stored.
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // The Thumb2 selection writes the offset to Thumb3 and then Thumb2, so the pair gets
            // the same whole-number offset.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Thumb2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // First joints, starting with Thumb1, receive the offset alone.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Thumb1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Index1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // Index2 pairs with Index3 for offsets in the same way as for coefficients.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Index2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Index2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // An Index3 offset set here applies only to the third joint and can differ from Index2
            // until Index2 is changed again.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Index3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Index3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Middle1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Middle1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // Middle2 also writes its offset to Middle3.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Middle2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Middle2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // Middle3 alone.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Middle3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Middle3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Ring1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Ring1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // Ring2 also writes its offset to Ring3.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Ring2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Ring2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // Ring3 alone.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Ring3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Ring3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky1")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Pinky1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // Pinky2 also writes its offset to Pinky3, third joint first.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky2")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Pinky2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
            // Pinky3 alone; only the left hand's offsets are changed by this handler.
            if (Text_Bone_L_Pitch_Name.Text == $"{FindResource("HandSetting_Pinky3")}")
            {
                _CalibrationManager?.SetDegreeParameter(HandType.Left, (int)e.NewValue, CalibrationDataModel.BoneType.Pinky3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            }
        }
    }
}
