/*
 * Picks the track to play from settings loaded through Helper, and saves the changed position back
 * on each call. GetFirstTrack, GetNextTrack and GetPreviousTrack move CurrentTrackNumber with
 * wrap-around. GetTrack then chooses, per PlaylistType, between a cached shuffled list of ids and
 * a by-index query in a fixed order, and GetTrackDto turns the chosen track into a TrackDto.
 * Counts run on a non-tracking context, while track lookups run on a tracking one held for the
 * agent's lifetime. Once a track is chosen, the first tile's back image is set from the album art
 * in isolated storage, and GetFirstTrack and GetNextTrack also set the music hub's Now Playing
 * entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using Fensalix.Core.Extensions;
using Fensalix.Core.Model;
using Microsoft.Devices;
using Microsoft.Phone.Shell;

namespace Fensalix.Core.Services
{
    public class MusicManagerAgent : IMusicManagerAgent
    {
#region --- Declarations ---

        /// <summary>
        /// Used for all shuffle, by-index and id-list queries and for every FindTrack lookup.
        /// </summary>
        private readonly FensalixDatabaseContext _queryContext;
        /// <summary>
        /// Used only by the count queries, which return plain integers, so it needs no tracked
        /// entities.
        /// </summary>
        private readonly FensalixDatabaseContext _countContext;
        /// <summary>
        /// There is one compiled count query for each PlaylistType that needs one, and
        /// GetTotalNumberOfTracks picks among them. Song needs none, since it counts as a single
        /// track.
        /// </summary>
        private static readonly Func<FensalixDatabaseContext, int?, int> ArtistCountQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, int?, int>((ctx, artistId) => ModelQueries.GetTotalNumberOfArtist(ctx, artistId));

        private static readonly Func<FensalixDatabaseContext, int?, int> AlbumCountQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, int?, int>((ctx, albumId) => ModelQueries.GetTotalNumberOfAlbum(ctx, albumId));

        private static readonly Func<FensalixDatabaseContext, int> TracksCountQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, int>(ctx => ModelQueries.GetTotalNumberOfTracks(ctx));

        private static readonly Func<FensalixDatabaseContext, Guid?, int> PlaylistCountQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, Guid?, int>((ctx, playlistId) => ModelQueries.GetTotalNumberOfPlaylist(ctx, playlistId));

        private static readonly Func<FensalixDatabaseContext, int?, int> GenreCountQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, int?, int>((ctx, genreId) => ModelQueries.GetTotalNumberOfGenre(ctx, genreId));

        /// <summary>
        /// The CreateShuffled queries return the unordered ids of one selection, and GetTrack
        /// shuffles them into ShuffledTracks. Each GetXTrackByIndex and GetIndexForX pair must sort
        /// the same way, because an index found in the id list is later passed to the by-index
        /// query. Artist and genre sort by TrackName, album by TrackNumber, playlist by
        /// AbsolutePosition. The by-index queries filter in the database but sort in memory after
        /// AsEnumerable. Skip(index).Take(1).Single() throws when the index is not below the number
        /// of matching rows.
        /// </summary>
        private static readonly Func<FensalixDatabaseContext, int?, IEnumerable<Guid>> CreateShuffledArtistTracksQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, int?, IEnumerable<Guid>>(
                (ctx, artistId) => from track in ctx.Tracks.Where(t => t.ArtistId == artistId) select track.Id);
        public Func<FensalixDatabaseContext, int?, int, Track> GetArtistTrackByIndexQuery =
            (ctx, artistId, index) => ctx.Tracks.Where(t => t.ArtistId == artistId).AsEnumerable().OrderBy(t => t.TrackName).Skip(index).Take(1).Single();
        public static Func<FensalixDatabaseContext, int?, IEnumerable<Guid>> GetIndexForArtistTrackQuery =
            (ctx, artistId) => from track in ctx.Tracks.Where(t => t.ArtistId == artistId).AsEnumerable() orderby track.TrackName select track.Id;

        private static readonly Func<FensalixDatabaseContext, int?, IEnumerable<Guid>> CreateShuffledAlbumTracksQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, int?, IEnumerable<Guid>>(
                (ctx, albumId) => from track in ctx.Tracks.Where(t => t.AlbumId == albumId) select track.Id);
        public Func<FensalixDatabaseContext, int?, int, Track> GetAlbumTrackByIndexQuery =
            (ctx, albumId, index) => ctx.Tracks.Where(t => t.AlbumId == albumId).AsEnumerable().OrderBy(t => t.TrackNumber).Skip(index).Take(1).Single();
        public Func<FensalixDatabaseContext, int?, IEnumerable<Guid>> GetIndexForAlbumTrackQuery =
            (ctx, albumId) => from track in ctx.Tracks.Where(t => t.AlbumId == albumId).AsEnumerable() orderby track.TrackNumber select track.Id;

        private static readonly Func<FensalixDatabaseContext, IQueryable<Guid>> CreateShuffledSongsTracksQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, IQueryable<Guid>>(
                ctx => from track in ctx.Tracks select track.Id);
        /// <summary>
        /// This ordering has no AsEnumerable, so the sorting and skipping over all tracks are done
        /// by the query provider.
        /// </summary>
        public Func<FensalixDatabaseContext, int, Track> GetSongsTrackByIndexQuery =
            (ctx, index) => ctx.Tracks.OrderBy(t => t.TrackName).Skip(index).Take(1).Single();
        public Func<FensalixDatabaseContext, Guid?, IEnumerable<Guid>> GetIndexForSongsTrackQuery =
            (ctx, songId) => from track in ctx.Tracks orderby track.TrackName select track.Id;

        private static readonly Func<FensalixDatabaseContext, Guid?, IQueryable<Guid>> CreateShuffledPlaylistTracksQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, Guid?, IQueryable<Guid>>(
                (ctx, playlistId) => from playlistTrack in ctx.PlaylistTracks.Where(c => c.PlaylistId == playlistId)
                                     select playlistTrack.Track.Id);
        /// <summary>
        /// Returns the PlaylistTrack row, not the Track, so GetTrack resolves the track from its
        /// TrackId. The matching id list yields one TrackId per row, so a track held in two rows
        /// appears twice there.
        /// </summary>
        public Func<FensalixDatabaseContext, Guid?, int, PlaylistTrack> GetPlaylistTrackByIndexQuery =
            (ctx, playlistId, index) => ctx.PlaylistTracks.Where(c => c.PlaylistId == playlistId).AsEnumerable().OrderBy(c => c.AbsolutePosition).Skip(index).Take(1).Single();
        public Func<FensalixDatabaseContext, Guid?, IEnumerable<Guid>> GetIndexForPlaylistTrackQuery =
            (ctx, playlistId) => from c in ctx.PlaylistTracks.Where(c => c.PlaylistId == playlistId).AsEnumerable() orderby c.AbsolutePosition select c.TrackId;

        private static readonly Func<FensalixDatabaseContext, int?, IEnumerable<Guid>> CreateShuffledGenreTracksQuery =
            System.Data.Linq.CompiledQuery.Compile<FensalixDatabaseContext, int?, IEnumerable<Guid>>(
                (ctx, genreId) => from track in ctx.Tracks.Where(t => t.GenreId == genreId) select track.Id);
        public Func<FensalixDatabaseContext, int?, int, Track> GetGenreTrackByIndexQuery =
            (ctx, genreId, index) => ctx.Tracks.Where(t => t.GenreId == genreId).AsEnumerable().OrderBy(t => t.TrackName).Skip(index).Take(1).Single();
        public Func<FensalixDatabaseContext, int?, IEnumerable<Guid>> GetIndexForGenreTrackQuery =
            (ctx, genreId) => from track in ctx.Tracks.Where(t => t.GenreId == genreId).AsEnumerable() orderby track.TrackName select track.Id;

        /// <summary>
        /// Cached shuffled ids shared by all playlist types. GetTrack rebuilds it when it is null
        /// or when ReShuffleTracks is set, and GetTrackDto sets it to null when a non-shuffled
        /// reset happens.
        /// </summary>
        public IList<Guid> ShuffledTracks { get; set; }
        public IList<Guid> ShuffledPlaylistTracks { get; set; }

        /// <summary>
        /// The query context tracks objects, so a track's album and artist load on demand.
        /// </summary>
        public MusicManagerAgent()
        {
            _queryContext = DbFactory.Get();
            _countContext = DbFactory.Get(false);
        }

#endregion

#region --- External Methods ---

        public PlaylistItem GetFirstTrack()
        {
            // Settings are loaded fresh on each call, changed, and saved at the end. GetTrackDto
            // also saves them midway.
            var appSettings = Helper.GetAppSettings();
            // Current makes a position reset in GetTrackDto keep the found index instead of
            // stepping from it.
            appSettings.Direction = Direction.Current;
            // The total is recomputed only here. GetNextTrack and GetPreviousTrack wrap using the
            // saved value.
            appSettings.TotalNumberOfTracks = GetTotalNumberOfTracks(appSettings);
            var playlistItem = new PlaylistItem
            {
                AuthToken = appSettings.AuthToken,
                Sid = appSettings.Sid,
                TrackDto = GetTrack(appSettings)
            };
            UpdateMusicHub(appSettings, playlistItem.TrackDto);
            UpdateTile(playlistItem.TrackDto);
            // The flag is cleared only after GetTrack has used it to rebuild ShuffledTracks. A
            // reshuffle request is therefore acted on by this call and not repeated by the next.
            if (appSettings.ReShuffleTracks)
            {
                appSettings.ReShuffleTracks = false;
            }
            Helper.SaveAppSettings(appSettings);
            return playlistItem;
        }

        public PlaylistItem GetNextTrack(bool trackEnded = false, bool skipNext = false)
        {
            var appSettings = Helper.GetAppSettings();
            appSettings.Direction = Direction.Next;
            PlaylistItem playlistItem;
            var resetRepeatFlag = false;
            // Outside repeat-one, the index steps forward and wraps past the end to 0. For
            // example, with 5 tracks index 4 becomes 0.
            if (appSettings.RepeatFlag != RepeatType.RepeatingOneSong)
            {
                if (++appSettings.CurrentTrackNumber >= appSettings.TotalNumberOfTracks)
                {
                    appSettings.CurrentTrackNumber = 0;
                }
            }
            else if (appSettings.RepeatFlag == RepeatType.RepeatingOneSong && !trackEnded)
            {
                // In repeat-one, a user skip (trackEnded false) still moves on, and repeat-one is
                // switched off at the end of this call. When the track ended on its own in
                // repeat-one, the index stays as it is and the same song plays again.
                if (++appSettings.CurrentTrackNumber >= appSettings.TotalNumberOfTracks)
                {
                    appSettings.CurrentTrackNumber = 0;
                }
                resetRepeatFlag = true;
            }
            // With NoRepeat, landing on index 0 means the list has run out, so a null TrackDto is
            // returned and hub and tile are left alone; skipNext plays index 0 instead. In Song
            // mode the total is 1, so every next call stops this way unless skipNext is set. A
            // skip out of repeat-one never stops here, because RepeatFlag has not yet been
            // changed.
            if (appSettings.RepeatFlag == RepeatType.NoRepeat && appSettings.CurrentTrackNumber == 0 && !skipNext)
            {
                playlistItem = new PlaylistItem
                {
                    AuthToken = appSettings.AuthToken,
                    Sid = appSettings.Sid,
                    TrackDto = null
                };
            }
            else
            {
                playlistItem = new PlaylistItem
                {
                    AuthToken = appSettings.AuthToken,
                    Sid = appSettings.Sid,
                    TrackDto = GetTrack(appSettings)
                };
                UpdateMusicHub(appSettings, playlistItem.TrackDto);
                UpdateTile(playlistItem.TrackDto);
            }
            if (appSettings.ReShuffleTracks)
            {
                appSettings.ReShuffleTracks = false;
            }
            // Cleared only at the end, so the stop test above still saw RepeatingOneSong.
            if (resetRepeatFlag)
            {
                appSettings.RepeatFlag = RepeatType.NoRepeat;
            }
            Helper.SaveAppSettings(appSettings);
            return playlistItem;
        }

        public PlaylistItem GetPreviousTrack()
        {
            var appSettings = Helper.GetAppSettings();
            appSettings.Direction = Direction.Previous;
            // Steps back whatever RepeatFlag is, and wraps below 0 to the last index; with 5
            // tracks, 0 becomes 4. No end-of-list stop applies in this direction.
            if (--appSettings.CurrentTrackNumber < 0)
            {
                appSettings.CurrentTrackNumber = appSettings.TotalNumberOfTracks - 1;
            }
            var playlistItem = new PlaylistItem
            {
                AuthToken = appSettings.AuthToken,
                Sid = appSettings.Sid,
                TrackDto = GetTrack(appSettings)
            };
            // Only the tile is updated here, so the hub's Now Playing entry keeps its earlier
            // value.
            UpdateTile(playlistItem.TrackDto);
            if (appSettings.ReShuffleTracks)
            {
                appSettings.ReShuffleTracks = false;
            }
            Helper.SaveAppSettings(appSettings);
            return playlistItem;
        }

#endregion

#region --- Helper Methods ---

        /// <summary>
        /// Sets the hub's Now Playing entry from the track and its album art. A recent-play entry
        /// is written only when that art exists in isolated storage. Without a track (song mode
        /// with no song selected) nothing changes.
        /// </summary>
        private static void UpdateMusicHub(AppSettings appSettings, TrackDto trackDto)
        {
            if (trackDto == null) return;
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Stream resourceStream;
                var hasStoredArt = false;

                // The art path is keyed by AlbumId, so all tracks of one album share one image.
                var uri = Helper.GetArtUri(Constants.SharedMediaBasePath, trackDto.AlbumId);
                if (iso.FileExists(uri.ToString()))
                {
                    hasStoredArt = true;
                    resourceStream = iso.OpenFile(uri.ToString(), FileMode.Open, FileAccess.Read);
                }
                else
                {
                    // Packaged default art, which only ever backs the Now Playing item because the
                    // recent-play branch below needs stored art.
                    var streamResourceInfo = Application.GetResourceStream(new Uri("Assets/Images/default_album_med.png", UriKind.Relative));
                    resourceStream = streamResourceInfo.Stream;
                }

                var mediaHistoryItem = new MediaHistoryItem
                {
                    Title = trackDto.TrackName,
                    ImageStream = resourceStream,
                };

                // Both items carry the same four context values and differ only in Location.
                mediaHistoryItem.PlayerContext.Add("Location", "NowPlaying");
                mediaHistoryItem.PlayerContext.Add("PlaylistType", appSettings.PlaylistType.ToString());
                mediaHistoryItem.PlayerContext.Add("Id", GetIdForMusicHub(appSettings));
                mediaHistoryItem.PlayerContext.Add("CurrentTrackNumber", appSettings.CurrentTrackNumber.ToString());

                MediaHistory.Instance.NowPlaying = mediaHistoryItem;

                if (hasStoredArt)
                {
                    // One stream backs both items, so it is rewound to its start for the
                    // recent-play item after the Now Playing assignment may have read it.
                    resourceStream.Seek(0, SeekOrigin.Begin);

                    var mediaHistoryItemRecent = new MediaHistoryItem
                    {
                        Title = trackDto.TrackName,
                        ImageStream = resourceStream,
                    };

                    mediaHistoryItemRecent.PlayerContext.Add("Location", "History");
                    mediaHistoryItemRecent.PlayerContext.Add("PlaylistType", appSettings.PlaylistType.ToString());
                    mediaHistoryItemRecent.PlayerContext.Add("Id", GetIdForMusicHub(appSettings));
                    mediaHistoryItemRecent.PlayerContext.Add("CurrentTrackNumber", appSettings.CurrentTrackNumber.ToString());

                    MediaHistory.Instance.WriteRecentPlay(mediaHistoryItemRecent);
                }
                // The hub has copied the image, so the art file is not held open.
                resourceStream.Dispose();
            }
        }

        /// <summary>
        /// Sets the back image of the app's first tile to the album art, or clears it when there is
        /// no art. Without a track nothing changes.
        /// </summary>
        private static void UpdateTile(TrackDto trackDto)
        {
            if (trackDto == null) return;
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var tile = ShellTile.ActiveTiles.First();

                var mediaArtUri = Helper.GetArtUri(Constants.SharedMediaBasePath, trackDto.AlbumId);
                // Without stored album art, the back image is cleared and no copy is made.
                if (!iso.FileExists(mediaArtUri.ToString()))
                {
                    ResetTile();
                    return;
                }
                // The tile reads its image from a second location. The art is copied there once
                // per album, and that copy is reused on later calls even if the source art changes
                // afterwards.
                var shellContentArtUri = Helper.GetArtUri(Constants.ShellContentBasePath, trackDto.AlbumId);
                if (!iso.FileExists(shellContentArtUri.ToString()))
                {
                    iso.CopyFile(mediaArtUri.ToString(), shellContentArtUri.ToString());
                }

                var data = new StandardTileData
                {
                    BackBackgroundImage = Helper.GetArtUri(Constants.IsoStore + Constants.ShellContentBasePath, trackDto.AlbumId)
                };
                tile.Update(data);
            }
        }

        /// <summary>
        /// Called from UpdateTile when the album has no art under the shared media path.
        /// </summary>
        private static void ResetTile()
        {
            var tile = ShellTile.ActiveTiles.First();

            var data = new StandardTileData
            {
                BackBackgroundImage = new Uri("", UriKind.Relative)
            };
            tile.Update(data);
        }

        /// <summary>
        /// Gives the selected id as a string for the hub context: a single song gives SelectedSongId;
        /// Genre and any unknown type use SelectedGenreId.
        /// </summary>
        private static string GetIdForMusicHub(AppSettings appSettings)
        {
            switch (appSettings.PlaylistType)
            {
                case PlaylistType.Artist:
                    return appSettings.SelectedArtistId.ToString();
                case PlaylistType.Album:
                    return appSettings.SelectedAlbumId.ToString();
                case PlaylistType.Songs:
                    return appSettings.SelectedSongsId.ToString();
                case PlaylistType.Playlist:
                    return appSettings.SelectedPlaylistId.ToString();
                case PlaylistType.Song:
                    return appSettings.SelectedSongId.ToString();
                case PlaylistType.Genre:
                default:
                    return appSettings.SelectedGenreId.ToString();
            }
        }

        /// <summary>
        /// Song counts as one track without a query, while Genre and any other type count the
        /// selected genre. The result bounds the wrap-around in GetNextTrack, GetPreviousTrack and
        /// CalculateResetCurrentTrackNumber.
        /// </summary>
        private int GetTotalNumberOfTracks(AppSettings appSettings)
        {
            switch (appSettings.PlaylistType)
            {
                case PlaylistType.Artist:
                    return ArtistCountQuery(_countContext, appSettings.SelectedArtistId);
                case PlaylistType.Album:
                    return AlbumCountQuery(_countContext, appSettings.SelectedAlbumId);
                case PlaylistType.Songs:
                    return TracksCountQuery(_countContext);
                case PlaylistType.Song:
                    return 1;
                case PlaylistType.Playlist:
                    return PlaylistCountQuery(_countContext, appSettings.SelectedPlaylistId);
                case PlaylistType.Genre:
                default:
                    return GenreCountQuery(_countContext, appSettings.SelectedGenreId);
            }
        }

        /// <summary>
        /// For each list type, ShuffledTracks is rebuilt with a new Random when it is null or
        /// ReShuffleTracks is set, even when shuffling is off. GetTrackDto then gets two things: a
        /// callback that loads the track at an index in the fixed order, and the matching ordered
        /// id list. That list is a deferred query, so it runs only if GetTrackDto enumerates it.
        /// Song bypasses both.
        /// </summary>
        private TrackDto GetTrack(AppSettings appSettings)
        {
            switch (appSettings.PlaylistType)
            {
                case PlaylistType.Artist:
                    if (ShuffledTracks == null || appSettings.ReShuffleTracks)
                    {
                        ShuffledTracks = CreateShuffledArtistTracksQuery(_queryContext, appSettings.SelectedArtistId).Shuffle(new Random()).ToList();
                    }
                    return GetTrackDto(appSettings, index => GetArtistTrackByIndexQuery(_queryContext, appSettings.SelectedArtistId, index), GetIndexForArtistTrackQuery(_queryContext, appSettings.SelectedArtistId));
                case PlaylistType.Album:
                    if (ShuffledTracks == null || appSettings.ReShuffleTracks)
                    {
                        ShuffledTracks = CreateShuffledAlbumTracksQuery(_queryContext, appSettings.SelectedAlbumId).Shuffle(new Random()).ToList();
                    }
                    return GetTrackDto(appSettings, index => GetAlbumTrackByIndexQuery(_queryContext, appSettings.SelectedAlbumId, index), GetIndexForAlbumTrackQuery(_queryContext, appSettings.SelectedAlbumId));
                case PlaylistType.Songs:
                    if (ShuffledTracks == null || appSettings.ReShuffleTracks)
                    {
                        ShuffledTracks = CreateShuffledSongsTracksQuery(_queryContext).Shuffle(new Random()).ToList();
                    }
                    return GetTrackDto(appSettings, index => GetSongsTrackByIndexQuery(_queryContext, index), GetIndexForSongsTrackQuery(_queryContext, appSettings.SelectedSongsId));
                case PlaylistType.Song:
                    return GetSongTrack(appSettings);
                case PlaylistType.Playlist:
                    if (ShuffledTracks == null || appSettings.ReShuffleTracks)
                    {
                        ShuffledTracks = CreateShuffledPlaylistTracksQuery(_queryContext, appSettings.SelectedPlaylistId).Shuffle(new Random()).ToList();
                    }
                    return GetTrackDto(appSettings,
                                           index =>
                                               {
                                                   // Playlist rows are ordered by AbsolutePosition, and
                                                   // the row's TrackId is looked up to give GetTrackDto
                                                   // the Track it expects.
                                                   var playlistTrack = GetPlaylistTrackByIndexQuery(_queryContext,
                                                                                                    appSettings.
                                                                                                        SelectedPlaylistId,
                                                                                                    index);
                                                   return _queryContext.FindTrack(playlistTrack.TrackId);
                                               },
                                           GetIndexForPlaylistTrackQuery(_queryContext, appSettings.SelectedPlaylistId));
                case PlaylistType.Genre:
                default:
                    if (ShuffledTracks == null || appSettings.ReShuffleTracks)
                    {
                        ShuffledTracks = CreateShuffledGenreTracksQuery(_queryContext, appSettings.SelectedGenreId).Shuffle(new Random()).ToList();
                    }
                    return GetTrackDto(appSettings, index => GetGenreTrackByIndexQuery(_queryContext, appSettings.SelectedGenreId, index), GetIndexForGenreTrackQuery(_queryContext, appSettings.SelectedGenreId));
            }
        }

        /// <summary>
        /// After a reset has found the playing track's index, this applies the step the caller
        /// intended. Next adds one and wraps at the total, Previous subtracts one and wraps to the
        /// last index, and Current keeps the index. With 10 tracks, found index 9 and Next gives 0,
        /// and found 0 and Previous gives 9. A not-found index of -1 with Next gives 0.
        /// </summary>
        private static int CalculateResetCurrentTrackNumber(AppSettings appSettings, int trackNumber)
        {
            switch (appSettings.Direction)
            {
                case Direction.Next:
                    if (++trackNumber >= appSettings.TotalNumberOfTracks)
                    {
                        trackNumber = 0;
                    }
                    return trackNumber;
                case Direction.Previous:
                    if (--trackNumber < 0)
                    {
                        trackNumber = appSettings.TotalNumberOfTracks - 1;
                    }
                    return trackNumber;
                default:
                    return trackNumber;
            }
        }

        /// <summary>
        /// When shuffling, CurrentTrackNumber indexes ShuffledTracks; otherwise it is an index in
        /// the order of the list it was picked from, passed to getTrackByIndex.
        /// </summary>
        private TrackDto GetTrackDto(AppSettings appSettings, Func<int, Track> getTrackByIndex, IEnumerable<Guid> trackIds)
        {
            TrackDto trackDto;
            if (appSettings.IsShuffling)
            {
                // CurrentTrackNumber still holds an index in the fixed order here. The track at
                // that index is loaded, and its position in ShuffledTracks becomes the new index;
                // clearing the flag makes this mapping happen once. A track missing from
                // ShuffledTracks gives -1, and ElementAt below then throws.
                if (appSettings.IsShuffleStartingTrackRelevant)
                {
                    appSettings.IsShuffleStartingTrackRelevant = false;
                    appSettings.CurrentTrackNumber = ShuffledTracks.IndexOf(getTrackByIndex(appSettings.CurrentTrackNumber).Id);
                }
                // Switched on from the now-playing page: the move starts from the playing song's place.
                else if (appSettings.NowPlayingTrackId != null)
                {
                    // For example, with 8 shuffled ids, the playing id at position 7 and
                    // Direction.Next, the index becomes 0.
                    appSettings.CurrentTrackNumber = CalculateResetCurrentTrackNumber(appSettings, ShuffledTracks.IndexOf((Guid)appSettings.NowPlayingTrackId));
                }
                // Cleared on every shuffled call, so a now-playing position is used at most once.
                appSettings.NowPlayingTrackId = null;
                // CurrentTrackNumber must lie within ShuffledTracks, otherwise ElementAt throws.
                var trackId = ShuffledTracks.ElementAt(appSettings.CurrentTrackNumber);
                var track = _queryContext.FindTrack(trackId);
                trackDto = TrackDto.Track2TrackDto(track);
            }
            else
            {
                // A reset finds CurrentTrackId again in the current fixed order, replacing a
                // position counted in shuffled or older order. Dropping ShuffledTracks forces a
                // fresh shuffle when shuffling is next used. Example: the id sits at index 3 of
                // 10, and Direction.Next gives 4.
                if (appSettings.ResetCurrentTrackNumber)
                {
                    ShuffledTracks = null;
                    appSettings.ResetCurrentTrackNumber = false;
                    var indexForTrack = GetIndexForTrack(appSettings.CurrentTrackId, trackIds);
                    appSettings.CurrentTrackNumber = CalculateResetCurrentTrackNumber(appSettings, indexForTrack);
                }
                // CurrentTrackNumber must be below the size of the list here, or Single in the
                // by-index query throws.
                var trackAtIndex = getTrackByIndex(appSettings.CurrentTrackNumber);
                var track = _queryContext.FindTrack(trackAtIndex.Id);
                trackDto = TrackDto.Track2TrackDto(track);
            }
            // Recording the id lets a later reset find this track again in a different ordering.
            appSettings.CurrentTrackId = trackDto.Id;
            // Saved here as well as by the public caller, which saves again after its own changes.
            Helper.SaveAppSettings(appSettings);
            return trackDto;
        }

        /// <summary>
        /// Finds the position of trackId in the ordered ids by pairing each id with its index. An
        /// absent id gives 1. An id listed more than once makes SingleOrDefault throw, as with a
        /// playlist holding the same track in two rows.
        /// </summary>
        private static int GetIndexForTrack(Guid trackId, IEnumerable<Guid> trackIds)
        {
            var match = trackIds.Select((id, index) => new { id, index }).SingleOrDefault(t => t.id == trackId);
            if (match == null)
            {
                return 1;
            }
            return match.index;
        }

        /// <summary>
        /// Song mode plays only SelectedSongId, ignoring the index and shuffle state. With no
        /// selected song it returns null, and UpdateMusicHub and UpdateTile both return early on
        /// that null.
        /// </summary>
        private TrackDto GetSongTrack(AppSettings appSettings)
        {
            if (appSettings.SelectedSongId == null)
            {
                return null;
            }
            var track = _queryContext.FindTrack((Guid)appSettings.SelectedSongId);
            var trackDto = TrackDto.Track2TrackDto(track);
            appSettings.CurrentTrackId = trackDto.Id;
            Helper.SaveAppSettings(appSettings);
            return trackDto;
        }

#endregion
    }
}
