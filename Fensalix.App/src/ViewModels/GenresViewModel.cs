/*
 * A screen that loads the genres holding at least one track, sorted by name, off the UI thread,
 * and exposes them for binding. Selecting a genre navigates to its detail page with the genre's Id
 * as a query parameter. Play requires authorization, then builds a genre playlist with the shared
 * shuffle setting, restarts playback and opens the play page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Telerik.Windows.Controls;

namespace Fensalix.App.ViewModels
{
	/// <summary>
	/// Lists the genres that have songs by name; tapping one opens its detail page, and Play starts
	/// it after sign-in.
	/// </summary>
	public class GenresViewModel : ExtendedScreen
	{
		public GenresViewModel()
		{
		}

		public GenresViewModel(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData, IAuthService authService, ISyncService syncService, IMusicManager musicManager) : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
		{
			DisplayName = "genres";
		}

		private List<GenreDisplay> _genres;
		public List<GenreDisplay> Genres
		{
			get { return _genres; }
			set
			{
				_genres = value;
				// LoadData replaces the whole list, so this notification is what makes the view
				// rebind.
				NotifyOfPropertyChange(() => Genres);
			}
		}

		public void SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count == 0)
			{
				return;
			}
			var genreDisplay = e.AddedItems[0] as GenreDisplay;
			if (genreDisplay == null)
			{
				return;
			}
			// Clearing the selection lets the same genre be tapped again.
			var listBox = sender as RadDataBoundListBox;
			if (listBox != null)
			{
				listBox.SelectedItem = null;
			}

			// The Id goes into the page URI as a query parameter, and navigation writes it into
			// the detail view model's SelectedGenreId.
			NavigationService.UriFor<GenreDetailPageViewModel>().WithParam(p => p.SelectedGenreId, genreDisplay.Id).Navigate();
		}

		public async void Play(GenreDisplay genreDisplay)
		{
			var isAuthorized = await AuthService.EnsureAuthorized();
			if (isAuthorized == false)
			{
				return;
			}

			MusicManager.InitPlaylist(genreId: genreDisplay.Id, isShuffling: SharedData.IsShuffling);
			StopThenPlay();

			NavigationService.UriFor<PlaySongPageViewModel>().WithParam(p => p.PlaylistType, PlaylistType.Genre).Navigate();
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			LoadData();
		}

		public override async void LoadData()
		{
			base.LoadData();
			// GetGenres runs on a worker thread, and the await resumes on the caller's context, so
			// Genres is set and notified on the UI thread.
			Genres = await TaskEx.Run(new Func<List<GenreDisplay>>(GetGenres));
		}

		private List<GenreDisplay> GetGenres()
		{
			// GetTicket and RemoveWatch bracket the database work so that the busy indicator
			// covers it.
			BusyWatcher.GetTicket();
			var db = DbFactory.Get();
			// Genres without songs, such as an unused "Other", are left out, as in search.
			var list = from g in db.Genres
					   where g.Tracks.Count > 0
					   orderby g.GenreName
					   select new GenreDisplay
					   {
						   Id = g.Id,
						   GenreName = g.GenreName
					   };
			// ToList runs the query now, before the database is disposed on the next line.
			var result = list.ToList();
			db.Dispose();
			BusyWatcher.RemoveWatch();
			return result;
		}
	}
}
