/*
 * Turns an integer album id into a bitmap for data binding. The id names a JPEG under Shared/Media
 * in the application's isolated storage, which is loaded when it exists. Otherwise the bundled
 * default album image is returned. That default is also used in the designer and whenever any
 * exception occurs.
 */
namespace Fensalix.App.Framework.Converters
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using Caliburn.Micro;

    public class AlbumArtImageConverter : IValueConverter
    {
        private const string NoImage = "/Assets/Images/default_album_med.png";
        private const string BasePath = "Shared/Media/";
        private const string JpgExtension = "jpg";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The designer gets the default image without touching isolated storage.
                if (Execute.InDesignMode)
                {
                    return new BitmapImage(new Uri(NoImage, UriKind.Relative));
                }

                // A value that is not a boxed int throws here, and the catch below turns that into
                // the default image.
                var id = (int)value;
                // For example, id 42 becomes "42.jpg", and Combine then gives
                // "Shared/Media/42.jpg".
                var filename = Path.ChangeExtension(id.ToString(), JpgExtension);
                var path = Path.Combine(BasePath, filename);

                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(path))
                    {
                        using (IsolatedStorageFileStream fileStream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                        {
                            var image = new BitmapImage();
                            image.SetSource(fileStream);
                            return image;
                        }
                    }
                }

                return new BitmapImage(new Uri(NoImage, UriKind.Relative));
            }
            catch (Exception)
            {
                // Any failure, including a file that opens but does not decode, falls back to the
                // default image instead of breaking the binding.
                return new BitmapImage(new Uri(NoImage, UriKind.Relative));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back from an image to an id is not supported.
            throw new NotSupportedException();
        }
    }
}
