/*
 * Base screen for the app's view models. It holds the shared services, exposes the one background
 * audio player, and turns a display model into a pinned Start tile. Derived screens pass their
 * services through the protected constructor; the parameterless constructor leaves every service
 * property null until something sets it. PinToStart picks a branch by model type or by a
 * SearchDisplay's Descriptor. For artist, album and song tiles it awaits TryFetchArt, then builds
 * a deep link from Constants.PinToStartUrl and hands the tile data and link to LiveTileHelper.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;
using Caliburn.Micro;
using Fensalix.App.Services;
using Fensalix.App.Models;
using Fensalix.Core.Services;
using Fensalix.Core;
using Telerik.Windows.Controls;
using AsyncCtpThreadingExtensions = Microsoft.Experimental.Threading.AsyncCtpThreadingExtensions;

namespace Fensalix.App.Framework
{
    public class ExtendedScreen : Screen, ILoadData
    {
        public ExtendedScreen() {
        }

        protected ExtendedScreen(IPhoneService phoneService,
                                 INavigationService navigationService,
                                 IProgressService progressService,
                                 IBusyWatcher busyWatcher,
                                 ISharedData sharedData,
                                 IAuthService authService,
                                 ISyncService syncService,
                                 IMusicManager musicManager) {
            PhoneService = phoneService;
            NavigationService = navigationService;
            ProgressService = progressService;
            BusyWatcher = busyWatcher;
            SharedData = sharedData;
            AuthService = authService;
            SyncService = syncService;
            MusicManager = musicManager;
        }

        public IPhoneService PhoneService { get; set; }
        public INavigationService NavigationService { get; set; }
        public IProgressService ProgressService { get; set; }
        public IBusyWatcher BusyWatcher { get; set; }
        public ISharedData SharedData { get; set; }
        public IAuthService AuthService { get; set; }
        public ISyncService SyncService { get; set; }
        public IMusicManager MusicManager { get; set; }

        /// <summary>
        /// Player, PlayerState and AudioTrack read BackgroundAudioPlayer.Instance on every access,
        /// so each reflects the player's current state rather than a cached value.
        /// </summary>
        public BackgroundAudioPlayer Player {
            get { return BackgroundAudioPlayer.Instance; }
        }

        public PlayState PlayerState {
            get { return BackgroundAudioPlayer.Instance.PlayerState; }
        }

        public AudioTrack AudioTrack {
            get { return BackgroundAudioPlayer.Instance.Track; }
        }

        /// <summary>
        /// The progress indicator is shown on entry and hidden only after the chosen branch has
        /// finished, including any art download it awaits.
        /// </summary>
        public async void PinToStart(object displayModel) {
            ProgressService.Show(true);

            string linkUrl = null;
            RadExtendedTileData livetileData = null;

            // Each branch accepts either its dedicated display type or a SearchDisplay whose
            // Descriptor is "artists", "albums", "songs", "playlists" or "genres". The branches
            // are tested in that order and the first match wins.
            if (displayModel is ArtistDisplay || (displayModel is SearchDisplay && ((SearchDisplay)displayModel).Descriptor == "artists")) {
                int artistId;
                string artistName;

                if (displayModel is SearchDisplay) {
                    SearchDisplay sd = (SearchDisplay)displayModel;
                    artistId = sd.ArtistId;
                    artistName = sd.ArtistName;
                } else {
                    ArtistDisplay ad = (ArtistDisplay)displayModel;
                    artistId = ad.Id;
                    artistName = ad.ArtistName;
                }

                ProgressService.Show(true, "fetching artist art");

                var artworkUri = await TryFetchArt(ArtType.Artist, artistId);
                // The format receives the route word, the kind of item, its id and a trailing 0.
                // For artist 42 that is ("PinToStart", "Artist", 42, 0); the resulting link's
                // shape comes entirely from Constants.PinToStartUrl.
                linkUrl = String.Format(Constants.PinToStartUrl, "PinToStart", "Artist", artistId, 0);

                livetileData = new RadExtendedTileData {
                    Title = artistName,
                    BackgroundImage = artworkUri
                };

            } else if (displayModel is AlbumDisplay || (displayModel is SearchDisplay && ((SearchDisplay)displayModel).Descriptor == "albums")) {
                int albumId;
                string albumTitle;
                string artistName;

                if (displayModel is SearchDisplay) {
                    SearchDisplay sd = (SearchDisplay)displayModel;
                    albumId = sd.AlbumId;
                    albumTitle = sd.AlbumTitle;
                    artistName = sd.AlbumArtist;
                } else {
                    AlbumDisplay ad = (AlbumDisplay)displayModel;
                    albumId = ad.Id;
                    albumTitle = ad.AlbumTitle;
                    artistName = ad.AlbumArtist;
                }

                var artworkUri = await TryFetchArt(ArtType.Album, albumId);
                linkUrl = String.Format(Constants.PinToStartUrl, "PinToStart", "Album", albumId, 0);

                livetileData = new RadExtendedTileData { 
                    Title = albumTitle,
                    BackContent = artistName,
                    BackgroundImage = artworkUri
                };

            } else if (displayModel is TrackDisplay || (displayModel is SearchDisplay && ((SearchDisplay)displayModel).Descriptor == "songs")) {
                int albumId;
                Guid id;
                string trackName;
                string albumTitle;
                string artistName;

                if (displayModel is SearchDisplay) {
                    SearchDisplay sd = (SearchDisplay)displayModel;
                    albumId = sd.AlbumId;
                    id = sd.TrackId;
                    trackName = sd.TrackName;
                    albumTitle = sd.AlbumTitle;
                    artistName = sd.ArtistName;
                } else {
                    TrackDisplay td = (TrackDisplay)displayModel;
                    albumId = td.AlbumId;
                    id = td.Id;
                    trackName = td.TrackName;
                    albumTitle = td.AlbumTitle;
                    artistName = td.ArtistName;
                }

                // A song tile uses its album's art, fetched by the track's album id, while the
                // link carries the track's Guid.
                var artworkUri = await TryFetchArt(ArtType.Album, albumId);
                linkUrl = String.Format(Constants.PinToStartUrl, "PinToStart", "Song", id, 0);

                livetileData = new RadExtendedTileData {
                    Title = trackName,
                    BackTitle = albumTitle,
                    BackContent = artistName,
                    BackgroundImage = artworkUri
                };

            } else if (displayModel is PlaylistDisplay || (displayModel is SearchDisplay && ((SearchDisplay)displayModel).Descriptor == "playlists")) {
                Guid id;
                string playlistName;
                int? trackCount;

                if (displayModel is SearchDisplay) {
                    SearchDisplay sd = (SearchDisplay)displayModel;
                    id = sd.PlaylistId;
                    playlistName = sd.PlaylistName;
                    trackCount = sd.TrackCount;
                } else {
                    PlaylistDisplay pd = (PlaylistDisplay)displayModel;
                    id = pd.Id;
                    playlistName = pd.PlaylistName;
                    trackCount = pd.TrackCount;
                }

                // Playlist and genre tiles fetch no art, so they get no background image. The
                // playlist Count comes from trackCount and may be null.
                linkUrl = String.Format(Constants.PinToStartUrl, "PinToStart", "Playlist", id, 0);

                livetileData = new RadExtendedTileData {
                    Title = playlistName,
                    Count = trackCount,
                    BackContent = "Playlist"
                };

            } else if (displayModel is GenreDisplay || (displayModel is SearchDisplay && ((SearchDisplay)displayModel).Descriptor == "genres")) {
                int id;
                string genreName;

                if (displayModel is SearchDisplay) {
                    SearchDisplay sd = (SearchDisplay)displayModel;
                    id = sd.GenreId;
                    genreName = sd.GenreName;
                } else {
                    GenreDisplay gd = (GenreDisplay)displayModel;
                    id = gd.Id;
                    genreName = gd.GenreName;
                }

                linkUrl = String.Format(Constants.PinToStartUrl, "PinToStart", "Genre", id, 0);

                livetileData = new RadExtendedTileData { 
                    Title = genreName,
                    BackContent = "Genre" 
                }; 

            }

            // When displayModel matches no branch (null, another type, or a SearchDisplay with
            // another Descriptor), the link falls back to the main page and livetileData is still
            // null when passed on.
            if (linkUrl == null)
                linkUrl = "/MainPage.xaml";

            ProgressService.Hide();
            LiveTileHelper.CreateOrUpdateTile(livetileData, new Uri(linkUrl, UriKind.Relative));
        }

        /// <summary>
        /// Asks SyncService to download artist art for ArtType.Artist and album art for any other
        /// ArtType. Every exception is swallowed, so the Uri is returned whether or not the
        /// download succeeded. The path depends only on id, built by Helper.GetArtUri under
        /// Constants.IsoStore + Constants.ShellContentBasePath, not on artType.
        /// </summary>
        protected async Task<Uri> TryFetchArt(ArtType artType, int id) {
            try {
                switch (artType) {
                    case ArtType.Artist:
                        await SyncService.GetArtistTileArtAsync(id);
                        break;
                    default:
                        await SyncService.GetAlbumTileArtAsync(id);
                        break;
                }
            } catch { }

            return Helper.GetArtUri(Constants.IsoStore + Constants.ShellContentBasePath, id);
        }

        /// <summary>
        /// A playing or paused player is stopped first, so Play always runs from a non-playing
        /// state; in any other state Play is called directly.
        /// </summary>
        protected void StopThenPlay() {
            if (PlayerState == PlayState.Playing || PlayerState == PlayState.Paused)
                Player.Stop();
            Player.Play();
        }

        /// <summary>
        /// Empty default for ILoadData; subclasses override it to load their own data.
        /// </summary>
        public virtual void LoadData() {
            
        }
    }
}
