/*
 * Handles clicks on the left-hand finger-bone radio buttons in the hand-setting window by loading
 * that bone's stored calibration values into the editing controls. Each handler first records the
 * chosen bone in L_CurrentBone and writes its localized name into both the pitch and yaw panel
 * headers. It then decides which of the roll, pitch and yaw grids are visible. Finally it reads
 * coefficient, offset and balance from _CalibrationManager and copies them into matching text
 * blocks and sliders. Visibility of the yaw sub-controls persists between clicks, so every handler
 * that shows the yaw grid must set all of them explicitly.
 */
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Shapes;
using VelbeDor.Models;
using VelbeDor.Services;
using WinForms = System.Windows.Forms;
using static VelbeDor.Models.CalibrationDataModel;
using Binding = System.Windows.Data.Binding;
using Point = System.Windows.Point;
using Path = System.IO.Path;
using Color = System.Windows.Media.Color;
using Grid = System.Windows.Controls.Grid;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Media;
using VelbeDor.Setting;

namespace VelbeDor.Setting
{
    public partial class HandSettingWindow : Window
    {
        /// <summary>
        /// Index3 shows only the pitch panel; the yaw sub-controls keep whatever visibility the
        /// last yaw-bearing handler left, which is harmless while the yaw grid itself is hidden.
        /// </summary>
        public void Rb_L_Index_3_Clicked(object sender, RoutedEventArgs e)
        {
            // The bone is stored as the integer value of the BoneType member rather than the enum
            // itself, so anything comparing against it must cast BoneType the same way.
            L_CurrentBone = (int)BoneType.Index3;
            // FindResource throws if the key is missing from every resource dictionary in scope,
            // so a renamed resource key breaks this click. It does not quietly show an empty
            // label.
            Text_Bone_L_Pitch_Name.Text = $"{this.FindResource("HandSetting_Index3")}";
            // The yaw header is updated even though the yaw grid is hidden below, so both headers
            // always name the same bone.
            Text_Bone_L_Yaw_Name.Text = $"{this.FindResource("HandSetting_Index3")}";
            // Hidden, unlike Collapsed, keeps the grid's layout space, so the pitch panel stays in
            // the same place whatever is shown beside it.
            Grid_L_Roll.Visibility = Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;
            Grid_L_Yaw.Visibility = Visibility.Hidden;
            // Every value is keyed by hand, bone, Euler axis and parameter kind; only the bone
            // argument differs between the handlers in this class.
            float L_index3_pitch_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Index3, EulerType.Pitch, ParamType.Coefficient);
            float L_index3_pitch_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Index3, EulerType.Pitch, ParamType.Offset);
            float L_index3_pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Index3, EulerType.Pitch, ParamType.Balance);
            Text_L_Pitch_Coefficient.Text = L_index3_pitch_coefficient.ToString("F1");
            // The int cast truncates toward zero, so a stored offset of -12.7 is shown as "-12"
            // while the slider below receives the exact -12.7.
            Text_L_Pitch_Offset.Text = ((int)L_index3_pitch_offset).ToString();
            // Balance is stored as a fraction and displayed as a percentage. For example, 0.257
            // becomes 25.7 and is truncated to 25, giving "25%".
            Text_L_Pitch_Balance.Text = ((int)(L_index3_pitch_balance * 100)).ToString() + "%";
            // A WPF slider coerces Value into its Minimum..Maximum range, so a stored value
            // outside that range moves the thumb to the nearest end while the text above still
            // shows the stored number. Any ValueChanged handler attached to the slider runs during
            // this assignment.
            Slider_L_Pitch_Coefficient.Value = L_index3_pitch_coefficient;
            Slider_L_Pitch_Offset.Value = L_index3_pitch_offset;
            // The slider works on the 0..100 percentage scale, matching the text, so a stored
            // balance of 0.257 places the thumb at 25.7.
            Slider_L_Pitch_Balance.Value = L_index3_pitch_balance * 100;
        }

        /// <summary>
        /// Middle1 is the only middle bone whose yaw grid is shown, and only in a reduced form with
        /// a single adjustable yaw value.
        /// </summary>
        public void Rb_L_Middle_1_Clicked(object sender, RoutedEventArgs e)
        {

            L_CurrentBone = (int)BoneType.Middle1;
            Text_Bone_L_Pitch_Name.Text = $"{this.FindResource("HandSetting_Middle1")}";
            Text_Bone_L_Yaw_Name.Text = $"{this.FindResource("HandSetting_Middle1")}";
            Grid_L_Roll.Visibility = Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;
            // Showing the yaw grid alone is not enough. Its offset and balance rows may still be
            // visible from an earlier Ring1 or Pinky1 click, so they are hidden explicitly next.
            Grid_L_Yaw.Visibility = Visibility.Visible;

            // These six controls form the offset and balance rows of the yaw panel. Ring1 and
            // Pinky1 make them visible again, which is why both handlers set them too.
            Slider_L_Yaw_Offset.Visibility = Visibility.Hidden;
            Text_L_Yaw_Offset.Visibility = Visibility.Hidden;
            Text_L_Yaw_OffsetTitle.Visibility = Visibility.Hidden;
            Slider_L_Yaw_Balance.Visibility = Visibility.Hidden;
            Text_L_Yaw_Balance.Visibility = Visibility.Hidden;
            Text_L_Yaw_BalanceTitle.Visibility = Visibility.Hidden;

            // The remaining yaw row is retitled with the offset caption. Ring1 and Pinky1 put the
            // coefficient caption back.
            Text_L_Yaw_CoefficientTitle.Text = $"{this.FindResource("HandSetting_OffsetTitle")}";

            // The pitch block is identical to the pitch-only handlers, so all left-hand pitch
            // sliders behave the same whatever the bone.
            float L_middle1_pitch_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle1, EulerType.Pitch, ParamType.Coefficient);
            float L_middle1_pitch_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle1, EulerType.Pitch, ParamType.Offset);
            float L_middle1_pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle1, EulerType.Pitch, ParamType.Balance);
            Text_L_Pitch_Coefficient.Text = L_middle1_pitch_coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)L_middle1_pitch_offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(L_middle1_pitch_balance * 100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = L_middle1_pitch_coefficient;
            Slider_L_Pitch_Offset.Value = L_middle1_pitch_offset;
            Slider_L_Pitch_Balance.Value = L_middle1_pitch_balance * 100;
            
            // The yaw text values come from GetDegreeParameter, while the yaw sliders take their
            // coefficient and offset from GetDegreeParameter1 with the same arguments. A change to
            // either getter affects only one side.
            float L_middle1_yaw_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle1, EulerType.Yaw, ParamType.Coefficient);
            float L_middle1_yaw_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle1, EulerType.Yaw, ParamType.Offset);
            float L_middle1_yaw_coefficient1 = _CalibrationManager.GetDegreeParameter1(HandType.Left, BoneType.Middle1, EulerType.Yaw, ParamType.Coefficient);
            float L_middle1_yaw_offset1 = _CalibrationManager.GetDegreeParameter1(HandType.Left, BoneType.Middle1, EulerType.Yaw, ParamType.Offset);
            // Only one balance read is needed. The GetDegreeParameter1 variants are fetched just
            // for coefficient and offset.
            float L_middle1_yaw_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle1, EulerType.Yaw, ParamType.Balance);
            // The yaw coefficient is shown as a truncated integer (3.9 becomes "3"), unlike the
            // pitch coefficient, which is formatted with one decimal.
            Text_L_Yaw_Coefficient.Text = ((int)L_middle1_yaw_coefficient).ToString();
            Text_L_Yaw_Offset.Text = ((int)L_middle1_yaw_offset).ToString();
            Text_L_Yaw_Balance.Text = ((int)(L_middle1_yaw_balance * 100)).ToString() + "%";
            // The slider takes the GetDegreeParameter1 value rather than the one shown in the text
            // block above. The two controls agree only when both getters return the same number.
            Slider_L_Yaw_Coefficient.Value = L_middle1_yaw_coefficient1;
            Slider_L_Yaw_Offset.Value = L_middle1_yaw_offset1;
            // The yaw balance slider is hidden for this bone but still receives a value, so it
            // holds current data if a later click reveals it.
            Slider_L_Yaw_Balance.Value = L_middle1_yaw_balance * 100;
        }

        /// <summary>
        /// Middle2 follows the pitch-only pattern: the yaw grid is hidden and no yaw values are
        /// read.
        /// </summary>
        public void Rb_L_Middle_2_Clicked(object sender, RoutedEventArgs e)
        {

            L_CurrentBone = (int)BoneType.Middle2;
            Text_Bone_L_Pitch_Name.Text = $"{this.FindResource("HandSetting_Middle2")}";
            Text_Bone_L_Yaw_Name.Text = $"{this.FindResource("HandSetting_Middle2")}";
            Grid_L_Roll.Visibility = Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;
            // Hiding the whole yaw grid covers any sub-controls that Middle1 hid or Ring1 and
            // Pinky1 showed.
            Grid_L_Yaw.Visibility = Visibility.Hidden;

            float L_middle2_pitch_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle2, EulerType.Pitch, ParamType.Coefficient);
            float L_middle2_pitch_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle2, EulerType.Pitch, ParamType.Offset);
            float L_middle2_pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle2, EulerType.Pitch, ParamType.Balance);
            // "F1" rounds to one decimal, so a coefficient of 1.04 is shown as "1.0". The slider
            // gets the unrounded value.
            Text_L_Pitch_Coefficient.Text = L_middle2_pitch_coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)L_middle2_pitch_offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(L_middle2_pitch_balance * 100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = L_middle2_pitch_coefficient;
            Slider_L_Pitch_Offset.Value = L_middle2_pitch_offset;
            Slider_L_Pitch_Balance.Value = L_middle2_pitch_balance * 100;

        }

        /// <summary>
        /// Middle3 is handled the same way as Middle2, with only the bone key and resource name
        /// changed.
        /// </summary>
        public void Rb_L_Middle_3_Clicked(object sender, RoutedEventArgs e)
        {

            L_CurrentBone = (int)BoneType.Middle3;
            Text_Bone_L_Pitch_Name.Text = $"{this.FindResource("HandSetting_Middle3")}";
            Text_Bone_L_Yaw_Name.Text = $"{this.FindResource("HandSetting_Middle3")}";
            Grid_L_Roll.Visibility = Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;
            Grid_L_Yaw.Visibility = Visibility.Hidden;

            float L_middle3_pitch_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle3, EulerType.Pitch, ParamType.Coefficient);
            float L_middle3_pitch_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle3, EulerType.Pitch, ParamType.Offset);
            float L_middle3_pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Middle3, EulerType.Pitch, ParamType.Balance);
            Text_L_Pitch_Coefficient.Text = L_middle3_pitch_coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)L_middle3_pitch_offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(L_middle3_pitch_balance * 100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = L_middle3_pitch_coefficient;
            Slider_L_Pitch_Offset.Value = L_middle3_pitch_offset;
            // The pitch balance slider is set last, after its percentage text. This order matters
            // only if a ValueChanged handler rewrites that text.
            Slider_L_Pitch_Balance.Value = L_middle3_pitch_balance * 100;
        }

        /// <summary>
        /// Ring1 shows the full yaw panel, with coefficient, offset and balance rows all visible.
        /// </summary>
        public void Rb_L_Ring_1_Clicked(object sender, RoutedEventArgs e)
        {

            L_CurrentBone = (int)BoneType.Ring1;
            Text_Bone_L_Pitch_Name.Text = $"{this.FindResource("HandSetting_Ring1")}";
            Text_Bone_L_Yaw_Name.Text = $"{this.FindResource("HandSetting_Ring1")}";
            Grid_L_Roll.Visibility = Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;
            // The yaw grid is made visible before its rows are restored. All six row controls are
            // set below because Middle1 may have hidden them.
            Grid_L_Yaw.Visibility = Visibility.Visible;

            Slider_L_Yaw_Offset.Visibility = Visibility.Visible;
            Text_L_Yaw_Offset.Visibility = Visibility.Visible;
            Text_L_Yaw_OffsetTitle.Visibility = Visibility.Visible;
            Slider_L_Yaw_Balance.Visibility = Visibility.Visible;
            Text_L_Yaw_Balance.Visibility = Visibility.Visible;
            Text_L_Yaw_BalanceTitle.Visibility = Visibility.Visible;

            // The coefficient caption replaces the offset caption that Middle1 may have put on
            // this row.
            Text_L_Yaw_CoefficientTitle.Text = $"{this.FindResource("HandSetting_Coefficient")}";

            float L_ring1_pitch_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring1, EulerType.Pitch, ParamType.Coefficient);
            float L_ring1_pitch_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring1, EulerType.Pitch, ParamType.Offset);
            float L_ring1_pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring1, EulerType.Pitch, ParamType.Balance);
            // Here all eight values are read before any control is touched. Middle1 instead
            // interleaves reads and writes, but the order has no effect because the reads do not
            // depend on the controls.
            float L_ring1_yaw_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring1, EulerType.Yaw, ParamType.Coefficient);
            float L_ring1_yaw_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring1, EulerType.Yaw, ParamType.Offset);
            // As with Middle1, the yaw sliders take their coefficient and offset from
            // GetDegreeParameter1, while the yaw text uses GetDegreeParameter.
            float L_ring1_yaw_coefficient1 = _CalibrationManager.GetDegreeParameter1(HandType.Left, BoneType.Ring1, EulerType.Yaw, ParamType.Coefficient);
            float L_ring1_yaw_offset1 = _CalibrationManager.GetDegreeParameter1(HandType.Left, BoneType.Ring1, EulerType.Yaw, ParamType.Offset);
            float L_ring1_yaw_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring1, EulerType.Yaw, ParamType.Balance);
            Text_L_Pitch_Coefficient.Text = L_ring1_pitch_coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)L_ring1_pitch_offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(L_ring1_pitch_balance * 100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = L_ring1_pitch_coefficient;
            Slider_L_Pitch_Offset.Value = L_ring1_pitch_offset;
            Slider_L_Pitch_Balance.Value = L_ring1_pitch_balance * 100;

            // The yaw coefficient text is truncated to an integer, so 2.6 is shown as "2" while
            // the pitch coefficient keeps one decimal.
            Text_L_Yaw_Coefficient.Text = ((int)L_ring1_yaw_coefficient).ToString();
            Text_L_Yaw_Offset.Text = ((int)L_ring1_yaw_offset).ToString();
            // The yaw balance uses the same fraction-to-percent conversion as pitch: 0.5 becomes
            // "50%" and a slider value of 50.
            Text_L_Yaw_Balance.Text = ((int)(L_ring1_yaw_balance * 100)).ToString() + "%";
            Slider_L_Yaw_Coefficient.Value = L_ring1_yaw_coefficient1;
            Slider_L_Yaw_Offset.Value = L_ring1_yaw_offset1;
            // The yaw balance slider is back on screen here and gets its value on the same 0..100
            // scale as the text.
            Slider_L_Yaw_Balance.Value = L_ring1_yaw_balance * 100;
        }

        /// <summary>
        /// Ring2 shows only pitch controls, like Middle2, and leaves the yaw sub-controls as they
        /// were.
        /// </summary>
        public void Rb_L_Ring_2_Clicked(object sender, RoutedEventArgs e)
        {

            L_CurrentBone = (int)BoneType.Ring2;
            Text_Bone_L_Pitch_Name.Text = $"{this.FindResource("HandSetting_Ring2")}";
            Text_Bone_L_Yaw_Name.Text = $"{this.FindResource("HandSetting_Ring2")}";
            Grid_L_Roll.Visibility = Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;
            // The yaw grid is hidden, so the Ring1 values still held by its sliders are not
            // visible while Ring2 is selected.
            Grid_L_Yaw.Visibility = Visibility.Hidden;

            float L_ring2_pitch_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring2, EulerType.Pitch, ParamType.Coefficient);
            float L_ring2_pitch_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring2, EulerType.Pitch, ParamType.Offset);
            float L_ring2_pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring2, EulerType.Pitch, ParamType.Balance);
            Text_L_Pitch_Coefficient.Text = L_ring2_pitch_coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)L_ring2_pitch_offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(L_ring2_pitch_balance * 100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = L_ring2_pitch_coefficient;
            Slider_L_Pitch_Offset.Value = L_ring2_pitch_offset;
            Slider_L_Pitch_Balance.Value = L_ring2_pitch_balance * 100;

        }

        /// <summary>
        /// Ring3 follows the same pitch-only pattern, with only the bone key and resource name
        /// changed.
        /// </summary>
        public void Rb_L_Ring_3_Clicked(object sender, RoutedEventArgs e)
        {

            L_CurrentBone = (int)BoneType.Ring3;
            Text_Bone_L_Pitch_Name.Text = $"{this.FindResource("HandSetting_Ring3")}";
            Text_Bone_L_Yaw_Name.Text = $"{this.FindResource("HandSetting_Ring3")}";
            Grid_L_Roll.Visibility = Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;
            Grid_L_Yaw.Visibility = Visibility.Hidden;


            // No yaw parameters are read for Ring3, so nothing is fetched for a panel that stays
            // hidden.
            float L_ring3_pitch_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring3, EulerType.Pitch, ParamType.Coefficient);
            float L_ring3_pitch_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring3, EulerType.Pitch, ParamType.Offset);
            float L_ring3_pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Ring3, EulerType.Pitch, ParamType.Balance);
            Text_L_Pitch_Coefficient.Text = L_ring3_pitch_coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)L_ring3_pitch_offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(L_ring3_pitch_balance * 100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = L_ring3_pitch_coefficient;
            Slider_L_Pitch_Offset.Value = L_ring3_pitch_offset;
            Slider_L_Pitch_Balance.Value = L_ring3_pitch_balance * 100;

        }

        /// <summary>
        /// Pinky1 repeats the Ring1 layout exactly. It restores every yaw row and the coefficient
        /// caption, so it is correct whichever bone was selected before.
        /// </summary>
        public void Rb_L_Pinky_1_Clicked(object sender, RoutedEventArgs e)
        {

            L_CurrentBone = (int)BoneType.Pinky1;
            Text_Bone_L_Pitch_Name.Text = $"{this.FindResource("HandSetting_Pinky1")}";
            Text_Bone_L_Yaw_Name.Text = $"{this.FindResource("HandSetting_Pinky1")}";
            Grid_L_Roll.Visibility = Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;
            Grid_L_Yaw.Visibility = Visibility.Visible;

            // These visibility writes must stay in this handler. Without them, a Pinky1 click
            // right after Middle1 would leave the offset and balance rows hidden.
            Slider_L_Yaw_Offset.Visibility = Visibility.Visible;
            Text_L_Yaw_Offset.Visibility = Visibility.Visible;
            Text_L_Yaw_OffsetTitle.Visibility = Visibility.Visible;
            Slider_L_Yaw_Balance.Visibility = Visibility.Visible;
            Text_L_Yaw_Balance.Visibility = Visibility.Visible;
            Text_L_Yaw_BalanceTitle.Visibility = Visibility.Visible;

            // The caption is reset here as well, because Middle1 may have replaced it with the
            // offset caption.
            Text_L_Yaw_CoefficientTitle.Text = $"{this.FindResource("HandSetting_Coefficient")}";

            float L_pinky1_pitch_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky1, EulerType.Pitch, ParamType.Coefficient);
            float L_pinky1_pitch_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky1, EulerType.Pitch, ParamType.Offset);
            float L_pinky1_pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky1, EulerType.Pitch, ParamType.Balance);

            // Yaw coefficient, offset and balance are read from GetDegreeParameter for the text
            // blocks below.
            float L_pinky1_yaw_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky1, EulerType.Yaw, ParamType.Coefficient);
            float L_pinky1_yaw_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky1, EulerType.Yaw, ParamType.Offset);
            // The GetDegreeParameter1 reads feed only the yaw coefficient and offset sliders.
            float L_pinky1_yaw_coefficient1 = _CalibrationManager.GetDegreeParameter1(HandType.Left, BoneType.Pinky1, EulerType.Yaw, ParamType.Coefficient);
            float L_pinky1_yaw_offset1 = _CalibrationManager.GetDegreeParameter1(HandType.Left, BoneType.Pinky1, EulerType.Yaw, ParamType.Offset);
            float L_pinky1_yaw_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky1, EulerType.Yaw, ParamType.Balance);

            Text_L_Pitch_Coefficient.Text = L_pinky1_pitch_coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)L_pinky1_pitch_offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(L_pinky1_pitch_balance * 100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = L_pinky1_pitch_coefficient;
            Slider_L_Pitch_Offset.Value = L_pinky1_pitch_offset;
            Slider_L_Pitch_Balance.Value = L_pinky1_pitch_balance * 100;

            // The yaw text mirrors the Ring1 handler: integer coefficient and offset, and balance
            // as a truncated percentage.
            Text_L_Yaw_Coefficient.Text = ((int)L_pinky1_yaw_coefficient).ToString();
            Text_L_Yaw_Offset.Text = ((int)L_pinky1_yaw_offset).ToString();
            Text_L_Yaw_Balance.Text = ((int)(L_pinky1_yaw_balance * 100)).ToString() + "%";
            // The yaw coefficient and offset sliders receive the GetDegreeParameter1 values, so
            // they can differ from the text above whenever the two getters disagree.
            Slider_L_Yaw_Coefficient.Value = L_pinky1_yaw_coefficient1;
            Slider_L_Yaw_Offset.Value = L_pinky1_yaw_offset1;
            Slider_L_Yaw_Balance.Value = L_pinky1_yaw_balance * 100;
        }

        /// <summary>
        /// Pinky2 is the last of the pitch-only handlers and uses the same layout as Ring2 and
        /// Middle2.
        /// </summary>
        public void Rb_L_Pinky_2_Clicked(object sender, RoutedEventArgs e)
        {

            L_CurrentBone = (int)BoneType.Pinky2;
            Text_Bone_L_Pitch_Name.Text = $"{this.FindResource("HandSetting_Pinky2")}";
            Text_Bone_L_Yaw_Name.Text = $"{this.FindResource("HandSetting_Pinky2")}";
            Grid_L_Roll.Visibility = Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;
            // Hiding the yaw grid covers the Pinky1 yaw rows without changing their individual
            // visibility.
            Grid_L_Yaw.Visibility = Visibility.Hidden;


            // Only the three pitch parameters are read, keyed to the Pinky2 bone.
            float L_pinky2_pitch_coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky2, EulerType.Pitch, ParamType.Coefficient);
            float L_pinky2_pitch_offset = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky2, EulerType.Pitch, ParamType.Offset);
            float L_pinky2_pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky2, EulerType.Pitch, ParamType.Balance);
            Text_L_Pitch_Coefficient.Text = L_pinky2_pitch_coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)L_pinky2_pitch_offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(L_pinky2_pitch_balance * 100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = L_pinky2_pitch_coefficient;
            Slider_L_Pitch_Offset.Value = L_pinky2_pitch_offset;
            // The balance slider ends the handler at the percentage scale, like every other
            // handler in this class.
            Slider_L_Pitch_Balance.Value = L_pinky2_pitch_balance * 100;

        }
    }
}
