/*
 * Converts a bound Uri into a BitmapImage, one way only. Any failure, such as a value that is not
 * a Uri, gives an empty BitmapImage instead of an exception.
 */
namespace Fensalix.App.Framework.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    public sealed class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The cast throws for a value that is not a Uri, and the catch below absorbs that.
                return new BitmapImage((Uri)value);
            }
            catch
            {
                return new BitmapImage();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
