/*
 * Turns a string path bound in XAML into a BitmapImage, one way only. Paths starting with
 * "isostore:", in any letter case, are opened in the application's isolated storage and decoded
 * from that stream. Any other non-empty string is treated as a URI.
 */
namespace Fensalix.App.Framework.Converters
{
    using System;
    using System.Globalization;
    using System.IO.IsolatedStorage;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    public class FilePathToImageConverter : IValueConverter
    {
        /// <summary>
        /// One store handle is shared by every instance and every call.
        /// </summary>
        private static readonly IsolatedStorageFile IsolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var filename = value as string;

            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            // The length check needs at least one character after the prefix, so "isostore:a.jpg"
            // opens "a.jpg". A bare "isostore:" falls through to the Uri constructor.
            if (filename.Length > 9 && filename.ToLower().Substring(0, 9).Equals("isostore:"))
            {
                using (var stream = IsolatedStorageFile.OpenFile(filename.Substring(9), System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    var image = new BitmapImage();
                    image.SetSource(stream);
                    return image;
                }
            }
            // A string that is not an absolute URI makes the Uri constructor throw here.
            return new BitmapImage(new Uri(filename));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
