/*
 * Handlers for picking a right-hand bone in the hand calibration window: the second and third
 * middle-finger bones and all three ring and pinky bones. Each handler stores its bone index (7 to
 * 14) in R_CurrentBone, puts a localized bone name on the pitch and yaw labels, and chooses which
 * of the roll, pitch and yaw grids to show. It then reads that bone's calibration values from
 * _CalibrationManager and copies them into the readout text blocks and the sliders. Only the first
 * ring and first pinky bones show and fill the yaw panel; the other bones show pitch alone.
 */
using System.Windows;
using VelbeDor.Models;
using VelbeDor.Services;
using static VelbeDor.Models.CalibrationDataModel;

namespace VelbeDor.Setting {
    /// <summary>
    /// HandSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HandSettingWindow : Window {
        /// <summary>
        /// Selecting the second middle bone stores index 7, shows only the pitch grid, and loads
        /// the pitch coefficient, offset and balance into the pitch text blocks and sliders. The
        /// text is written before the sliders, so a slider ValueChanged handler that fires on the
        /// new value sees the bone index and readouts already in place.
        /// </summary>
        public void Rb_R_Middle_2_Clicked(object sender, RoutedEventArgs e) {
            // Shared window state; after this click it holds 7 until another bone handler
            // overwrites it.
            R_CurrentBone = 7;
            // FindResource throws ResourceNotFoundException when the key is missing, so each
            // bone-name key used here must exist in the window's resource lookup path.
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Middle2")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Middle2")}";
            // Roll stays hidden and yaw is hidden because only the pitch parameters are read for
            // this bone.
            this.Grid_R_Roll.Visibility = Visibility.Hidden;
            this.Grid_R_Pitch.Visibility = Visibility.Visible;
            this.Grid_R_Yaw.Visibility = Visibility.Hidden;
            // The three reads differ only in the ParamType argument; hand, bone and Euler axis
            // stay fixed for the whole handler.
            float R_Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(
           HandType.Right, BoneType.Middle2,
           EulerType.Pitch, ParamType.Coefficient);
            float R_Pitch_Offset = _CalibrationManager.GetDegreeParameter(
           HandType.Right, BoneType.Middle2,
           EulerType.Pitch, ParamType.Offset);
            float R_Pitch_Balance = _CalibrationManager.GetDegreeParameter(
           HandType.Right, BoneType.Middle2,
           EulerType.Pitch, ParamType.Balance);

            // "F1" rounds to one decimal in the current culture's format, so a coefficient of 1.25
            // shows as 1.3 (or 1,3 in cultures with a decimal comma).
            Text_R_Pitch_Coefficient.Text = R_Pitch_Coefficient.ToString("F1");
            // The int cast truncates toward zero instead of rounding: an offset of 12.9 shows "12"
            // and -12.9 shows "-12", while the slider below keeps the full float value.
            Text_R_Pitch_Offset.Text = ((int)R_Pitch_Offset).ToString();
            // Balance is held as a fraction and shown as a whole percent, so 0.356 becomes 35.6,
            // truncates to 35, and shows as "35%".
            Text_R_Pitch_Balance.Text = ((int)(R_Pitch_Balance * 100)).ToString() + "%";

            // Sliders get the untruncated values, so slider position and text can differ by a
            // fraction; a WPF Slider also coerces Value into its Minimum–Maximum range.
            Slider_R_Pitch_Coefficient.Value = R_Pitch_Coefficient;
            Slider_R_Pitch_Offset.Value = R_Pitch_Offset;
            // The balance slider works in percent, so a stored 0.356 places the thumb at 35.6.
            Slider_R_Pitch_Balance.Value = R_Pitch_Balance * 100;
        }
        /// <summary>
        /// Same steps as the second middle bone, with index 8 and the Middle3 bone and resource
        /// key.
        /// </summary>
        public void Rb_R_Middle_3_Clicked(object sender, RoutedEventArgs e) {
            R_CurrentBone = 8;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Middle3")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Middle3")}";
            this.Grid_R_Roll.Visibility = Visibility.Hidden;
            this.Grid_R_Pitch.Visibility = Visibility.Visible;
            this.Grid_R_Yaw.Visibility = Visibility.Hidden;
            float R_Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(
           HandType.Right, BoneType.Middle3,
           EulerType.Pitch, ParamType.Coefficient);
            float R_Pitch_Offset = _CalibrationManager.GetDegreeParameter(
           HandType.Right, BoneType.Middle3,
           EulerType.Pitch, ParamType.Offset);
            float R_Pitch_Balance = _CalibrationManager.GetDegreeParameter(
           HandType.Right, BoneType.Middle3,
           EulerType.Pitch, ParamType.Balance);

            Text_R_Pitch_Coefficient.Text = R_Pitch_Coefficient.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)R_Pitch_Offset).ToString();
            Text_R_Pitch_Balance.Text = ((int)(R_Pitch_Balance * 100)).ToString() + "%";

            Slider_R_Pitch_Coefficient.Value = R_Pitch_Coefficient;
            Slider_R_Pitch_Offset.Value = R_Pitch_Offset;
            Slider_R_Pitch_Balance.Value = R_Pitch_Balance * 100;
        }

        /// <summary>
        /// The first ring bone, index 9, is the first bone in this set to show both the pitch and
        /// yaw grids. It loads three pitch values and, for yaw, a balance plus two readings each of
        /// coefficient and offset. The GetDegreeParameter readings fill the yaw text blocks, and
        /// the GetDegreeParameter1 readings set the yaw sliders.
        /// </summary>
        public void Rb_R_Ring_1_Clicked(object sender, RoutedEventArgs e) {
            R_CurrentBone = 9;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Ring1")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Ring1")}";
            this.Grid_R_Roll.Visibility = Visibility.Hidden;
            this.Grid_R_Pitch.Visibility = Visibility.Visible;
            // The yaw grid and each offset and balance control inside it are set to Visible one by
            // one, because a control's own Visibility persists between clicks and is not reset by
            // showing its parent grid.
            this.Grid_R_Yaw.Visibility = Visibility.Visible;
            this.Slider_R_Yaw_Offset.Visibility = Visibility.Visible;
            this.Text_R_Yaw_Offset.Visibility = Visibility.Visible;
            this.Text_R_Yaw_OffsetTitle.Visibility = Visibility.Visible;
            this.Slider_R_Yaw_Balance.Visibility = Visibility.Visible;
            this.Text_R_Yaw_Balance.Visibility = Visibility.Visible;
            this.Text_R_Yaw_BalanceTitle.Visibility = Visibility.Visible;
            // The yaw coefficient title gets the HandSetting_Coefficient resource text each time
            // this bone is selected.
            Text_R_Yaw_CoefficientTitle.Text = $"{FindResource("HandSetting_Coefficient")}";
            float R_Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring1,
            EulerType.Pitch, ParamType.Coefficient);
            float R_Pitch_Offset = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring1,
            EulerType.Pitch, ParamType.Offset);
            float R_Pitch_Balance = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring1,
            EulerType.Pitch, ParamType.Balance);
            float R_Yaw_Coefficient = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring1,
            EulerType.Yaw, ParamType.Coefficient);
            float R_Yaw_Offset = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring1,
            EulerType.Yaw, ParamType.Offset);
            // These two reads use GetDegreeParameter1 with the same arguments as the two reads
            // above it; their results go only to the yaw sliders, not to any text block.
            float R_Yaw_Coefficient1 = _CalibrationManager.GetDegreeParameter1(
            HandType.Right, BoneType.Ring1,
            EulerType.Yaw, ParamType.Coefficient);
            float R_Yaw_Offset1 = _CalibrationManager.GetDegreeParameter1(
            HandType.Right, BoneType.Ring1,
            EulerType.Yaw, ParamType.Offset);
            float R_Yaw_Balance = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring1,
            EulerType.Yaw, ParamType.Balance);
            Text_R_Pitch_Coefficient.Text = R_Pitch_Coefficient.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)R_Pitch_Offset).ToString();
            Text_R_Pitch_Balance.Text = ((int)(R_Pitch_Balance * 100)).ToString() + "%";

            Slider_R_Pitch_Coefficient.Value = R_Pitch_Coefficient;
            Slider_R_Pitch_Offset.Value = R_Pitch_Offset;
            Slider_R_Pitch_Balance.Value = R_Pitch_Balance * 100;
            // Unlike the pitch coefficient, the yaw coefficient readout is cast to int, so 1.8
            // shows as "1" and -0.5 as "0".
            Text_R_Yaw_Coefficient.Text = ((int)R_Yaw_Coefficient).ToString();
            Text_R_Yaw_Offset.Text = ((int)R_Yaw_Offset).ToString();
            Text_R_Yaw_Balance.Text = ((int)(R_Yaw_Balance * 100)).ToString() + "%";

            // The yaw coefficient and offset sliders take the GetDegreeParameter1 values, while
            // the balance slider takes the same percent value as its text.
            Slider_R_Yaw_Coefficient.Value = R_Yaw_Coefficient1;
            Slider_R_Yaw_Offset.Value = R_Yaw_Offset1;
            Slider_R_Yaw_Balance.Value = R_Yaw_Balance * 100;
        }
        /// <summary>
        /// Second ring bone, index 10; like the middle bones it hides roll and yaw and fills only
        /// the pitch controls for Ring2.
        /// </summary>
        public void Rb_R_Ring_2_Clicked(object sender, RoutedEventArgs e) {
            R_CurrentBone = 10;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Ring2")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Ring2")}";
            this.Grid_R_Roll.Visibility = Visibility.Hidden;
            this.Grid_R_Pitch.Visibility = Visibility.Visible;
            this.Grid_R_Yaw.Visibility = Visibility.Hidden;

            float R_Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring2,
            EulerType.Pitch, ParamType.Coefficient);
            float R_Pitch_Offset = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring2,
            EulerType.Pitch, ParamType.Offset);
            float R_Pitch_Balance = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring2,
            EulerType.Pitch, ParamType.Balance);

            Text_R_Pitch_Coefficient.Text = R_Pitch_Coefficient.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)R_Pitch_Offset).ToString();
            Text_R_Pitch_Balance.Text = ((int)(R_Pitch_Balance * 100)).ToString() + "%";

            Slider_R_Pitch_Coefficient.Value = R_Pitch_Coefficient;
            Slider_R_Pitch_Offset.Value = R_Pitch_Offset;
            Slider_R_Pitch_Balance.Value = R_Pitch_Balance * 100;
        }
        /// <summary>
        /// Third ring bone, index 11; pitch-only, reading the Ring3 coefficient, offset and
        /// balance.
        /// </summary>
        public void Rb_R_Ring_3_Clicked(object sender, RoutedEventArgs e) {
            R_CurrentBone = 11;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Ring3")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Ring3")}";
            this.Grid_R_Roll.Visibility = Visibility.Hidden;
            this.Grid_R_Pitch.Visibility = Visibility.Visible;
            this.Grid_R_Yaw.Visibility = Visibility.Hidden;

            float R_Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring3,
            EulerType.Pitch, ParamType.Coefficient);
            float R_Pitch_Offset = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring3,
            EulerType.Pitch, ParamType.Offset);
            float R_Pitch_Balance = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Ring3,
            EulerType.Pitch, ParamType.Balance);

            Text_R_Pitch_Coefficient.Text = R_Pitch_Coefficient.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)R_Pitch_Offset).ToString();
            Text_R_Pitch_Balance.Text = ((int)(R_Pitch_Balance * 100)).ToString() + "%";

            Slider_R_Pitch_Coefficient.Value = R_Pitch_Coefficient;
            Slider_R_Pitch_Offset.Value = R_Pitch_Offset;
            Slider_R_Pitch_Balance.Value = R_Pitch_Balance * 100;
        }
        /// <summary>
        /// First pinky bone, index 12; follows the first ring bone's steps exactly for Pinky1,
        /// showing both pitch and yaw and setting the yaw offset and balance controls visible one
        /// by one.
        /// </summary>
        public void Rb_R_Pinky_1_Clicked(object sender, RoutedEventArgs e) {
            R_CurrentBone = 12;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Pinky1")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Pinky1")}";
            this.Grid_R_Roll.Visibility = Visibility.Hidden;
            this.Grid_R_Pitch.Visibility = Visibility.Visible;
            this.Grid_R_Yaw.Visibility = Visibility.Visible;
            this.Slider_R_Yaw_Offset.Visibility = Visibility.Visible;
            this.Text_R_Yaw_Offset.Visibility = Visibility.Visible;
            this.Text_R_Yaw_OffsetTitle.Visibility = Visibility.Visible;
            this.Slider_R_Yaw_Balance.Visibility = Visibility.Visible;
            this.Text_R_Yaw_Balance.Visibility = Visibility.Visible;
            this.Text_R_Yaw_BalanceTitle.Visibility = Visibility.Visible;
            // As for Ring1, the yaw coefficient title is set from the resource on every selection
            // of this bone.
            Text_R_Yaw_CoefficientTitle.Text = $"{FindResource("HandSetting_Coefficient")}";
            float R_Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky1,
            EulerType.Pitch, ParamType.Coefficient);
            float R_Pitch_Offset = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky1,
            EulerType.Pitch, ParamType.Offset);
            float R_Pitch_Balance = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky1,
            EulerType.Pitch, ParamType.Balance);
            float R_Yaw_Coefficient = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky1,
            EulerType.Yaw, ParamType.Coefficient);
            float R_Yaw_Offset = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky1,
            EulerType.Yaw, ParamType.Offset);
            // These GetDegreeParameter1 results feed only the yaw coefficient and offset sliders;
            // the text blocks use the GetDegreeParameter reads above.
            float R_Yaw_Coefficient1 = _CalibrationManager.GetDegreeParameter1(
HandType.Right, BoneType.Pinky1,
EulerType.Yaw, ParamType.Coefficient);
            float R_Yaw_Offset1 = _CalibrationManager.GetDegreeParameter1(
HandType.Right, BoneType.Pinky1,
EulerType.Yaw, ParamType.Offset);
            float R_Yaw_Balance = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky1,
            EulerType.Yaw, ParamType.Balance);
            Text_R_Pitch_Coefficient.Text = R_Pitch_Coefficient.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)R_Pitch_Offset).ToString();
            Text_R_Pitch_Balance.Text = ((int)(R_Pitch_Balance * 100)).ToString() + "%";

            Slider_R_Pitch_Coefficient.Value = R_Pitch_Coefficient;
            Slider_R_Pitch_Offset.Value = R_Pitch_Offset;
            Slider_R_Pitch_Balance.Value = R_Pitch_Balance * 100;
            // Yaw readouts are truncated to whole numbers, and balance is scaled to a whole
            // percent: a balance of 0.5 shows "50%".
            Text_R_Yaw_Coefficient.Text = ((int)R_Yaw_Coefficient).ToString();
            Text_R_Yaw_Offset.Text = ((int)R_Yaw_Offset).ToString();
            Text_R_Yaw_Balance.Text = ((int)(R_Yaw_Balance * 100)).ToString() + "%";

            // The yaw sliders get the GetDegreeParameter1 values, so their positions need not
            // match the whole numbers shown in the yaw text blocks.
            Slider_R_Yaw_Coefficient.Value =R_Yaw_Coefficient1;
            Slider_R_Yaw_Offset.Value = R_Yaw_Offset1;
            Slider_R_Yaw_Balance.Value = R_Yaw_Balance * 100;
        }
        /// <summary>
        /// Second pinky bone, index 13; pitch-only, with roll and yaw hidden and the Pinky2 values
        /// loaded.
        /// </summary>
        public void Rb_R_Pinky_2_Clicked(object sender, RoutedEventArgs e) {
            R_CurrentBone = 13;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Pinky2")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Pinky2")}";
            this.Grid_R_Roll.Visibility = Visibility.Hidden;
            this.Grid_R_Pitch.Visibility = Visibility.Visible;
            this.Grid_R_Yaw.Visibility = Visibility.Hidden;

            float R_Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky2,
            EulerType.Pitch, ParamType.Coefficient);
            float R_Pitch_Offset = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky2,
            EulerType.Pitch, ParamType.Offset);
            float R_Pitch_Balance = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky2,
            EulerType.Pitch, ParamType.Balance);

            Text_R_Pitch_Coefficient.Text = R_Pitch_Coefficient.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)R_Pitch_Offset).ToString();
            Text_R_Pitch_Balance.Text = ((int)(R_Pitch_Balance * 100)).ToString() + "%";

            Slider_R_Pitch_Coefficient.Value = R_Pitch_Coefficient;
            Slider_R_Pitch_Offset.Value = R_Pitch_Offset;
            Slider_R_Pitch_Balance.Value = R_Pitch_Balance * 100;
        }
        /// <summary>
        /// Third pinky bone, index 14, the highest index set in this group; pitch-only like the
        /// other second and third bones.
        /// </summary>
        public void Rb_R_Pinky_3_Clicked(object sender, RoutedEventArgs e) {
            R_CurrentBone = 14;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Pinky3")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Pinky3")}";
            this.Grid_R_Roll.Visibility = Visibility.Hidden;
            this.Grid_R_Pitch.Visibility = Visibility.Visible;
            this.Grid_R_Yaw.Visibility = Visibility.Hidden;

            float R_Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky3,
            EulerType.Pitch, ParamType.Coefficient);
            float R_Pitch_Offset = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky3,
            EulerType.Pitch, ParamType.Offset);
            float R_Pitch_Balance = _CalibrationManager.GetDegreeParameter(
            HandType.Right, BoneType.Pinky3,
            EulerType.Pitch, ParamType.Balance);

            Text_R_Pitch_Coefficient.Text = R_Pitch_Coefficient.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)R_Pitch_Offset).ToString();
            Text_R_Pitch_Balance.Text = ((int)(R_Pitch_Balance * 100)).ToString() + "%";

            Slider_R_Pitch_Coefficient.Value = R_Pitch_Coefficient;
            Slider_R_Pitch_Offset.Value = R_Pitch_Offset;
            Slider_R_Pitch_Balance.Value = R_Pitch_Balance * 100;
        }
    }
}
