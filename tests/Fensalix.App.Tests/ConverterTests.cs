/*
 * Calls the app's XAML value converters and the search template selector directly, with null
 * culture and parameter except where a parameter changes the result. The first test runs inside a
 * PhoneSession and writes its files under the session's data directory, so that converters reading
 * the isolated store find them. The second test needs no session, since none of its converters
 * touch the store.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fensalix.App.Framework;
using Fensalix.App.Framework.Converters;
using Fensalix.App.Models;
using Xunit;

namespace Fensalix.App.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void ArtComesFromTheStoreElseTheDefaultAndGroupBrushesFromTheTheme()
        {
            using (var phone = new PhoneSession())
            {
                // The isolated store lives in a folder literally named "isostore:" under the
                // session's data directory, so the path strings below map onto it.
                var store = Path.Combine(phone.DataDir, "isostore:");
                Directory.CreateDirectory(Path.Combine(store, "ArtistArt"));
                // Id 7 gets a file in both art folders, and id 8 gets none, so each converter is
                // shown both with and without stored art.
                File.WriteAllBytes(Path.Combine(store, "Shared", "Media", "7.jpg"), new byte[] { 1 });
                File.WriteAllBytes(Path.Combine(store, "ArtistArt", "7.jpg"), new byte[] { 1 });

                var album = new AlbumArtImageConverter();
                // Stored album art comes back as a BitmapImage with no UriSource, which sets it
                // apart from the default image, returned as a path.
                Assert.Null(((BitmapImage)album.Convert(7, null, null, null)).UriSource);
                Assert.Equal("/Assets/Images/default_album_med.png", album.Convert(8, null, null, null).ToString());
                // A null id falls back to the default album image just as a missing file does.
                Assert.Equal("/Assets/Images/default_album_med.png", album.Convert(null, null, null, null).ToString());
                var artist = new ArtistArtImageConverter();
                Assert.IsType<BitmapImage>(artist.Convert(7, null, null, null));
                // Unlike album art, artist art has no default: a missing file gives null.
                Assert.Null(artist.Convert(8, null, null, null));
                var path = new FilePathToImageConverter();
                Assert.Null(((BitmapImage)path.Convert("isostore:/Shared/Media/7.jpg", null, null, null)).UriSource);
                // A web address passes through as its URI rather than being loaded from the store.
                Assert.Equal("http://127.0.0.1/a.png", path.Convert("http://127.0.0.1/a.png", null, null, null).ToString());
                Assert.Null(path.Convert("", null, null, null));

                var brush = new GroupToForegroundBrushValueConverter();
                // True gives plain white and false gives the theme's PhoneDisabledBrush itself,
                // the same instance rather than a copy.
                Assert.Equal(Colors.White, ((SolidColorBrush)brush.Convert(true, null, null, null)).Color);
                Assert.Same(Application.Current.Resources["PhoneDisabledBrush"], brush.Convert(false, null, null, null));
            }
        }

        [Fact]
        public void FlagsAndSearchResultsPickWhatTheyShow()
        {
            Assert.Equal(new object[] { "Yes", "No" }, new[] { true, false }.Select(b => new BoolToContentConverter().Convert(b, null, null, null)));
            var visibility = new BoolToVisibilityConverter();
            Assert.Equal(new object[] { Visibility.Visible, Visibility.Collapsed }, new[] { true, false }.Select(b => visibility.Convert(b, null, null, null)));
            // The "Inverse" parameter swaps the result, so false shows and true hides.
            Assert.Equal(new object[] { Visibility.Collapsed, Visibility.Visible }, new[] { true, false }.Select(b => visibility.Convert(b, null, "Inverse", null)));
            Assert.Equal("/Assets/Images/play.png", new ImageConverter().Convert(new Uri("/Assets/Images/play.png", UriKind.Relative), null, null, null).ToString());
            // A bare file name, not a Uri, yields a BitmapImage without a UriSource.
            Assert.Null(((BitmapImage)new ImageConverter().Convert("play.png", null, null, null)).UriSource);

            var selector = new SearchItemTemplateSelector
            {
                ArtistsItemTemplate = new DataTemplate(), AlbumsItemTemplate = new DataTemplate(), SongsItemTemplate = new DataTemplate(),
                PlaylistsItemTemplate = new DataTemplate(), GenresItemTemplate = new DataTemplate()
            };
            // GenresItemTemplate appears twice because the unknown descriptor "other" gets the
            // genres template as well.
            var templates = new[] { selector.ArtistsItemTemplate, selector.AlbumsItemTemplate, selector.SongsItemTemplate, selector.PlaylistsItemTemplate, selector.GenresItemTemplate, selector.GenresItemTemplate };
            var descriptors = new[] { "artists", "albums", "songs", "playlists", "genres", "other" };
            Assert.Equal(templates, descriptors.Select(d => selector.SelectTemplate(new SearchDisplay { Descriptor = d }, null)));
        }
    }
}
