/*
 * Serves as the visual that the overlay service renders and receives its VR cursor events. Each
 * event position is hit-tested against the visual tree, walking up from the hit element to the
 * nearest ButtonBase or ScrollViewer. Moving the cursor tracks a single hovered button through
 * VrHover, and button down and up set the pressed flag. A click triggers the target through its
 * automation peer, and scrolling moves the scroll viewer under the cursor.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ZenroLia.Framework;

namespace ZenroLia.Views
{
    /// <summary>
    /// Overlay root content: hosts the navigation pages; hit-tests the VR cursor position in WPF, sets the
    /// VrHover state and triggers buttons.
    /// </summary>
    public sealed class OverlayRoot : ContentControl, IOverlayContent
    {
        private ButtonBase? _hovered;

        public OverlayRoot()
        {
            Background = new SolidColorBrush(Color.FromRgb(24, 26, 32));
            Foreground = Brushes.White;
            FontSize = 22;
        }

        public UIElement Visual => this;

        public event EventHandler? HoverChanged;

        public void OnVrMouseMove(Point position)
        {
            var target = Find<ButtonBase>(position);
            // The method returns early while the cursor stays on the same button or on no button,
            // so HoverChanged fires only when the hovered target changes.
            if (target == _hovered)
                return;

            if (_hovered is not null)
            {
                // Pressed is cleared along with hover, so a press dragged off a button does not
                // stay shown as pressed.
                VrHover.SetIsHovered(_hovered, false);
                VrHover.SetIsPressed(_hovered, false);
            }
            if (target is not null)
                VrHover.SetIsHovered(target, true);
            _hovered = target;
            HoverChanged?.Invoke(this, EventArgs.Empty);
        }

        public void OnVrMouseButton(bool isDown, Point position)
        {
            if (Find<ButtonBase>(position) is { } target)
                VrHover.SetIsPressed(target, isDown);
        }

        /// <summary>
        /// Triggered through the automation interfaces: a Button is clicked, a RadioButton selected,
        /// a CheckBox toggled.
        /// </summary>
        public void OnVrClick(Point position)
        {
            // Disabled buttons and points that are over no button are ignored.
            if (Find<ButtonBase>(position) is not { IsEnabled: true } target)
                return;

            var peer = UIElementAutomationPeer.CreatePeerForElement(target);
            if (peer?.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke)
                invoke.Invoke();
            else if (peer?.GetPattern(PatternInterface.SelectionItem) is ISelectionItemProvider item)
                item.Select();
            else if (peer?.GetPattern(PatternInterface.Toggle) is IToggleProvider toggle)
                toggle.Toggle();
        }

        public void OnVrScroll(float yDelta, Point position)
        {
            if (Find<ScrollViewer>(position) is { } viewer)
                viewer.ScrollToVerticalOffset(viewer.VerticalOffset - yDelta * 60);
        }

        private T? Find<T>(Point position) where T : DependencyObject
        {
            var hit = VisualTreeHelper.HitTest(this, position)?.VisualHit;
            // The walk stops at the first element of type T or at the root, where the parent is
            // null and the method returns null.
            while (hit is not null and not T)
                hit = VisualTreeHelper.GetParent(hit);
            return hit as T;
        }
    }
}
