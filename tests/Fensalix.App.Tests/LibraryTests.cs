/*
 * Drives the app through scripted phone sessions to check library browsing, playback and search
 * against one signed-in, synced library. That library is built once by the SyncTests script, and
 * every test then starts from its own copy of it, so a test's taps and plays cannot leak into
 * another. Playing reads the player's single status line to tell which song is current. Items,
 * also imported from SyncTests, pulls one field per list entry from the output of "show".
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Fensalix.App.Tests.SyncTests;

namespace Fensalix.App.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Lazy defaults to thread-safe, run-once creation, so the sign-in and sync happen a single
        /// time even when tests run in parallel. After that, every test reuses the returned data
        /// directory.
        /// </summary>
        static readonly Lazy<string> Synced = new Lazy<string>(() =>
        {
            using (var phone = new PhoneSession())
            {
                phone.Script(SignInAndSync);
                phone.Run("cancel");
                return phone.DataDir;
            }
        });

        /// <summary>The app on a copy of a signed-in, synced phone.</summary>
        static PhoneSession Phone()
        {
            return new PhoneSession(null, PhoneSession.CopyOf(Synced.Value));
        }

        static string Playing(PhoneSession phone)
        {
            // Run("player") must give exactly one line, or Single throws; the song is its second
            // '|'-separated field, trimmed, so a line "player: Playing | Gale" gives "Gale".
            return phone.Run("player").Single().Split('|')[1].Trim();
        }

        [Fact]
        public void RefreshArtStoresEachAlbumsArt()
        {
            using (var phone = Phone())
            {
                phone.Script("tap RefreshArt", "ok");
                var media = Path.Combine(phone.DataDir, "isostore:", "Shared", "Media");
                // The synced library holds three albums, so refreshing writes one file per album
                // id, 1.jpg to 3.jpg.
                Assert.Equal(new[] { "1.jpg", "2.jpg", "3.jpg" }, Directory.GetFiles(media).Select(Path.GetFileName).OrderBy(f => f));
            }
        }

        [Fact]
        public void ArtistsJumpOpenArtistPagesAndPlay()
        {
            using (var phone = Phone())
            {
                // The letter q, which has no artists, lands on the n group just as n itself does.
                Assert.Equal(new[] { "page: top: n", "page: top: n" }, phone.Script("jump Artists n", "jump Artists q"));
                phone.Run("select Artists 3");
                // Albums newest first.
                Assert.Contains("page: /Views/AlbumDetailPage.xaml?SelectedAlbumId=2", phone.Run("select SharedData_ArtistAlbums 1"));
                phone.Script("back", "pivot songs", "select SharedData_ArtistSongs 2");
                Assert.Equal("Dusk", Playing(phone));
                // Back on the page, a tapped song plays from the list that is shown.
                phone.Script("back", "select SharedData_ArtistSongs 3");
                // The third song in the list is Gale, and SkipNext then moves to Morning, so the
                // queue is the artist's list as shown on the page.
                Assert.Equal("Gale", Playing(phone));
                phone.Run("tap SkipNext");
                Assert.Equal("Morning", Playing(phone));
                phone.Script("back", "back", "tap Play Artists 1");
                // The Play button on an artist in the list starts playback without opening the
                // artist's page.
                Assert.Equal("Sample", Playing(phone));
            }
        }

        [Fact]
        public void AlbumShowsSongsInTrackOrderAndPlays()
        {
            using (var phone = Phone())
            {
                var shown = phone.Script("pivot albums", "select Albums 2", "show");
                // Track order here is Morning, Noon, Dusk, which differs from the alphabetical
                // order the genre test shows for the same three songs.
                Assert.Equal(new[] { "Morning", "Noon", "Dusk" }, Items(shown, "Songs", "TrackName"));
                phone.Run("select Songs 3");
                Assert.Equal("Dusk", Playing(phone));
                phone.Script("back", "tap PlayAll");
                // PlayAll starts at the first track, not at the song tapped earlier.
                Assert.Equal("Morning", Playing(phone));
                phone.Script("back", "back", "tap Play Albums 3");
                Assert.Equal("Gale", Playing(phone));
            }
        }

        [Fact]
        public void TappedSongPlaysAndShuffleAllShuffles()
        {
            using (var phone = Phone())
            {
                phone.Script("pivot songs", "select Songs 2");
                Assert.Equal("Core Dump", Playing(phone));
                // Tapping a single song leaves shuffle off; only ShuffleAll turns it on.
                Assert.False(Core.Helper.GetAppSettings().IsShuffling);
                phone.Script("back", "tap ShuffleAll");
                Assert.True(Core.Helper.GetAppSettings().IsShuffling);
                Assert.StartsWith("player: Playing", phone.Run("player").Single());
            }
        }

        [Fact]
        public void PlaylistShowsItsSongsInOrderAndPlaysFromTheTappedOne()
        {
            using (var phone = Phone())
            {
                var shown = phone.Script("pivot playlists", "select Playlists 3", "show");
                // The playlist keeps its own order, not the alphabetical one: Gale comes before
                // Core Dump.
                Assert.Equal(new[] { "Morning", "Gale", "Core Dump", "Sample" }, Items(shown, "Songs", "TrackName"));
                phone.Run("select Songs 2");
                Assert.Equal("Gale", Playing(phone));
            }
        }

        [Fact]
        public void GenreShowsItsSongsAndPlaysFromTheTappedOne()
        {
            using (var phone = Phone())
            {
                var shown = phone.Script("pivot genres", "select Genres 5", "show");
                // Genre songs come back sorted by name: Dusk, Morning, Noon.
                Assert.Equal(new[] { "Dusk", "Morning", "Noon" }, Items(shown, "Songs", "TrackName"));
                phone.Run("select Songs 2");
                Assert.Equal("Morning", Playing(phone));
            }
        }

        [Fact]
        public void SearchGroupsResultsDisablesEmptyGroupsAndOpensOrPlays()
        {
            using (var phone = Phone())
            {
                var shown = phone.Script("tap Search", "type SearchCriteria o", "tap Search", "show");
                // Each result is one row tagged with its group, so "o" matches one artist, one
                // album, three songs, one playlist and four genres.
                Assert.Equal(new[] { "artists", "albums", "songs", "songs", "songs", "playlists", "genres", "genres", "genres", "genres" }, Items(shown, "SearchDisplays", "Descriptor"));
                Assert.Equal(new[] { "page: top: playlists" }, phone.Run("jump radJumpList playlists"));
                Assert.Contains("page: /Views/ArtistDetailPage.xaml?SelectedArtistId=3", phone.Run("select radJumpList 1"));

                shown = phone.Script("back", "type SearchCriteria Gale", "tap Search", "show");
                // The group picker always lists all five groups; for "Gale" only songs has
                // results, so only that group is enabled.
                Assert.Equal(new[] { "artists", "albums", "songs", "playlists", "genres" }, Items(shown, "GroupPickerItems", "Name"));
                Assert.Equal(new[] { "songs" }, Items(shown.Where(l => l.Contains("IsEnabled=True")), "GroupPickerItems", "Name"));
                phone.Run("select radJumpList 1");
                // A song result plays when tapped, whereas an artist result opens the artist's
                // page.
                Assert.Equal("Gale", Playing(phone));
            }
        }
    }
}
