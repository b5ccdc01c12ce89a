/*
 * View model for a playlist's detail page. On activation it reads the playlist whose id is in
 * SelectedPlaylistId from the local database and fills PlaylistName and Songs with its tracks in
 * playlist order. A tapped track is played only after AuthService authorizes. The handler clears
 * the list selection, starts MusicManager at the tapped track's index, restarts the player and
 * navigates to the play page. SelectedPlaylistId must hold a stored playlist's id before
 * OnActivate runs.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Ink;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Telerik.Windows.Controls;
using AsyncCtpThreadingExtensions = Microsoft.Experimental.Threading.AsyncCtpThreadingExtensions;

namespace Fensalix.App.ViewModels
{
    public class PlaylistDetailPageViewModel : ExtendedScreen
    {
        private string _playlistName;
        private IList<TrackDisplay> _songs;

        /// <summary>
        /// Design-time constructor: sample data is filled only when Execute.InDesignMode is true,
        /// and no services are set.
        /// </summary>
        public PlaylistDetailPageViewModel() {
            if (Execute.InDesignMode) {
                PlaylistName = "kickass playist";
                Songs = DesignData.PlaylistTrackDesignData().ToList();
            }
        }

        public PlaylistDetailPageViewModel(IPhoneService phoneService,
                                              INavigationService navigationService,
                                              IProgressService progressService,
                                              IBusyWatcher busyWatcher,
                                              ISharedData sharedData,
                                              IAuthService authService,
                                              ISyncService syncService,
                                              IMusicManager musicManager) :
            base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService,
                 musicManager) {
            DisplayName = "playlists";
        }

        /// <summary>
        /// Read by OnActivate to load the playlist and by SelectionChanged to start playback of the
        /// same playlist.
        /// </summary>
        public Guid SelectedPlaylistId { get; set; }

        public string PlaylistName {
            get { return _playlistName; }
            set {
                _playlistName = value;
                NotifyOfPropertyChange(() => PlaylistName);
            }
        }

        public IList<TrackDisplay> Songs {
            get { return _songs; }
            set {
                _songs = value;
                NotifyOfPropertyChange(() => Songs);
            }
        }

        public async void SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Clearing the selection below raises this event again with no added items.
            if (e.AddedItems.Count == 0) return;

            // If authorization is refused, the handler does nothing else and the tapped row stays
            // selected.
            bool authed = await AuthService.EnsureAuthorized();

            if (authed) {
                // A null track gives index -1.
                var selectedTrack = e.AddedItems[0] as TrackDisplay;
                // Songs is in AbsolutePosition order, so the index is the row's position in that
                // list; tapping the third row passes 2.
                var selectedTrackIndex = Songs.IndexOf(selectedTrack);

                var box = sender as RadDataBoundListBox;
                // Clearing the selection lets the same row be tapped again to restart it.
                box.SelectedItem = null;

                // The playlist is initialised before StopThenPlay, so the player is restarted only
                // after the new queue is in place.
                MusicManager.InitPlaylist(PlaylistType.Playlist, SelectedPlaylistId, selectedTrackIndex, SharedData.IsShuffling);
                StopThenPlay();
                NavigationService.UriFor<PlaySongPageViewModel>().WithParam(p => p.PlaylistType, PlaylistType.Playlist).Navigate();
            }
        }

        protected override void OnActivate() {
            base.OnActivate();
            // The context is disposed when the using block ends, so the query is materialised with
            // ToList inside it.
            using (FensalixDatabaseContext db = DbFactory.Get(true)) {
                var p = db.FindPlaylist(SelectedPlaylistId);
                // The name is lowercased for display.
                PlaylistName = p.PlaylistName.ToLower();

                // Joins the playlist's entries with Tracks on TrackId and orders them by
                // AbsolutePosition. AlbumTitle gets a ", " prefix so it can follow the artist
                // name: "Blue" becomes ", Blue", while a null or empty title becomes an empty
                // string.
                Songs = (from playlistTrack in p.PlaylistTracks
                         join track in db.Tracks
                             on playlistTrack.TrackId equals track.Id
                         orderby playlistTrack.AbsolutePosition
                         select new { playlistTrack, track })
                    .Select(a => new TrackDisplay {
                        Id = a.track.Id,
                        ArtistId = a.track.Album.ArtistId,
                        ArtistName = a.track.Album.Artist.ArtistName,
                        AlbumTitle = String.IsNullOrEmpty(a.track.Album.AlbumTitle) ? String.Empty : ", " + a.track.Album.AlbumTitle,
                        TrackName = a.track.TrackName,
                        AbsolutePosition = a.playlistTrack.AbsolutePosition
                    })
                    .ToList();
            }
        }
    }
}
