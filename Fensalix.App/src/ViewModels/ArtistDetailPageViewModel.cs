/*
 * Builds an artist's detail page from the artist with id SelectedArtistId, which must be set
 * before the page is activated. At construction the albums and songs child view models join the
 * conductor's Items. Each activation reads the artist from the database, shows its name in upper
 * case as the header, and rebuilds two display lists. The lists reach the children only through
 * SharedData, not by being passed to them.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Fensalix.App.Framework;
using Fensalix.App.Models;
using Fensalix.App.Services;
using Fensalix.Core.Model;
using Fensalix.Core.Services;

namespace Fensalix.App.ViewModels
{
    public class ArtistDetailPageViewModel : ExtendedConductor<IScreen>
    {
        private string _header;

        public ArtistDetailPageViewModel(IPhoneService phoneService, INavigationService navigationService, IProgressService progressService, IBusyWatcher busyWatcher, ISharedData sharedData, IAuthService authService, ISyncService syncService, IMusicManager musicManager, AlbumsDetailViewModel albumsDetailViewModel, SongsDetailViewModel songsDetailViewModel) : base(phoneService, navigationService, progressService, busyWatcher, sharedData, authService, syncService, musicManager)
        {
            // Items is added to in this order, albums first and songs second.
            Items.Add(albumsDetailViewModel);
            Items.Add(songsDetailViewModel);
        }

        #region Properties
        public int SelectedArtistId { get; set; }
        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                NotifyOfPropertyChange(() => Header);
            }
        }
        #endregion Properties

        protected override void OnActivate()
        {
            base.OnActivate();
            using (var db = DbFactory.Get(true))
            {
                // The artist is used without a null check, so the id must match a stored artist.
                var selectedArtist = db.FindArtist(SelectedArtistId);
                Header = selectedArtist.ArtistName.ToUpper();

                // Keeps only albums whose ArtistId is this artist's id, then sorts newest year
                // first and breaks ties by title. For example, (2019 "B"), (2015 "C") and (2019
                // "A") come out as A, B, C.
                SharedData.ArtistAlbums = selectedArtist.Albums
                    .Where(a => a.ArtistId == selectedArtist.Id)
                    .OrderByDescending(a => a.AlbumYear)
                    .ThenBy(a => a.AlbumTitle)
                    .Select(a => new AlbumDisplay
                    {
                        Id = a.Id,
                        AlbumTitle = a.AlbumTitle,
                        AlbumYear = a.AlbumYear,
                        AlbumArtist = a.Artist.ArtistName
                    }).ToList();
                // Collects the tracks of every album of the artist and sorts them by name only.
                // ArtistName is left unset because the whole list belongs to a single artist.
                SharedData.ArtistSongs = selectedArtist.Albums
                    .SelectMany(a => a.Tracks)
                    .OrderBy(t => t.TrackName)
                    .Select(t => new TrackDisplay
                    {
                        Id = t.Id,
                        ArtistId = t.Album.ArtistId,
                        AlbumTitle = t.Album.AlbumTitle,
                        TrackName = t.TrackName
                    }).ToList();
            }
        }
    }
}
