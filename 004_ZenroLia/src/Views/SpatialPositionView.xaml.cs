/*
 * Builds twelve pose rows from four group names and keeps them in step with the device status
 * while the page is entered. It sends the whole pose back whenever one row is stepped. Enter
 * subscribes to StatusUpdated and then shows one requested status, and Exit unsubscribes, so the
 * two must pair or the handlers stack. Show and Step reach VrPoseSettings properties by
 * reflection, so each row name must match a float property there. Calibration disables its button,
 * waits three seconds, then writes each stage and the final result into CalibText.
 */
using System.Windows;
using System.Windows.Controls;
using ZenroLia.Common;
using ZenroLia.Framework;
using ZenroLia.Framework.Service;
using ZenroLia.ViewModels;

namespace ZenroLia.Views
{
    /// <summary>
    /// Spatial position page: shows the preset and the offset values from the status, switches presets,
    /// adjusts the offsets one value at a time (SetSpaceValues) and runs the space calibration.
    /// </summary>
    [ViewRegister]
    [NavigationCom(GUID = GlobalOverlayGuidConst.SpatialPositionViewGuid)]
    public partial class SpatialPositionView : UserControl, INavigationCom
    {
        /// <summary>
        /// Added or subtracted per click on position rows; rows whose name ends in Degrees use
        /// DegreesStep instead, as chosen in Step.
        /// </summary>
        private const float PositionStep = 0.01f;
        private const float DegreesStep = 5f;
        private static readonly TimeSpan GetReadyDelay = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Each name starts with its hand prefix and also keys an Overlay_Pose_ resource that gives
        /// the group its title.
        /// </summary>
        private static readonly string[] GroupNames = { "LeftOffsetPosition", "LeftOffsetDegrees", "RightOffsetPosition", "RightOffsetDegrees" };

        private readonly IVrDeviceDataService _dataService;
        private readonly ISpaceCalibrationService _calibration;
        private readonly IOverlayNavigationService _navigation;
        private readonly List<PoseValueRow> _rows = new();

        public SpatialPositionView(IVrDeviceDataService dataService, ISpaceCalibrationService calibration, IOverlayNavigationService navigation)
        {
            _dataService = dataService;
            _calibration = calibration;
            _navigation = navigation;
            InitializeComponent();
            // Three rows (X/Y/Z) per group; property names are built as Left + X + OffsetPosition.
            Groups.ItemsSource = GroupNames.Select(group =>
            {
                var hand = group.StartsWith("Left") ? "Left" : "Right";
                var rows = new[] { "X", "Y", "Z" }.Select(axis => new PoseValueRow(group.Insert(hand.Length, axis), axis)).ToList();
                // _rows gathers all twelve rows in group order, so Show and Step can walk them
                // without going through the grouped ItemsSource.
                _rows.AddRange(rows);
                // TryFindResource gives null for a missing key, so a group without a title
                // resource gets a null title rather than an exception.
                return new { Title = TryFindResource("Overlay_Pose_" + group), Rows = rows };
            }).ToList();
        }

        /// <summary>
        /// Subscribing before the request means a status pushed while the request is pending is
        /// still shown; a null reply leaves the rows as they were.
        /// </summary>
        public async void Enter(string? previousGuid)
        {
            _dataService.StatusUpdated += OnStatusUpdated;
            if (await _dataService.RequestStatusAsync() is { } status)
                Show(status);
        }

        public void Exit(string nextGuid)
        {
            _dataService.StatusUpdated -= OnStatusUpdated;
        }

        /// <summary>
        /// Queued through the Dispatcher so Show, which touches controls, runs on the UI thread
        /// whatever thread raises StatusUpdated.
        /// </summary>
        private void OnStatusUpdated(VrDeviceStatus status) => Dispatcher.BeginInvoke(() => Show(status));

        private void Show(VrDeviceStatus status)
        {
            // A status without space data changes nothing on the page.
            if (status.Space is not { } space)
                return;
            // Each preset button's Tag holds its index as text; the one equal to PresetIndex turns
            // bold and the rest turn normal. The cast needs every child of PresetPanel to be a
            // Button.
            foreach (Button button in PresetPanel.Children)
                button.FontWeight = (string)button.Tag == space.PresetIndex.ToString() ? FontWeights.Bold : FontWeights.Normal;
            // Reads each row's float from the pose by the row's name; a name with no matching
            // property makes GetProperty return null and the call throw.
            foreach (var row in _rows)
                row.Value = (float)typeof(VrPoseSettings).GetProperty(row.Name)!.GetValue(space.Pose)!;
        }

        private void OnBack(object sender, RoutedEventArgs e) => _navigation.GoTo(GlobalOverlayGuidConst.MenuViewGuid);

        private void OnPreset(object sender, RoutedEventArgs e)
            => _ = _dataService.SendCommandAsync(VrCommandFactory.BuildSetSpacePreset(int.Parse((string)((Button)sender).Tag)));

        private void OnIncrease(object sender, RoutedEventArgs e) => Step(sender, 1);

        private void OnDecrease(object sender, RoutedEventArgs e) => Step(sender, -1);

        /// <summary>
        /// After one value changes the whole set is sent; VelbeDor then switches the preset to custom (4).
        /// </summary>
        private void Step(object sender, int sign)
        {
            var row = (PoseValueRow)((FrameworkElement)sender).DataContext;
            // Example: a Degrees row at 10 with sign -1 becomes 5; a position row at 0.10 with
            // sign 1 becomes about 0.11.
            row.Value += sign * (row.Name.EndsWith("Degrees") ? DegreesStep : PositionStep);
            // A fresh VrPoseSettings is filled from all rows, so the command carries the current
            // value of every offset, not only the changed one.
            var pose = new VrPoseSettings();
            foreach (var item in _rows)
                typeof(VrPoseSettings).GetProperty(item.Name)!.SetValue(pose, item.Value);
            // Not awaited: the row keeps its stepped value until a status overwrites it.
            _ = _dataService.SendCommandAsync(VrSpaceSettingsCodec.BuildSetValuesCommand(pose));
        }

        private async void OnCalibrate(object sender, RoutedEventArgs e)
        {
            // Kept disabled for the whole run so a second click cannot start another calibration.
            CalibrateButton.IsEnabled = false;
            CalibText.SetResourceReference(TextBlock.TextProperty, LocKeys.Overlay_Calib_GetReady);
            // The pause leaves the get-ready text on screen before the first stage text replaces
            // it.
            await Task.Delay(GetReadyDelay);
            // Completed and Failed have no stage text; the result is shown at the end.
            var progress = new Progress<SpaceCalibrationStage>(stage =>
            {
                // Progress captured the UI synchronisation context when it was created, so this
                // callback runs on the UI thread and may set CalibText.
                if (TryFindResource("Overlay_Calib_Stage_" + stage) is string text)
                    CalibText.Text = text;
            });
            var result = await _calibration.RunAsync(progress, CancellationToken.None);
            // The rotation error is shown with one decimal: 1.234 gives "(1.2°)".
            CalibText.Text = result.Success
                ? $"{FindResource(LocKeys.Overlay_Calib_Success)} ({result.RotationErrorDeg:0.0}°)"
                : $"{FindResource(LocKeys.Overlay_Calib_Failed)}: {result.Message}";
            CalibrateButton.IsEnabled = true;
        }
    }
}
