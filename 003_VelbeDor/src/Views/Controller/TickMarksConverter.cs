/*
 * Turns a minimum, maximum and step into an array of consecutive tick indices, one per whole step
 * across the range plus one; conversion back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VelbeDor.Views.Controller
{
    internal sealed class TickMarksConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 3 || values[0] is not double minimum || values[1] is not double maximum ||
                values[2] is not double step || step <= 0 || maximum <= minimum)
            {
                return Array.Empty<int>();
            }

            // Range 0–100 with step 30 gives floor(3.33) + 1 = 4 ticks, indexed 0 to 3; a step
            // larger than the range still gives 2.
            var count = (int)Math.Floor((maximum - minimum) / step) + 1;
            if (count < 2)
            {
                count = 2;
            }

            var tickCount = count;
            var ticks = new int[tickCount];
            for (var index = 0; index < tickCount; index++)
            {
                ticks[index] = index;
            }

            return ticks;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
