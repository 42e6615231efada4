/*
 * Converts a value in a minimum–maximum range to the pixel width of the filled part of a track;
 * conversion back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VelbeDor.Views.Controller
{
    internal sealed class ProgressWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 4 || values[0] is not double trackWidth || values[1] is not double value ||
                values[2] is not double minimum || values[3] is not double maximum || trackWidth <= 0 || maximum <= minimum)
            {
                return 0d;
            }

            var ratio = (value - minimum) / (maximum - minimum);
            // Out-of-range values are clamped: width 300, range 100–200 and value 250 give ratio
            // 1.5, clamped to 1, so 300.
            ratio = Math.Max(0d, Math.Min(1d, ratio));
            return trackWidth * ratio;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
