/*
 * Runs playback, stream-error, repeat, fast-forward, version-change, resume and hub-link
 * scenarios. Each runs on its own copy of one data folder that is signed in and synced only once.
 * The first test to read Synced builds that folder, and Copy gives every test a private copy, so
 * changes to settings or the database never reach another test. Seek moves the shared
 * BackgroundAudioPlayer instance directly, outside the page commands.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Fensalix.Core;
using Fensalix.Core.Model;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Shell;
using Xunit;

namespace Fensalix.App.Tests
{
    /// <summary>Jobs 12 and 16, and the rest of jobs 1 and 2, on copies of a phone synced with album art.</summary>
    public class PlaybackTests
    {
        /// <summary>
        /// Lazy runs the sign-in and sync once per test run. The session is disposed before the
        /// path is returned, and the folder is afterwards only read, through CopyOf.
        /// </summary>
        static readonly Lazy<string> Synced = new Lazy<string>(() =>
        {
            using (var phone = new PhoneSession())
            {
                phone.Script(SyncTests.SignInAndSync);
                phone.Run("ok");
                return phone.DataDir;
            }
        });

        static string Copy()
        {
            return PhoneSession.CopyOf(Synced.Value);
        }

        static void Seek(double seconds)
        {
            BackgroundAudioPlayer.Instance.Position = TimeSpan.FromSeconds(seconds);
        }

        [Fact]
        public void TheAgentPlaysTheQueueAndTellsTheHubAndTile()
        {
            // A null first argument starts the app without a link; elsewhere in this class, a hub
            // link goes in that place.
            using (var phone = new PhoneSession(null, Copy()))
            {
                phone.Script("pivot songs", "select Songs 2");
                Assert.StartsWith("player: Playing | Core Dump |", phone.Run("player").Single());
                // Seeks to 2 seconds, pauses for 1.2 seconds and resumes. The position still reads
                // 0:02 of 0:04, so the pause held the position.
                Seek(2);
                phone.Script("tap PlayPause", "wait 1.2", "tap PlayPause");
                Assert.StartsWith("player: Playing | Core Dump | Null Pointers | Segfault | 0:02 / 0:04 | ", phone.Run("player").Single());

                phone.Run("tap SkipNext");
                // The player line ends with the current track's id and its state. After one skip,
                // the hub's now-playing link names Dusk with CurrentTrackNumber=2, and the first
                // live tile's back image is 1.jpg.
                Assert.EndsWith("| 00000000-0000-0000-0001-000000000003~Playing", phone.Run("player").Single());
                Assert.Contains("hub: now playing: Dusk | /MainPage.xaml?Location=NowPlaying&PlaylistType=Songs&Id=&CurrentTrackNumber=2", phone.Run("hub"));
                Assert.Equal("isostore:/Shared/ShellContent/1.jpg", ShellTile.ActiveTiles.First().TileData.BackBackgroundImage.OriginalString);

                // At the track's end the next song plays.
                Seek(2.9);
                Assert.StartsWith("player: Playing | Gale |", phone.Script("wait 0.5", "player").Last());

                // Stopped, play starts the current song again.
                BackgroundAudioPlayer.Instance.Stop();
                // WaitIdle blocks for up to five seconds until the player has settled, so the tap
                // that follows sees the stopped state.
                BackgroundAudioPlayer.WaitIdle(TimeSpan.FromSeconds(5));
                Assert.StartsWith("player: Playing | Gale |", phone.Script("tap PlayPause", "player").Last());
            }
        }

        [Fact]
        public void AStreamAddressThatFailsShowsAsAnAudioError()
        {
            using (var phone = new PhoneSession(null, Copy()))
            {
                // Marks Core Dump as deleted in the services' library file, so asking for its
                // stream fails while the synced database still lists it.
                var file = Path.Combine(PhoneSession.ServicesData, "library.json");
                File.WriteAllText(file, File.ReadAllText(file).Replace("\"Core Dump\",", "\"Core Dump\", \"deleted\": true,"));
                var shown = phone.Script("pivot songs", "select Songs 2", "wait 0.5");
                // The failure must reach the user as an Audio error message, not as an error line.
                Assert.Contains(shown, l => l.StartsWith("message: Audio error: "));
                Assert.DoesNotContain(shown, l => l.StartsWith("error: "));
            }
        }

        [Fact]
        public void NowPlayingShowsTheTrackHoldsFastForwardAndKeepsRepeat()
        {
            using (var phone = new PhoneSession(null, Copy()))
            {
                // SkipNextHold starts fast-forward, and 0.55 seconds later the page shows Fast
                // Forwarding while the repeat button shows its dark image.
                phone.Script("pivot albums", "select Albums 3", "select Songs 1", "tap Repeat", "tap SkipNextHold", "wait 0.55");
                var shown = phone.Run("show");
                Assert.Contains(shown, l => l.StartsWith("page: NowPlaying = ") && l.Contains("TrackName=Gale"));
                Assert.Contains("page: Duration = 00:05", shown);
                Assert.Contains("page: State = Fast Forwarding", shown);
                Assert.Contains("page: RepeatButton = /Assets/Images/repeat_dark.png", shown);
                // The artist's art was fetched.
                Assert.Contains("page: ArtistId = 1", shown);

                // Releasing the button returns to normal play on the same track, and the repeat
                // setting is saved as 1.
                phone.Run("tap SkipNextMouseLeftButtonUp");
                Assert.StartsWith("player: Playing | Gale |", phone.Run("player").Single());
                Assert.Equal(1, Helper.GetAppSettings().RepeatFlag);
            }
        }

        [Fact]
        public void AVersionChangeRebuildsTheDatabase()
        {
            var data = Copy();
            var file = Path.Combine(data, "isostore:", "AppSettings.xml");
            // Writing an older version number into the saved settings makes the next start act on
            // a version change. The token is dropped, the tracks table is empty, and the sign-in
            // dialog opens.
            File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "<VersionNumber>.*</VersionNumber>", "<VersionNumber>0.9</VersionNumber>"));
            using (var phone = new PhoneSession(null, data))
            {
                Assert.Contains("dialog: LoginViewModel", phone.Started);
                Assert.Null(Helper.GetAppSettings().AuthToken);
                using (var db = DbFactory.Get(false))
                    Assert.Equal(0, db.Tracks.Count());
            }
        }

        [Fact]
        public void ResumingKeepsTheDetailPage()
        {
            using (var phone = new PhoneSession(null, Copy()))
            {
                // Suspending and resuming on an album's page keeps SelectedAlbumId and leaves the
                // shared IsResuming flag set.
                phone.Script("pivot albums", "select Albums 3", "suspend", "resume");
                Assert.Contains("page: SelectedAlbumId = 2", phone.Run("show"));
                Assert.True(Caliburn.Micro.IoC.Get<Models.ISharedData>().IsResuming);
            }
        }

        [Fact]
        public void ASongPlayedFromSearchGetsAHubLinkThatPlaysIt()
        {
            var data = Copy();
            string link;
            // Both sessions use the same data folder, so the song named by the hub link is found
            // in the database the first session saved.
            using (var phone = new PhoneSession(null, data))
            {
                phone.Script("pivot search", "type SearchCriteria Sample", "tap Search", "select radJumpList 1");
                link = phone.Run("hub").Single(l => l.StartsWith("hub: Sample | ")).Substring("hub: Sample | ".Length);
            }
            Assert.Equal("/MainPage.xaml?Location=History&PlaylistType=Song&Id=00000000-0000-0000-0001-000000000008&CurrentTrackNumber=0", link);
            using (var phone = new PhoneSession(link, data))
                Assert.StartsWith("player: Playing | Sample |", phone.Run("player").Single());
        }

        [Fact]
        public void AHubLinkWithoutItsIdOpensTheMainPage()
        {
            // A History link with an empty Id falls back to the main page with PromptForRefresh
            // and starts no playback.
            using (var phone = new PhoneSession("/MainPage.xaml?Location=History&PlaylistType=Song&Id=&CurrentTrackNumber=0"))
            {
                Assert.Contains("page: /Views/MainPage.xaml?PromptForRefresh=True", phone.Started);
                Assert.StartsWith("player: Stopped", phone.Run("player").Single());
            }
        }
    }
}
