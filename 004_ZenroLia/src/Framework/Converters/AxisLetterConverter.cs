/*
 * Returns the last character of a bound string, so "Offset.Y" gives "Y". Null, non-string or empty
 * values give an empty string, and ConvertBack is unsupported.
 */
using System.Globalization;
using System.Windows.Data;

namespace ZenroLia.Framework.Converters
{
    public sealed class AxisLetterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value as string;
            return path is { Length: > 0 } ? path[^1].ToString() : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
