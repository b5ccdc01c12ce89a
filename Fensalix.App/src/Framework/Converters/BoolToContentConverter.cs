/*
 * Turns a boolean binding value into the display text "Yes" or "No" for one-way data binding.
 * Converting back always throws.
 */
namespace Fensalix.App.Framework.Converters
{
    using System;
    using System.Windows.Data;

    public class BoolToContentConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-boolean value throws on this cast.
            return (bool)value ? "Yes" : "No";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
