/*
 * Combines a visibility and a check state into one visibility for a multi-binding: visible only
 * when the first value is Visible and the second is true.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace XwaInstallerLibCore
{
    class CheckedVisibilityConverter : IMultiValueConverter
    {
        public static CheckedVisibilityConverter Default = new CheckedVisibilityConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                return Visibility.Visible;
            }

            // Too few values, or an unset one such as before the bindings resolve, yield Visible
            // instead of failing the casts below.
            if (values.Take(2).Any(t => t == DependencyProperty.UnsetValue))
            {
                return Visibility.Visible;
            }

            var visibility = (Visibility)values[0];
            var isChecked = (bool)values[1];
            // For Hidden and true, or for Visible and false, the result is Collapsed.
            if (visibility != Visibility.Visible || !isChecked)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
