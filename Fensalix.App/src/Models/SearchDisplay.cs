/*
 * Carries a search result of any kind in one flat shape. Descriptor names the kind, and
 * SearchItemTemplateSelector switches on it to pick a template. The fields are grouped per kind.
 */
namespace Fensalix.App.Models {
    public class SearchDisplay {
        public string Descriptor { get; set; }

        // Artists
        public int ArtistId { get; set; }
        public string ArtistName { get; set; }

        // Albums
        public int AlbumId { get; set; }
        public string AlbumTitle { get; set; }
        /// <summary>
        /// Nullable, so an unknown year can stay null instead of 0.
        /// </summary>
        public int? AlbumYear { get; set; }
        public string AlbumArtist { get; set; }

        // Tracks
        public System.Guid TrackId { get; set; }
        public string TrackName { get; set; }

        // Playlists
        public System.Guid PlaylistId { get; set; }
        public string PlaylistName { get; set; }
        /// <summary>
        /// Count of tracks in the playlist, kept beside its id and name.
        /// </summary>
        public int TrackCount { get; set; }

        // Genres
        public int GenreId { get; set; }
        public string GenreName { get; set; }
    }
}
