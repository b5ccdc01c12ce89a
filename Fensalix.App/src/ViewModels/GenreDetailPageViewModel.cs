/*
 * Shows the tracks of one genre and starts genre playback when a track is picked. The genre is
 * chosen by SelectedGenreId, which must be set before activation. Each activation reloads the
 * genre name and the track list from the database. Choosing a track asks for authorization first.
 * It then builds a genre playlist that starts at the chosen track's position in Songs, restarts
 * playback and navigates to the play page. Design mode fills the properties with sample data
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Telerik.Windows.Controls;

namespace Fensalix.App.ViewModels
{
    public class GenreDetailPageViewModel : ExtendedScreen
    {
        private string _genreName;
        private IList<TrackDisplay> _songs;

        public GenreDetailPageViewModel()
        {
            // Outside the designer this constructor does nothing. Sample data is loaded only in
            // design mode.
            if (!Execute.InDesignMode)
            {
                return;
            }

            GenreName = "rock";
            Songs = DesignData.PlaylistTrackDesignData().ToList();
        }

        /// <summary>
        /// This constructor is used at runtime. It sets DisplayName to "genres".
        /// </summary>
        public GenreDetailPageViewModel(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData, IAuthService authService, ISyncService syncService, IMusicManager musicManager)
            : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
        {
            DisplayName = "genres";
        }

        #region Properties
        public int SelectedGenreId { get; set; }

        public string GenreName
        {
            get { return _genreName; }
            set
            {
                _genreName = value;
                NotifyOfPropertyChange(() => GenreName);
            }
        }

        public IList<TrackDisplay> Songs
        {
            get { return _songs; }
            set
            {
                _songs = value;
                NotifyOfPropertyChange(() => Songs);
            }
        }
        #endregion Properties

        #region Actions
        /// <summary>
        /// The handler returns as soon as the selection has no added items. That covers the second
        /// SelectionChanged raised when SelectedItem is set to null below.
        /// </summary>
        public async void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // Nothing happens unless authorization succeeds. In that case the list's selection is
            // left as it is.
            if (await AuthService.EnsureAuthorized())
            {
                var selectedItem = e.AddedItems[0] as TrackDisplay;
                // The index is the item's position in Songs, which is sorted by track name. It is
                // used as the starting track number together with the genre id.
                var selectedIndex = Songs.IndexOf(selectedItem);
                var listbox = sender as RadDataBoundListBox;
                // Clearing the selection lets the same track be tapped again later.
                listbox.SelectedItem = null;

                MusicManager.InitPlaylist(genreId: SelectedGenreId, currentTrackNumber: selectedIndex,
                    isShuffling: SharedData.IsShuffling);
                StopThenPlay();
                NavigationService.UriFor<PlaySongPageViewModel>()
                .WithParam(p => p.PlaylistType, PlaylistType.Genre)
                .Navigate();
            }
        }

        #endregion Actions

        protected override void OnActivate()
        {
            base.OnActivate();
            using (var db = DbFactory.Get(true))
            {
                var genre = db.FindGenre(SelectedGenreId);
                // The genre name is shown in lower case, the opposite of the artist page's
                // upper-case header.
                GenreName = genre.GenreName.ToLower();
                // Tracks are sorted by name, matching the order in which indexes are taken in
                // SelectionChanged.
                Songs =genre.Tracks
                    .OrderBy(track => track.TrackName)
                    .Select(track => new TrackDisplay
                    {
                        Id = track.Id,
                        ArtistId = track.Album.ArtistId,
                        ArtistName = track.Album.Artist.ArtistName,
                        AlbumTitle = string.IsNullOrEmpty(track.Album.AlbumTitle) ? string.Empty : ", " + track.Album.AlbumTitle,
                        TrackName = track.TrackName,
                    })
                    .ToList();
            }
        }
    }
}
