/*
 * Handles the yaw and roll sliders of both hands. Each of the twelve handlers passes its hand, its
 * value label, the bone name shown on its panel, the new slider value, the axis and the parameter
 * kind to SetFirstJointParameter. That method updates the label, converts the value to the form
 * the model keeps, and forwards it to the calibration manager only for the first-joint bone whose
 * localized name matches the panel's label.
 */
using System.Windows;
using System.Windows.Controls;
using VelbeDor.Models;
using static VelbeDor.Models.CalibrationDataModel;

namespace VelbeDor.Setting
{
    public partial class HandSettingWindow
    {
        // Yaw and roll panels, like the pitch ones, show the slider value and write it to the joint
        // named by the panel's label.
        public void Slider_L_Yaw_Coefficient_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Left, Text_L_Yaw_Coefficient, Text_Bone_L_Yaw_Name.Text, e.NewValue, EulerType.Yaw, ParamType.Coefficient);
        /// <summary>
        /// Coefficient, offset and balance of one panel all read the same bone label, so the three
        /// parameters always go to the same bone.
        /// </summary>
        public void Slider_L_Yaw_Offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Left, Text_L_Yaw_Offset, Text_Bone_L_Yaw_Name.Text, e.NewValue, EulerType.Yaw, ParamType.Offset);
        public void Slider_L_Yaw_Balance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Left, Text_L_Yaw_Balance, Text_Bone_L_Yaw_Name.Text, e.NewValue, EulerType.Yaw, ParamType.Balance);
        public void Slider_L_Roll_Coefficient_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Left, Text_L_Roll_Coefficient, Text_Bone_L_Roll_Name.Text, e.NewValue, EulerType.Roll, ParamType.Coefficient);
        public void Slider_L_Roll_Offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Left, Text_L_Roll_Offset, Text_Bone_L_Roll_Name.Text, e.NewValue, EulerType.Roll, ParamType.Offset);
        public void Slider_L_Roll_Balance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Left, Text_L_Roll_Balance, Text_Bone_L_Roll_Name.Text, e.NewValue, EulerType.Roll, ParamType.Balance);
        public void Slider_R_Yaw_Coefficient_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Right, Text_R_Yaw_Coefficient, Text_Bone_R_Yaw_Name.Text, e.NewValue, EulerType.Yaw, ParamType.Coefficient);
        public void Slider_R_Yaw_Offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Right, Text_R_Yaw_Offset, Text_Bone_R_Yaw_Name.Text, e.NewValue, EulerType.Yaw, ParamType.Offset);
        public void Slider_R_Yaw_Balance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Right, Text_R_Yaw_Balance, Text_Bone_R_Yaw_Name.Text, e.NewValue, EulerType.Yaw, ParamType.Balance);
        public void Slider_R_Roll_Coefficient_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Right, Text_R_Roll_Coefficient, Text_Bone_R_Roll_Name.Text, e.NewValue, EulerType.Roll, ParamType.Coefficient);
        public void Slider_R_Roll_Offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Right, Text_R_Roll_Offset, Text_Bone_R_Roll_Name.Text, e.NewValue, EulerType.Roll, ParamType.Offset);
        public void Slider_R_Roll_Balance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => SetFirstJointParameter(HandType.Right, Text_R_Roll_Balance, Text_Bone_R_Roll_Name.Text, e.NewValue, EulerType.Roll, ParamType.Balance);

        /// <summary>
        /// Only the first joint of a finger has yaw and roll panels, so the label is matched against
        /// those five names, as the pitch handlers match theirs. The text uses the formats the joint
        /// handlers load it with: whole numbers, and balance in percent while the model keeps a
        /// fraction.
        /// </summary>
        private void SetFirstJointParameter(HandType hand_type, TextBlock value_text, string bone_name, double value, EulerType euler_type, ParamType param_type)
        {
            // The (int) cast truncates toward zero, so a slider at 37.8 shows "37" and one at -2.6
            // shows "-2"; only balance gets a percent sign.
            value_text.Text = ((int)value).ToString() + (param_type == ParamType.Balance ? "%" : "");
            // Balance is divided by 100 (slider 25 becomes 0.25), offset is truncated to a whole
            // number like its label (12.7 becomes 12), and coefficient passes through unchanged as
            // a float.
            float param = param_type == ParamType.Balance ? (float)value / 100 : param_type == ParamType.Offset ? (int)value : (float)value;
            // A label naming a bone outside these five still updates the text but changes nothing
            // in the model.
            foreach (BoneType bone_type in new[] { BoneType.Thumb1, BoneType.Index1, BoneType.Middle1, BoneType.Ring1, BoneType.Pinky1 })
            {
                // Compares against the resource string for a key such as HandSetting_Index1, so
                // the match follows the loaded language; FindResource throws when a key is
                // missing, and a null manager skips the write.
                if (bone_name == $"{FindResource("HandSetting_" + bone_type)}")
                    _CalibrationManager?.SetDegreeParameter(hand_type, param, bone_type, euler_type, param_type);
            }
        }
    }
}
