/*
 * Checks the first start and a later start from a pinned-tile link. The first start creates the
 * database file, sets HasRunBefore and opens the sign-in dialog over the main page. The tile link
 * goes straight to the now-playing page and plays.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Fensalix.App.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartCreatesTheDatabaseAndAsksToSignIn()
        {
            using (var phone = new PhoneSession())
            {
                Assert.Contains("page: /Views/MainPage.xaml?PromptForRefresh=True", phone.Started);
                Assert.Contains("dialog: LoginViewModel", phone.Started);
                Assert.True(File.Exists(Path.Combine(phone.DataDir, "isostore:", "FensalixDatabase.sdf")));
                Assert.True(Core.Helper.GetAppSettings().HasRunBefore);

                // Going back closes the dialog. The pivot line lists its sections with the
                // selected one in brackets.
                var shown = phone.Script("back", "show");
                Assert.Contains("page: /Views/MainPage.xaml?PromptForRefresh=True [artists] albums songs playlists genres search", shown);
            }
        }

        [Fact]
        public void TileLinkPlaysItsPlaylistOnTheNowPlayingPage()
        {
            string data;
            using (var phone = new PhoneSession())
            {
                data = phone.DataDir;
                phone.Script("type Email user@example.com", "type Password secret", "tap SignInAsync", "ok", "cancel");
            }
            // The second session reuses the first one's data folder, so the synced songs are there
            // to play.
            using (var phone = new PhoneSession("/MainPage.xaml?Location=PinToStart&PlaylistType=Songs&CurrentTrackNumber=0", data))
            {
                Assert.Contains("page: /Views/PlaySongPage.xaml?Location=PinToStart", phone.Started);
                Assert.StartsWith("player: Playing", phone.Run("player").Single());
            }
        }
    }
}
