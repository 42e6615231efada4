/*
 * Turns a bound axis path such as "Offset.X" into a brush in that axis's color, choosing a variant
 * by the ConverterParameter role, for one-way XAML bindings. The three base colors are fixed.
 * Highlight variants are derived once, at type initialization, by raising each color's saturation
 * and value in HSV space. All nine brushes are frozen and shared by every converter instance.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ZenroLia.Framework.Converters
{
    public sealed class AxisBrushConverter : IValueConverter
    {
        /// <summary>
        /// These color fields must stay above the brush fields. Static initializers run in textual
        /// order, and a brush built before its color is set would get the all-zero, fully
        /// transparent default color.
        /// </summary>
        private static readonly Color XAccentColor = Color.FromRgb(55, 36, 37);
        private static readonly Color YAccentColor = Color.FromRgb(19, 46, 24);
        private static readonly Color ZAccentColor = Color.FromRgb(42, 37, 68);

        // 选中行额外提升饱和度与亮度的比例。
        private const double SelectedSaturationBoost = 0.35;
        private const double SelectedValueBoost = 0.35;

        private static readonly SolidColorBrush XAccent = CreateFrozen(XAccentColor);
        private static readonly SolidColorBrush YAccent = CreateFrozen(YAccentColor);
        private static readonly SolidColorBrush ZAccent = CreateFrozen(ZAccentColor);

        /// <summary>
        /// The background brushes use the same colors as the accent brushes, so the "Background"
        /// role looks the same as the default role.
        /// </summary>
        private static readonly SolidColorBrush XBackground = CreateFrozen(XAccentColor);
        private static readonly SolidColorBrush YBackground = CreateFrozen(YAccentColor);
        private static readonly SolidColorBrush ZBackground = CreateFrozen(ZAccentColor);

        private static readonly SolidColorBrush XHighlight = CreateFrozen(Highlight(XAccentColor));
        private static readonly SolidColorBrush YHighlight = CreateFrozen(Highlight(YAccentColor));
        private static readonly SolidColorBrush ZHighlight = CreateFrozen(Highlight(ZAccentColor));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value as string ?? string.Empty;
            // Only the last character counts, and the match is case-sensitive: "Pos.x" or a null
            // or empty value yields Brushes.Transparent.
            var axisLetter = path.Length > 0 ? path[^1].ToString() : string.Empty;
            var role = parameter as string ?? string.Empty;
            // Roles "Highlight" and "SelectedBackground" both give the highlight brush and
            // "Background" gives the background brush. Any other parameter, including none, gives
            // the accent brush.
            var isHighlight = role == "Highlight" || role == "SelectedBackground";
            var isBackground = role == "Background";

            return axisLetter switch
            {
                "X" => isHighlight ? XHighlight : isBackground ? XBackground : XAccent,
                "Y" => isHighlight ? YHighlight : isBackground ? YBackground : YAccent,
                "Z" => isHighlight ? ZHighlight : isBackground ? ZBackground : ZAccent,
                _ => Brushes.Transparent
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Example for the X color (55,36,37): its HSV is about (356.8°, 0.345, 0.216). Adding 0.35
        /// to saturation and value gives (356.8°, 0.695, 0.566), which converts back to
        /// (144,44,49).
        /// </summary>
        private static Color Highlight(Color color)
        {
            var (hue, saturation, value) = ToHsv(color);

            // 保持色相，仅提升饱和度与亮度。
            return FromHsv(
                hue,
                Math.Min(1, saturation + SelectedSaturationBoost),
                Math.Min(1, value + SelectedValueBoost));
        }

        private static (double Hue, double Saturation, double Value) ToHsv(Color color)
        {
            var red = color.R / 255.0;
            var green = color.G / 255.0;
            var blue = color.B / 255.0;
            var maxValue = Math.Max(red, Math.Max(green, blue));
            var minValue = Math.Min(red, Math.Min(green, blue));
            var delta = maxValue - minValue;
            double hue = 0;

            if (delta > 0)
            {
                if (maxValue == red)
                {
                    // C#'s % keeps the sign of the dividend, so when blue exceeds green the hue
                    // comes out negative and is shifted into 0–360 below. With delta 0, a grey,
                    // hue stays 0.
                    hue = 60 * (((green - blue) / delta) % 6);
                }
                else if (maxValue == green)
                {
                    hue = 60 * (((blue - red) / delta) + 2);
                }
                else
                {
                    hue = 60 * (((red - green) / delta) + 4);
                }
            }

            if (hue < 0)
            {
                hue += 360;
            }

            // Black gets saturation 0, avoiding a division by zero.
            var saturation = maxValue <= 0 ? 0 : delta / maxValue;
            return (hue, saturation, maxValue);
        }

        private static Color FromHsv(double h, double s, double v)
        {
            var chroma = v * s;
            var huePrime = h / 60.0;
            var x = chroma * (1 - Math.Abs((huePrime % 2) - 1));
            var m = v - chroma;

            // Hue from ToHsv is below 360, so huePrime is below 6 and the last arm covers the
            // 300–360° sector.
            var (red, green, blue) = huePrime switch
            {
                < 1 => (chroma, x, 0d),
                < 2 => (x, chroma, 0d),
                < 3 => (0d, chroma, x),
                < 4 => (0d, x, chroma),
                < 5 => (x, 0d, chroma),
                _ => (chroma, 0d, x)
            };

            return Color.FromRgb(
                ToByte(red + m),
                ToByte(green + m),
                ToByte(blue + m));
        }

        private static byte ToByte(double value)
        {
            // Clamping before scaling keeps rounding drift outside 0–1 from producing an
            // out-of-range byte.
            return (byte)Math.Round(Math.Clamp(value, 0, 1) * 255);
        }

        private static SolidColorBrush CreateFrozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
