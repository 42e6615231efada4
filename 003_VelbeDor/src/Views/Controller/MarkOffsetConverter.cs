/*
 * Converts a value in a minimum–maximum range to a pixel offset along a track, subtracting a thumb
 * offset given by the converter parameter; conversion back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VelbeDor.Views.Controller
{
    internal sealed class MarkOffsetConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Inputs are track width, value, minimum and maximum; missing or non-double ones, zero
            // width or an empty range yield 0.
            if (values.Length < 4 || values[0] is not double trackWidth || values[1] is not double value ||
                values[2] is not double minimum || values[3] is not double maximum || trackWidth <= 0 || maximum <= minimum)
            {
                return 0d;
            }

            var ratio = (value - minimum) / (maximum - minimum);
            ratio = Math.Max(0d, Math.Min(1d, ratio));

            var thumbOffset = 0d;
            if (parameter is double directOffset)
            {
                thumbOffset = directOffset;
            }
            else if (parameter is string parameterText && double.TryParse(parameterText, out var parsed))
            {
                thumbOffset = parsed;
            }

            // Width 200, value 30, range 0–100 and parameter "8" give 200 × 0.3 − 8 = 52.
            return trackWidth * ratio - thumbOffset;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
