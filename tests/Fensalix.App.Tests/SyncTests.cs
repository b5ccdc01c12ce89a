using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Fensalix.App.Tests
{
    public class SyncTests
    {
        /// <summary>Signs in on the first start and syncs; the art question stays open.</summary>
        internal static readonly string[] SignInAndSync = { "type Email user@example.com", "type Password secret", "tap SignInAsync", "ok" };

        /// <summary>The field's values in the items of the list that show printed.</summary>
        internal static string[] Items(IEnumerable<string> shown, string list, string field)
        {
            return shown.Where(l => l.StartsWith("page: " + list + "[")).Select(l => Regex.Match(l, field + "=([^;]*)").Groups[1].Value).ToArray();
        }

        [Fact]
        public void FirstSyncPagesThroughTheFeedAndKeepsRequestTimeAndNewToken()
        {
            using (var phone = new PhoneSession())
            {
                phone.Script(SignInAndSync);
                var shown = phone.Script("cancel", "show", "pivot songs", "show", "pivot playlists", "show", "pivot genres", "show");

                Assert.Equal(new[] { "Anna Lyst", "Null Pointers", "The Examples" }, Items(shown, "Artists", "ArtistName"));
                // Two pages of four live tracks; the deleted one never arrives.
                Assert.Equal(8, Items(shown, "Songs", "TrackName").Length);
                // A track with an empty genre goes to Other.
                Assert.Equal(new[] { "Electronic", "Jazz", "Other", "Pop", "Rock" }, Items(shown, "Genres", "GenreName"));
                // Regular and magic playlists; Quiet's deleted track is not among its entries.
                Assert.Equal(new[] { "2", "2", "4", "2" }, Items(shown, "Playlists", "TrackCount"));
                var settings = Core.Helper.GetAppSettings();
                Assert.Equal(2, settings.RequestTime);
                Assert.Equal("sid1-auth2", settings.AuthToken);
                // Art declined.
                Assert.Empty(Directory.GetFiles(Path.Combine(phone.DataDir, "isostore:", "Shared", "Media")));
            }
        }

        [Fact]
        public void LaterSyncAppliesChangesAndDeletionsAndSweepsPlaylists()
        {
            using (var phone = new PhoneSession())
            {
                phone.Script(SignInAndSync);
                phone.Run("cancel");
                var file = Path.Combine(PhoneSession.ServicesData, "library.json");
                // Every track changed, Morning renamed, Null Pointers deleted, a track in a new
                // genre added, Quiet gone and Road Trip down to two entries.
                File.WriteAllText(file, File.ReadAllText(file).Replace("\"modified\": 1", "\"modified\": 3").Replace("Morning", "Sunrise")
                    .Replace("\"Null Pointers\",", "\"Null Pointers\", \"deleted\": true,")
                    .Replace("{ \"n\": 9,", "{ \"n\": 10, \"title\": \"Echo\", \"artist\": \"Anna Lyst\", \"album\": \"Data\", \"genre\": \"Blues\", \"track\": 3, \"year\": 2012, \"ms\": 3000, \"modified\": 3 }, { \"n\": 9,")
                    .Replace("{ \"n\": 2, \"title\": \"Quiet\", \"tracks\": [2, 5, 9] },", "").Replace("[1, 4, 6, 8]", "[8, 1]"));

                // The open tab reloads.
                var artists = phone.Script("tap RefreshAll", "ok", "cancel", "show");
                Assert.Equal(new[] { "Anna Lyst", "The Examples" }, Items(artists, "Artists", "ArtistName"));
                Assert.Equal(new[] { "Breeze", "Dusk", "Echo", "Gale", "Noon", "Sample", "Sunrise" }, Items(phone.Script("pivot songs", "show"), "Songs", "TrackName"));
                var playlists = phone.Script("pivot playlists", "show");
                Assert.Equal(new[] { "Recently Added", "Road Trip", "Thumbs Up" }, Items(playlists, "Playlists", "PlaylistName"));
                // Swept entries are not counted.
                Assert.Equal(new[] { "1", "2", "2" }, Items(playlists, "Playlists", "TrackCount"));
                Assert.Equal(new[] { "Sample", "Sunrise" }, Items(phone.Script("select Playlists 2", "show"), "Songs", "TrackName"));
                Assert.Contains("Blues", Items(phone.Script("back", "pivot genres", "show"), "Genres", "GenreName"));
                Assert.Equal(3, Core.Helper.GetAppSettings().RequestTime);
            }
        }

        [Fact]
        public void FailedSyncShowsItsMessage()
        {
            using (var phone = new PhoneSession())
            {
                phone.Script(SignInAndSync);
                phone.Run("cancel");
                File.WriteAllText(Path.Combine(PhoneSession.ServicesData, "library.json"), "{");

                Assert.Contains("message: Synchronize: Unable to sync at this time, please try again later. [ok]", phone.Script("tap RefreshAll", "ok"));
                // Refreshing ends, so a sync can start again.
                Assert.Contains("message: Synchronize: Are you sure you would like synchronize now? [ok/cancel]", phone.Script("ok", "tap RefreshAll"));
            }
        }
    }
}
