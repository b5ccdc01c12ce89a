/*
 * Lists every track in the library in a jump list grouped by a key of the track name, and plays
 * from a tapped track or shuffles all tracks. Loading runs on first initialization. It calls the
 * base LoadData, then runs the database query on a background task and assigns Songs when the task
 * finishes. Both tapping and shuffling go through Play. Play asks for authorization, builds a
 * Songs playlist at the given track number, restarts playback and opens the play page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core.Extensions;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace Fensalix.App.ViewModels
{
    public class SongsViewModel : JumpListScreen
    {
        private List<TrackDisplay> _songs;

        public SongsViewModel()
        {
            // The design-time constructor groups by album title. The runtime one groups by track
            // name.
            if (!Execute.InDesignMode)
            {
                return;
            }

            GroupDescriptors.Add(new GenericGroupDescriptor<TrackDisplay, string>(a => a.AlbumTitle.NameKey()));
        }

        public SongsViewModel(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData, IAuthService authService, ISyncService syncService, IMusicManager musicManager)
            : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
        {
            // The base constructor already receives syncService, and the property is assigned
            // again here.
            SyncService = syncService;
            DisplayName = "songs";
            GroupDescriptors.Add(new GenericGroupDescriptor<TrackDisplay, string>(a => a.TrackName.NameKey()));
        }

        #region Properties

        public List<TrackDisplay> Songs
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
        public void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // The index in the name-sorted Songs list becomes the playlist's starting track
            // number.
            var selectedItem = e.AddedItems[0] as TrackDisplay;
            var selectedIndex = Songs.IndexOf(selectedItem);
            var listbox = sender as RadJumpList;
            // Setting SelectedItem to null raises another SelectionChanged with no added items,
            // which the early return ignores.
            listbox.SelectedItem = null;
            Play(selectedIndex);
        }

        public void ShuffleAll()
        {
            // The shuffle flag is stored in SharedData and stays set after this call. Later plays
            // from SelectionChanged also pass it as true.
            SharedData.IsShuffling = true;
            Play(0);
        }

        #endregion Actions


        #region Privates
        /// <summary>
        /// Play is async void, so callers return before authorization finishes. When authorization
        /// fails, no playlist is built and no navigation happens.
        /// </summary>
        private async void Play(int currentTrackNumber)
        {
            if (await AuthService.EnsureAuthorized())
            {
                MusicManager.InitPlaylist(PlaylistType.Songs, currentTrackNumber: currentTrackNumber,
                    isShuffling: SharedData.IsShuffling);
                StopThenPlay();

                NavigationService.UriFor<PlaySongPageViewModel>()
                .WithParam(p => p.PlaylistType, PlaylistType.Songs)
                .Navigate();
            }
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // OnInitialize runs once per screen instance, so the library is queried once unless
            // LoadData is called again.
            LoadData();
        }

        public override async void LoadData()
        {
            BaseLoadData();
            // The query runs inside TaskEx.Run off the calling thread. Songs is assigned after the
            // await, and the property change notification fires at that point.
            Songs = await TaskEx.Run(() => ExecuteLoadData());
        }

        private List<TrackDisplay> ExecuteLoadData()
        {
            // A busy ticket is taken before opening the database and removed after disposing it,
            // so it brackets the whole query.
            BusyWatcher.GetTicket();
            var db = DbFactory.Get(false);
            // The query fills in only Id, ArtistName and TrackName. AlbumTitle and ArtistId stay
            // unset here.
            var result = db.Tracks.OrderBy(t => t.TrackName).Select(t => new TrackDisplay
            {
                Id = t.Id,
                ArtistName = t.Album.Artist.ArtistName,
                TrackName = t.TrackName
            }).ToList();
            db.Dispose();
            BusyWatcher.RemoveWatch();
            return result;
        }

        private void BaseLoadData()
        {
            // Calls the base class LoadData, which this class overrides, before the data is
            // fetched.
            base.LoadData();
        }
        #endregion Privates
    }
}
