/*
 * Shows one album and plays its tracks. Before activation, SelectedAlbumId must be set. OnActivate
 * then reads that album from the database and fills the header, id, title, artist and a track list
 * sorted by track number. Tapping a track or choosing PlayAll first awaits
 * AuthService.EnsureAuthorized and stops if that fails. After that, MusicManager gets a playlist
 * for the album with a starting position, StopThenPlay is called, and the app navigates to
 * PlaySongPageViewModel. The parameterless constructor fills sample values only in design mode.
 */
namespace Fensalix.App.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Caliburn.Micro;
    using Framework;
    using Fensalix.App.Models;
    using Fensalix.Core;
    using Fensalix.Core.Model;
    using Fensalix.Core.Services;
    using Services;
    using Telerik.Windows.Controls;

    public class AlbumDetailPageViewModel : ExtendedScreen
    {
        private string _header;
        private int _id;
        private string _albumTitle;
        private string _artistName;
        private List<TrackDisplay> _songs;

        /// <summary>
        /// Outside the designer this returns at once and leaves every property unset until
        /// OnActivate runs.
        /// </summary>
        public AlbumDetailPageViewModel()
        {
            if (!Execute.InDesignMode)
            {
                return;
            }

            Header = "This is the Album Title".ToUpper();
            AlbumTitle = "This is the Album Title";
            ArtistName = "Artistpoo";
            Songs = DesignData.SongsDesignData().ToList();
        }

        public AlbumDetailPageViewModel(
            IPhoneService phoneService, 
            INavigationService navigationService, 
            IProgressService progressService, 
            IBusyWatcher busyWatcher,
            ISharedData sharedData,
            IAuthService authService,
            ISyncService syncService,
            IMusicManager musicManager)
            : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
        {
            DisplayName = "songs";
        }

        /// <summary>
        /// Only OnActivate reads this value, so changing it after activation has no effect until
        /// the screen is activated again.
        /// </summary>
        public int SelectedAlbumId { get; set; }

        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                NotifyOfPropertyChange(() => Header);
            }
        }

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                NotifyOfPropertyChange(() => Id);
            }
        }
        
        public string AlbumTitle
        {
            get
            {
                return _albumTitle;
            }
            set
            {
                _albumTitle = value;
                NotifyOfPropertyChange(() => AlbumTitle);
            }
        }
        
        public string ArtistName
        {
            get
            {
                return _artistName;
            }
            set
            {
                _artistName = value;
                NotifyOfPropertyChange(() => ArtistName);
            }
        }
        
        public List<TrackDisplay> Songs
        {
            get
            {
                return _songs;
            }
            set
            {
                _songs = value;
                NotifyOfPropertyChange(() => Songs);
            }
        }
        
        /// <summary>
        /// Clearing the selection raises this handler again with no added items, and the early
        /// return handles that call. Because nothing stays selected, tapping the same track again
        /// still counts as a new selection.
        /// </summary>
        public void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var song = e.AddedItems[0] as TrackDisplay;
            var list = sender as RadDataBoundListBox;
            list.SelectedItem = null;

            Play(song);
        }

        public async void Play(TrackDisplay trackDisplay)
        {
            var connected = await AuthService.EnsureAuthorized();
            if (!connected)
            {
                return;
            }

            // This is the position in Songs, not TrackNumber. Songs is sorted by TrackNumber, so
            // tapping the third row gives 2 even if the album's numbering starts at 5.
            var trackNumber = Songs.IndexOf(trackDisplay);

            MusicManager.InitPlaylist(null, trackDisplay.AlbumId, null, null, trackNumber);
            StopThenPlay();

            NavigationService.UriFor<PlaySongPageViewModel>().Navigate();
        }

        public async void PlayAll()
        {
            var connected = await AuthService.EnsureAuthorized();
            if (!connected)
            {
                return;
            }

            // Plays the whole album from position 0. Id is the album id that OnActivate loaded.
            MusicManager.InitPlaylist(null, Id, null, null, 0);
            StopThenPlay();

            NavigationService.UriFor<PlaySongPageViewModel>().Navigate();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // The context is disposed at the end of this block. ToList therefore runs inside it,
            // so every Album and Artist navigation property is read while the context is still
            // open.
            using (var context = DbFactory.Get(true))
            {
                var album = context.FindAlbum(SelectedAlbumId);

                // The header is the album title in upper case, for example "Division" gives
                // "DIVISION".
                Header = album.AlbumTitle.ToUpper();
                Id = album.Id;
                AlbumTitle = album.AlbumTitle;
                ArtistName = album.Artist.ArtistName;
                // Each track is projected into a TrackDisplay and then ordered by TrackNumber, so
                // tracks stored as 3, 1, 2 appear as 1, 2, 3.
                Songs = album.Tracks.Select(t => new TrackDisplay
                    {
                        Id = t.Id,
                        ArtistId = t.Album.ArtistId,
                        ArtistName = t.Album.Artist.ArtistName,
                        AlbumId = t.AlbumId,
                        AlbumTitle = t.Album.AlbumTitle,
                        TrackName = t.TrackName,
                        TrackNumber = t.TrackNumber
                    }).OrderBy(t => t.TrackNumber)
                    .ToList();
            }
        }
    }
}
