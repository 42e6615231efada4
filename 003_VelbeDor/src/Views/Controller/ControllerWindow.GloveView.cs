/*
 * Renders live glove-controller input onto two panels of the window: the main controller diagram
 * and a settings panel that has a second joystick view and calibration sliders. ApplyGloveDataGet
 * receives one snapshot per hand, two calibration arrays and two version strings. It updates
 * joystick positions, button images, line strokes and highlights on every run, and updates text,
 * titles and sliders only when version strings are passed. Every write goes through the small
 * helpers below, which touch a WPF property only when its value differs. The method also plays a
 * voice prompt when a hand's thumb-quick state flips, and it always clears the shared
 * update-scheduled flag on exit.
 */
using VelbeDor.Setting;
using Serilog;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Media;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using AutoUpdaterDotNET;

namespace VelbeDor.Views.Controller
{
    public partial class ControllerWindow : Window
    {
        /// <summary>
        /// Static, so one value is shared by every ControllerWindow instance; starts true.
        /// </summary>
        private static bool OSC_Checker = true;
        /// <summary>
        /// Static and shared across instances like OSC_Checker; starts true.
        /// </summary>
        private static bool VMC_Checker = true;

        /// <summary>
        /// Relative pack URI of a XAML resource file; it resolves against the application's own
        /// assembly when loaded.
        /// </summary>
        private static Uri InputNormal = new Uri("/Views/Styles/InputTextNormal.xaml", UriKind.Relative);
        /// <summary>
        /// Counterpart of InputNormal that points at the warning variant of the input text style.
        /// </summary>
        private static Uri InputWarning = new Uri("/Views/Styles/InputTextWarning.xaml", UriKind.Relative);
        /// <summary>
        /// Gates ApplyGloveDataGet: while false, a call changes nothing on screen and only resets
        /// the scheduling flag.
        /// </summary>
        private static bool InPage = false;
        /// <summary>
        /// A single HttpClient shared for the whole process, so requests can reuse one connection
        /// pool instead of creating a client per call.
        /// </summary>
        private static readonly HttpClient httpClient = new();
        /// <summary>
        /// Static index shared across instances; starts at the first entry, 0.
        /// </summary>
        private static int SelectionIndex = 0;
        /// <summary>
        /// Public and static, so code outside this class can read or set it directly; starts false.
        /// </summary>
        public static bool isFirmwareUpdating = false;

        /// <summary>
        /// Fixed eight-byte command frame. Static readonly fixes only the array reference, so its
        /// elements must not be written at runtime or every later send would change.
        /// </summary>
        private static readonly byte[] JoystickFirmwareVersionCommand = [0xA6, 0x01, 0x01, 0x01, 0x00, 0x00, 0x20, 0x6A];

        /// <summary>
        /// Must run on the UI thread because it writes WPF element properties directly. The
        /// try/finally ensures the scheduling flag is reset on every exit path, including the early
        /// return and any exception.
        /// </summary>
        private void ApplyGloveDataGet(GloveSnapshot left, GloveSnapshot right, float[] leftCalib, float[] rightCalib, string? controllerVersionLeft, string? controllerVersionRight)
        {
            try
            {
                // Both flags must be set for any work to happen. An early return still falls
                // through to the finally block.
                if (!_gloveUiEnabled || !InPage)
                    return;
                // Text, version titles and calibration sliders refresh only on runs that carry the
                // slow data (non-null versions). Positions, images and strokes refresh on every run.
                bool runSlowText = controllerVersionLeft != null;

                // Only the left version decides whether this is a slow run. The right title is
                // then built from controllerVersionRight as passed.
                if (runSlowText)
                {
                    // A custom title text takes precedence. The localized Controller_Title
                    // resource is used only when that text is null or empty.
                    var titleBase = _controllerTitleText;
                    if (string.IsNullOrEmpty(titleBase))
                        titleBase = (string)FindResource("Controller_Title");

                    TextBlockAssignIfChanged(TextBlock_Controller_Left, titleBase + " " + controllerVersionLeft);
                    TextBlockAssignIfChanged(TextBlock_Controller_Right, titleBase + " " + controllerVersionRight);
                }

                // x and y are reused for both hands. They are recomputed from the right snapshot
                // further down.
                float x = 0;
                float y = 0;

                // Maps the stick axes to canvas coordinates on a 110-unit square centred at (55,
                // 55). Y is inverted because canvas Y grows downward. For example, JoyX = 0.5 and
                // JoyY = 0.5 give x = 82.5 and y = 27.5; inputs from -1 to 1 span 0 to 110.
                x = 55f * (1 + left.JoyX);
                y = 55f * (1 - left.JoyY);

                // The detailed diagram for the left hand is updated only while the main Controller
                // panel is visible. This avoids property churn on a hidden panel.
                if (Controller.Visibility == Visibility.Visible)
                {
                    SetEllipseCenterIfChanged(LJoystickPoint, new Point(x, y));

                    // The label follows the stick point with a fixed offset of 9 left and 4 down.
                    // For example, a point at (82.5, 27.5) puts the label anchor at (73.5, 31.5).
                    SetEllipseCenterIfChanged(LJoystickTextFollow, new Point(x - 9, y + 4));

                    if (runSlowText)
                    {
                        // Coordinates are rounded to two decimals, so 0.456 shows as 0.46. The
                        // label updates only on slow runs, so it can lag behind the moving point.
                        TextBlockAssignIfChanged(LJoystickText, Math.Round(left.JoyX, 2) + ", " + Math.Round(left.JoyY, 2));
                    }

                    // The stick counts as active when deflected on either axis or pressed. Only a
                    // press swaps the image, though. For example, JoyX = 0.3 with no press keeps
                    // the default image but sets the active stroke and shows the highlight.
                    if (left.JoyX != 0 || left.JoyY != 0 || left.JoyButton)
                    {
                        ImageAssignIfChanged(LJoystickImg, left.JoyButton ? JoyActiveImg : JoyDefaultImg);
                        PolylineSetStrokeIfChanged(LJoystickLine, ActiveColor);
                        SetUiElementVisibility(LJoystickActive, Visibility.Visible);
                    }
                    else
                    {
                        ImageAssignIfChanged(LJoystickImg, JoyDefaultImg);
                        PolylineSetStrokeIfChanged(LJoystickLine, DefaultColor);
                        SetUiElementVisibility(LJoystickActive, Visibility.Hidden);
                    }

                    // Each button follows the same pattern: the active or default image, a
                    // matching line colour, and a highlight overlay shown or hidden together. All
                    // three must switch in the same branch or the diagram becomes inconsistent.
                    if (left.AButton)
                    {
                        ImageAssignIfChanged(LBtnAImg, ABtnActiveImg);
                        PolylineSetStrokeIfChanged(LBtnALine, ActiveColor);
                        SetUiElementVisibility(LBtnAActive, Visibility.Visible);
                    }
                    else
                    {
                        ImageAssignIfChanged(LBtnAImg, ABtnDefaultImg);
                        PolylineSetStrokeIfChanged(LBtnALine, DefaultColor);
                        SetUiElementVisibility(LBtnAActive, Visibility.Hidden);
                    }

                    if (left.BButton)
                    {
                        ImageAssignIfChanged(LBtnBImg, BBtnActiveImg);
                        PolylineSetStrokeIfChanged(LBtnBLine, ActiveColor);
                        SetUiElementVisibility(LBtnBActive, Visibility.Visible);
                    }
                    else
                    {
                        ImageAssignIfChanged(LBtnBImg, BBtnDefaultImg);
                        PolylineSetStrokeIfChanged(LBtnBLine, DefaultColor);
                        SetUiElementVisibility(LBtnBActive, Visibility.Hidden);
                    }

                    // Same three-part switch as the A and B buttons, written in a different order.
                    // The order of the three writes does not affect the result.
                    if (left.Menu)
                    {
                        ImageAssignIfChanged(LSystemImg, SystemBtnActiveImg);
                        SetUiElementVisibility(LSystemActive, Visibility.Visible);
                        PolylineSetStrokeIfChanged(LBtnSystemLine, ActiveColor);
                    }
                    else
                    {
                        ImageAssignIfChanged(LSystemImg, SystemBtnDefaultImg);
                        SetUiElementVisibility(LSystemActive, Visibility.Hidden);
                        PolylineSetStrokeIfChanged(LBtnSystemLine, DefaultColor);
                    }

                    // The trigger has no image of its own on the left diagram. Only the connector
                    // line and the highlight change.
                    if (left.TrgButton)
                    {
                        PolylineSetStrokeIfChanged(LTriggerLine, ActiveColor);
                        SetUiElementVisibility(LTriggerActive, Visibility.Visible);
                    }
                    else
                    {
                        PolylineSetStrokeIfChanged(LTriggerLine, DefaultColor);
                        SetUiElementVisibility(LTriggerActive, Visibility.Hidden);
                    }

                    // Left grip and trackpad change only the line and highlight. The right hand
                    // also swaps an image for these two inputs.
                    if (left.GrabTouch)
                    {
                        PolylineSetStrokeIfChanged(LGripLine, ActiveColor);
                        SetUiElementVisibility(LGripActive, Visibility.Visible);
                    }
                    else
                    {
                        PolylineSetStrokeIfChanged(LGripLine, DefaultColor);
                        SetUiElementVisibility(LGripActive, Visibility.Hidden);
                    }

                    if (left.TrackpadTouch)
                    {
                        PolylineSetStrokeIfChanged(LTrackPadLine, ActiveColor);
                        SetUiElementVisibility(LTrackPadActive, Visibility.Visible);
                    }
                    else
                    {
                        PolylineSetStrokeIfChanged(LTrackPadLine, DefaultColor);
                        SetUiElementVisibility(LTrackPadActive, Visibility.Hidden);
                    }
                }

                // Calibration sliders update only on slow runs.
                if (runSlowText)
                {
                    // The calibration arrays may not have arrived yet. While they are null or empty,
                    // the sliders keep their previous values.
                    if (leftCalib != null && leftCalib.Length > 13)
                    {
                        // Converts the raw trackpad calibration to a percentage of 60. For
                        // example, leftCalib[0] = -30 gives 30 / 60 * 100 = 50.
                        float PT = (float)(Math.Abs(leftCalib[0]) / 60 * 100);
                        // The 0.01 tolerance skips tiny float differences, so an unchanged
                        // calibration does not reassign ProgressValue on every slow run.
                        if (Math.Abs(SliderArrange_LTP.ProgressValue - PT) > 0.01F)
                            SliderArrange_LTP.ProgressValue = PT;
                        // Trigger calibration is shown as the raw absolute value of index 5,
                        // without the percentage scaling used for the trackpad.
                        float l_trg = (float)Math.Abs(leftCalib[5]);
                        if (Math.Abs(SliderArrange_LTrg.ProgressValue - l_trg) > 0.01F)
                            SliderArrange_LTrg.ProgressValue = l_trg;
                        // Grip shows the weaker of the two grip channels, by absolute value. For
                        // example, leftCalib[9] = 40 and leftCalib[13] = -25 give 25.
                        float l_grp = (float)Math.Min(Math.Abs(leftCalib[9]), Math.Abs(leftCalib[13]));
                        if (Math.Abs(SliderArrange_LGrp.ProgressValue - l_grp) > 0.01F)
                            SliderArrange_LGrp.ProgressValue = l_grp;
                    }

                    // Same conversions as the left hand, applied to the right calibration array
                    // with the same indices and the same guard on array length.
                    if (rightCalib != null && rightCalib.Length > 13)
                    {
                        float PT = (float)(Math.Abs(rightCalib[0]) / 60 * 100);
                        if (Math.Abs(SliderArrange_RTP.ProgressValue - PT) > 0.01F)
                            SliderArrange_RTP.ProgressValue = PT;
                        float r_trg = (float)Math.Abs(rightCalib[5]);
                        if (Math.Abs(SliderArrange_RTrg.ProgressValue - r_trg) > 0.01F)
                            SliderArrange_RTrg.ProgressValue = r_trg;
                        float r_grp = (float)Math.Min(Math.Abs(rightCalib[9]), Math.Abs(rightCalib[13]));
                        if (Math.Abs(SliderArrange_RGrp.ProgressValue - r_grp) > 0.01F)
                            SliderArrange_RGrp.ProgressValue = r_grp;
                    }
                }

                // The second left joystick view, on the settings panel, is updated on every run
                // whichever panel is visible. The matching right view is updated only when the
                // settings panel is showing.
                SetEllipseCenterIfChanged(LJoystickPoint2, new Point(x, y));
                SetEllipseCenterIfChanged(LJoystickTextFollow2, new Point(x - 9, y + 4));
                if (runSlowText)
                {
                    TextBlockAssignIfChanged(LJoystickText2, Math.Round(left.JoyX, 2) + ", " + Math.Round(left.JoyY, 2));
                }

                // Uses the same activity rule as the main diagram, but only the image changes
                // here. There is no line or highlight on this view.
                if (left.JoyX != 0 || left.JoyY != 0 || left.JoyButton)
                {
                    ImageAssignIfChanged(LJoystickImg2, left.JoyButton ? JoyActiveImg : JoyDefaultImg);
                }
                else
                {
                    ImageAssignIfChanged(LJoystickImg2, JoyDefaultImg);
                }

                x = 0;
                y = 0;

                // Same mapping as the left hand. For example, right.JoyX = -1 and right.JoyY = 0
                // give the point (0, 55).
                x = 55f * (1 + right.JoyX);
                y = 55f * (1 - right.JoyY);

                // For the right hand, the main diagram and the settings view are exclusive: when
                // Controller is visible, the settings view is not touched on that run.
                if (Controller.Visibility == Visibility.Visible)
                {
                    SetEllipseCenterIfChanged(RJoystickPoint, new Point(x, y));
                    SetEllipseCenterIfChanged(RJoystickTextFollow, new Point(x - 9, y + 4));
                    if (runSlowText)
                    {
                        TextBlockAssignIfChanged(RJoystickText, Math.Round(right.JoyX, 2) + ", " + Math.Round(right.JoyY, 2));
                    }

                    // Same activity rule as the left stick: deflection alone lights the line and
                    // highlight, and only a press shows the active image.
                    if (right.JoyX != 0 || right.JoyY != 0 || right.JoyButton)
                    {
                        ImageAssignIfChanged(RJoystickImg, right.JoyButton ? JoyActiveImg : JoyDefaultImg);
                        PolylineSetStrokeIfChanged(RJoystickLine, ActiveColor);
                        SetUiElementVisibility(RJoystickActive, Visibility.Visible);
                    }
                    else
                    {
                        ImageAssignIfChanged(RJoystickImg, JoyDefaultImg);
                        PolylineSetStrokeIfChanged(RJoystickLine, DefaultColor);
                        SetUiElementVisibility(RJoystickActive, Visibility.Hidden);
                    }

                    if (right.AButton)
                    {
                        ImageAssignIfChanged(RBtnAImg, ABtnActiveImg);
                        PolylineSetStrokeIfChanged(RBtnALine, ActiveColor);
                        SetUiElementVisibility(RBtnAActive, Visibility.Visible);
                    }
                    else
                    {
                        ImageAssignIfChanged(RBtnAImg, ABtnDefaultImg);
                        PolylineSetStrokeIfChanged(RBtnALine, DefaultColor);
                        SetUiElementVisibility(RBtnAActive, Visibility.Hidden);
                    }

                    if (right.BButton)
                    {
                        ImageAssignIfChanged(RBtnBImg, BBtnActiveImg);
                        PolylineSetStrokeIfChanged(RBtnBLine, ActiveColor);
                        SetUiElementVisibility(RBtnBActive, Visibility.Visible);
                    }
                    else
                    {
                        ImageAssignIfChanged(RBtnBImg, BBtnDefaultImg);
                        PolylineSetStrokeIfChanged(RBtnBLine, DefaultColor);
                        SetUiElementVisibility(RBtnBActive, Visibility.Hidden);
                    }

                    if (right.Menu)
                    {
                        ImageAssignIfChanged(RSystemImg, SystemBtnActiveImg);
                        PolylineSetStrokeIfChanged(RBtnSystemLine, ActiveColor);
                        SetUiElementVisibility(RSystemActive, Visibility.Visible);
                    }
                    else
                    {
                        ImageAssignIfChanged(RSystemImg, SystemBtnDefaultImg);
                        PolylineSetStrokeIfChanged(RBtnSystemLine, DefaultColor);
                        SetUiElementVisibility(RSystemActive, Visibility.Hidden);
                    }

                    if (right.TrgButton)
                    {
                        PolylineSetStrokeIfChanged(RTriggerLine, ActiveColor);
                        SetUiElementVisibility(RTriggerActive, Visibility.Visible);
                    }
                    else
                    {
                        PolylineSetStrokeIfChanged(RTriggerLine, DefaultColor);
                        SetUiElementVisibility(RTriggerActive, Visibility.Hidden);
                    }

                    // Unlike the left hand, right grip and trackpad also swap a generic active or
                    // default button image, alongside the line and the highlight.
                    if (right.GrabTouch)
                    {
                        ImageAssignIfChanged(RGripImg, BtnActiveImg);
                        PolylineSetStrokeIfChanged(RGripLine, ActiveColor);
                        SetUiElementVisibility(RGripActive, Visibility.Visible);
                    }
                    else
                    {
                        ImageAssignIfChanged(RGripImg, BtnDefaultImg);
                        PolylineSetStrokeIfChanged(RGripLine, DefaultColor);
                        SetUiElementVisibility(RGripActive, Visibility.Hidden);
                    }

                    if (right.TrackpadTouch)
                    {
                        ImageAssignIfChanged(RTrackPadImg, BtnActiveImg);
                        PolylineSetStrokeIfChanged(RTrackPadLine, ActiveColor);
                        SetUiElementVisibility(RTrackPadActive, Visibility.Visible);
                    }
                    else
                    {
                        ImageAssignIfChanged(RTrackPadImg, BtnDefaultImg);
                        PolylineSetStrokeIfChanged(RTrackPadLine, DefaultColor);
                        SetUiElementVisibility(RTrackPadActive, Visibility.Hidden);
                    }

                }
                else if (ControllerSetting.Visibility == Visibility.Visible)
                { 
                    // Reached only when the main Controller panel is hidden and the settings panel
                    // is visible. With both hidden, the right stick is not drawn at all.
                    SetEllipseCenterIfChanged(RJoystickPoint2, new Point(x, y));
                    SetEllipseCenterIfChanged(RJoystickTextFollow2, new Point(x - 9, y + 4));
                    if (runSlowText)
                    {
                        TextBlockAssignIfChanged(RJoystickText2, Math.Round(right.JoyX, 2) + ", " + Math.Round(right.JoyY, 2));
                    }

                    if (right.JoyX != 0 || right.JoyY != 0 || right.JoyButton)
                    {
                        ImageAssignIfChanged(RJoystickImg2, right.JoyButton ? JoyActiveImg : JoyDefaultImg);
                    }
                    else
                    {
                        ImageAssignIfChanged(RJoystickImg2, JoyDefaultImg);
                    }
                }

                // 闪电键状态变脏时，播放提示语音 左
                bool thumbQuickLeft = _latestThumbLeft;
                // Compares the latest thumb-quick value with the last value acted on, so a prompt
                // plays only on a real transition and not on every run.
                if (_lastThumbQuickUiLeft != thumbQuickLeft)
                {
                    // While the window is initializing, no sound plays, but the state is still
                    // recorded below. The first real value therefore becomes the baseline
                    // silently.
                    if (!_isInitializing)
                    {
                        if (thumbQuickLeft)
                        {
                            SoundPlayer sp = new SoundPlayer();
                            // The language index is a string. Only "0", "1" and "2" select a file,
                            // and any other value leaves SoundLocation unset before loading.
                            switch (VelbeDor.Setting.OSCManager.LanguageIndex)
                            {
                                case "0":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/l_thumb_on_zh.wav";
                                    break;
                                case "1":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/l_thumb_on_en.wav";
                                    break;
                                case "2":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/l_thumb_on_jp.wav";
                                    break;
                            }
                            // SoundPlayer.Play plays on another thread and loads the file first if
                            // it has not been loaded yet, so the UI thread does not wait for
                            // playback.
                            sp.LoadAsync();
                            sp.Play();
                        }
                        else
                        {
                            SoundPlayer sp = new SoundPlayer();
                            switch (VelbeDor.Setting.OSCManager.LanguageIndex)
                            {
                                case "0":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/l_thumb_off_zh.wav";
                                    break;
                                case "1":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/l_thumb_off_en.wav";
                                    break;
                                case "2":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/l_thumb_off_jp.wav";
                                    break;
                            }
                            sp.LoadAsync();
                            sp.Play();
                        }
                    }

                    // Recorded outside the initializing check, so every transition is consumed
                    // exactly once whether or not a sound played.
                    _lastThumbQuickUiLeft = thumbQuickLeft;
                }

                // 右
                bool thumbQuickRight = _latestThumbRight;
                // Mirrors the left-hand logic, for the right thumb-quick state and its own
                // last-seen value.
                if (_lastThumbQuickUiRight != thumbQuickRight)
                {
                    if (!_isInitializing)
                    {
                        if (thumbQuickRight)
                        {
                            SoundPlayer sp = new SoundPlayer();
                            switch (VelbeDor.Setting.OSCManager.LanguageIndex)
                            {
                                case "0":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/r_thumb_on_zh.wav";
                                    break;
                                case "1":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/r_thumb_on_en.wav";
                                    break;
                                case "2":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/r_thumb_on_jp.wav";
                                    break;
                            }
                            // Load is synchronous, so the right-hand prompt reads the wav file on
                            // the UI thread before Play starts it.
                            sp.Load();
                            sp.Play();

                        }
                        else
                        {
                            SoundPlayer sp = new SoundPlayer();
                            switch (VelbeDor.Setting.OSCManager.LanguageIndex)
                            {
                                case "0":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/r_thumb_off_zh.wav";
                                    break;
                                case "1":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/r_thumb_off_en.wav";
                                    break;
                                case "2":
                                    sp.SoundLocation = AppDomain.CurrentDomain.BaseDirectory + "/Icons/Media/r_thumb_off_jp.wav";
                                    break;
                            }
                            sp.Load();
                            sp.Play();
                        }
                    }
                    // Updated even during initialization, so the right baseline is set without a
                    // prompt, matching the left hand.
                    _lastThumbQuickUiRight = thumbQuickRight;
                }

                // Called on every run that passes the early return, with both current states,
                // whether or not either one changed.
                ApplyThumbQuickDisableUi(thumbQuickLeft, thumbQuickRight);
            }
            finally
            {
                // Resets the shared flag atomically, so that code testing it on another thread
                // sees no update pending once this run ends.
                Interlocked.Exchange(ref _uiUpdateScheduled, 0);
            }
        }

        // WPF：仅在属性值真正变化时赋值，避免无脏时仍触发布局/样式失效
        internal static void TextBlockAssignIfChanged(System.Windows.Controls.TextBlock target, string value)
        {
            // Uses an ordinal comparison, so a difference only in culture-sensitive form still
            // counts as a change and is written.
            if (!string.Equals(target.Text, value, StringComparison.Ordinal))
                target.Text = value;
        }

        internal static void SetUiElementVisibility(System.Windows.UIElement target, Visibility value)
        {
            // Visibility is an enum, so this is a plain value comparison.
            if (target.Visibility != value)
                target.Visibility = value;
        }

        internal static void ImageAssignIfChanged(System.Windows.Controls.Image target, ImageSource? value)
        {
            // Compares by reference. A different ImageSource instance with the same picture is
            // still assigned, while the shared cached images compare equal and are skipped.
            if (!ReferenceEquals(target.Source, value))
                target.Source = value;
        }

        internal static void PolylineSetStrokeIfChanged(System.Windows.Shapes.Shape target, Brush? value)
        {
            // Takes any Shape, not only polylines. Brushes are compared by reference, so passing
            // the same shared ActiveColor or DefaultColor instance is what makes repeated calls
            // no-ops.
            if (!ReferenceEquals(target.Stroke, value))
                target.Stroke = value;
        }

        internal static void SetEllipseCenterIfChanged(System.Windows.Media.EllipseGeometry target, System.Windows.Point value)
        {
            // Point equality compares X and Y exactly, so any change in the computed coordinates
            // causes an assignment.
            if (target.Center != value)
                target.Center = value;
        }

        /// <summary>
        /// A value type, so each hand's state is copied when passed to ApplyGloveDataGet. Changing
        /// the caller's struct afterwards does not affect a run already started.
        /// </summary>
        private struct GloveSnapshot
        {
            /// <summary>
            /// Joystick axes feed the 55 * (1 ± value) canvas mapping, so values from -1 to 1 keep
            /// the point inside the 110-unit area.
            /// </summary>
            public float JoyX;
            public float JoyY;
            /// <summary>
            /// Whether the stick is pressed. Only this flag selects the active joystick image.
            /// </summary>
            public bool JoyButton;
            public bool TrgButton;
            public bool AButton;
            public bool BButton;
            public bool GrabTouch;
            /// <summary>
            /// Drives only the line, highlight and, on the right hand, the image. The trackpad
            /// calibration slider comes from the calibration array, not from this flag.
            /// </summary>
            public bool TrackpadTouch;
            public bool Menu;
        }

        /// <summary>
        /// Member names are spelled exactly as WMI class names, so a member's ToString() yields a
        /// class name usable in a System.Management query.
        /// </summary>
        public enum HardwareEnum
        {
            // 硬件
            Win32_Processor, // CPU 处理器
            Win32_PhysicalMemory, // 物理内存条
            Win32_Keyboard, // 键盘
            Win32_PointingDevice, // 点输入设备，包括鼠标。
            Win32_FloppyDrive, // 软盘驱动器
            Win32_DiskDrive, // 硬盘驱动器
            Win32_CDROMDrive, // 光盘驱动器
            Win32_BaseBoard, // 主板
            Win32_BIOS, // BIOS 芯片
            Win32_ParallelPort, // 并口
            Win32_SerialPort, // 串口
            Win32_SerialPortConfiguration, // 串口配置
            Win32_SoundDevice, // 多媒体设置，一般指声卡。
            Win32_SystemSlot, // 主板插槽 (ISA & PCI & AGP)
            Win32_USBController, // USB 控制器
            Win32_NetworkAdapter, // 网络适配器
            Win32_NetworkAdapterConfiguration, // 网络适配器设置
            Win32_Printer, // 打印机
            Win32_PrinterConfiguration, // 打印机设置
            Win32_PrintJob, // 打印机任务
            Win32_TCPIPPrinterPort, // 打印机端口
            Win32_POTSModem, // MODEM
            Win32_POTSModemToSerialPort, // MODEM 端口
            Win32_DesktopMonitor, // 显示器
            Win32_DisplayConfiguration, // 显卡
            Win32_DisplayControllerConfiguration, // 显卡设置
            Win32_VideoController, // 显卡细节。
            Win32_VideoSettings, // 显卡支持的显示模式。
            // 操作系统
            Win32_TimeZone, // 时区
            Win32_SystemDriver, // 驱动程序
            Win32_DiskPartition, // 磁盘分区
            Win32_LogicalDisk, // 逻辑磁盘
            Win32_LogicalDiskToPartition, // 逻辑磁盘所在分区及始末位置。
            Win32_LogicalMemoryConfiguration, // 逻辑内存配置
            Win32_PageFile, // 系统页文件信息
            Win32_PageFileSetting, // 页文件设置
            Win32_BootConfiguration, // 系统启动配置
            Win32_ComputerSystem, // 计算机信息简要
            Win32_OperatingSystem, // 操作系统信息
            Win32_StartupCommand, // 系统自动启动程序
            Win32_Service, // 系统安装的服务
            Win32_Group, // 系统管理组
            Win32_GroupUser, // 系统组帐号
            Win32_UserAccount, // 用户帐号
            Win32_Process, // 系统进程
            Win32_Thread, // 系统线程
            Win32_Share, // 共享
            Win32_NetworkClient, // 已安装的网络客户端
            Win32_NetworkProtocol, // 已安装的网络协议
            /// <summary>
            /// The last member. Its name matches the WMI class for Plug and Play devices.
            /// </summary>
            Win32_PnPEntity, // all device
        }
    }
}
