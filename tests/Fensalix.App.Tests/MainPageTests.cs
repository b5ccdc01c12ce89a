/*
 * Walks one phone session from sign-in through playback to sign-out and checks which application
 * bar buttons and menu items are enabled at each step. Script returns the lines the session shows,
 * and items marked (off) are disabled.
 */
using System.Linq;
using Xunit;

namespace Fensalix.App.Tests
{
    public class MainPageTests
    {
        [Fact]
        public void AppBarFollowsThePlayerTheSignInAndTheRefresh()
        {
            using (var phone = new PhoneSession())
            {
                // Behind the album art question the sync is still running.
                var shown = phone.Script("type Email user@example.com", "type Password secret", "tap SignInAsync", "ok", "show");
                Assert.Contains("page: ApplicationBar = [play_dark.png (off), next.png (off), refresh.png (off), search.png (off), now playing (off), settings (off), refresh album art (off), about (off), sign out (off)]", shown);

                // Cancelling the question lets the sync finish. Picking a song starts playback, so
                // the first button turns to pause and every item is enabled.
                shown = phone.Script("cancel", "pivot songs", "select Songs 1", "back", "show");
                Assert.Contains("page: ApplicationBar = [pause.png, next.png, refresh.png, search.png, now playing, settings, refresh album art, about, sign out]", shown);
                Assert.Contains("page: /Views/PlaySongPage.xaml", phone.Script("tap NowPlaying", "back"));
                Assert.Contains("page: /Views/SettingsPage.xaml", phone.Script("tap Settings", "back"));
                Assert.Contains("page: /YourLastAboutDialog;component/AboutPage.xaml", phone.Script("tap About", "back"));

                // After signing out, only the play, next and now playing items stay disabled. The
                // last menu item becomes sign in, and the player is stopped.
                shown = phone.Script("tap SignInOut", "ok", "show");
                Assert.Contains("page: ApplicationBar = [play_dark.png (off), next.png (off), refresh.png, search.png, now playing (off), settings, refresh album art, about, sign in]", shown);
                Assert.StartsWith("player: Stopped", phone.Run("player").Single());
            }
        }
    }
}
