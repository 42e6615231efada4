using System.Text.Json.Serialization;
using AutoUpdaterDotNET;
using CoreOSC;
using Newtonsoft.Json;
using OSC_NET;
using Serilog;
using TouchSocket.Core;
using TouchSocket.Sockets;
using VelbeDor.UClipboard;
using VelbeDor.UMessageBox;
using VelbeDor.UpdateConfig;
using VelbeDor.Utils.Enums;
using VelbeDor.VMCReceiver;
using Application = System.Windows.Application;
using TreeNode = System.Windows.Forms.TreeNode;
using UDPClient;
using VelbeDor.Utils;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using AR1_linear;
using OssClientInfo;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Polyline = System.Windows.Shapes.Polyline;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;

namespace VelbeDor.Views.Controller
{
    public partial class ControllerWindow : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.10.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.NavigationWindow_PreviewKeyDown);
            return;
            case 3:
            ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Border_MouseDown);
            return;
            case 4:
            this.NavBar = ((System.Windows.Controls.ListBox)(target));

            this.NavBar.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.NavBar_SelectionChanged);
            return;
            case 5:
            this.Item_VRSetting = ((System.Windows.Controls.ListBoxItem)(target));
            return;
            case 6:
            ((System.Windows.Controls.TextBlock)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Exit_Btn);
            return;
            case 7:
            ((System.Windows.Controls.TextBlock)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Minimize_Btn);
            return;
            case 8:
            this.Controller = ((System.Windows.Controls.Grid)(target));
            return;
            case 9:
            this.ControllerPart1 = ((System.Windows.Controls.Grid)(target));
            return;
            case 10:
            this.LSystemActive = ((System.Windows.Controls.Image)(target));
            return;
            case 11:
            this.LBtnSystemLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 12:
            this.LJoystickActive = ((System.Windows.Controls.Image)(target));
            return;
            case 13:
            this.LBtnBActive = ((System.Windows.Controls.Image)(target));
            return;
            case 14:
            this.LBtnAActive = ((System.Windows.Controls.Image)(target));
            return;
            case 15:
            this.LTriggerActive = ((System.Windows.Controls.Image)(target));
            return;
            case 16:
            this.LTrackPadImg = ((System.Windows.Controls.Image)(target));
            return;
            case 17:
            this.LTrackPadActive = ((System.Windows.Controls.Image)(target));
            return;
            case 18:
            this.TextBlock_LTP_0 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 19:
            this.LGripActive = ((System.Windows.Controls.Image)(target));
            return;
            case 20:
            this.ControllerPart2 = ((System.Windows.Controls.Grid)(target));
            return;
            case 21:
            this.TextBlock_Controller_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 22:
            this.TextBlock_Controller_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 23:
            this.LJoystickLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 24:
            this.LJoystickImg = ((System.Windows.Controls.Image)(target));
            return;
            case 25:
            this.LJoystickCanvas = ((System.Windows.Controls.Canvas)(target));
            return;
            case 26:
            this.LJoystickPoint = ((System.Windows.Media.EllipseGeometry)(target));
            return;
            case 27:
            this.LJoystickTextFollow = ((System.Windows.Media.EllipseGeometry)(target));
            return;
            case 28:
            this.LJoystickText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 29:
            this.LBtnBLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 30:
            this.LBtnBImg = ((System.Windows.Controls.Image)(target));
            return;
            case 31:
            this.TextBlock_LBtnB = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 32:
            this.LBtnALine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 33:
            this.LBtnAImg = ((System.Windows.Controls.Image)(target));
            return;
            case 34:
            this.TextBlock_LBtnA = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 35:
            this.LSystemImg = ((System.Windows.Controls.Image)(target));
            return;
            case 36:
            this.TextBlock_LSystem = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 37:
            this.RSystemImg = ((System.Windows.Controls.Image)(target));
            return;
            case 38:
            this.TextBlock_RSystem = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 39:
            this.LTriggerLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 40:
            this.LTriggerImg = ((System.Windows.Controls.Image)(target));
            return;
            case 41:
            this.TextBlock_LTrg_0 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 42:
            this.LTrackPadLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 43:
            this.LGripLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 44:
            this.LGripImg = ((System.Windows.Controls.Image)(target));
            return;
            case 45:
            this.TextBlock_LGrp_0 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 46:
            this.RJoystickImg = ((System.Windows.Controls.Image)(target));
            return;
            case 47:
            this.RJoystickCanvas = ((System.Windows.Controls.Canvas)(target));
            return;
            case 48:
            this.RJoystickPoint = ((System.Windows.Media.EllipseGeometry)(target));
            return;
            case 49:
            this.RJoystickTextFollow = ((System.Windows.Media.EllipseGeometry)(target));
            return;
            case 50:
            this.RJoystickText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 51:
            this.RBtnAImg = ((System.Windows.Controls.Image)(target));
            return;
            case 52:
            this.TextBlock_RBtnA = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 53:
            this.RBtnBImg = ((System.Windows.Controls.Image)(target));
            return;
            case 54:
            this.TextBlock_RBtnB = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 55:
            this.RTriggerImg = ((System.Windows.Controls.Image)(target));
            return;
            case 56:
            this.TextBlock_RTrg_0 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 57:
            this.RGripImg = ((System.Windows.Controls.Image)(target));
            return;
            case 58:
            this.TextBlock_RGrp_0 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 59:
            this.Btn_Calibration = ((System.Windows.Controls.Button)(target));

            this.Btn_Calibration.Click += new System.Windows.RoutedEventHandler(this.ButtonCalibration);

            this.Btn_Calibration.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.ButtonCalibration_PreviewKeyDown);
            return;
            case 60:
            this.ControllerPart3 = ((System.Windows.Controls.Grid)(target));
            return;
            case 61:
            this.RSystemActive = ((System.Windows.Controls.Image)(target));
            return;
            case 62:
            this.RBtnSystemLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 63:
            this.RJoystickLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 64:
            this.RJoystickActive = ((System.Windows.Controls.Image)(target));
            return;
            case 65:
            this.RBtnALine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 66:
            this.RBtnAActive = ((System.Windows.Controls.Image)(target));
            return;
            case 67:
            this.RBtnBLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 68:
            this.RBtnBActive = ((System.Windows.Controls.Image)(target));
            return;
            case 69:
            this.RTriggerLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 70:
            this.RTriggerActive = ((System.Windows.Controls.Image)(target));
            return;
            case 71:
            this.RTrackPadLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 72:
            this.RTrackPadImg = ((System.Windows.Controls.Image)(target));
            return;
            case 73:
            this.RTrackPadActive = ((System.Windows.Controls.Image)(target));
            return;
            case 74:
            this.TextBlock_RTP_0 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 75:
            this.RGripLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 76:
            this.RGripActive = ((System.Windows.Controls.Image)(target));
            return;
            case 77:
            this.Calib_CenterPoint = ((System.Windows.Controls.Grid)(target));
            return;
            case 78:
            ((System.Windows.Controls.TextBlock)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Exit);
            return;
            case 79:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonCalibration1);
            return;
            case 80:
            this.Calib_Area = ((System.Windows.Controls.Grid)(target));
            return;
            case 81:
            ((System.Windows.Controls.TextBlock)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Exit1);
            return;
            case 82:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonCalibration2);
            return;
            case 83:
            this.Calib_Fin = ((System.Windows.Controls.Grid)(target));
            return;
            case 84:
            ((System.Windows.Controls.TextBlock)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Exit2);
            return;
            case 85:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Calib_Finish);
            return;
            case 86:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Calib_Restart);
            return;
            case 87:
            this.ControllerSetting = ((System.Windows.Controls.Grid)(target));
            return;
            case 88:
            this.CheckBox_LTP = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_LTP.Checked += new System.Windows.RoutedEventHandler(this.OnChecked);
            
            this.CheckBox_LTP.Unchecked += new System.Windows.RoutedEventHandler(this.OnUnChecked);
            return;
            case 89:
            this.TriggerRate_LTP = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 90:
            this.SliderArrange_LTP = ((RangeMarkSlider)(target));
            return;
            case 91:
            this.LTrackPadImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 92:
            this.TextBlock_LTP = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 93:
            this.CheckBox_LTb = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_LTb.Checked += new System.Windows.RoutedEventHandler(this.OnChecked);
            
            this.CheckBox_LTb.Unchecked += new System.Windows.RoutedEventHandler(this.OnUnChecked);
            return;
            case 94:
            this.DeadZone_L = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 95:
            this.DeadZoneSlider_L = ((System.Windows.Controls.Slider)(target));
            
            this.DeadZoneSlider_L.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.DeadZoneSlider_L_MouseDown);

            this.DeadZoneSlider_L.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.TriggerRateSlider_LTP_ValueChanged);
            return;
            case 96:
            this.LJoystickImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 97:
            this.LJoystickCanvas2 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 98:
            this.LJoystickPoint2 = ((System.Windows.Media.EllipseGeometry)(target));
            return;
            case 99:
            this.LJoystickTextFollow2 = ((System.Windows.Media.EllipseGeometry)(target));
            return;
            case 100:
            this.LJoystickText2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 101:
            this.CheckBox_LTrg = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_LTrg.Checked += new System.Windows.RoutedEventHandler(this.OnChecked);
            
            this.CheckBox_LTrg.Unchecked += new System.Windows.RoutedEventHandler(this.OnUnChecked);
            return;
            case 102:
            this.TriggerRate_LTrg = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 103:
            this.SliderArrange_LTrg = ((RangeMarkSlider)(target));
            return;
            case 104:
            this.LTriggerImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 105:
            this.TextBlock_LTrg = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 106:
            this.CheckBox_LGrp = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_LGrp.Checked += new System.Windows.RoutedEventHandler(this.OnChecked);
            
            this.CheckBox_LGrp.Unchecked += new System.Windows.RoutedEventHandler(this.OnUnChecked);
            return;
            case 107:
            this.TriggerRate_LGrp = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 108:
            this.SliderArrange_LGrp = ((RangeMarkSlider)(target));
            return;
            case 109:
            this.LGripImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 110:
            this.TextBlock_LGrp = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 111:
            this.CheckBox_RTP = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_RTP.Checked += new System.Windows.RoutedEventHandler(this.OnChecked);
            
            this.CheckBox_RTP.Unchecked += new System.Windows.RoutedEventHandler(this.OnUnChecked);
            return;
            case 112:
            this.TriggerRate_RTP = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 113:
            this.SliderArrange_RTP = ((RangeMarkSlider)(target));
            return;
            case 114:
            this.RTrackPadImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 115:
            this.TextBlock_RTP = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 116:
            this.CheckBox_RTb = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_RTb.Checked += new System.Windows.RoutedEventHandler(this.OnChecked);
            
            this.CheckBox_RTb.Unchecked += new System.Windows.RoutedEventHandler(this.OnUnChecked);
            return;
            case 117:
            this.DeadZone_R = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 118:
            this.DeadZoneSlider_R = ((System.Windows.Controls.Slider)(target));
            
            this.DeadZoneSlider_R.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.DeadZoneSlider_L_MouseDown);

            this.DeadZoneSlider_R.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.TriggerRateSlider_LTP_ValueChanged);
            return;
            case 119:
            this.RJoystickImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 120:
            this.RJoystickCanvas2 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 121:
            this.RJoystickPoint2 = ((System.Windows.Media.EllipseGeometry)(target));
            return;
            case 122:
            this.RJoystickTextFollow2 = ((System.Windows.Media.EllipseGeometry)(target));
            return;
            case 123:
            this.RJoystickText2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 124:
            this.CheckBox_RTrg = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_RTrg.Checked += new System.Windows.RoutedEventHandler(this.OnChecked);
            
            this.CheckBox_RTrg.Unchecked += new System.Windows.RoutedEventHandler(this.OnUnChecked);
            return;
            case 125:
            this.TriggerRate_RTrg = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 126:
            this.SliderArrange_RTrg = ((RangeMarkSlider)(target));
            return;
            case 127:
            this.RTriggerImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 128:
            this.TextBlock_RTrg = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 129:
            this.CheckBox_RGrp = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_RGrp.Checked += new System.Windows.RoutedEventHandler(this.OnChecked);
            
            this.CheckBox_RGrp.Unchecked += new System.Windows.RoutedEventHandler(this.OnUnChecked);
            return;
            case 130:
            this.TriggerRate_RGrp = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 131:
            this.SliderArrange_RGrp = ((RangeMarkSlider)(target));
            return;
            case 132:
            this.RGripImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 133:
            this.TextBlock_RGrp = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 134:
            ((System.Windows.Controls.StackPanel)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleMouseEnter1);
            
            ((System.Windows.Controls.StackPanel)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.HandleMouseLeave1);
            return;
            case 135:
            this.popup1 = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 136:
            this.CheckBox_Module = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_Module.Checked += new System.Windows.RoutedEventHandler(this.CheckBox_Checked);
            this.CheckBox_Module.Unchecked += new System.Windows.RoutedEventHandler(this.CheckBox_Unchecked);
            return;
            case 137:
            this.reset_button = ((System.Windows.Controls.Button)(target));
            
            this.reset_button.Click += new System.Windows.RoutedEventHandler(this.ControllerSetting_Reset);
            return;
            case 138:
            this.VibrationFeedback = ((System.Windows.Controls.Grid)(target));
            return;
            case 139:
            this.Text_Help = ((System.Windows.Controls.TextBlock)(target));
            
            this.Text_Help.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Click_Help);
            return;
            case 140:
            this.VibrationFeedBackLeftV1 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 141:
            this.LVibrationImg = ((System.Windows.Controls.Image)(target));
            return;
            case 142:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LeftVibrationBtn1);
            return;
            case 143:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LeftVibrationBtn2);
            return;
            case 144:
            this.VibrationFeedBackLeftV2 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 145:
            this.LVibrationImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 146:
            this.LV2SBtn = ((System.Windows.Controls.Border)(target));
            
            this.LV2SBtn.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LeftHandStrongVibrationFeedBackV2Btn);
            return;
            case 147:
            this.LV2SBtnBackground = ((System.Windows.Controls.Image)(target));
            return;
            case 148:
            this.LV2SBtnBackgroundSelected = ((System.Windows.Controls.Image)(target));
            return;
            case 149:
            this.LV2SBtnText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 150:
            this.LV2SBtnIcon = ((System.Windows.Controls.Border)(target));
            return;
            case 151:
            this.LV2SBtnIconSelected = ((System.Windows.Controls.Border)(target));
            return;
            case 152:
            ((System.Windows.Controls.Border)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LeftHandVibrationFeedBackV2Btn);
            return;
            case 153:
            this.LV2WBtnBackground = ((System.Windows.Controls.Image)(target));
            return;
            case 154:
            this.LV2WBtnBackgroundSelected = ((System.Windows.Controls.Image)(target));
            return;
            case 155:
            this.LV2WBtnText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 156:
            this.LV2WBtnIcon = ((System.Windows.Controls.Border)(target));
            return;
            case 157:
            this.LV2WBtnIconSelected = ((System.Windows.Controls.Border)(target));
            return;
            case 158:
            this.LV2WBtnLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 159:
            this.LV2SBtnLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 160:
            this.LV2BtnLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 161:
            this.CheckBox_LeftVibration = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_LeftVibration.Checked += new System.Windows.RoutedEventHandler(this.OnLeftVibrationChecked);
            
            this.CheckBox_LeftVibration.Unchecked += new System.Windows.RoutedEventHandler(this.OnLeftVibrationUnChecked);
            return;
            case 162:
            this.VibrationFeedBackRightV1 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 163:
            this.RVibrationImg = ((System.Windows.Controls.Image)(target));
            return;
            case 164:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.RightVibrationBtn2);
            return;
            case 165:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.RightVibrationBtn1);
            return;
            case 166:
            this.VibrationFeedBackRightV2 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 167:
            this.RVibrationImg2 = ((System.Windows.Controls.Image)(target));
            return;
            case 168:
            ((System.Windows.Controls.Border)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.RightHandStrongVibrationFeedBackV2Btn);
            return;
            case 169:
            this.RV2SBtnBackground = ((System.Windows.Controls.Image)(target));
            return;
            case 170:
            this.RV2SBtnBackgroundSelected = ((System.Windows.Controls.Image)(target));
            return;
            case 171:
            this.RV2SBtnText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 172:
            this.RV2SBtnIcon = ((System.Windows.Controls.Border)(target));
            return;
            case 173:
            this.RV2SBtnIconSelected = ((System.Windows.Controls.Border)(target));
            return;
            case 174:
            ((System.Windows.Controls.Border)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.RightHandVibrationFeedBackV2Btn);
            return;
            case 175:
            this.RV2WBtnBackground = ((System.Windows.Controls.Image)(target));
            return;
            case 176:
            this.RV2WBtnBackgroundSelected = ((System.Windows.Controls.Image)(target));
            return;
            case 177:
            this.RV2WBtnText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 178:
            this.RV2WBtnIcon = ((System.Windows.Controls.Border)(target));
            return;
            case 179:
            this.RV2WBtnIconSelected = ((System.Windows.Controls.Border)(target));
            return;
            case 180:
            this.RV2WBtnLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 181:
            this.RV2SBtnLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 182:
            this.RV2BtnLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            case 183:
            this.CheckBox_RightVibration = ((System.Windows.Controls.CheckBox)(target));
            
            this.CheckBox_RightVibration.Checked += new System.Windows.RoutedEventHandler(this.OnRightVibrationChecked);
            
            this.CheckBox_RightVibration.Unchecked += new System.Windows.RoutedEventHandler(this.OnRightVibrationUnChecked);
            return;
            case 184:
            this.VRSetting = ((System.Windows.Controls.Grid)(target));
            return;
            case 185:
            this.PlanSelection = ((System.Windows.Controls.ComboBox)(target));

            this.PlanSelection.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.Plan_SelectionChanged);
            return;
            case 186:
            this.LXPos = ((System.Windows.Controls.TextBox)(target));
            
            this.LXPos.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LXPos.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LXPos.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 187:
            this.LXPos_Max = ((System.Windows.Controls.Button)(target));

            this.LXPos_Max.Click += new System.Windows.RoutedEventHandler(this.OnLXPos_Min);
            return;
            case 188:
            this.LXPos_Min = ((System.Windows.Controls.Button)(target));

            this.LXPos_Min.Click += new System.Windows.RoutedEventHandler(this.OnLXPos_Max);
            return;
            case 189:
            this.LYPos = ((System.Windows.Controls.TextBox)(target));
            
            this.LYPos.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LYPos.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LYPos.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 190:
            this.LYPos_Max = ((System.Windows.Controls.Button)(target));

            this.LYPos_Max.Click += new System.Windows.RoutedEventHandler(this.OnLYPos_Min);
            return;
            case 191:
            this.LYPos_Min = ((System.Windows.Controls.Button)(target));

            this.LYPos_Min.Click += new System.Windows.RoutedEventHandler(this.OnLYPos_Max);
            return;
            case 192:
            this.LZPos = ((System.Windows.Controls.TextBox)(target));
            
            this.LZPos.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LZPos.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LZPos.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 193:
            this.LZPos_Max = ((System.Windows.Controls.Button)(target));

            this.LZPos_Max.Click += new System.Windows.RoutedEventHandler(this.OnLZPos_Min);
            return;
            case 194:
            this.LZPos_Min = ((System.Windows.Controls.Button)(target));

            this.LZPos_Min.Click += new System.Windows.RoutedEventHandler(this.OnLZPos_Max);
            return;
            case 195:
            this.LXDeg = ((System.Windows.Controls.TextBox)(target));
            
            this.LXDeg.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LXDeg.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LXDeg.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 196:
            this.LXDeg_Max = ((System.Windows.Controls.Button)(target));

            this.LXDeg_Max.Click += new System.Windows.RoutedEventHandler(this.OnLXDeg_Min);
            return;
            case 197:
            this.LXDeg_Min = ((System.Windows.Controls.Button)(target));

            this.LXDeg_Min.Click += new System.Windows.RoutedEventHandler(this.OnLXDeg_Max);
            return;
            case 198:
            this.LYDeg = ((System.Windows.Controls.TextBox)(target));
            
            this.LYDeg.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LYDeg.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LYDeg.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 199:
            this.LYDeg_Max = ((System.Windows.Controls.Button)(target));

            this.LYDeg_Max.Click += new System.Windows.RoutedEventHandler(this.OnLYDeg_Min);
            return;
            case 200:
            this.LYDeg_Min = ((System.Windows.Controls.Button)(target));

            this.LYDeg_Min.Click += new System.Windows.RoutedEventHandler(this.OnLYDeg_Max);
            return;
            case 201:
            this.LZDeg = ((System.Windows.Controls.TextBox)(target));
            
            this.LZDeg.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LZDeg.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.LZDeg.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 202:
            this.LZDeg_Max = ((System.Windows.Controls.Button)(target));

            this.LZDeg_Max.Click += new System.Windows.RoutedEventHandler(this.OnLZDeg_Min);
            return;
            case 203:
            this.LZDeg_Min = ((System.Windows.Controls.Button)(target));

            this.LZDeg_Min.Click += new System.Windows.RoutedEventHandler(this.OnLZDeg_Max);
            return;
            case 204:
            this.RXPos = ((System.Windows.Controls.TextBox)(target));
            
            this.RXPos.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RXPos.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RXPos.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 205:
            this.RXPos_Max = ((System.Windows.Controls.Button)(target));

            this.RXPos_Max.Click += new System.Windows.RoutedEventHandler(this.OnRXPos_Min);
            return;
            case 206:
            this.RXPos_Min = ((System.Windows.Controls.Button)(target));

            this.RXPos_Min.Click += new System.Windows.RoutedEventHandler(this.OnRXPos_Max);
            return;
            case 207:
            this.RYPos = ((System.Windows.Controls.TextBox)(target));
            
            this.RYPos.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RYPos.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RYPos.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 208:
            this.RYPos_Max = ((System.Windows.Controls.Button)(target));

            this.RYPos_Max.Click += new System.Windows.RoutedEventHandler(this.OnRYPos_Min);
            return;
            case 209:
            this.RYPos_Min = ((System.Windows.Controls.Button)(target));

            this.RYPos_Min.Click += new System.Windows.RoutedEventHandler(this.OnRYPos_Max);
            return;
            case 210:
            this.RZPos = ((System.Windows.Controls.TextBox)(target));
            
            this.RZPos.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RZPos.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RZPos.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 211:
            this.RZPos_Max = ((System.Windows.Controls.Button)(target));

            this.RZPos_Max.Click += new System.Windows.RoutedEventHandler(this.OnRZPos_Min);
            return;
            case 212:
            this.RZPos_Min = ((System.Windows.Controls.Button)(target));

            this.RZPos_Min.Click += new System.Windows.RoutedEventHandler(this.OnRZPos_Max);
            return;
            case 213:
            this.RXDeg = ((System.Windows.Controls.TextBox)(target));
            
            this.RXDeg.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RXDeg.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RXDeg.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 214:
            this.RXDeg_Max = ((System.Windows.Controls.Button)(target));

            this.RXDeg_Max.Click += new System.Windows.RoutedEventHandler(this.OnRXDeg_Min);
            return;
            case 215:
            this.RXDeg_Min = ((System.Windows.Controls.Button)(target));

            this.RXDeg_Min.Click += new System.Windows.RoutedEventHandler(this.OnRXDeg_Max);
            return;
            case 216:
            this.RYDeg = ((System.Windows.Controls.TextBox)(target));
            
            this.RYDeg.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RYDeg.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RYDeg.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 217:
            this.RYDeg_Max = ((System.Windows.Controls.Button)(target));

            this.RYDeg_Max.Click += new System.Windows.RoutedEventHandler(this.OnRYDeg_Min);
            return;
            case 218:
            this.RYDeg_Min = ((System.Windows.Controls.Button)(target));

            this.RYDeg_Min.Click += new System.Windows.RoutedEventHandler(this.OnRYDeg_Max);
            return;
            case 219:
            this.RZDeg = ((System.Windows.Controls.TextBox)(target));
            
            this.RZDeg.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RZDeg.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.GotKeyboardFocus);
            
            this.RZDeg.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChanged);
            return;
            case 220:
            this.RZDeg_Max = ((System.Windows.Controls.Button)(target));

            this.RZDeg_Max.Click += new System.Windows.RoutedEventHandler(this.OnRZDeg_Min);
            return;
            case 221:
            this.RZDeg_Min = ((System.Windows.Controls.Button)(target));

            this.RZDeg_Min.Click += new System.Windows.RoutedEventHandler(this.OnRZDeg_Max);
            return;
            case 222:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.SaveBtn);
            return;
            case 223:
            this.FirmwareSetting = ((System.Windows.Controls.Grid)(target));
            return;
            case 224:
            this.Panel_1to1 = ((System.Windows.Controls.Grid)(target));
            return;
            case 225:
            this.Text_Glove_1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 226:
            this.Image_Status_1 = ((System.Windows.Controls.Image)(target));
            return;
            case 227:
            this.Text_Status_1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 228:
            this.Text_Name_1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 229:
            this.Text_SN_1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 230:
            this.Text_FirmwareVersion_1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 231:
            this.Text_Channel_1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 232:
            this.ChannelSelection_Left = ((System.Windows.Controls.ComboBox)(target));

            this.ChannelSelection_Left.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_LeftChannelSelectionChanged);
            return;
            case 233:
            this.Btn_Match_1 = ((System.Windows.Controls.Button)(target));

            this.Btn_Match_1.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Match_1);
            return;
            case 234:
            this.Btn_Update_1 = ((System.Windows.Controls.Button)(target));

            this.Btn_Update_1.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Update_1);
            return;
            case 235:
            this.Image_Status_2 = ((System.Windows.Controls.Image)(target));
            return;
            case 236:
            this.Text_Status_2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 237:
            this.Text_Wire_2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 238:
            this.Text_Name_2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 239:
            this.Text_SN_2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 240:
            this.Text_FirmwareVersion_2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 241:
            this.Text_dBm_1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 242:
            this.Text_dBm_Value_1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 243:
            this.Image_LeftdBm = ((System.Windows.Controls.Image)(target));
            return;
            case 244:
            this.Btn_Update_2 = ((System.Windows.Controls.Button)(target));

            this.Btn_Update_2.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Update_2);
            return;
            case 245:
            this.Text_Glove_3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 246:
            this.Image_Status_3 = ((System.Windows.Controls.Image)(target));
            return;
            case 247:
            this.Text_Status_3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 248:
            this.Text_Name_3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 249:
            this.Text_SN_3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 250:
            this.Text_FirmwareVersion_3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 251:
            this.Text_Channel_3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 252:
            this.ChannelSelection_Right = ((System.Windows.Controls.ComboBox)(target));

            this.ChannelSelection_Right.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_RightChannelSelectionChanged);
            return;
            case 253:
            this.Btn_Match_3 = ((System.Windows.Controls.Button)(target));

            this.Btn_Match_3.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Match_3);
            return;
            case 254:
            this.Btn_Update_3 = ((System.Windows.Controls.Button)(target));

            this.Btn_Update_3.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Update_3);
            return;
            case 255:
            this.Image_Status_4 = ((System.Windows.Controls.Image)(target));
            return;
            case 256:
            this.Text_Status_4 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 257:
            this.Text_Wire_4 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 258:
            this.Text_Name_4 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 259:
            this.Text_SN_4 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 260:
            this.Text_FirmwareVersion_4 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 261:
            this.Text_dBm_3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 262:
            this.Text_dBm_Value_3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 263:
            this.Image_RightdBm = ((System.Windows.Controls.Image)(target));
            return;
            case 264:
            this.Btn_Update_4 = ((System.Windows.Controls.Button)(target));

            this.Btn_Update_4.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Update_4);
            return;
            case 265:
            this.Panel_1to2 = ((System.Windows.Controls.Grid)(target));
            return;
            case 266:
            this.Text_Glove_1to2_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 267:
            this.Text_Glove_1to2_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 268:
            this.Image_Status_1to2_Receiver = ((System.Windows.Controls.Image)(target));
            return;
            case 269:
            this.Text_Status_1to2_Receiver = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 270:
            this.Text_Name_1to2_Receiver = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 271:
            this.Text_FirmwareVersion_1to2_Receiver = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 272:
            this.Text_Channel_1to2_Receiver = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 273:
            this.ChannelSelection_1to2 = ((System.Windows.Controls.ComboBox)(target));

            this.ChannelSelection_1to2.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_ReceiverSelectionChanged_1to2);
            return;
            case 274:
            this.Btn_Match_1to2 = ((System.Windows.Controls.Button)(target));

            this.Btn_Match_1to2.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Match_1to2);
            return;
            case 275:
            this.Btn_Update_1to2_Receiver = ((System.Windows.Controls.Button)(target));

            this.Btn_Update_1to2_Receiver.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Update_1to2_Receiver);
            return;
            case 276:
            this.Image_Status_1to2_Left = ((System.Windows.Controls.Image)(target));
            return;
            case 277:
            this.Text_Status_1to2_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 278:
            this.Text_Wire_1to2_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 279:
            this.Text_Name_1to2_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 280:
            this.Text_SN_1to2_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 281:
            this.Text_FirmwareVersion_1to2_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 282:
            this.Text_CheckUpdate_1to2_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 283:
            this.Text_dBm_1to2_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 284:
            this.Text_dBm_Value_1to2_Left = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 285:
            this.Image_LeftdBm_1to2 = ((System.Windows.Controls.Image)(target));
            return;
            case 286:
            this.Btn_Update_1to2_Left = ((System.Windows.Controls.Button)(target));

            this.Btn_Update_1to2_Left.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Update_2);
            return;
            case 287:
            this.Image_Status_1to2_Right = ((System.Windows.Controls.Image)(target));
            return;
            case 288:
            this.Text_Status_1to2_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 289:
            this.Text_Wire_1to2_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 290:
            this.Text_Name_1to2_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 291:
            this.Text_SN_1to2_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 292:
            this.Text_FirmwareVersion_1to2_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 293:
            this.Text_CheckUpdate_1to2_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 294:
            this.Text_dBm_1to2_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 295:
            this.Text_dBm_Value_1to2_Right = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 296:
            this.Image_RightdBm_1to2 = ((System.Windows.Controls.Image)(target));
            return;
            case 297:
            this.Btn_Update_1to2_Right = ((System.Windows.Controls.Button)(target));

            this.Btn_Update_1to2_Right.Click += new System.Windows.RoutedEventHandler(this.OnBtn_Update_4);
            return;
            case 298:
            this.GeneralSetting = ((System.Windows.Controls.Grid)(target));
            return;
            case 299:
            this.VMC_Check = ((System.Windows.Controls.CheckBox)(target));
            
            this.VMC_Check.Checked += new System.Windows.RoutedEventHandler(this.VMC_Checked);
            
            this.VMC_Check.Unchecked += new System.Windows.RoutedEventHandler(this.VMC_Unchecked);
            return;
            case 300:
            this.OSC_Check = ((System.Windows.Controls.CheckBox)(target));
            
            this.OSC_Check.Checked += new System.Windows.RoutedEventHandler(this.OSC_Checked);
            
            this.OSC_Check.Unchecked += new System.Windows.RoutedEventHandler(this.OSC_Unchecked);
            return;
            case 301:
            this.VMC_IP = ((System.Windows.Controls.TextBox)(target));
            
            this.VMC_IP.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.InputCheck);
            
            this.VMC_IP.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.IsKeyboardFocusedChanged);
            return;
            case 302:
            this.OSC_IP = ((System.Windows.Controls.TextBox)(target));
            
            this.OSC_IP.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.InputCheck);
            
            this.OSC_IP.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.IsKeyboardFocusedChanged);
            return;
            case 303:
            this.VMC_Port = ((System.Windows.Controls.TextBox)(target));
            
            this.VMC_Port.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidationTextBox);

            this.VMC_Port.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.TextBox_PreviewKeyDown);
            
            this.VMC_Port.AddHandler(System.Windows.DataObject.PastingEvent, new System.Windows.DataObjectPastingEventHandler(this.TextBox_Pasting));
            
            this.VMC_Port.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.InputCheck);
            
            this.VMC_Port.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.IsKeyboardFocusedChanged);
            return;
            case 304:
            this.OSC_Port = ((System.Windows.Controls.TextBox)(target));
            
            this.OSC_Port.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidationTextBox);

            this.OSC_Port.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.TextBox_PreviewKeyDown);
            
            this.OSC_Port.AddHandler(System.Windows.DataObject.PastingEvent, new System.Windows.DataObjectPastingEventHandler(this.TextBox_Pasting));
            
            this.OSC_Port.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.InputCheck);
            
            this.OSC_Port.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.IsKeyboardFocusedChanged);
            return;
            case 305:
            ((System.Windows.Controls.StackPanel)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleMouseEnter2);
            
            ((System.Windows.Controls.StackPanel)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.HandleMouseLeave2);
            return;
            case 306:
            this.popup2 = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 307:
            this.Text_Steam = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 308:
            this.SteamSelection = ((System.Windows.Controls.ComboBox)(target));

            this.SteamSelection.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_SteamSelectionChanged);
            return;
            case 309:
            ((System.Windows.Controls.StackPanel)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleMouseEnter);
            
            ((System.Windows.Controls.StackPanel)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.HandleMouseLeave);
            return;
            case 310:
            this.popup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 311:
            this.Text_LeftName = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 312:
            this.LanguageSelection = ((System.Windows.Controls.ComboBox)(target));

            this.LanguageSelection.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_SelectionChanged);
            return;
            case 313:
            this.StreamSelection = ((System.Windows.Controls.ComboBox)(target));

            this.StreamSelection.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_StreamSelectionChanged);
            return;
            case 314:
            this.SkeletonOnlyCheck = ((System.Windows.Controls.CheckBox)(target));
            
            this.SkeletonOnlyCheck.Checked += new System.Windows.RoutedEventHandler(this.SkeletonOnlyCheck_Checked);
            
            this.SkeletonOnlyCheck.Unchecked += new System.Windows.RoutedEventHandler(this.SkeletonOnlyCheck_Unchecked);
            return;
            case 315:
            this.Text_Version = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 316:
            this.Text_CheckVersion = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 317:
            this.check_button = ((System.Windows.Controls.Button)(target));
            
            this.check_button.Click += new System.Windows.RoutedEventHandler(this.CheckVersion_Click);
            return;
            case 318:
            ((System.Windows.Controls.TextBlock)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Click_UserAppr);
            return;
            case 319:
            ((System.Windows.Controls.TextBlock)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Click_PrivacyAppr);
            return;
            case 320:
            ((System.Windows.Controls.TextBlock)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Click_AboutUs);
            return;
            case 321:
            this.Grid_UserAgree = ((System.Windows.Controls.Grid)(target));
            return;
            case 322:
            ((System.Windows.Controls.TextBlock)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.UserAgree_Exit_Btn);
            return;
            case 323:
            this.Grid_Privacy = ((System.Windows.Controls.Grid)(target));
            return;
            case 324:
            ((System.Windows.Controls.TextBlock)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Privacy_Exit_Btn);
            return;
            }
            this._contentLoaded = true;
        }
    }
}
