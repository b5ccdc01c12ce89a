/*
 * Mirrors a remote music library into the local database and fetches album and artist images into
 * isolated storage. Track sync walks the track feed page by page using a continuation token. For
 * each page it makes sure the page's genres exist, removes deleted tracks and prunes empty albums
 * and artists, then saves the live tracks grouped by artist and album. Playlist sync is a
 * mark-and-sweep: every stored playlist and entry is flagged deleted, entries seen in the feed are
 * unflagged, and whatever is still flagged is deleted. Each step opens its own short-lived context
 * from DbFactory and submits before disposing it, and the progress service is shown and hidden
 * around each stage.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using Fensalix.Core;
using Fensalix.Core.Extensions;
using Fensalix.Core.Model;
using Fensalix.Google;
using Fensalix.Google.Dtos;
using Fensalix.Zune;

namespace Fensalix.App.Services
{
    public partial class SyncService : ISyncService
    {
        /// <summary>
        /// The three services are only stored here, and each public sync method relies on them
        /// being set.
        /// </summary>
        public SyncService(IProgressService progressService, IGoogleService googleService, IZuneService zuneService)
        {
            GoogleService = googleService;
            ZuneService = zuneService;
            ProgressService = progressService;
        }

        #region ISyncService Members

        public IProgressService ProgressService { get; set; }

        public IGoogleService GoogleService { get; set; }
        public IZuneService ZuneService { get; set; }

        /// <summary>
        /// Reset to zero at the start of each SyncAllTracksAsync. It then sums the live-track count
        /// of every page, including tracks later skipped because their id is not a valid GUID.
        /// </summary>
        public int TrackTotal { get; set; }

        /// <summary>
        /// Loops over feed pages until the continuation token comes back null. RequestTime and
        /// AuthToken are overwritten on each page, so the caller gets the values from the last page
        /// read. If a page has a null Playlist, the response built so far is returned at once, and
        /// it has default values if this happens on the first page.
        /// </summary>
        public async Task<SyncAllTracksResponse> SyncAllTracksAsync(string authToken, string sid, long requestTime)
        {
            TrackTotal = 0;

            var response = new SyncAllTracksResponse();
            // The first request is sent with the token "0". Later requests use whatever token the
            // previous page returned.
            string cToken = "0";

            do
            {
                ProgressService.Show(true, "fetching songs");

                WebTrackFeed trackFeed = await GoogleService.GetTrackFeedAsync(authToken, sid, requestTime, cToken);

                if (trackFeed.Playlist == null)
                {
                    ProgressService.Hide();
                    return response;
                }

                response.RequestTime = trackFeed.RequestTime;
                response.AuthToken = trackFeed.UpdateClientAuth;

                List<WebTrack> tracks = trackFeed.Playlist.ToList();

                // Genres are stored before any track is saved, because ProcessTracks looks them up
                // in memory and requires the "Other" genre to exist.
                ProcessGenres(tracks);

                ProgressService.Hide();

                // Deletions run before inserts and updates on each page. The album and artist
                // pruning inside them therefore sees the store as it was before this page's new
                // tracks arrived.
                List<WebTrack> deletedTracks = tracks.Where(t => t.Deleted).ToList();
                if (deletedTracks.Count > 0)
                    ProcessDeleteTracks(deletedTracks);

                List<WebTrack> tracksToProcess = trackFeed.Playlist.Where(t => !t.Deleted).ToList();
                if (tracksToProcess.Count > 0)
                    ProcessTracks(tracksToProcess, tracksToProcess.Count);

                // A null token ends the loop after this page has been fully processed.
                cToken = trackFeed.ContinuationToken;

            } while (cToken != null);

            return response;
        }

        /// <summary>
        /// Makes sure the "Other" genre exists, then adds any genre named on the page that is not
        /// stored yet. Deleted tracks are included, so their genres are stored too.
        /// </summary>
        static void ProcessGenres(IEnumerable<WebTrack> tracks)
        {
            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                // "Other" is created and submitted in its own context first. This guarantees it
                // exists even when the page names no genres at all.
                Genre genre = context.Genres.FirstOrDefault(g => g.GenreName == "Other");

                if (genre == null)
                {
                    genre = new Genre { GenreName = "Other" };

                    context.Genres.InsertOnSubmit(genre);
                    context.SubmitChanges();
                }
            }

            // Only the empty string is filtered out, so a null genre still reaches the loop. There
            // it maps to "Other", which already exists, so nothing is inserted for it.
            List<string> genreNames = (from track in tracks
                                       where track.Genre != string.Empty
                                       select track.Genre).Distinct().ToList();

            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                foreach (string genreName in genreNames)
                {
                    // Names are cut to 120 characters before lookup and insert, the same length
                    // ProcessTracks uses when it matches a track's genre.
                    string nameKey = string.IsNullOrEmpty(genreName) ? "Other" : genreName.Truncate(120);

                    Genre genre = context.Genres.FirstOrDefault(g => g.GenreName == nameKey);

                    if (genre == null)
                    {
                        genre = new Genre
                        {
                            GenreName = genreName.Truncate(120)
                        };

                        context.Genres.InsertOnSubmit(genre);
                    }
                }
                // All new genres from the page are submitted together in a single call.
                context.SubmitChanges();
            }
        }

        /// <summary>
        /// Opens a fresh context just to count every stored track.
        /// </summary>
        static int GetTracksCount()
        {
            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                return context.Tracks.Count();
            }
        }

        #endregion

        #region Sync Tracks

        /// <summary>
        /// Groups the page's live tracks by artist, then album, and saves each artist with its
        /// albums and tracks in one context. Artists and albums are found by their normalised
        /// names, kept as the sort words.
        /// </summary>
        void ProcessTracks(IEnumerable<WebTrack> tracks, int count)
        {
            ProgressService.Show(false, "saving songs");

            int i = 0;

            // Artists are handled in key order, each in its own context. Work already done for
            // earlier artists stays submitted even if a later artist fails.
            foreach (IGrouping<string, WebTrack> artistGroup in tracks.GroupBy(ArtistNormKey).OrderBy(ArtistNormSelector))
            {
                using (FensalixDatabaseContext context = DbFactory.Get(true))
                {
                    string artistNorm = artistGroup.Key.Truncate(120);
                    WebTrack artistTrack = artistGroup.First();
                    // The display name comes from the group's first track, while matching uses
                    // only the normalised key. An existing artist's name is therefore overwritten
                    // by whichever spelling comes first in this page.
                    string artistName = string.IsNullOrEmpty(artistTrack.Artist) ? "Unknown" : artistTrack.Artist.Truncate(120);

                    Artist artist = context.Artists.FirstOrDefault(a => a.ArtistSortWord == artistNorm);

                    if (artist == null)
                    {
                        artist = new Artist { ArtistName = artistName, ArtistSortWord = artistNorm };
                        context.Artists.InsertOnSubmit(artist);
                        // Submitted first so the artist has the Id its tracks store.
                        context.SubmitChanges();
                    }
                    else
                        artist.ArtistName = artistName;

                    // Genres are loaded into memory once per artist, so the per-track lookups
                    // below do not query the database. First throws if "Other" is missing, which
                    // ProcessGenres prevents.
                    List<Genre> genres = context.Genres.ToList();
                    Genre other = genres.First(g => g.GenreName == "Other");

                    foreach (IGrouping<string, WebTrack> albumGroup in artistGroup.GroupBy(AlbumNormKey).OrderBy(AlbumNormSelector))
                    {
                        string albumNorm = albumGroup.Key.Truncate(160);
                        WebTrack albumTrack = albumGroup.First();

                        // The album is searched only among this artist's albums. The same album
                        // key under two different artists gives two separate albums.
                        Album album = artist.Albums.FirstOrDefault(a => a.AlbumSortWord == albumNorm);

                        if (album == null)
                        {
                            album = new Album { AlbumSortWord = albumNorm, Artist = artist };
                            context.Albums.InsertOnSubmit(album);
                        }

                        // Title, year and art URL are refreshed from the group's first track every
                        // time, on new and existing albums alike.
                        album.AlbumTitle = string.IsNullOrEmpty(albumTrack.Album) ? "Unknown" : albumTrack.Album.Truncate(160);
                        album.AlbumYear = albumTrack.Year;
                        album.AlbumArtUrl = ServiceHelper.ParseAlbumArtUrl(albumTrack);

                        foreach (WebTrack webTrack in albumGroup)
                        {
                            Guid trackId;
                            // Only ids in the hyphenated 8-4-4-4-12 GUID form are accepted. Any
                            // other track is skipped without being stored.
                            if (!Guid.TryParseExact(webTrack.Id, "D", out trackId))
                                continue;

                            Track track = context.Tracks.FirstOrDefault(t => t.Id == trackId);

                            if (track == null)
                            {
                                track = ServiceHelper.CreateTrack(webTrack, trackId);
                                context.Tracks.InsertOnSubmit(track);
                            }
                            else
                                ServiceHelper.UpdateTrack(webTrack, track);

                            // Tracks without a genre, or with one not stored, go to "Other".
                            string genreName = HasGenre(webTrack) ? GenreSelector(webTrack).Truncate(120) : "Other";
                            track.Genre = genres.FirstOrDefault(g => g.GenreName == genreName) ?? other;
                            track.Album = album;
                            // For a new artist, Id is already filled in by the earlier
                            // SubmitChanges.
                            track.ArtistId = artist.Id;
                        }
                    }

                    context.SubmitChanges();
                }

                // Progress moves forward by the group's full size, skipped tracks included. For
                // example, with count 200 and a first artist of 50 tracks, the bar reaches 0.25.
                i += artistGroup.Count();
                ProgressService.UpdateProgress((float)i / count, "saving songs");
            }

            TrackTotal += count;

            ProgressService.Hide();
        }

        /// <summary>
        /// Removes the deleted tracks that are stored, then every album left without tracks and
        /// every artist left without albums.
        /// </summary>
        static void ProcessDeleteTracks(IEnumerable<WebTrack> tracks)
        {
            // Everything below runs in one context, but with three submits. Each sweep must see
            // the deletions already saved by the step before it.
            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                foreach (WebTrack webTrack in tracks)
                {
                    Guid trackId;
                    if (!Guid.TryParseExact(webTrack.Id, "D", out trackId))
                        continue;

                    Track track = context.Tracks.FirstOrDefault(t => t.Id == trackId);

                    if (track != null)
                        context.Tracks.DeleteOnSubmit(track);
                }

                context.SubmitChanges();

                // This checks every stored album, not only the ones touched here, so any album
                // without tracks is removed.
                context.Albums.DeleteAllOnSubmit(context.Albums.Where(a => a.Tracks.Count == 0));
                context.SubmitChanges();

                // Runs after the album deletions have been submitted, so an artist whose last
                // album was just removed is caught here as well.
                context.Artists.DeleteAllOnSubmit(context.Artists.Where(a => a.Albums.Count == 0));
                context.SubmitChanges();
            }
        }

        #endregion

        #region Sync Playlists

        /// <summary>
        /// Always returns null. When the feed is null, nothing is flagged or deleted and only the
        /// progress indicator is hidden.
        /// </summary>
        public async Task<object> SyncPlaylistsAsync(string authToken, string sid)
        {
            ProgressService.Show(true, "refreshing playlists");

            WebPlaylistFeed playlistFeed = await GoogleService.GetPlaylistFeedAsync(authToken, sid);

            if (playlistFeed != null)
            {
                // Marks every stored playlist and entry as deleted. The processing below unflags
                // each entry that appears in the feed.
                PreProcessPlaylists();
                PreProcessPlaylistTracks();

                // Regular playlists and the magic playlists share the same handling and the same
                // tables.
                ProcessWebPlaylist(playlistFeed.Playlists);
                ProcessWebPlaylist(playlistFeed.MagicPlaylists);

                ProgressService.Show(true, "cleaning up");

                // Entries are swept first, while the playlists they belong to still exist.
                PostProcessPlaylistTracks();
                PostProcessPlaylists();
            }

            ProgressService.Hide();

            return null;
        }

        /// <summary>
        /// Each playlist gets its own context and submit. A playlist whose id is not a valid GUID
        /// is skipped, and continue still disposes the context.
        /// </summary>
        static void ProcessWebPlaylist(IEnumerable<WebPlaylist> webPlaylists)
        {
            foreach (WebPlaylist playlist in webPlaylists)
            {
                using (FensalixDatabaseContext context = DbFactory.Get(true))
                {
                    Guid playlistId;
                    if (!Guid.TryParseExact(playlist.PlaylistId, "D", out playlistId))
                        continue;

                    Playlist p = context.Playlists.FirstOrDefault(o => o.Id == playlistId);

                    if (p == null)
                    {
                        p = ServiceHelper.CreatePlaylist(playlist, playlistId);
                        context.Playlists.InsertOnSubmit(p);
                    }
                    else
                        ServiceHelper.UpdatePlaylist(playlist, p);

                    // Position counts only entries with valid ids, so positions stay dense.
                    // Entries [valid, bad id, valid] get positions 0 and 1.
                    int pos = 0;

                    foreach (WebPlaylistEntry webPlaylistEntry in playlist.Playlist)
                    {
                        Guid playlistEntryId;
                        if (!Guid.TryParseExact(webPlaylistEntry.PlaylistEntryId, "D", out playlistEntryId))
                            continue;

                        Guid trackId;
                        if (!Guid.TryParseExact(webPlaylistEntry.Id, "D", out trackId))
                            continue;

                        // Entries are found by entry id across every playlist. A match is updated
                        // in place and given the position it has in this feed.
                        PlaylistTrack pTrack = context.PlaylistTracks.FirstOrDefault(o => o.Id == playlistEntryId);

                        if (pTrack == null)
                        {
                            pTrack = new PlaylistTrack
                                       {
                                           Id = playlistEntryId,
                                           TrackId = trackId,
                                           AbsolutePosition = pos,
                                           IsDeleted = false
                                       };
                            // New entries are added to the playlist's own collection, so the
                            // TrackCount computed below includes them.
                            p.PlaylistTracks.Add(pTrack);
                        }
                        else
                        {
                            pTrack.TrackId = trackId;
                            pTrack.AbsolutePosition = pos;
                            pTrack.IsDeleted = false;
                        }

                        pos++;
                    }

                    // Entries still flagged deleted are swept later, so they are not counted.
                    p.TrackCount = p.PlaylistTracks.Count(t => !t.IsDeleted);

                    context.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Flags all playlists in batches of 500, each batch in a new context. With 1,200
        /// playlists, i takes the values 0, 500 and 1000, which makes three batches.
        /// </summary>
        static void PreProcessPlaylists()
        {
            int playlistCount = GetPlaylistsCount();
            const int take = 500;

            for (int i = 0; i < playlistCount; i += take)
            {
                using (FensalixDatabaseContext context = DbFactory.Get(true))
                {
                    IQueryable<Playlist> toProcess = context.Playlists.Skip(i).Take(take);

                    foreach (Playlist playlist in toProcess)
                    {
                        playlist.IsDeleted = true;
                    }

                    context.SubmitChanges();
                }
            }
        }
        /// <summary>
        /// Deletes every playlist still flagged, all in one submit.
        /// </summary>
        static void PostProcessPlaylists()
        {
            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                IQueryable<Playlist> toDelete = from p in context.Playlists
                                                where p.IsDeleted == true
                                                select p;

                context.Playlists.DeleteAllOnSubmit(toDelete);

                context.SubmitChanges();
            }
        }

        static int GetPlaylistsCount()
        {
            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                return context.Playlists.Count();
            }
        }

        #endregion

        #region Sync Playlist Tracks

        /// <summary>
        /// Flags every playlist entry in batches of 500, the same way PreProcessPlaylists flags
        /// playlists.
        /// </summary>
        static void PreProcessPlaylistTracks()
        {
            int playlistTrackCount = GetPlaylistTracksCount();
            const int take = 500;

            for (int i = 0; i < playlistTrackCount; i += take)
            {
                using (FensalixDatabaseContext context = DbFactory.Get(true))
                {
                    IQueryable<PlaylistTrack> toProcess = context.PlaylistTracks.Skip(i).Take(take);

                    foreach (PlaylistTrack track in toProcess)
                    {
                        track.IsDeleted = true;
                    }

                    context.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// The loop runs once per 500 stored entries, whether or not they are flagged. Each pass
        /// deletes up to 500 of the flagged entries still left. With 1,200 entries and 700 flagged,
        /// the passes delete 500, then 200, then none.
        /// </summary>
        static void PostProcessPlaylistTracks()
        {
            int playlistTrackCount = GetPlaylistTracksCount();
            const int take = 500;

            for (int i = 0; i < playlistTrackCount; i += take)
            {
                using (FensalixDatabaseContext context = DbFactory.Get(true))
                {
                    IQueryable<PlaylistTrack> toDelete = from p in context.PlaylistTracks
                                                         where p.IsDeleted == true
                                                         select p;
                    context.PlaylistTracks.DeleteAllOnSubmit(toDelete.Take(take));
                    context.SubmitChanges();
                }
            }
        }

        static int GetPlaylistTracksCount()
        {
            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                return context.PlaylistTracks.Count();
            }
        }

        #endregion

        #region Sync Albumart

        /// <summary>
        /// Downloads art for every album that has a URL and saves it as "&lt;albumId&gt;.jpg" under
        /// the shared media path. Existing files are not checked, so each run downloads the images
        /// again.
        /// </summary>
        public async Task<object> SyncAlbumArtAsync()
        {
            ProgressService.Show(false, "fetching album art");

            int i = 0;

            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                Table<Album> albums = context.Albums;

                // The total includes albums with no URL and downloads that fail. When there are no
                // albums the loop body never runs, so there is no division by zero.
                int albumTotal = albums.Count();

                foreach (Album album in albums)
                {
                    if (album.AlbumArtUrl == null)
                        continue;

                    string fileName = string.Concat(album.Id, ".jpg");
                    string targetFileName = Path.Combine(Constants.SharedMediaBasePath, fileName);

                    using (Stream data = await GoogleService.GetAlbumArtAsync(album.AlbumArtUrl))
                    {
                        if (data != null)
                        {
                            ServiceHelper.SaveImage(data, targetFileName);
                            i++;

                            // Only saved images advance the bar. With 10 albums and 4 saved, the
                            // bar stops at 0.4 before the final update below.
                            var progress = (float)i / albumTotal;
                            ProgressService.UpdateProgress(progress, "fetching album art");
                        }
                    }
                }
            }

            // Forces the bar to full, because skipped albums keep the count from reaching the
            // total.
            ProgressService.UpdateProgress(1.0f, "fetching album art");
            ProgressService.Hide();

            return null;
        }

        /// <summary>
        /// Reads the URL in its own short context and returns it after the context is disposed.
        /// </summary>
        static string GetAlbumArtUrl(int albumId)
        {
            string url;

            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                Album album = context.FindAlbum(albumId);
                url = album.AlbumArtUrl;
            }

            return url;
        }

        /// <summary>
        /// Builds a tile image for the album. It does nothing if the tile already exists, copies
        /// the cached image from the shared media path if there is one, and otherwise downloads it
        /// from the album's URL.
        /// </summary>
        public async Task GetAlbumTileArtAsync(int albumId)
        {
            string fileName = albumId + ".jpg";

            string targetFileName = Path.Combine(Constants.ShellContentBasePath, fileName);

            string sourceFileName = Path.Combine(Constants.SharedMediaBasePath, fileName);

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(targetFileName) == false)
                {
                    // This reuses the "<albumId>.jpg" file written by SyncAlbumArtAsync, avoiding
                    // a network call.
                    if (store.FileExists(sourceFileName))
                    {
                        store.CopyFile(sourceFileName, targetFileName);
                    }
                    else
                    {
                        string albumArtUrl = GetAlbumArtUrl(albumId);

                        using (Stream data = await GoogleService.GetAlbumArtAsync(albumArtUrl))
                        {
                            if (data != null)
                            {
                                ServiceHelper.SaveImage(data, targetFileName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The store is closed before any network call. The method gives up silently if the lookup
        /// returns no URL or the download returns no data.
        /// </summary>
        public async Task GetArtistTileArtAsync(int artistId)
        {
            string fileName = artistId + ".jpg";
            string targetFileName = Path.Combine(Constants.ShellContentBasePath, fileName);

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(targetFileName))
                    return;
            }

            string name = GetArtistName(artistId);

            string artUrl = await ZuneService.GetArtistArtUrl(name.Trim(), 99);

            if (string.IsNullOrEmpty(artUrl))
                return;

            using (Stream data = await ZuneService.GetArtistArtAsync(artUrl))
            {
                if (data != null)
                    ServiceHelper.SaveImage(data, targetFileName);
            }
        }

        /// <summary>
        /// Every return path in this method calls completed exactly once. It passes artistId when
        /// the image is on disk and null when it is not. The Task result itself is always null.
        /// </summary>
        public async Task<object> GetArtistArtAsync(int artistId, Action<int?> completed)
        {
            string fileName = artistId + ".jpg";
            string targetFileName = Path.Combine(Constants.ArtistArtBasePath, fileName);

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Creates the "ArtistArt" directory before the existence check, so the check and a
                // later save have a folder to work with.
                if (store.DirectoryExists("ArtistArt") == false)
                    store.CreateDirectory("ArtistArt");

                if (store.FileExists(targetFileName))
                {
                    completed(artistId);
                    return null;
                }
            }

            // Downloads only over Ethernet or Wi-Fi. Any other connection type reports null
            // without fetching anything.
            if (Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType != Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.Ethernet
                && Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType != Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
            {
                completed(null);
                return null;
            }
            
            // The stored name is trimmed before the lookup, so leading or trailing spaces do not
            // reach the art search.
            string name = GetArtistName(artistId);

            string artUrl = await ZuneService.GetArtistArtUrl(name.Trim(), 480);

            if (string.IsNullOrEmpty(artUrl))
            {
                completed(null);
                return null;
            }

            using (Stream data = await ZuneService.GetArtistArtAsync(artUrl))
            {
                if (data != null)
                {
                    ServiceHelper.SaveImage(data, targetFileName);
                    completed(artistId);
                }
                else
                {
                    completed(null);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the name in its own short context and returns it after disposing the context.
        /// </summary>
        static string GetArtistName(int artistId)
        {
            string name;

            using (FensalixDatabaseContext context = DbFactory.Get(true))
            {
                Artist artist = context.FindArtist(artistId);
                name = artist.ArtistName;
            }

            return name;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Only the empty string counts as no genre, so a null genre returns true.
        /// </summary>
        static bool HasGenre(WebTrack t)
        {
            return t.Genre != String.Empty;
        }

        static string GenreSelector(WebTrack track)
        {
            return track.Genre;
        }

        /// <summary>
        /// The key and selector methods are named delegates passed to GroupBy and OrderBy in
        /// ProcessTracks. Artists and albums are grouped and sorted by their normalised names, not
        /// their display names.
        /// </summary>
        static string ArtistNormKey(WebTrack t)
        {
            return t.ArtistNorm;
        }

        static string ArtistNormSelector(IGrouping<string, WebTrack> t)
        {
            return t.Key;
        }

        static string AlbumNormKey(WebTrack t)
        {
            return t.AlbumNorm;
        }

        static string AlbumNormSelector(IGrouping<string, WebTrack> t)
        {
            return t.Key;
        }

        #endregion
    }
}
