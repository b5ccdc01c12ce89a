/*
 * A one-way binding converter that turns an integer artist id into a BitmapImage loaded from the
 * app's isolated storage. It returns null in the designer, when the file is absent, or when any
 * step throws.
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

    /// <summary>
    /// Maps an artist id to its cached picture in isolated storage, or returns null so no image
    /// is shown.
    /// </summary>
    public class ArtistArtImageConverter : IValueConverter
    {
        private const string BasePath = "/ArtistArt/";
        private const string JpgExtension = "jpg";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (Execute.InDesignMode)
                {
                    return null;
                }

                // A null or non-int value makes this unboxing throw, and the catch below turns
                // that into null.
                var artistId = (int)value;
                // An id of 42 becomes "42.jpg", and combining it with BasePath gives
                // "/ArtistArt/42.jpg".
                var fileName = Path.ChangeExtension(artistId.ToString(), JpgExtension);
                var filePath = Path.Combine(BasePath, fileName);

                using (var isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isolatedStorageFile.FileExists(filePath))
                    {
                        using (var stream = isolatedStorageFile.OpenFile(filePath, FileMode.Open, FileAccess.Read))
                        {
                            var bitmap = new BitmapImage();
                            // SetSource is called inside the using block, so the stream is still
                            // open when the bitmap receives it.
                            bitmap.SetSource(stream);
                            return bitmap;
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                // Fail gracefully and just don't show the image if something's wrong.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, because only the id-to-image direction exists.
            throw new NotSupportedException();
        }
    }
}
