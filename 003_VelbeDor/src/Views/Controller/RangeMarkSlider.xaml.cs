/*
 * Provides a horizontal range control whose two draggable marks split Minimum–Maximum into low,
 * middle and high segments, and raises an event naming the segment that ProgressValue falls in.
 * Dependency-property coercion holds the rules: Step stays at least 0.0001, Maximum at least one
 * step above Minimum, progress inside the range, and marks snapped to Step with the left one kept
 * a step below the right. Thumb drags turn pixel movement into value units and assign the marks,
 * which then pass through coercion and changed callbacks that re-coerce the other mark, raise the
 * mark event and re-check the segment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VelbeDor.Views.Controller
{
    public partial class RangeMarkSlider : UserControl
    {
        private const double DefaultMinimum = 0;
        private const double DefaultMaximum = 100;
        private const double DefaultStep = 10;
        private const double DefaultLeftMark = 30;
        private const double DefaultRightMark = 70;

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(
                nameof(Minimum),
                typeof(double),
                typeof(RangeMarkSlider),
                new PropertyMetadata(DefaultMinimum, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(
                nameof(Maximum),
                typeof(double),
                typeof(RangeMarkSlider),
                new PropertyMetadata(DefaultMaximum, OnRangeChanged, CoerceMaximum));

        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register(
                nameof(Step),
                typeof(double),
                typeof(RangeMarkSlider),
                new PropertyMetadata(DefaultStep, OnStepChanged, CoerceStep));

        /// <summary>
        /// Registered with plain PropertyMetadata, so unlike the two marks it does not bind two-way
        /// by default; it starts at DefaultMinimum.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register(
                nameof(ProgressValue),
                typeof(double),
                typeof(RangeMarkSlider),
                new PropertyMetadata(
                    DefaultMinimum,
                    OnProgressValueChanged,
                    CoerceProgress));

        /// <summary>
        /// Binds two-way by default, so coerced or dragged values flow back to a bound source.
        /// </summary>
        public static readonly DependencyProperty LeftMarkValueProperty =
            DependencyProperty.Register(
                nameof(LeftMarkValue),
                typeof(double),
                typeof(RangeMarkSlider),
                new FrameworkPropertyMetadata(
                    DefaultLeftMark,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnLeftMarkValueChanged,
                    CoerceLeftMark));

        public static readonly DependencyProperty RightMarkValueProperty =
            DependencyProperty.Register(
                nameof(RightMarkValue),
                typeof(double),
                typeof(RangeMarkSlider),
                new FrameworkPropertyMetadata(
                    DefaultRightMark,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnRightMarkValueChanged,
                    CoerceRightMark));

        public RangeMarkSlider()
        {
            InitializeComponent();
            // The initial segment is reported once the control is loaded rather than in the
            // constructor.
            Loaded += RangeMarkSlider_Loaded;
        }

        /// <summary>
        /// Segment events carry the current progress value and fire on every re-evaluation, even
        /// when the segment has not changed.
        /// </summary>
        public event EventHandler<double>? ProgressInLowRange;
        public event EventHandler<double>? ProgressInMidRange;
        public event EventHandler<double>? ProgressInHighRange;
        public event EventHandler<double>? LeftMarkChanged;
        public event EventHandler<double>? RightMarkChanged;

        private void RangeMarkSlider_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateSegment(ProgressValue);
        }

        private void LeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdateThumbValue(isLeft: true, pixelDelta: e.HorizontalChange);
        }

        private void RightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdateThumbValue(isLeft: false, pixelDelta: e.HorizontalChange);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Step
        {
            get => (double)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }

        public double ProgressValue
        {
            get => (double)GetValue(ProgressValueProperty);
            set => SetValue(ProgressValueProperty, value);
        }

        public double LeftMarkValue
        {
            get => (double)GetValue(LeftMarkValueProperty);
            set => SetValue(LeftMarkValueProperty, value);
        }

        public double RightMarkValue
        {
            get => (double)GetValue(RightMarkValueProperty);
            set => SetValue(RightMarkValueProperty, value);
        }

        /// <summary>
        /// Shared by Minimum and Maximum. Maximum is coerced first so the marks and progress are
        /// then clamped against the adjusted upper bound; any coerced property whose value changes
        /// also runs its own changed callback.
        /// </summary>
        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (RangeMarkSlider)d;
            control.CoerceValue(MaximumProperty);
            control.CoerceValue(LeftMarkValueProperty);
            control.CoerceValue(RightMarkValueProperty);
            control.CoerceValue(ProgressValueProperty);
            control.UpdateSegment(control.ProgressValue);
        }

        /// <summary>
        /// Re-applies every step-dependent coercion; the segment is re-checked only through
        /// callbacks of properties whose value actually changes.
        /// </summary>
        private static void OnStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (RangeMarkSlider)d;
            control.CoerceValue(MaximumProperty);
            control.CoerceValue(LeftMarkValueProperty);
            control.CoerceValue(RightMarkValueProperty);
            control.CoerceValue(ProgressValueProperty);
        }

        private static void OnProgressValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (RangeMarkSlider)d;
            control.UpdateSegment((double)e.NewValue);
        }

        /// <summary>
        /// The right mark's lower bound depends on the left mark, so it is re-coerced before the
        /// event is raised and the segment is checked.
        /// </summary>
        private static void OnLeftMarkValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (RangeMarkSlider)d;
            control.CoerceValue(RightMarkValueProperty);
            control.LeftMarkChanged?.Invoke(control, (double)e.NewValue);
            control.UpdateSegment(control.ProgressValue);
        }

        /// <summary>
        /// Mirrors the left-mark callback with the roles of the two marks swapped.
        /// </summary>
        private static void OnRightMarkValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (RangeMarkSlider)d;
            control.CoerceValue(LeftMarkValueProperty);
            control.RightMarkChanged?.Invoke(control, (double)e.NewValue);
            control.UpdateSegment(control.ProgressValue);
        }

        /// <summary>
        /// Keeps Maximum at least one step above Minimum: Minimum 0, Step 10 and a requested 5 give
        /// 10.
        /// </summary>
        private static object CoerceMaximum(DependencyObject d, object baseValue)
        {
            var control = (RangeMarkSlider)d;
            var minimum = control.Minimum;
            var step = Math.Max(control.Step, 0.0001);
            var value = (double)baseValue;
            return value < minimum + step ? minimum + step : value;
        }

        /// <summary>
        /// Floors Step at 0.0001, the same minimum that Snap and the drag code apply locally.
        /// </summary>
        private static object CoerceStep(DependencyObject d, object baseValue)
        {
            var value = (double)baseValue;
            return Math.Max(0.0001, value);
        }

        private static object CoerceProgress(DependencyObject d, object baseValue)
        {
            var control = (RangeMarkSlider)d;
            return Clamp((double)baseValue, control.Minimum, control.Maximum);
        }

        /// <summary>
        /// Snaps to Step, then clamps between the greater of Minimum and DefaultStep and one step
        /// below both Maximum and the right mark. With range 0–100, step 10 and right mark 70, a
        /// request of 34 snaps to 30 and stays within 10–60.
        /// </summary>
        private static object CoerceLeftMark(DependencyObject d, object baseValue)
        {
            var control = (RangeMarkSlider)d;
            var snapped = control.Snap((double)baseValue);
            var lower = Math.Max(control.Minimum, RangeMarkSlider.DefaultStep);
            var upper = Math.Min(control.Maximum - control.Step, control.RightMarkValue - control.Step);
            // Math.Min returns NaN if either side is NaN, so in that case the right-mark limit is
            // dropped.
            if (double.IsNaN(upper))
            {
                upper = control.Maximum - control.Step;
            }

            return Clamp(snapped, lower, upper);
        }

        /// <summary>
        /// Snaps, then clamps between Maximum and one step above Minimum or the left mark,
        /// whichever is larger.
        /// </summary>
        private static object CoerceRightMark(DependencyObject d, object baseValue)
        {
            var control = (RangeMarkSlider)d;
            var snapped = control.Snap((double)baseValue);
            var lower = Math.Max(control.Minimum + control.Step, control.LeftMarkValue + control.Step);
            if (double.IsNaN(lower))
            {
                lower = control.Minimum + control.Step;
            }

            return Clamp(snapped, lower, control.Maximum);
        }

        /// <summary>
        /// Rounds to the nearest multiple of Step counted from zero, not from Minimum; Math.Round's
        /// default midpoint rounding goes to even, so with step 10, 35 becomes 40 but 25 becomes
        /// 20.
        /// </summary>
        private double Snap(double value)
        {
            var step = Math.Max(Step, 0.0001);
            var snapped = Math.Round(value / step) * step;
            return snapped;
        }

        private static double Clamp(double value, double min, double max)
        {
            // An inverted interval resolves to its lower end rather than throwing.
            if (max < min)
            {
                return min;
            }

            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// Converts a horizontal drag in pixels to value units using the Track element's rendered
        /// width, then snaps and clamps before assigning, after which the property's own coercion
        /// still applies. Width 200, range 100 and a 13-pixel drag of a left mark at 30 give delta
        /// 6.5, and 36.5 snaps to 40.
        /// </summary>
        private void UpdateThumbValue(bool isLeft, double pixelDelta)
        {
            var trackWidth = Track.ActualWidth;
            var range = Maximum - Minimum;
            var step = Math.Max(Step, 0.0001);

            // Before layout ActualWidth is 0, so drags are ignored here rather than dividing by
            // zero.
            if (trackWidth <= 0 || range <= 0)
            {
                return;
            }

            var delta = pixelDelta / trackWidth * range;

            if (isLeft)
            {
                var unsnapped = LeftMarkValue + delta;
                var snapped = Snap(unsnapped);
                // Keeps the left mark at least one step below the right mark; the lower limit here
                // is Minimum, though coercion may raise it further.
                var upper = RightMarkValue - step;
                snapped = Clamp(snapped, Minimum, upper);
                LeftMarkValue = snapped;
            }
            else
            {
                var unsnapped = RightMarkValue + delta;
                var snapped = Snap(unsnapped);
                var lower = LeftMarkValue + step;
                snapped = Clamp(snapped, lower, Maximum);
                RightMarkValue = snapped;
            }
        }

        /// <summary>
        /// Boundaries belong to the upper segment: a value equal to the left mark is Middle, and
        /// one equal to the right mark is High.
        /// </summary>
        private Segment DetermineSegment(double value)
        {
            if (value < LeftMarkValue)
            {
                return Segment.Low;
            }

            if (value < RightMarkValue)
            {
                return Segment.Middle;
            }

            return Segment.High;
        }

        private void UpdateSegment(double progress)
        {
            switch (DetermineSegment(progress))
            {
                case Segment.Low:
                    ProgressInLowRange?.Invoke(this, progress);
                    break;
                case Segment.Middle:
                    ProgressInMidRange?.Invoke(this, progress);
                    break;
                case Segment.High:
                    ProgressInHighRange?.Invoke(this, progress);
                    break;
            }
        }

        private enum Segment
        {
            Low,
            Middle,
            High
        }
    }
}
