using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core.Services;
using Telerik.Windows.Controls;

namespace Fensalix.App.ViewModels
{
    /// <summary>
    /// Songs pivot of the artist page, listing SharedData.ArtistSongs; a tapped song plays the
    /// artist from there.
    /// </summary>
    public class SongsDetailViewModel : ExtendedScreen
    {
        public SongsDetailViewModel()
        {
            // Design-time only, like AlbumsDetailViewModel.
            if (Execute.InDesignMode)
            {
                SharedData = new SharedData
                                 {
                                     ArtistAlbums = DesignData.AlbumsDesignData().ToList(),
                                     ArtistSongs = DesignData.SongsDesignData().ToList()
                                 };
            }
        }

        public SongsDetailViewModel(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData,
                                IAuthService authService, ISyncService syncService, IMusicManager musicManager)
            : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
        {
            DisplayName = "songs";
        }

        public void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var song = e.AddedItems[0] as TrackDisplay;
            var listBox = sender as RadDataBoundListBox;
            // Clearing raises this handler again with nothing added, which the check above ignores.
            if (listBox != null) listBox.SelectedItem = null;

            Play(song);
        }

        public async void Play(TrackDisplay trackDisplay)
        {
            if (!await AuthService.EnsureAuthorized()) return;

            // The song's position in the artist's list is the start index of the artist playlist.
            var trackNumber = SharedData.ArtistSongs.IndexOf(trackDisplay);

            MusicManager.InitPlaylist(artistId: trackDisplay.ArtistId, currentTrackNumber: trackNumber);
            StopThenPlay();

            NavigationService.UriFor<PlaySongPageViewModel>().Navigate();
        }
    }
}
