/*
 * Tests the library database in the working directory's isostore: folder. It covers rebuilding,
 * the row-version check on updates, the counts used inside compiled queries, a playlist's shuffle
 * source, and Skip/Take order. Rebuild and AddLibrary build one small library for these tests and
 * for CoreTests, so every count and order asserted follows from AddLibrary's layout.
 */
using System;
using System.Data.Linq;
using System.IO;
using System.Linq;
using Fensalix.Core;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Xunit;

namespace Fensalix.Tests
{
    /// <summary>
    /// The library database on the SQL CE stand-in, in isolated storage (the folder isostore: of the
    /// working directory), which each test starts without.
    /// </summary>
    [Collection("Data")]
    public class DataTests
    {
        /// <summary>
        /// Runs before every test, so each starts with no database file.
        /// </summary>
        public DataTests()
        {
            if (Directory.Exists("isostore:")) Directory.Delete("isostore:", true);
        }

        /// <summary>The bootstrapper's rebuild on first run and after an update.</summary>
        internal static void Rebuild()
        {
            using (var dbContext = DbFactory.Get(true))
            {
                // Any existing database is deleted first, so CreateIfNotExists must create a new
                // one and return true.
                if (dbContext.DatabaseExists())
                {
                    dbContext.DeleteDatabase();
                }
                Assert.True(dbContext.CreateIfNotExists());
            }
        }

        /// <summary>Artist 1 has albums 1 (tracks C, A) and 2 (track D); artist 2 album 3 (track B).
        /// Genre 1 has A and B. The playlist holds D, then C.</summary>
        internal static Track[] AddLibrary()
        {
            using (var db = DbFactory.Get())
            {
                // Artists are saved before the albums take their Id.
                var artists = new[] { new Artist { ArtistName = "Y", ArtistSortWord = "Y" }, new Artist { ArtistName = "X", ArtistSortWord = "X" } };
                db.Artists.InsertAllOnSubmit(artists);
                db.SubmitChanges();
                var genres = new[] { new Genre { GenreName = "Rock" }, new Genre { GenreName = "Other" } };
                var albums = new[] { 0, 0, 1 }.Select(a => new Album { AlbumTitle = "T", AlbumSortWord = "T", ArtistId = artists[a].Id }).ToArray();
                // Track i gets album {0,0,1,2}[i], and the first three tracks get artist 0, the
                // rest artist 1. So C and A go to album 0, D to album 1, and B to album 2 of the
                // second artist. Genre 0 holds A and B. Albums and genres are saved through these
                // track references.
                var tracks = new[] { "C", "A", "D", "B" }.Select((name, i) => new Track
                {
                    Id = Guid.NewGuid(), TrackName = name, TrackSortWord = name, Album = albums[new[] { 0, 0, 1, 2 }[i]],
                    ArtistId = artists[i < 3 ? 0 : 1].Id, Genre = genres[name == "A" || name == "B" ? 0 : 1]
                }).ToArray();
                db.Tracks.InsertAllOnSubmit(tracks);
                var playlist = new Playlist { Id = Guid.NewGuid(), PlaylistName = "P", TrackCount = 2 };
                // D's entry has no AbsolutePosition set, and C's is set to 1, so D comes first.
                // TrackCount is set by hand to match the two entries.
                playlist.PlaylistTracks.Add(new PlaylistTrack { Id = Guid.NewGuid(), TrackId = tracks[2].Id });
                playlist.PlaylistTracks.Add(new PlaylistTrack { Id = Guid.NewGuid(), TrackId = tracks[0].Id, AbsolutePosition = 1 });
                db.Playlists.InsertOnSubmit(playlist);
                db.SubmitChanges();
                return tracks;
            }
        }

        [Fact]
        public void RebuildLeavesAnEmptyDatabaseInIsolatedStorage()
        {
            Rebuild();
            AddLibrary();
            // The second Rebuild drops the library added after the first.
            Rebuild();

            Assert.True(File.Exists("isostore:/FensalixDatabase.sdf"));
            using (var db = DbFactory.Get(false))
            {
                Assert.Equal(0, db.Tracks.Count() + db.Playlists.Count());
                // The file exists now, so CreateIfNotExists returns false.
                Assert.False(db.CreateIfNotExists());
            }
        }

        [Fact]
        public void InsertUpdateAndDeleteKeepTheRowVersionCheck()
        {
            Rebuild();
            var tracks = AddLibrary();
            using (var db = DbFactory.Get())
            {
                var track = db.FindTrack(tracks[0].Id);
                var version = track.VersionColumn;
                track.TrackName = "E";
                db.SubmitChanges();
                // Saving a change gives the row a new VersionColumn.
                Assert.NotEqual(version, track.VersionColumn);

                db.Tracks.DeleteOnSubmit(track);
                db.SubmitChanges();
                Assert.Equal(3, db.Tracks.Count());
            }
            using (var db = DbFactory.Get())
            using (var other = DbFactory.Get())
            {
                db.FindTrack(tracks[1].Id).TrackName = "F";
                // Both contexts load the same row with the same version. After db saves, other's
                // update names a version that no longer matches, so its SubmitChanges throws
                // ChangeConflictException.
                other.FindTrack(tracks[1].Id).TrackName = "G";
                db.SubmitChanges();
                Assert.Throws<ChangeConflictException>(() => other.SubmitChanges());
            }
        }

        [Fact]
        public void CountsRunInsideTheAgentsCompiledQueries()
        {
            Rebuild();
            AddLibrary();
            var playlistId = DbFactory.Get(false).Playlists.Single().Id;

            // MusicManagerAgent compiles queries that call these.
            var artist = CompiledQuery.Compile((FensalixDatabaseContext ctx, int? id) => ModelQueries.GetTotalNumberOfArtist(ctx, id));
            var playlist = CompiledQuery.Compile((FensalixDatabaseContext ctx, Guid? id) => ModelQueries.GetTotalNumberOfPlaylist(ctx, id));
            // The artist and playlist counts run inside compiled queries. Artist 1 has C, A and D,
            // giving 3. The playlist has 2 entries, album 2 only D, and genre 1 A and B, with 4
            // tracks in all.
            using (var db = DbFactory.Get(false))
            {
                Assert.Equal(3, artist(db, 1));
                Assert.Equal(2, playlist(db, playlistId));
                Assert.Equal(1, ModelQueries.GetTotalNumberOfAlbum(db, 2));
                Assert.Equal(2, ModelQueries.GetTotalNumberOfGenre(db, 1));
                Assert.Equal(4, ModelQueries.GetTotalNumberOfTracks(db));
            }
        }

        [Fact]
        public void PlaylistShuffleSourceIsTheEntriesTracks()
        {
            Rebuild();
            var tracks = AddLibrary();
            // The now-playing update shows the app's default album art.
            var art = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/Images/default_album_med.png");
            Directory.CreateDirectory(Path.GetDirectoryName(art));
            File.WriteAllBytes(art, new byte[0]);
            var playlistId = DbFactory.Get(false).Playlists.Single().Id;
            // Sets up shuffled play of the playlist before the agent is asked for its first track.
            new MusicManager().InitPlaylist(PlaylistType.Playlist, playlistId, isShuffling: true);

            var agent = QueueTests.Agent;
            agent.GetFirstTrack();

            // The shuffle order is random, so both sides are sorted. The shuffled set is exactly C
            // and D, the tracks of the playlist's entries.
            Assert.Equal(new[] { tracks[0].Id, tracks[2].Id }.OrderBy(id => id), agent.ShuffledTracks.OrderBy(id => id));
            // Moving on keeps the shuffled order.
            var order = agent.ShuffledTracks;
            agent.GetNextTrack(skipNext: true);
            // Assert.Same requires the very same list object, not just equal contents.
            Assert.Same(order, agent.ShuffledTracks);
        }

        [Fact]
        public void SkipAndTakeOnAnUnorderedTableFollowStoreOrder()
        {
            Rebuild();
            var tracks = AddLibrary();
            // Single-row lookups give C, A, D, B, the order in which AddLibrary inserted them.
            using (var db = DbFactory.Get(false))
            {
                // Index lookups by Skip(index).Take(1).
                Assert.Equal(tracks.Select(t => t.Id), Enumerable.Range(0, 4).Select(i => db.Tracks.Skip(i).Take(1).Single().Id));
                // Pages, as the sync marks playlists and entries.
                var pages = new[] { 0, 3 }.SelectMany(i => db.Tracks.Skip(i).Take(3).Select(t => t.Id).ToList());
                // Skip(0).Take(3) gives C, A and D, and Skip(3).Take(3) gives only B. Joined, they
                // match the full order.
                Assert.Equal(tracks.Select(t => t.Id), pages);
            }
        }
    }
}
