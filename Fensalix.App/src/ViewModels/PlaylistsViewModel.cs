/*
 * Lists all playlists ordered by name with their track counts, opens a playlist's detail page on
 * selection and starts playback for a playlist. On first initialization LoadData queries the
 * database on a background task and assigns Playlists, whose change notification updates the bound
 * list. Play waits for authorization, then sets up the music manager with the playlist type, the
 * playlist id and the shared shuffle flag before opening the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core.Extensions;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Telerik.Windows.Controls;

namespace Fensalix.App.ViewModels
{
	public class PlaylistsViewModel : ExtendedScreen
	{
		public PlaylistsViewModel()
		{
			if (Execute.InDesignMode == false)
			{
			}
		}

		public PlaylistsViewModel(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData, IAuthService authService, ISyncService syncService, IMusicManager musicManager) : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
		{
			DisplayName = "playlists";
		}

		private List<PlaylistDisplay> _playlists;
		public List<PlaylistDisplay> Playlists
		{
			get { return _playlists; }
			set
			{
				_playlists = value;
				NotifyOfPropertyChange(() => Playlists);
			}
		}

		public void SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            var playlistDisplay = e.AddedItems[0] as PlaylistDisplay;
            // The cast yields null for an item of another type, and the handler then returns
            // instead of navigating.
            if (playlistDisplay == null)
            {
                return;
            }
			var listBox = sender as RadDataBoundListBox;
			if (listBox != null)
			{
				// Clearing the selection raises this event again with no added items, which the
				// first check returns from, and lets the same playlist be chosen again.
				listBox.SelectedItem = null;
			}

			NavigationService.UriFor<PlaylistDetailPageViewModel>().WithParam(p => p.SelectedPlaylistId, playlistDisplay.Id).Navigate();
		}

		public async void Play(PlaylistDisplay playlistDisplay)
		{
			var isAuthorized = await AuthService.EnsureAuthorized();
			if (isAuthorized == false)
			{
				return;
			}

			MusicManager.InitPlaylist(PlaylistType.Playlist, playlistDisplay.Id, 0, SharedData.IsShuffling, null);
			StopThenPlay();

			// Passes PlaylistType.Playlist as a navigation parameter to the player page.
			NavigationService.UriFor<PlaySongPageViewModel>().WithParam(p => p.PlaylistType, PlaylistType.Playlist).Navigate();
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			LoadData();
		}

		public override async void LoadData()
		{
			base.LoadData();
			// GetPlaylists runs on a thread-pool task, and the result is assigned after the await
			// completes.
			Playlists = await TaskEx.Run(new Func<List<PlaylistDisplay>>(GetPlaylists));
		}

		/// <summary>
		/// Holds a busy ticket while the query runs and projects each playlist row to a
		/// PlaylistDisplay with its id, name and track count, ordered by name.
		/// </summary>
		private List<PlaylistDisplay> GetPlaylists()
		{
			BusyWatcher.GetTicket();
			var db = DbFactory.Get();
			var list = from p in db.Playlists orderby p.PlaylistName select new PlaylistDisplay
			{
				Id = p.Id,
				PlaylistName = p.PlaylistName,
				TrackCount = p.TrackCount
			};
			// Materializes the deferred query while the database context is still open, before it
			// is disposed.
			var result = list.ToList<PlaylistDisplay>();

			db.Dispose();
            BusyWatcher.RemoveWatch();
		    return result;
		}
	}
}
