/*
 * Signs in, answering ok and then cancel to the prompts that follow, then pins an artist, a
 * playlist and a searched album to Start. It checks each tile's link and text fields and that the
 * art files land under the session's data folder.
 */
using System.IO;
using Xunit;

namespace Fensalix.App.Tests
{
    public class PinTests
    {
        [Fact]
        public void PinnedItemsBecomeTilesWithArtAndLinks()
        {
            using (var phone = new PhoneSession())
            {
                phone.Script("type Email user@example.com", "type Password secret", "tap SignInAsync", "ok", "cancel");
                phone.Script("tap PinToStart Artists 1", "pivot playlists", "tap PinToStart Playlists 1",
                    "pivot search", "type SearchCriteria Data", "tap Search", "tap PinToStart SearchDisplays 1");

                var tiles = phone.Run("tiles");
                // The artist and album tiles point at art saved as Shared/ShellContent/<id>.jpg.
                // The playlist tile's last field is empty, and its fourth field reads Playlist.
                Assert.Contains("tile: /MainPage.xaml?Location=PinToStart&PlaylistType=Artist&Id=2&CurrentTrackNumber=0 | Anna Lyst |  |  | isostore:/Shared/ShellContent/2.jpg", tiles);
                Assert.Contains("tile: /MainPage.xaml?Location=PinToStart&PlaylistType=Playlist&Id=00000000-0000-0000-0002-000000000002&CurrentTrackNumber=0 | Quiet |  | Playlist | ", tiles);
                Assert.Contains("tile: /MainPage.xaml?Location=PinToStart&PlaylistType=Album&Id=3&CurrentTrackNumber=0 | Data |  | Anna Lyst | isostore:/Shared/ShellContent/3.jpg", tiles);
                // isostore: is an ordinary folder inside DataDir, so the saved art can be checked
                // with File.Exists.
                Assert.True(File.Exists(Path.Combine(phone.DataDir, "isostore:", "Shared", "ShellContent", "2.jpg")));
                Assert.True(File.Exists(Path.Combine(phone.DataDir, "isostore:", "Shared", "ShellContent", "3.jpg")));
            }
        }
    }
}
