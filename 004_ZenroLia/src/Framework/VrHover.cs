/*
 * Attached boolean properties, all false by default, that mark an element as hovered or pressed
 * and let it opt out of hover haptic pulses.
 */
using System.Windows;

namespace ZenroLia.Framework
{
    public static class VrHover
    {
        /// <summary>
        /// Plain PropertyMetadata has no change callback and no value inheritance. Setting it on a
        /// panel does not mark the panel's children, and only code or triggers that read the value
        /// react to it.
        /// </summary>
        public static readonly DependencyProperty IsHoveredProperty =
            DependencyProperty.RegisterAttached(
                "IsHovered",
                typeof(bool),
                typeof(VrHover),
                new PropertyMetadata(false));

        /// <summary>
        /// A Get/Set pair with these names lets XAML use attached-property syntax; obj must not be
        /// null.
        /// </summary>
        public static bool GetIsHovered(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsHoveredProperty);
        }

        public static void SetIsHovered(DependencyObject obj, bool value)
        {
            obj.SetValue(IsHoveredProperty, value);
        }

        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.RegisterAttached(
                "IsPressed",
                typeof(bool),
                typeof(VrHover),
                new PropertyMetadata(false));

        public static bool GetIsPressed(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPressedProperty);
        }

        public static void SetIsPressed(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPressedProperty, value);
        }

        /// <summary>
        /// 在该属性为 true 时跳过 HoverHaptics 的脉冲。
        /// </summary>
        public static readonly DependencyProperty SuppressHapticProperty =
            DependencyProperty.RegisterAttached(
                "SuppressHaptic",
                typeof(bool),
                typeof(VrHover),
                new PropertyMetadata(false));

        /// <summary>
        /// Read per element: without inheritance, suppression applies only to the element on which
        /// it is set, not to its descendants.
        /// </summary>
        public static bool GetSuppressHaptic(DependencyObject obj)
        {
            return (bool)obj.GetValue(SuppressHapticProperty);
        }

        public static void SetSuppressHaptic(DependencyObject obj, bool value)
        {
            obj.SetValue(SuppressHapticProperty, value);
        }
    }
}
