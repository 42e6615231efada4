/*
 * Multi-binding converter that returns true only when exactly two values are bound and
 * object.Equals finds them equal, so boxed values of different types, such as 1 and 1L, compare
 * false.
 */
using System.Globalization;
using System.Windows.Data;

namespace ZenroLia.Framework.Converters
{
    public sealed class ValueEqualsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Length == 2 && Equals(values[0], values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
