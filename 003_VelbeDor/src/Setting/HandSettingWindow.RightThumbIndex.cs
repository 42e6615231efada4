/*
 * Each handler responds to picking one finger bone in the hand calibration window and loads that
 * bone's saved parameters into the editing panels. The handler first stores a fixed bone index in
 * L_CurrentBone or R_CurrentBone, which is the only non-control state it writes. It then captions
 * the panels with a localized bone name and shows only the Pitch, Yaw and Roll grids that apply to
 * that bone. Finally it reads coefficient, offset and balance for each shown axis from
 * _CalibrationManager and writes each value twice, as formatted text and as a slider value.
 * Balance is read as a fraction and shown as a percentage.
 */
using System.Windows.Controls;
using System.Windows;
using VelbeDor.Models;
using VelbeDor.Setting;
using static VelbeDor.Models.CalibrationDataModel;
using VelbeDor.Services;

namespace VelbeDor.Setting
{
    public partial class HandSettingWindow : Window
    {
        #region 左手事件处理


        /// <summary>
        /// Handles left pinky joint 3, which is bone index 14 and is edited on the pitch axis
        /// alone, so only the left Pitch grid is made visible.
        /// </summary>
        public void Rb_L_Pinky_3_Clicked(object sender, RoutedEventArgs e)
    {
            //小指_3
            L_CurrentBone = 14;
            // FindResource throws if the key is missing from the resource dictionaries.
            // Interpolation turns the returned resource object into its string. The yaw caption
            // gets the same name even though the yaw grid is hidden below.
            Text_Bone_L_Pitch_Name.Text = $"{FindResource("HandSetting_Pinky3")}";
            Text_Bone_L_Yaw_Name.Text = $"{FindResource("HandSetting_Pinky3")}";

            // Hidden, unlike Collapsed, keeps each grid's layout space, so the visible Pitch grid
            // does not shift position between bone selections.
            Grid_L_Roll.Visibility= Visibility.Hidden;
            Grid_L_Pitch.Visibility = Visibility.Visible;//Pitch
            Grid_L_Yaw.Visibility= Visibility.Hidden;

            //Load Data
            float pitch_coefficient_value=_CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky3, EulerType.Pitch, ParamType.Coefficient);
            // The three reads differ only in ParamType and all target the same hand, bone and
            // axis.
            float pitch_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Left,BoneType.Pinky3, EulerType.Pitch, ParamType.Offset);
            float pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Left, BoneType.Pinky3, EulerType.Pitch, ParamType.Balance);
            // The coefficient text keeps one decimal: 1.24 shows as "1.2". The slider receives the
            // unrounded value.
            Text_L_Pitch_Coefficient.Text = pitch_coefficient_value.ToString("F1");
            // The int cast truncates toward zero, so an offset of -7.8 displays as "-7" while the
            // slider keeps -7.8.
            Text_L_Pitch_Offset.Text = ((int)pitch_offset_value).ToString();
            // Balance arrives as a fraction and is scaled to percent: 0.456 becomes 45.6, is
            // truncated to 45, and displays as "45%". The slider is set to 45.6.
            Text_L_Pitch_Balance.Text = ((int)(pitch_balance*100)).ToString() + "%";
            // A WPF slider coerces Value into its Minimum to Maximum range, so an out-of-range
            // stored value moves the thumb to the nearest end while the text still shows the raw
            // number.
            Slider_L_Pitch_Coefficient.Value = pitch_coefficient_value;
            Slider_L_Pitch_Offset.Value = pitch_offset_value;
            Slider_L_Pitch_Balance.Value = pitch_balance*100;
        }

       
        /// <summary>
        /// Handles right thumb joint 3, bone index 0, with pitch only. From here on every handler
        /// writes the right-hand (R) controls.
        /// </summary>
        public void Rb_R_Thumb_3_Clicked(object sender, RoutedEventArgs e)
        {
            //拇指_3
            R_CurrentBone = 0;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Thumb3")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Thumb3")}";

            // The whole Yaw grid is hidden here, so whatever visibility an earlier selection left
            // on its inner offset and balance controls is not seen.
            Grid_R_Roll.Visibility = Visibility.Hidden;
            Grid_R_Pitch.Visibility = Visibility.Visible;//Pitch
            Grid_R_Yaw.Visibility = Visibility.Hidden;

            //Load Data
            float pitch_coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb3, EulerType.Pitch, ParamType.Coefficient);
            float pitch_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb3, EulerType.Pitch, ParamType.Offset);
            float pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb3, EulerType.Pitch, ParamType.Balance);
            Text_R_Pitch_Coefficient.Text = pitch_coefficient_value.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)pitch_offset_value).ToString();
            Text_R_Pitch_Balance.Text = ((int)(pitch_balance * 100)).ToString() + "%";
            Slider_R_Pitch_Coefficient.Value = pitch_coefficient_value;
            Slider_R_Pitch_Offset.Value = pitch_offset_value;
            Slider_R_Pitch_Balance.Value = pitch_balance * 100;
        }
        /// <summary>
        /// Handles right thumb joint 2, bone index 1. It behaves like the thumb joint 3 handler
        /// apart from the bone.
        /// </summary>
        public void Rb_R_Thumb_2_Clicked(object sender, RoutedEventArgs e)
        {
            //拇指_2
            R_CurrentBone = 1;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Thumb2")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Thumb2")}";

            Grid_R_Roll.Visibility = Visibility.Hidden;
            Grid_R_Pitch.Visibility = Visibility.Visible;//Pitch
            Grid_R_Yaw.Visibility = Visibility.Hidden;

            //Load Data
            float pitch_coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb2, EulerType.Pitch, ParamType.Coefficient);
            float pitch_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb2, EulerType.Pitch, ParamType.Offset);
            float pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb2, EulerType.Pitch, ParamType.Balance);
            Text_R_Pitch_Coefficient.Text = pitch_coefficient_value.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)pitch_offset_value).ToString();
            Text_R_Pitch_Balance.Text = ((int)(pitch_balance * 100)).ToString() + "%";
            Slider_R_Pitch_Coefficient.Value = pitch_coefficient_value;
            Slider_R_Pitch_Offset.Value = pitch_offset_value;
            Slider_R_Pitch_Balance.Value = pitch_balance * 100;
        }
        /// <summary>
        /// Handles right thumb joint 1, bone index 2. It is the only handler here that shows all
        /// three axes, so it also captions the Roll grid.
        /// </summary>
        public void Rb_R_Thumb_1_Clicked(object sender, RoutedEventArgs e)
        {
            //拇指_1
            R_CurrentBone = 2;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Thumb1")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Thumb1")}";
            Text_Bone_R_Roll_Name.Text = $"{FindResource("HandSetting_Thumb1")}";

            Grid_R_Roll.Visibility = Visibility.Visible;
            Grid_R_Pitch.Visibility = Visibility.Visible;//Pitch
            Grid_R_Yaw.Visibility = Visibility.Visible;

            // The Middle1 handler hides the yaw offset and balance controls and retitles the yaw
            // coefficient row. This handler shows them again and restores the coefficient title;
            // without this, choosing Middle1 and then this bone would leave those controls hidden
            // and the row mislabelled.
            Slider_R_Yaw_Offset.Visibility=Visibility.Visible;
            Text_R_Yaw_Offset.Visibility=Visibility.Visible;
            Text_R_Yaw_OffsetTitle.Visibility=Visibility.Visible;

            Slider_R_Yaw_Balance.Visibility=Visibility.Visible;
            Text_R_Yaw_Balance.Visibility=Visibility.Visible;
            Text_R_Yaw_BalanceTitle.Visibility=Visibility.Visible;
            Text_R_Yaw_CoefficientTitle.Text = $"{FindResource("HandSetting_Coefficient")}";
            //Load Data
            float pitch_coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb1, EulerType.Pitch, ParamType.Coefficient);
            float pitch_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb1, EulerType.Pitch, ParamType.Offset);
            float pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb1, EulerType.Pitch, ParamType.Balance);

            // Yaw and roll values come from two getters. GetDegreeParameter supplies the numbers
            // shown as text, and GetDegreeParameter1 supplies the coefficient and offset given to
            // the sliders, so one row's text and slider can hold different values.
            float Yaw_Coefficient_value= _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb1, EulerType.Yaw, ParamType.Coefficient);
            float Yaw_offset_value= _CalibrationManager.GetDegreeParameter(HandType.Right,BoneType.Thumb1, EulerType.Yaw, ParamType.Offset);
            float Yaw_Coefficient_slider_value = _CalibrationManager.GetDegreeParameter1(HandType.Right, BoneType.Thumb1, EulerType.Yaw, ParamType.Coefficient);
            float Yaw_offset_slider_value = _CalibrationManager.GetDegreeParameter1(HandType.Right, BoneType.Thumb1, EulerType.Yaw, ParamType.Offset);
            float Yaw_Balance= _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb1, EulerType.Yaw, ParamType.Balance);

            // Roll follows the same pattern: two getters for coefficient and offset, and one read
            // for balance.
            float Roll_Coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb1, EulerType.Roll, ParamType.Coefficient);
            float Roll_Offset_value= _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb1, EulerType.Roll, ParamType.Offset);
            float Roll_Coefficient_slider_value = _CalibrationManager.GetDegreeParameter1(HandType.Right, BoneType.Thumb1, EulerType.Roll, ParamType.Coefficient);
            float Roll_Offset_slider_value = _CalibrationManager.GetDegreeParameter1(HandType.Right, BoneType.Thumb1, EulerType.Roll, ParamType.Offset);
            float Roll_Balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Thumb1, EulerType.Roll, ParamType.Balance);
            
            // The pitch row uses the same formatting as in every other handler: one decimal for
            // the coefficient, a truncated offset, and balance as a percentage.
            Text_R_Pitch_Coefficient.Text = pitch_coefficient_value.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)pitch_offset_value).ToString();
            Text_R_Pitch_Balance.Text = ((int)(pitch_balance * 100)).ToString() + "%";
            Slider_R_Pitch_Coefficient.Value = pitch_coefficient_value;
            Slider_R_Pitch_Offset.Value = pitch_offset_value;
            Slider_R_Pitch_Balance.Value = pitch_balance * 100;

            // Unlike the pitch coefficient, the yaw coefficient text is truncated to an integer,
            // so 2.9 shows as "2".
            Text_R_Yaw_Coefficient.Text=((int)Yaw_Coefficient_value).ToString();
            Text_R_Yaw_Offset.Text = ((int) Yaw_offset_value).ToString();
            Text_R_Yaw_Balance.Text = ((int)(Yaw_Balance*100)).ToString()+ "%";
            // These slider values are the GetDegreeParameter1 results, not the numbers just
            // written to the text boxes. Balance is the exception: its text and slider both come
            // from the one balance value.
            Slider_R_Yaw_Coefficient.Value = Yaw_Coefficient_slider_value;
            Slider_R_Yaw_Offset.Value = Yaw_offset_slider_value;
            Slider_R_Yaw_Balance.Value = Yaw_Balance * 100;

            // The roll row mirrors the yaw row: integer text from GetDegreeParameter, sliders from
            // GetDegreeParameter1, and balance scaled by 100 for both.
            Text_R_Roll_Coefficient.Text=((int) Roll_Coefficient_value).ToString();
            Text_R_Roll_Offset.Text = ((int)Roll_Offset_value).ToString();
            Text_R_Roll_Balance.Text = ((int)(Roll_Balance*100)).ToString()+"%";
            Slider_R_Roll_Coefficient.Value= Roll_Coefficient_slider_value;
            Slider_R_Roll_Offset.Value = Roll_Offset_slider_value;
            Slider_R_Roll_Balance.Value = Roll_Balance*100;
        }

        /// <summary>
        /// Handles right index joint 1, bone index 3. Pitch and yaw are shown and roll is hidden,
        /// so the Roll caption is left unchanged.
        /// </summary>
        public void Rb_R_Index_1_Clicked(object sender, RoutedEventArgs e)
        {
            //食指_1
            R_CurrentBone = 3;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Index1")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Index1")}";

            Grid_R_Roll.Visibility = Visibility.Hidden;
            Grid_R_Pitch.Visibility = Visibility.Visible;//Pitch
            Grid_R_Yaw.Visibility = Visibility.Visible;

            // As with thumb joint 1, this restores the yaw offset and balance controls and the
            // coefficient title that the Middle1 handler hides or changes.
            Slider_R_Yaw_Offset.Visibility = Visibility.Visible;
            Text_R_Yaw_Offset.Visibility = Visibility.Visible;
            Text_R_Yaw_OffsetTitle.Visibility = Visibility.Visible;

            Slider_R_Yaw_Balance.Visibility = Visibility.Visible;
            Text_R_Yaw_Balance.Visibility = Visibility.Visible;
            Text_R_Yaw_BalanceTitle.Visibility = Visibility.Visible;
            Text_R_Yaw_CoefficientTitle.Text = $"{FindResource("HandSetting_Coefficient")}";
            //Load Data
            float pitch_coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index1, EulerType.Pitch, ParamType.Coefficient);
            float pitch_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index1, EulerType.Pitch, ParamType.Offset);
            float pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index1, EulerType.Pitch, ParamType.Balance);

            // The yaw reads use the same two-getter split as thumb joint 1: text from
            // GetDegreeParameter, coefficient and offset sliders from GetDegreeParameter1.
            float Yaw_Coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index1, EulerType.Yaw, ParamType.Coefficient);
            float Yaw_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index1, EulerType.Yaw, ParamType.Offset);
            float Yaw_Coefficient_slider_value = _CalibrationManager.GetDegreeParameter1(HandType.Right, BoneType.Index1, EulerType.Yaw, ParamType.Coefficient);
            float Yaw_offset_slider_value = _CalibrationManager.GetDegreeParameter1(HandType.Right, BoneType.Index1, EulerType.Yaw, ParamType.Offset);
            float Yaw_Balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index1, EulerType.Yaw, ParamType.Balance);

            Text_R_Pitch_Coefficient.Text = pitch_coefficient_value.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)pitch_offset_value).ToString();
            Text_R_Pitch_Balance.Text = ((int)(pitch_balance * 100)).ToString() + "%";
            Slider_R_Pitch_Coefficient.Value = pitch_coefficient_value;
            Slider_R_Pitch_Offset.Value = pitch_offset_value;
            Slider_R_Pitch_Balance.Value = pitch_balance * 100;

            // The yaw text and sliders are filled the same way as for thumb joint 1, including the
            // 100x balance scaling.
            Text_R_Yaw_Coefficient.Text = ((int)Yaw_Coefficient_value).ToString();
            Text_R_Yaw_Offset.Text = ((int)Yaw_offset_value).ToString();
            Text_R_Yaw_Balance.Text = ((int)(Yaw_Balance * 100)).ToString() + "%";
            Slider_R_Yaw_Coefficient.Value = Yaw_Coefficient_slider_value;
            Slider_R_Yaw_Offset.Value = Yaw_offset_slider_value;
            Slider_R_Yaw_Balance.Value = Yaw_Balance * 100;

            
        }

        /// <summary>
        /// Handles right index joint 2, bone index 4, with pitch only. The yaw grid is hidden
        /// whole, so its inner controls need no reset here.
        /// </summary>
        public void Rb_R_Index_2_Clicked(object sender, RoutedEventArgs e)
        {
            //食指_2
            R_CurrentBone = 4;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Index2")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Index2")}";

            Grid_R_Roll.Visibility = Visibility.Hidden;
            Grid_R_Pitch.Visibility = Visibility.Visible;//Pitch
            Grid_R_Yaw.Visibility = Visibility.Hidden;

            //Load Data
            float pitch_coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index2, EulerType.Pitch, ParamType.Coefficient);
            float pitch_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index2, EulerType.Pitch, ParamType.Offset);
            float pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index2, EulerType.Pitch, ParamType.Balance);

            Text_R_Pitch_Coefficient.Text = pitch_coefficient_value.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)pitch_offset_value).ToString();
            Text_R_Pitch_Balance.Text = ((int)(pitch_balance * 100)).ToString() + "%";
            Slider_R_Pitch_Coefficient.Value = pitch_coefficient_value;
            Slider_R_Pitch_Offset.Value = pitch_offset_value;
            Slider_R_Pitch_Balance.Value = pitch_balance * 100;
        }

        /// <summary>
        /// Handles right index joint 3, bone index 5. It is identical to the index joint 2 handler
        /// except for the bone and caption key.
        /// </summary>
        public void Rb_R_Index_3_Clicked(object sender, RoutedEventArgs e)
        {
            //食指_3
            R_CurrentBone = 5;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Index3")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Index3")}";

            Grid_R_Roll.Visibility = Visibility.Hidden;
            Grid_R_Pitch.Visibility = Visibility.Visible;//Pitch
            Grid_R_Yaw.Visibility = Visibility.Hidden;

            //Load Data
            float pitch_coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index3, EulerType.Pitch, ParamType.Coefficient);
            float pitch_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index3, EulerType.Pitch, ParamType.Offset);
            float pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Index3, EulerType.Pitch, ParamType.Balance);

            Text_R_Pitch_Coefficient.Text = pitch_coefficient_value.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)pitch_offset_value).ToString();
            Text_R_Pitch_Balance.Text = ((int)(pitch_balance * 100)).ToString() + "%";
            Slider_R_Pitch_Coefficient.Value = pitch_coefficient_value;
            Slider_R_Pitch_Offset.Value = pitch_offset_value;
            Slider_R_Pitch_Balance.Value = pitch_balance * 100;
        }

        /// <summary>
        /// Handles right middle joint 1, bone index 6. The Yaw grid is shown, but only its
        /// coefficient row stays visible.
        /// </summary>
        public void Rb_R_Middle_1_Clicked(object sender, RoutedEventArgs e)
        {
            //中指_1
            R_CurrentBone = 6;
            Text_Bone_R_Pitch_Name.Text = $"{FindResource("HandSetting_Middle1")}";
            Text_Bone_R_Yaw_Name.Text = $"{FindResource("HandSetting_Middle1")}";

            Grid_R_Roll.Visibility = Visibility.Hidden;
            Grid_R_Pitch.Visibility = Visibility.Visible;//Pitch
            Grid_R_Yaw.Visibility = Visibility.Visible;

            // These six controls stay hidden until the thumb joint 1 or index joint 1 handler is
            // chosen, since those are the only handlers that set them visible again.
            Slider_R_Yaw_Offset.Visibility = Visibility.Hidden;
            Text_R_Yaw_Offset.Visibility = Visibility.Hidden;
            Text_R_Yaw_OffsetTitle.Visibility = Visibility.Hidden;

            Slider_R_Yaw_Balance.Visibility = Visibility.Hidden;
            Text_R_Yaw_Balance.Visibility = Visibility.Hidden;
            Text_R_Yaw_BalanceTitle.Visibility = Visibility.Hidden;

            // The one visible yaw row is captioned with the offset title resource, although it
            // still holds the value read with ParamType.Coefficient.
            Text_R_Yaw_CoefficientTitle.Text = $"{FindResource("HandSetting_OffsetTitle")}";

            //Load Data
            float pitch_coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Middle1, EulerType.Pitch, ParamType.Coefficient);
            float pitch_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Middle1, EulerType.Pitch, ParamType.Offset);
            float pitch_balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Middle1, EulerType.Pitch, ParamType.Balance);

            Text_R_Pitch_Coefficient.Text = pitch_coefficient_value.ToString("F1");
            Text_R_Pitch_Offset.Text = ((int)pitch_offset_value).ToString();
            Text_R_Pitch_Balance.Text = ((int)(pitch_balance * 100)).ToString() + "%";
            Slider_R_Pitch_Coefficient.Value = pitch_coefficient_value;
            Slider_R_Pitch_Offset.Value = pitch_offset_value;
            Slider_R_Pitch_Balance.Value = pitch_balance * 100;

            // All five yaw values are still read, and the offset and balance results are written
            // into the hidden controls.
            float Yaw_Coefficient_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Middle1, EulerType.Yaw, ParamType.Coefficient);
            float Yaw_offset_value = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Middle1, EulerType.Yaw, ParamType.Offset);
            float Yaw_Coefficient_slider_value = _CalibrationManager.GetDegreeParameter1(HandType.Right, BoneType.Middle1, EulerType.Yaw, ParamType.Coefficient);
            float Yaw_offset_slider_value = _CalibrationManager.GetDegreeParameter1(HandType.Right, BoneType.Middle1, EulerType.Yaw, ParamType.Offset);
            float Yaw_Balance = _CalibrationManager.GetDegreeParameter(HandType.Right, BoneType.Middle1, EulerType.Yaw, ParamType.Balance);

            // The yaw coefficient text is truncated to an integer, while its slider takes the
            // GetDegreeParameter1 value.
            Text_R_Yaw_Coefficient.Text = ((int)Yaw_Coefficient_value).ToString();
            Text_R_Yaw_Offset.Text = ((int)Yaw_offset_value).ToString();
            Text_R_Yaw_Balance.Text = ((int)(Yaw_Balance * 100)).ToString() + "%";
            Slider_R_Yaw_Coefficient.Value = Yaw_Coefficient_slider_value;
            Slider_R_Yaw_Offset.Value = Yaw_offset_slider_value;
            Slider_R_Yaw_Balance.Value = Yaw_Balance * 100;

        }
        #endregion 
    }
}
