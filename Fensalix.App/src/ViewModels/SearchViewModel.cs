/*
 * Searches the local music database for artists, albums, tracks, playlists and genres whose names
 * contain the search text, and shows the hits as one list grouped by kind in a jump list. Search
 * calls LoadData, which resets the picker items and the single group descriptor keyed on
 * Descriptor, then runs DoLoad on a worker task. DoLoad fills GroupPickerItems as it queries and
 * returns the combined list, which is assigned to SearchDisplays. Tapping a hit opens a detail
 * page by id, or for songs calls Play, which checks authorization, seeds the music manager's
 * playlist and opens the playing page. Search relies on the view reference captured in
 * OnViewAttached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.App.Views;
using Fensalix.Core.Model;
using Fensalix.Core.Services;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace Fensalix.App.ViewModels {
    public class SearchViewModel : ExtendedScreen {
        /// <summary>
        /// One picker entry per result kind, enabled only when that kind has hits; replaced on
        /// every LoadData.
        /// </summary>
        private BindableCollection<GroupPickerItem> _groupPickerItems;
        /// <summary>
        /// Holds the single descriptor that groups results by their Descriptor string.
        /// </summary>
        private BindableCollection<DataDescriptor> _groupDescriptors;
        private string _searchCriteria;
        private List<SearchDisplay> _searchDisplays;

        /// <summary>
        /// Sets only the display name; the services stay unset, so loading, navigation and playback
        /// paths use the injecting constructor instead.
        /// </summary>
        public SearchViewModel() {
            DisplayName = "search";
        }

        public SearchViewModel(IPhoneService phoneService,
                               INavigationService navigationService,
                               IProgressService progressService,
                               IBusyWatcher busyWatcher,
                               ISharedData sharedData,
                               IAuthService authService,
                               ISyncService syncService,
                               IMusicManager musicManager)
            : base(
                phoneService,
                navigationService,
                progressService,
                busyWatcher,
                sharedData,
                authService,
                syncService,
                musicManager) {
            // DoLoad takes and releases its busy ticket through this property.
            BusyWatcher = busyWatcher;
            DisplayName = "search";
        }

        public BindableCollection<GroupPickerItem> GroupPickerItems {
            get { return _groupPickerItems; }
            set {
                _groupPickerItems = value;
                NotifyOfPropertyChange(() => GroupPickerItems);
            }
        }

        public BindableCollection<DataDescriptor> GroupDescriptors {
            get { return _groupDescriptors; }
            set {
                _groupDescriptors = value;
                NotifyOfPropertyChange(() => GroupDescriptors);
            }
        }

        public SearchView SearchView { get; set; }

        public string SearchCriteria {
            // Null is mapped to an empty string, so the Contains filters in DoLoad receive an
            // empty string rather than null.
            get { return _searchCriteria ?? string.Empty; }
            set {
                _searchCriteria = value;
                NotifyOfPropertyChange(() => SearchCriteria);
            }
        }

        public List<SearchDisplay> SearchDisplays {
            get { return _searchDisplays; }
            set {
                _searchDisplays = value;
                NotifyOfPropertyChange(() => SearchDisplays);
            }
        }

        /// <summary>
        /// LoadData returns at its first await, so focus moves to the jump list before the results
        /// arrive.
        /// </summary>
        public void Search(object sender, System.EventArgs e) {
            LoadData();
            SearchView.radJumpList.Focus();
        }

        /// <summary>
        /// Maps a tapped picker header to the jump list group whose key equals the picker item's
        /// name. For example, tapping "albums" navigates to the group keyed "albums". Only the
        /// first match is used, and with no match DataItemToNavigate is left as it was.
        /// </summary>
        public void OnJumpListGroupPickerItemTap(object sender, GroupPickerItemTapEventArgs e) {
            var radJumpList = sender as RadJumpList;
            if (radJumpList == null) return;
            foreach(var dataGroup in radJumpList.Groups.Where(dataGroup => Equals(((GroupPickerItem) e.DataItem).Name, dataGroup.Key))) {
                e.DataItemToNavigate = dataGroup;
                return;
            }
        }

        /// <summary>
        /// Setting SelectedItem to null raises this handler again with no added items, which the
        /// Count guard ignores. Clearing the selection lets the same hit be tapped again.
        /// </summary>
        public void SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count == 0) return;
            var item = e.AddedItems[0] as SearchDisplay;
            var radJumpList = sender as RadJumpList;
            radJumpList.SelectedItem = null;

            // These strings must match the Descriptor values set in DoLoad, and an unknown value
            // does nothing. Songs start playing at once, while every other kind opens its detail
            // page with its id.
            switch(item.Descriptor) {
                case "artists":
                    NavigationService.UriFor<ArtistDetailPageViewModel>()
                        .WithParam(p => p.SelectedArtistId, item.ArtistId)
                        .Navigate();
                    break;
                case "albums":
                    NavigationService.UriFor<AlbumDetailPageViewModel>()
                        .WithParam(p => p.SelectedAlbumId, item.AlbumId)
                        .Navigate();
                    break;
                case "songs":
                    Play(item);
                    break;
                case "playlists":
                    NavigationService.UriFor<PlaylistDetailPageViewModel>()
                        .WithParam(p => p.SelectedPlaylistId, item.PlaylistId)
                        .Navigate();
                    break;
                case "genres":
                    NavigationService.UriFor<GenreDetailPageViewModel>()
                        .WithParam(p => p.SelectedGenreId, item.GenreId)
                        .Navigate();
                    break;
            }
        }

        /// <summary>
        /// If authorization fails, nothing is changed. Each kind seeds the playlist by its own id,
        /// and only playlists and genres pass the shared shuffle setting with a start index of
        /// zero.
        /// </summary>
        public async void Play(SearchDisplay searchDisplay) {
            if(!await AuthService.EnsureAuthorized())
                return;

            switch(searchDisplay.Descriptor) {
                case "artists":
                    MusicManager.InitPlaylist(artistId: searchDisplay.ArtistId);
                    break;
                case "albums":
                    MusicManager.InitPlaylist(albumId: searchDisplay.AlbumId);
                    break;
                case "songs":
                    // Songs go through the external entry with the kind "Song", the track id as
                    // text and a start position of "0".
                    MusicManager.InitPlaylistExternal("Song", searchDisplay.TrackId.ToString(),
                                                      0.ToString());
                    break;
                case "playlists":
                    MusicManager.InitPlaylist(PlaylistType.Playlist, playlistId: searchDisplay.PlaylistId, currentTrackNumber: 0,
                                              isShuffling: SharedData.IsShuffling);
                    break;
                case "genres":
                    MusicManager.InitPlaylist(genreId: searchDisplay.GenreId, currentTrackNumber: 0,
                                              isShuffling: SharedData.IsShuffling);
                    break;
            }

            // Restarts playback on the newly seeded playlist before the playing page is shown.
            StopThenPlay();
            NavigationService.UriFor<PlaySongPageViewModel>().Navigate();
        }

        /// <summary>
        /// The reference is null when the attached view is not a SearchView.
        /// </summary>
        protected override void OnViewAttached(object view, object context) {
            base.OnViewAttached(view, context);
            SearchView = view as SearchView;
        }

        /// <summary>
        /// The picker and descriptor collections are rebuilt before querying, so a new search never
        /// adds to the entries of the previous one. SortMode None leaves the groups in the order
        /// their items appear rather than sorting the group keys.
        /// </summary>
        public override async void LoadData() {
            GroupPickerItems = new BindableCollection<GroupPickerItem>();

            GroupDescriptors = new BindableCollection<DataDescriptor>();
            var groupDescriptor = new GenericGroupDescriptor<SearchDisplay, string>(a => a.Descriptor);
            groupDescriptor.SortMode = ListSortMode.None;
            GroupDescriptors.Add(groupDescriptor);

            // The queries run on a worker thread, and the assignment after the await raises the
            // change notification for the bound list.
            SearchDisplays = await TaskEx.Run(() => DoLoad());
        }

        private List<SearchDisplay> DoLoad() {
            // Paired with RemoveWatch at the end of this method.
            BusyWatcher.GetTicket();

            var searchDisplays = new List<SearchDisplay>();
            // One context serves all five queries. Each query keeps rows whose name contains
            // SearchCriteria, orders them by that name and materializes them with ToList.
            var db = DbFactory.Get();

            // artists
            var artists = db.Artists
                .Where(a => a.ArtistName.Contains(SearchCriteria))
                .OrderBy(a => a.ArtistName)
                .Select(a => new SearchDisplay {
                    Descriptor = "artists",
                    ArtistId = a.Id,
                    ArtistName = a.ArtistName
                })
                .ToList();
            // A picker item is added for each kind even when it has no hits, so the picker lists
            // five entries in a fixed order, with empty kinds disabled.
            GroupPickerItems.Add(artists.Count > 0
                                     ? new GroupPickerItem {IsEnabled = true, Name = "artists"}
                                     : new GroupPickerItem {IsEnabled = false, Name = "artists"});

            // albums
            var albums = db.Albums
                .Where(a => a.AlbumTitle.Contains(SearchCriteria))
                .OrderBy(a => a.AlbumTitle)
                .Select(a => new SearchDisplay {
                    Descriptor = "albums",
                    AlbumId = a.Id,
                    AlbumTitle = a.AlbumTitle,
                    AlbumYear = a.AlbumYear,
                    AlbumArtist = a.Artist.ArtistName
                })
                .ToList();
            // Album hits carry the artist name read through the album's Artist.
            GroupPickerItems.Add(albums.Count > 0
                                     ? new GroupPickerItem {IsEnabled = true, Name = "albums"}
                                     : new GroupPickerItem {IsEnabled = false, Name = "albums"});

            // tracks
            var tracks = db.Tracks
                .Where(a => a.TrackName.Contains(SearchCriteria))
                .OrderBy(t => t.TrackName)
                .Select(a => new SearchDisplay {
                    Descriptor = "songs",
                    TrackId = a.Id,
                    ArtistName = a.Album.Artist.ArtistName,
                    TrackName = a.TrackName
                })
                .ToList();
            // Track hits are labelled "songs" and take their artist name through the album.
            GroupPickerItems.Add(tracks.Count > 0
                                     ? new GroupPickerItem {IsEnabled = true, Name = "songs"}
                                     : new GroupPickerItem {IsEnabled = false, Name = "songs"});

            // playlists
            var playlists = db.Playlists
                .Where(a => a.PlaylistName.Contains(SearchCriteria))
                .OrderBy(p => p.PlaylistName)
                .Select(p => new SearchDisplay {
                    Descriptor = "playlists",
                    PlaylistId = p.Id,
                    PlaylistName = p.PlaylistName,
                    TrackCount = p.TrackCount,
                })
                .ToList();
            GroupPickerItems.Add(playlists.Count > 0
                                     ? new GroupPickerItem {IsEnabled = true, Name = "playlists"}
                                     : new GroupPickerItem {IsEnabled = false, Name = "playlists"});

            // genres
            var genres = db.Genres
                .Where(a => a.GenreName.Contains(SearchCriteria))
                .Where(g => g.Tracks.Count > 0)
                .OrderBy(g => g.GenreName)
                .Select(genre => new SearchDisplay {
                    Descriptor = "genres",
                    GenreId = genre.Id,
                    GenreName = genre.GenreName
                })
                .ToList();
            // The genre query also drops genres with no tracks, so a matching genre without tracks
            // leaves this entry disabled.
            GroupPickerItems.Add(genres.Count > 0
                                     ? new GroupPickerItem {IsEnabled = true, Name = "genres"}
                                     : new GroupPickerItem {IsEnabled = false, Name = "genres"});

            // With SortMode None, this concatenation order sets the group order: artists, albums,
            // songs, playlists, genres, each group already sorted by name.
            searchDisplays.AddRange(artists);
            searchDisplays.AddRange(albums);
            searchDisplays.AddRange(tracks);
            searchDisplays.AddRange(playlists);
            searchDisplays.AddRange(genres);

            // All five lists are materialized by this point, so disposing the context does not
            // affect the returned items.
            db.Dispose();
            BusyWatcher.RemoveWatch();
            return searchDisplays;
        }
    }
}
