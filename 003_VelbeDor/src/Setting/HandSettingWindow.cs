/*
 * Shows the calibration parameters of one selected finger bone per hand in a window of sliders and
 * text labels, read from a CalibrationManager passed in through Init. A bone handler records the
 * chosen bone as an index and retitles the axis panels. It then shows only the pitch, yaw and roll
 * panels that bone uses, fetches the coefficient, offset and balance for each shown axis, and
 * writes them to both labels and sliders. Reload replays the handler for the stored index on each
 * hand, so calling it after the calibration data changes refreshes the panels. Init must run
 * before any handler, or before Reload with a bone selected, because the handlers dereference the
 * manager. Closing only hides the window, so one instance and its selection last for the whole
 * session.
 */
using Microsoft.Extensions.Logging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using VelbeDor.Services;
using VelbeDor.Models;
using VelbeDor;
using System.Threading;
using System.Globalization;

namespace VelbeDor.Setting
{
    /// <summary>
    /// HandSettingWindow.xaml のインタラクション ロジック
    /// </summary>
    public partial class HandSettingWindow : Window
    {
        private TextBox CurrentBox = null;
        /// <summary>
        /// Index of the left-hand bone last shown, from 0 to 14, in the order Thumb3, Thumb2,
        /// Thumb1, Index1 to 3, Middle1 to 3, Ring1 to 3, Pinky1 to 3. A value of -1 means no bone
        /// has been picked.
        /// </summary>
        private int L_CurrentBone = -1;
        /// <summary>
        /// Uses the same indexing as L_CurrentBone, for the right hand's panels.
        /// </summary>
        private int R_CurrentBone = -1;
        private readonly ILogger<SettingWindow> _logger;

        private List<ResourceDictionary> DictionaryList = new List<ResourceDictionary>
        {
            new ResourceDictionary { Source = new System.Uri("/Languages/zh-CN.xaml", System.UriKind.Relative) },
            new ResourceDictionary { Source = new System.Uri("/Languages/en-US.xaml", System.UriKind.Relative) },
            new ResourceDictionary { Source = new System.Uri("/Languages/ja-JP.xaml", System.UriKind.Relative) }
        };

        /// <summary>
        /// Source of every displayed value; it stays null until Init is called.
        /// </summary>
        private CalibrationManager _CalibrationManager;

        public HandSettingWindow(ILogger<SettingWindow> logger)
        {
            InitializeComponent();

            _logger = logger;

            // All six axis panels start hidden, so no empty or stale values appear before a bone
            // is chosen.
            this.Grid_L_Roll.Visibility = Visibility.Hidden;

            this.Grid_L_Pitch.Visibility = Visibility.Hidden;

            this.Grid_L_Yaw.Visibility = Visibility.Hidden;

            this.Grid_R_Roll.Visibility = Visibility.Hidden;

            this.Grid_R_Pitch.Visibility = Visibility.Hidden;

            this.Grid_R_Yaw.Visibility = Visibility.Hidden;

            // Fixing the culture to en-US for the whole UI thread makes the "F1" coefficient text
            // use a dot separator. For example, 1.5 shows as "1.5" rather than "1,5", as it would
            // under a culture that uses a decimal comma.
            var culture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// Must be called before a bone handler runs, or before Reload runs with a bone selected;
        /// otherwise the first GetDegreeParameter call throws a NullReferenceException.
        /// </summary>
        public void Init(CalibrationManager calibrationManager)
        {
            _CalibrationManager = calibrationManager;
        }

        /// <summary>
        /// Re-runs the handler of the currently selected bone on each hand, so its labels and
        /// sliders pick up the manager's current values. Passing a null sender and null args works
        /// for handlers that, like those below, use neither argument.
        /// </summary>
        public void Reload()
        {
            // Thumb indices run outward-in: 0 is Thumb3 and 2 is Thumb1, while the other fingers
            // count upward from segment 1.
            switch (L_CurrentBone)
            {
                case 0: Rb_L_Thumb_3_Clicked(null, null); break;
                case 1: Rb_L_Thumb_2_Clicked(null, null); break;
                case 2: Rb_L_Thumb_1_Clicked(null, null); break;
                case 3: Rb_L_Index_1_Clicked(null, null); break;
                case 4: Rb_L_Index_2_Clicked(null, null); break;
                case 5: Rb_L_Index_3_Clicked(null, null); break;
                case 6: Rb_L_Middle_1_Clicked(null, null); break;
                case 7: Rb_L_Middle_2_Clicked(null, null); break;
                case 8: Rb_L_Middle_3_Clicked(null, null); break;
                case 9: Rb_L_Ring_1_Clicked(null, null); break;
                case 10: Rb_L_Ring_2_Clicked(null, null); break;
                case 11: Rb_L_Ring_3_Clicked(null, null); break;
                case 12: Rb_L_Pinky_1_Clicked(null, null); break;
                case 13: Rb_L_Pinky_2_Clicked(null, null); break;
                case 14: Rb_L_Pinky_3_Clicked(null, null); break;

            }
            // A value of -1 matches no case in either switch, so a hand with no selection is left
            // untouched.
            switch (R_CurrentBone)
            {
                case 0: Rb_R_Thumb_3_Clicked(null, null); break;
                case 1: Rb_R_Thumb_2_Clicked(null, null); break;
                case 2: Rb_R_Thumb_1_Clicked(null, null); break;
                case 3: Rb_R_Index_1_Clicked(null, null); break;
                case 4: Rb_R_Index_2_Clicked(null, null); break;
                case 5: Rb_R_Index_3_Clicked(null, null); break;
                case 6: Rb_R_Middle_1_Clicked(null, null); break;
                case 7: Rb_R_Middle_2_Clicked(null, null); break;
                case 8: Rb_R_Middle_3_Clicked(null, null); break;
                case 9: Rb_R_Ring_1_Clicked(null, null); break;
                case 10: Rb_R_Ring_2_Clicked(null, null); break;
                case 11: Rb_R_Ring_3_Clicked(null, null); break;
                case 12: Rb_R_Pinky_1_Clicked(null, null); break;
                case 13: Rb_R_Pinky_2_Clicked(null, null); break;
                case 14: Rb_R_Pinky_3_Clicked(null, null); break;
            }

        }

        /// <summary>
        /// Lets the window be dragged by its border; only the left button starts a drag.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (e.ChangedButton != MouseButton.Left)
                return;

            // DragMove throws InvalidOperationException when the left button is not down, which
            // can happen if it is released before this handler runs. The state check and the empty
            // catch turn that case into a no-op.
            try
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            }
            catch (System.InvalidOperationException)
            {

            }
        }

        private void Exit_Btn(object sender, MouseButtonEventArgs e)
        {
            // Focus is cleared before hiding, so an edit box does not keep keyboard focus while
            // the window is invisible.
            Keyboard.ClearFocus();
            this.Hide();
        }

        /// <summary>
        /// Cancelling the close and hiding instead keeps this instance usable, because a closed WPF
        /// window cannot be shown again. The current bone selections also survive until the next
        /// Show.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        private void Minimize_Btn(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Left Thumb3 uses pitch only, so the roll and yaw panels are hidden and the roll name
        /// label is left as it was.
        /// </summary>
        public void Rb_L_Thumb_3_Clicked(object sender, RoutedEventArgs e)
        {
            L_CurrentBone = 0;
            this.Text_Bone_L_Pitch_Name.Text = $"{FindResource("HandSetting_Thumb3")}";
            this.Text_Bone_L_Yaw_Name.Text = $"{FindResource("HandSetting_Thumb3")}";


            this.Grid_L_Roll.Visibility = Visibility.Hidden;

            this.Grid_L_Pitch.Visibility = Visibility.Visible;

            this.Grid_L_Yaw.Visibility = Visibility.Hidden;


            // The three pitch values are read on every call rather than cached, so each click
            // reflects the manager's current data.
            float Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(HandType.Left, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            float Pitch_Offset =  _CalibrationManager.GetDegreeParameter(HandType.Left, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            float Pitch_Balance = _CalibrationManager.GetDegreeParameter(HandType.Left, CalibrationDataModel.BoneType.Thumb3, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);

            // The coefficient keeps one decimal. The offset is cast to int, which truncates toward
            // zero, so -12.7 shows as "-12". Balance is a fraction shown as a percentage, so 0.5
            // becomes "50%".
            Text_L_Pitch_Coefficient.Text = Pitch_Coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ( (int)Pitch_Offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(Pitch_Balance*100)).ToString() + "%";


            // The sliders receive the same values as the labels, with balance scaled by 100 so the
            // balance slider works in percent.
            Slider_L_Pitch_Coefficient.Value = Pitch_Coefficient;
            Slider_L_Pitch_Offset.Value = Pitch_Offset;
            Slider_L_Pitch_Balance.Value = (Pitch_Balance*100);
        }

        /// <summary>
        /// Matches the Thumb3 handler except for the stored index and the bone queried.
        /// </summary>
        public void Rb_L_Thumb_2_Clicked(object sender, RoutedEventArgs e)
        {
            L_CurrentBone = 1;
            this.Text_Bone_L_Pitch_Name.Text = $"{FindResource("HandSetting_Thumb2")}";
            this.Text_Bone_L_Yaw_Name.Text = $"{FindResource("HandSetting_Thumb2")}";


            this.Grid_L_Roll.Visibility = Visibility.Hidden;

            this.Grid_L_Pitch.Visibility = Visibility.Visible;

            this.Grid_L_Yaw.Visibility = Visibility.Hidden;


            float Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            float Pitch_Offset = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            float Pitch_Balance = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);

            Text_L_Pitch_Coefficient.Text = Pitch_Coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)Pitch_Offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(Pitch_Balance*100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = Pitch_Coefficient;
            Slider_L_Pitch_Offset.Value = Pitch_Offset;
            Slider_L_Pitch_Balance.Value = (Pitch_Balance*100);
        }

        /// <summary>
        /// Thumb1 is the one left bone here that shows all three axes, so it also sets the roll
        /// panel's name label.
        /// </summary>
        public void Rb_L_Thumb_1_Clicked(object sender, RoutedEventArgs e)
        {
            L_CurrentBone = 2;
            this.Text_Bone_L_Pitch_Name.Text = $"{FindResource("HandSetting_Thumb1")}";
            this.Text_Bone_L_Yaw_Name.Text = $"{FindResource("HandSetting_Thumb1")}";
            this.Text_Bone_L_Roll_Name.Text = $"{FindResource("HandSetting_Thumb1")}";

            this.Grid_L_Roll.Visibility = Visibility.Visible;

            this.Grid_L_Pitch.Visibility = Visibility.Visible;

            this.Grid_L_Yaw.Visibility = Visibility.Visible;

            // The yaw offset and balance controls are set visible explicitly, so the full yaw set
            // appears whatever state they were in before this bone was picked. The yaw coefficient
            // title is likewise reset from the resource.
            this.Slider_L_Yaw_Offset.Visibility = Visibility.Visible;
            this.Text_L_Yaw_Offset.Visibility = Visibility.Visible;
            this.Text_L_Yaw_OffsetTitle.Visibility = Visibility.Visible;

            this.Slider_L_Yaw_Balance.Visibility = Visibility.Visible;
            this.Text_L_Yaw_Balance.Visibility = Visibility.Visible;
            this.Text_L_Yaw_BalanceTitle.Visibility = Visibility.Visible;

            this.Text_L_Yaw_CoefficientTitle.Text = $"{FindResource("HandSetting_Coefficient")}";


            float Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            float Pitch_Offset = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            float Pitch_Balance = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);

            // Yaw and roll coefficients and offsets are fetched twice: GetDegreeParameter supplies
            // the label text and GetDegreeParameter1 supplies the slider position, so the two can
            // differ. Balance comes only from GetDegreeParameter.
            float Yaw_Coefficient = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Coefficient);
            float Yaw_Offset = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Offset);
            float Yaw_Coefficient1 = _CalibrationManager.GetDegreeParameter1(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Coefficient);
            float Yaw_Offset1 = _CalibrationManager.GetDegreeParameter1(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Offset);
            float Yaw_Balance = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Balance);

            float Roll_Coefficient = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Roll, CalibrationDataModel.ParamType.Coefficient);
            float Roll_Offset = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Roll, CalibrationDataModel.ParamType.Offset);
            float Roll_Coefficient1 = _CalibrationManager.GetDegreeParameter1(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Roll, CalibrationDataModel.ParamType.Coefficient);
            float Roll_Offset1 = _CalibrationManager.GetDegreeParameter1(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Roll, CalibrationDataModel.ParamType.Offset);
            float Roll_Balance = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Thumb1, CalibrationDataModel.EulerType.Roll, CalibrationDataModel.ParamType.Balance);

            Text_L_Pitch_Coefficient.Text = Pitch_Coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)Pitch_Offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(Pitch_Balance*100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = Pitch_Coefficient;
            Slider_L_Pitch_Offset.Value = Pitch_Offset;
            Slider_L_Pitch_Balance.Value = (Pitch_Balance*100);

            // Unlike pitch, the yaw coefficient label is an integer cast, so 2.8 shows as "2"
            // while the slider keeps its fractional value.
            Text_L_Yaw_Coefficient.Text = ((int)Yaw_Coefficient).ToString();
            Text_L_Yaw_Offset.Text = ((int)Yaw_Offset).ToString();
            Text_L_Yaw_Balance.Text = ((int)(Yaw_Balance*100)).ToString() + "%";
            Slider_L_Yaw_Coefficient.Value = Yaw_Coefficient1;
            Slider_L_Yaw_Offset.Value = Yaw_Offset1;
            Slider_L_Yaw_Balance.Value = (Yaw_Balance * 100);

            // Roll follows the same pattern as yaw: labels come from the first getter, sliders
            // from the second, and balance is shown as a percentage.
            Text_L_Roll_Coefficient.Text = ((int)Roll_Coefficient).ToString();
            Text_L_Roll_Offset.Text = ((int)Roll_Offset).ToString();
            Text_L_Roll_Balance.Text = ((int)(Roll_Balance*100)).ToString() + "%";
            Slider_L_Roll_Coefficient.Value = Roll_Coefficient1;
            Slider_L_Roll_Offset.Value = Roll_Offset1;
            Slider_L_Roll_Balance.Value = (Roll_Balance * 100);
        }

        /// <summary>
        /// Left Index1 shows pitch and yaw but not roll, so the roll name label is not updated.
        /// </summary>
        public void Rb_L_Index_1_Clicked(object sender, RoutedEventArgs e)
        {
            L_CurrentBone = 3;
            this.Text_Bone_L_Pitch_Name.Text = $"{FindResource("HandSetting_Index1")}";
            this.Text_Bone_L_Yaw_Name.Text = $"{FindResource("HandSetting_Index1")}";

            this.Grid_L_Roll.Visibility = Visibility.Hidden;

            this.Grid_L_Pitch.Visibility = Visibility.Visible;

            this.Grid_L_Yaw.Visibility = Visibility.Visible;

            // Re-shows the yaw offset, balance and coefficient title, the same as the Thumb1
            // handler does.
            this.Slider_L_Yaw_Offset.Visibility = Visibility.Visible;
            this.Text_L_Yaw_Offset.Visibility = Visibility.Visible;
            this.Text_L_Yaw_OffsetTitle.Visibility = Visibility.Visible;

            this.Slider_L_Yaw_Balance.Visibility = Visibility.Visible;
            this.Text_L_Yaw_Balance.Visibility = Visibility.Visible;
            this.Text_L_Yaw_BalanceTitle.Visibility = Visibility.Visible;

            this.Text_L_Yaw_CoefficientTitle.Text = $"{FindResource("HandSetting_Coefficient")}";


            float Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            float Pitch_Offset = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            float Pitch_Balance = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);
            
            // Yaw values are again split: the labels take them from GetDegreeParameter and the
            // sliders from GetDegreeParameter1.
            float Yaw_Coefficient = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Coefficient);
            float Yaw_Offset = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Offset);
            float Yaw_Coefficient1 = _CalibrationManager.GetDegreeParameter1(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Coefficient);
            float Yaw_Offset1 = _CalibrationManager.GetDegreeParameter1(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Offset);
            float Yaw_Balance = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index1, CalibrationDataModel.EulerType.Yaw, CalibrationDataModel.ParamType.Balance);

            Text_L_Pitch_Coefficient.Text = Pitch_Coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)Pitch_Offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(Pitch_Balance*100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = Pitch_Coefficient;
            Slider_L_Pitch_Offset.Value = Pitch_Offset;
            Slider_L_Pitch_Balance.Value = (Pitch_Balance*100);

            Text_L_Yaw_Coefficient.Text = ((int)Yaw_Coefficient).ToString();
            Text_L_Yaw_Offset.Text = ((int)Yaw_Offset).ToString();
            Text_L_Yaw_Balance.Text = ((int)(Yaw_Balance*100)).ToString() + "%";
            Slider_L_Yaw_Coefficient.Value = Yaw_Coefficient1;
            Slider_L_Yaw_Offset.Value = Yaw_Offset1;
            Slider_L_Yaw_Balance.Value = (Yaw_Balance * 100);
        }

        /// <summary>
        /// Left Index2 shows pitch only, like the two outer thumb segments, and hides any yaw or
        /// roll panel left over from an earlier selection.
        /// </summary>
        public void Rb_L_Index_2_Clicked(object sender, RoutedEventArgs e)
        {
            L_CurrentBone = 4;
            this.Text_Bone_L_Pitch_Name.Text = $"{FindResource("HandSetting_Index2")}";
            this.Text_Bone_L_Yaw_Name.Text = $"{FindResource("HandSetting_Index2")}";


            this.Grid_L_Roll.Visibility = Visibility.Hidden;

            this.Grid_L_Pitch.Visibility = Visibility.Visible;

            this.Grid_L_Yaw.Visibility = Visibility.Hidden;

            // Applies the same pitch-only fetch and display as the Thumb3 handler, here for
            // Index2.
            float Pitch_Coefficient = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Coefficient);
            float Pitch_Offset = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Offset);
            float Pitch_Balance = _CalibrationManager.GetDegreeParameter(VelbeDor.Models.HandType.Left, CalibrationDataModel.BoneType.Index2, CalibrationDataModel.EulerType.Pitch, CalibrationDataModel.ParamType.Balance);

            Text_L_Pitch_Coefficient.Text = Pitch_Coefficient.ToString("F1");
            Text_L_Pitch_Offset.Text = ((int)Pitch_Offset).ToString();
            Text_L_Pitch_Balance.Text = ((int)(Pitch_Balance*100)).ToString() + "%";
            Slider_L_Pitch_Coefficient.Value = Pitch_Coefficient;
            Slider_L_Pitch_Offset.Value = Pitch_Offset;
            Slider_L_Pitch_Balance.Value = (Pitch_Balance*100);
        }
    }
}
