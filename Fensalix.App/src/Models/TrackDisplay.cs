using System;

namespace Fensalix.App.Models
{
    /// <summary>
    /// Track as shown in lists and on the player page.
    /// </summary>
    public class TrackDisplay
    {
        public Guid Id { get; set; }

        public int ArtistId { get; set; }

        public string ArtistName { get; set; }

        public int AlbumId { get; set; }

        public string AlbumTitle { get; set; }

        public string TrackName { get; set; }

        public int TrackNumber { get; set; }

        /// <summary>
        /// Position within a playlist; set only for playlist songs.
        /// </summary>
        public long AbsolutePosition { get; set; }
    }
}
