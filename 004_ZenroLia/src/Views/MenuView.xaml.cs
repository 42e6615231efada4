/*
 * Builds the overlay's main menu page and turns its clicks into actions. The spatial position
 * button navigates to that page, the world panel button toggles the panel controller, and
 * close-menu, skeleton-only and button injection send commands through the device data service
 * without awaiting them. While the page is shown, it listens to the panel's state change so that
 * the world panel button's text follows the current mode.
 */
using System.Windows;
using System.Windows.Controls;
using ZenroLia.Common;
using ZenroLia.Framework;
using ZenroLia.Framework.Service;

namespace ZenroLia.Views
{
    /// <summary>
    /// Overlay main menu: the spatial position page, the world panel toggle, closing the menu, skeleton-only
    /// (hand bones) mode and controller button injection.
    /// </summary>
    [ViewRegister]
    [NavigationCom(GUID = GlobalOverlayGuidConst.MenuViewGuid)]
    public partial class MenuView : UserControl, INavigationCom
    {
        private const int InjectHoldMs = 200;

        private readonly IVrDeviceDataService _dataService;
        private readonly IOverlayNavigationService _navigation;
        private readonly IOverlayPanelController _panel;

        public MenuView(IVrDeviceDataService dataService, IOverlayNavigationService navigation, IOverlayPanelController panel)
        {
            _dataService = dataService;
            _navigation = navigation;
            _panel = panel;
            InitializeComponent();
            // Skip(1) drops None, which comes first, leaving one button for each of the eight
            // flags; each button carries its flag in Tag for OnInject.
            foreach (var buttons in Enum.GetValues<VrControllerButtons>().Skip(1))
            {
                var button = new Button { Content = buttons.ToString(), Tag = buttons };
                button.Click += OnInject;
                ButtonPanel.Children.Add(button);
            }
        }

        public void Enter(string? previousGuid)
        {
            _panel.WorldOverlayStateChanged += OnWorldOverlayStateChanged;
            // Called once directly so the button text is correct on entry, before any toggle
            // happens.
            OnWorldOverlayStateChanged(null, EventArgs.Empty);
        }

        public void Exit(string nextGuid)
        {
            // Unsubscribing stops the panel controller from calling back into this page after it
            // is left.
            _panel.WorldOverlayStateChanged -= OnWorldOverlayStateChanged;
        }

        private void OnWorldOverlayStateChanged(object? sender, EventArgs e)
        {
            WorldPanelButton.SetResourceReference(ContentProperty,
                _panel.IsWorldOverlayOpen ? LocKeys.Overlay_Menu_WorldPanel_Exit : LocKeys.Overlay_Menu_WorldPanel_Enter);
        }

        private void OnSpatialPosition(object sender, RoutedEventArgs e) => _navigation.GoTo(GlobalOverlayGuidConst.SpatialPositionViewGuid);

        private void OnWorldPanel(object sender, RoutedEventArgs e) => _panel.ToggleWorldOverlay();

        private void OnCloseMenu(object sender, RoutedEventArgs e) => _ = _dataService.SendCommandAsync(VrCommandFactory.BuildCloseMenu());

        private void OnSkeletonOnly(object sender, RoutedEventArgs e)
            => _ = _dataService.SendCommandAsync(VrCommandFactory.BuildSetSkeletonOnly(SkeletonOnlyCheck.IsChecked == true));

        private void OnInject(object sender, RoutedEventArgs e)
        {
            // Any state other than the right radio being checked, including neither being checked,
            // injects on the left hand.
            var hand = RightHandRadio.IsChecked == true ? VrInputHand.Right : VrInputHand.Left;
            _ = _dataService.SendCommandAsync(VrCommandFactory.BuildInjectControllerInput(hand, (VrControllerButtons)((Button)sender).Tag, InjectHoldMs));
        }
    }
}
