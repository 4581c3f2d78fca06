/*
 * Multi-value converter that shows an element only when a bound Visibility is Visible and a bound
 * flag is true, and collapses it otherwise.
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
            // Fewer than two values, or an unset binding among the first two, falls back to
            // Visible rather than casting.
            if (values.Length < 2)
            {
                return Visibility.Visible;
            }

            if (values.Take(2).Any(t => t == DependencyProperty.UnsetValue))
            {
                return Visibility.Visible;
            }

            Visibility visibility = (Visibility)values[0];
            bool @checked = (bool)values[1];
            // E.g. Visible with false gives Collapsed, and Hidden with true also gives Collapsed.
            return visibility == Visibility.Visible && @checked ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
