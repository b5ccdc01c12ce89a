/*
 * Lists every artist by name in a jump list grouped on NameKey of the artist name, opens an
 * artist's detail page on selection and starts playback for an artist. On first initialization
 * LoadData runs the database query on a background task and assigns Artists, whose change
 * notification updates the bound view. Play only proceeds once authorization succeeds.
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
using Telerik.Windows.Data;

namespace Fensalix.App.ViewModels
{
	public class ArtistsViewModel : JumpListScreen
    {
		/// <summary>
		/// Design-time constructor: the grouping descriptor is added only in design mode, and at
		/// run time it returns without one.
		/// </summary>
		public ArtistsViewModel() {
            if (Execute.InDesignMode == false) {
				return;
			}
			GroupDescriptors.Add(new GenericGroupDescriptor<ArtistDisplay, string>(a => a.ArtistName.NameKey()));
		}

        public ArtistsViewModel(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData, IAuthService authService, ISyncService syncService, IMusicManager musicManager) : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager) {
			DisplayName = "artists";
			GroupDescriptors.Add(new GenericGroupDescriptor<ArtistDisplay, string>(a => a.ArtistName.NameKey()));
		}

		private List<ArtistDisplay> _artists;
		public List<ArtistDisplay> Artists
		{
			get { return _artists; }
			set
			{
				_artists = value;
				NotifyOfPropertyChange(() => Artists);
			}
		}

		public void SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Setting SelectedItem to null below raises this event again with no added items, and
			// this check ends that second call.
			if (e.AddedItems.Count == 0)
			{
				return;
			}
			var artistDisplay = e.AddedItems[0] as ArtistDisplay;
			var artistsListView = sender as RadJumpList;
			if (artistsListView != null)
			{
				// Clearing the selection lets the same artist be tapped again and raise a new
				// change.
				artistsListView.SelectedItem = null;
			}

			NavigationService.UriFor<ArtistDetailPageViewModel>().WithParam(p => p.SelectedArtistId, artistDisplay.Id).Navigate();
		}

		public async void Play(ArtistDisplay artistDisplay)
		{
			var isAuthorized = await AuthService.EnsureAuthorized();
			if (isAuthorized == false)
			{
				return;
			}

			// Builds the play queue from the artist id before stopping and restarting playback,
			// then the player page opens.
			MusicManager.InitPlaylist(artistDisplay.Id);
			StopThenPlay();

			NavigationService.UriFor<PlaySongPageViewModel>().Navigate();
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			LoadData();
		}

		/// <summary>
		/// Runs base.LoadData first, then GetArtists on a thread-pool task, and assigns Artists
		/// after the await completes.
		/// </summary>
		public override async void LoadData()
		{
            base.LoadData();
            Artists = await TaskEx.Run(new Func<List<ArtistDisplay>>(GetArtists));
		}

		/// <summary>
		/// Holds a busy ticket while the query runs and projects each artist row to an
		/// ArtistDisplay ordered by name.
		/// </summary>
		private List<ArtistDisplay> GetArtists()
		{
			BusyWatcher.GetTicket();
			var db = DbFactory.Get();

			var list = from a in db.Artists
					   orderby a.ArtistName
					   select new ArtistDisplay
					   {
						   Id = a.Id,
						   ArtistName = a.ArtistName,
					   };
			// ToList runs the deferred query, so it has to come before the database is disposed.
			var result = list.ToList();
			db.Dispose();
			BusyWatcher.RemoveWatch();
			return result;
		}

	}

}
