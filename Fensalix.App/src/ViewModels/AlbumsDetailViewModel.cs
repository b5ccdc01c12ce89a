/*
 * Backs an albums list: tapping an album opens its detail page, while Play checks authorization,
 * builds a playlist from the album, restarts playback and opens the playing page. The
 * parameterless constructor fills SharedData with sample albums and songs only in design mode, and
 * at run time the services arrive through the second constructor and are passed to ExtendedScreen.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core;
using Fensalix.Core.Services;
using Telerik.Windows.Controls;

namespace Fensalix.App.ViewModels
{
    public class AlbumsDetailViewModel : ExtendedScreen
    {
        public AlbumsDetailViewModel()
        {
            if (Execute.InDesignMode)
            {
                SharedData = new SharedData
                                 {
                                     ArtistAlbums = DesignData.AlbumsDesignData().ToList(),
                                     ArtistSongs = DesignData.SongsDesignData().ToList()
                                 };
            }
        }

        public AlbumsDetailViewModel(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData,
                                IAuthService authService, ISyncService syncService, IMusicManager musicManager)
            : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
        {
            DisplayName = "albums";
        }

        /// <summary>
        /// Does nothing more when EnsureAuthorized yields false; otherwise the playlist is set
        /// before StopThenPlay, so playback restarts on this album.
        /// </summary>
        public async void Play(AlbumDisplay albumDisplay)
        {
            var isAuthorized = await AuthService.EnsureAuthorized();

            if (!isAuthorized) return;

            MusicManager.InitPlaylist(albumId: albumDisplay.Id);
            StopThenPlay();

            NavigationService.UriFor<PlaySongPageViewModel>().Navigate();
        }

        public void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with none added.
            if (e.AddedItems.Count == 0) return;
            var albumDisplay = e.AddedItems[0] as AlbumDisplay;

            // Clearing the selection lets the same album be tapped again to reopen it.
            var listBox = sender as RadDataBoundListBox;
            if (listBox != null) listBox.SelectedItem = null;

            // The detail page receives the album only as its Id.
            NavigationService.UriFor<AlbumDetailPageViewModel>()
                .WithParam(p => p.SelectedAlbumId, albumDisplay.Id).Navigate();
        }
    }
}
