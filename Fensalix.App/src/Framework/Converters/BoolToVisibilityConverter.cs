/*
 * Turns a bool into Visibility for XAML bindings: true shows and false collapses, the parameter
 * Inverse swaps the two, and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Fensalix.App.Framework.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// value is unboxed directly as bool; only a null parameter or exactly Inverse yields a
        /// Visibility.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter == null)
                return ((bool)value == true) ? Visibility.Visible : Visibility.Collapsed;
            else if (parameter.ToString() == "Inverse")
                return ((bool)value == true) ? Visibility.Collapsed : Visibility.Visible;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
