/*
 * Lets a multi-binding ask whether two bound values are equal. It converts one way only, so a
 * binding that writes back through it throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// True when the two bound values are equal.
    /// </summary>
    public class EqualityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Any count other than two gives false, and static Equals compares boxed enums and numbers
        /// by value and treats two nulls as equal.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            => values.Length == 2 && Equals(values[0], values[1]);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
