/*
 * Calls GoogleService against the service started by ServicesFixture, which the Services
 * collection shares among its tests. It checks sign-in and which exception each error reply
 * becomes, the captcha round trip, and paging through the track feed. It also covers differential
 * updates, playlists, library status, the streamed audio, album art, and recovery after a failed
 * session. Every music call needs the AuthToken and Sid from a sign-in first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Fensalix.Google;
using Xunit;

namespace Fensalix.Tests
{
    [Collection("Services")]
    public class GoogleTests
    {
        /// <summary>
        /// Only Url is read, to build the album art address.
        /// </summary>
        readonly ServicesFixture _services;

        public GoogleTests(ServicesFixture services)
        {
            _services = services;
        }

        [Fact]
        public async Task SignInReturnsTokenAndSid()
        {
            var result = await ServicesFixture.SignIn(new GoogleService());
            Assert.Equal("sid1", result.Sid);
            Assert.False(string.IsNullOrEmpty(result.AuthToken));
        }

        [Theory]
        [InlineData("user@example.com", "wrong", typeof(InvalidCredentialsException))]
        [InlineData("disabled@example.com", "secret", typeof(AccountDisabledException))]
        [InlineData("deleted@example.com", "secret", typeof(AccountDeletedException))]
        [InlineData("unverified@example.com", "secret", typeof(NotVerifiedException))]
        [InlineData("busy@example.com", "secret", typeof(ServiceUnavailableException))]
        [InlineData("terms@example.com", "secret", typeof(GDataRequestException))]
        public async Task SignInErrorBecomesItsException(string email, string password, Type expected)
        {
            // ThrowsAnyAsync accepts any exception and the exact type is compared afterwards, so a
            // subclass of the expected type would fail.
            var e = await Assert.ThrowsAnyAsync<Exception>(() => new GoogleService().GetAuthTokenAsync(email, password));
            Assert.Equal(expected, e.GetType());
        }

        [Fact]
        public async Task CaptchaAnswerWithItsTokenSignsIn()
        {
            var service = new GoogleService();
            // The challenge carries the image address and a token, and both retries send that
            // token. A wrong answer gets a new challenge, and the right one signs in with a
            // different Sid.
            var captcha = await Assert.ThrowsAsync<CaptchaRequiredException>(() => service.GetAuthTokenAsync("captcha@example.com", "secret"));
            using (var image = WebRequest.Create(new Uri(captcha.Url, UriKind.Absolute)).GetResponse())
            {
                Assert.Equal("image/png", image.ContentType);
            }
            await Assert.ThrowsAsync<CaptchaRequiredException>(() => service.GetAuthTokenAsync("captcha@example.com", "secret", "wrong", captcha.Token));
            var result = await service.GetAuthTokenAsync("captcha@example.com", "secret", "fensal", captcha.Token);
            Assert.Equal("sid2", result.Sid);
        }

        [Fact]
        public async Task TrackFeedComesInPagesUntilNoToken()
        {
            var service = new GoogleService();
            var login = await ServicesFixture.SignIn(service);
            var titles = new System.Collections.Generic.List<string>();
            // Paging starts with token "0" and stops when ContinuationToken comes back null, which
            // here happens after 2 pages.
            var token = "0";
            var pages = 0;
            Google.Dtos.WebTrackFeed feed;
            do
            {
                feed = await service.GetTrackFeedAsync(login.AuthToken, login.Sid, 0, token);
                titles.AddRange(feed.Playlist.Select(t => t.Title));
                token = feed.ContinuationToken;
                pages++;
            } while (token != null);
            Assert.Equal(2, pages);
            // The pages hold 8 distinct titles, and the deleted Old Demo is left out of a full
            // feed.
            Assert.Equal(8, titles.Distinct().Count());
            Assert.DoesNotContain("Old Demo", titles);
            // RequestTime and a new UpdateClientAuth are read from the last page.
            Assert.Equal(2, feed.RequestTime);
            Assert.NotEqual(login.AuthToken, feed.UpdateClientAuth);
            var first = feed.Playlist.First(t => t.Title == "Sample");
            Assert.Equal("anna lyst", first.ArtistNorm);
            Assert.Equal(5000, first.DurationMillis);
            // Art addresses have no scheme and start with //.
            Assert.StartsWith("//", first.AlbumArtUrl);
        }

        [Fact]
        public async Task TrackFeedSinceLastUpdateHoldsChangesAndDeletions()
        {
            var service = new GoogleService();
            var login = await ServicesFixture.SignIn(service);
            // With 1 instead of 0 as the third argument, the feed is differential and holds only
            // the deleted track.
            var feed = await service.GetTrackFeedAsync(login.AuthToken, login.Sid, 1);
            Assert.True(feed.DifferentialUpdate);
            Assert.True(feed.Playlist.Single().Deleted);
        }

        [Fact]
        public async Task PlaylistFeedHoldsPlaylistsAndMagicPlaylists()
        {
            var service = new GoogleService();
            var login = await ServicesFixture.SignIn(service);
            var feed = await service.GetPlaylistFeedAsync(login.AuthToken, login.Sid);
            Assert.Equal(new[] { "Road Trip", "Quiet" }, feed.Playlists.Select(p => p.Title));
            Assert.Equal(2, feed.MagicPlaylists.Count);
            var quiet = feed.Playlists[1];
            Assert.Equal(2, quiet.Playlist.Count);
            Assert.Equal(1, quiet.UnavailableTrackCount);
            // Entry ids parse as GUIDs in the hyphenated "D" format.
            Assert.True(Guid.TryParseExact(quiet.Playlist[0].PlaylistEntryId, "D", out _));
        }

        [Fact]
        public async Task StatusCountsTheLibrary()
        {
            var service = new GoogleService();
            var login = await ServicesFixture.SignIn(service);
            var status = await service.GetStatusAsync(login.AuthToken, login.Sid);
            // Status counts 8 available tracks out of 9, matching the 8 titles of the full feed.
            Assert.Equal(8, status.AvailableTracks);
            Assert.Equal(9, status.TotalTracks);
        }

        [Fact]
        public async Task TrackUrlStreamsAWavOfTheTrackDuration()
        {
            var service = new GoogleService();
            var login = await ServicesFixture.SignIn(service);
            var track = (await service.GetTrackFeedAsync(login.AuthToken, login.Sid, 0)).Playlist.First(t => t.Title == "Noon");
            // The stream address is requested with the track's id plus a fresh Guid.
            var url = await service.GetTrackUrlAsync(login.AuthToken, login.Sid, new Guid(track.Id), Guid.NewGuid());
            var wav = new WebClient().DownloadData(url.Url);
            // In a plain 44-byte WAV header, the 32-bit value at byte 40 is the data size, so 1000
            // ms of audio gives 8000 bytes.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
            // 8000 bytes a second of 8 kHz 8-bit mono.
            Assert.Equal(track.DurationMillis * 8, BitConverter.ToInt32(wav, 40));
        }

        [Fact]
        public async Task AlbumArtAnswersWithTheSizeSuffix()
        {
            // The art address ends in the size suffix =s130-c, and the test reads the first byte
            // of the returned stream.
            using (var art = await new GoogleService().GetAlbumArtAsync(_services.Url + "/art/a1=s130-c"))
            {
                Assert.Equal(0x89, art.ReadByte());
            }
        }

        [Fact]
        public async Task MusicCallsWithAnUnknownTokenGetNoSession()
        {
            var service = new GoogleService();
            // A token the service does not know makes GetStatusAsync throw NullReferenceException.
            await Assert.ThrowsAsync<NullReferenceException>(() => service.GetStatusAsync("nobody-auth1", "sid1"));
            // The failed setup is tried again by the next call.
            var login = await ServicesFixture.SignIn(service);
            // The same GoogleService object then works after a valid sign-in.
            Assert.Equal(8, (await service.GetStatusAsync(login.AuthToken, login.Sid)).AvailableTracks);
        }
    }
}
