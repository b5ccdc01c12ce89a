/*
 * Shows the library's albums as a grouped jump list and lets the user open or play one.
 * Initialization calls LoadData, which builds AlbumDisplay rows from the database on a background
 * task and assigns them to Albums, whose change notification refreshes the bound view. The album
 * list is grouped by a descriptor keyed on each title's NameKey. Selecting an album opens its
 * detail page. Play first checks authorization, then sets up the playlist, restarts playback and
 * opens the now-playing page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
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
    public class AlbumsViewModel : JumpListScreen
    {
        private List<AlbumDisplay> _albums;

        public AlbumsViewModel()
        {
            // This constructor is used by the designer, so grouping is added only in design mode;
            // at runtime it adds no descriptor.
            if (Execute.InDesignMode)
            {
                var albumsDescriptor = new GenericGroupDescriptor<AlbumDisplay, string>(
                    a => a.AlbumTitle.NameKey());

                GroupDescriptors.Add(albumsDescriptor);
            }
        }

        public AlbumsViewModel(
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
            DisplayName = "albums";

            var albumsDescriptor = new GenericGroupDescriptor<AlbumDisplay, string>(
                a => a.AlbumTitle.NameKey());

            GroupDescriptors.Add(albumsDescriptor);
        }

        public List<AlbumDisplay> Albums
        {
            get { return _albums; }
            set
            {
                // Only replacing the whole list raises a notification, because a plain List
                // reports nothing when its contents change.
                _albums = value;
                NotifyOfPropertyChange(() => Albums);
            }
        }

        public void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events that only remove a selection, such as the one caused by clearing SelectedItem
            // below, carry no added items and are ignored.
            if (e.AddedItems.Count == 0) return;

            AlbumDisplay selectedAlbum = e.AddedItems[0] as AlbumDisplay;

            var jumpList = sender as RadJumpList;
            // Clearing the selection lets the same album be tapped again after the user comes back
            // to this page.
            if (jumpList != null) jumpList.SelectedItem = null;

            NavigationService
                .UriFor<AlbumDetailPageViewModel>()
                .WithParam(p => p.SelectedAlbumId, selectedAlbum.Id)
                .Navigate();
        }

        public async void Play(AlbumDisplay albumDisplay)
        {
            // If authorization fails, nothing is played and no navigation happens.
            var authorized = await AuthService.EnsureAuthorized();
            if (authorized)
            {
                // The playlist always starts at track index 0 with shuffle off.
                MusicManager.InitPlaylist(albumId: albumDisplay.Id, currentTrackNumber: 0, isShuffling: false);

                StopThenPlay();

                NavigationService
                    .UriFor<PlaySongPageViewModel>()
                    .Navigate();
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            LoadData();
        }

        public override async void LoadData()
        {
            base.LoadData();

            // The query runs on a worker thread, and the await resumes on the calling context
            // before Albums is assigned.
            Albums = await TaskEx.Run(() => GetAlbumDisplays());
        }

        private List<AlbumDisplay> GetAlbumDisplays()
        {
            // Takes a busy ticket, which RemoveWatch below releases once the query has finished.
            BusyWatcher.GetTicket();
            // Tracking is turned off because the results are only read and are never written back.
            var ctx = DbFactory.Get(objectTrackingEnabled: false);

            var albumsQuery = from a in ctx.Albums
                     orderby a.AlbumTitle
                     select new AlbumDisplay
                                {
                                    Id = a.Id,
                                    AlbumTitle = a.AlbumTitle,
                                    AlbumYear = a.AlbumYear,
                                    AlbumArtist = a.Artist.ArtistName
                                };

            // ToList runs the query while the context is still open, so it has to come before
            // Dispose.
            var albumDisplays = albumsQuery.ToList<AlbumDisplay>();

            ctx.Dispose();

            BusyWatcher.RemoveWatch();

            return albumDisplays;
        }
    }
}
