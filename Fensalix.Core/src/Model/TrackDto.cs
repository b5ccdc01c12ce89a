/*
 * Flattens a Track and its album and artist into one object holding ids, names and the album
 * title, so readers need not walk the object chain.
 */
using System;

namespace Fensalix.Core.Model
{
    public class TrackDto
    {
        public Guid Id { get; set; }
        public String TrackName { get; set; }
        public String ArtistName { get; set; }
        public int AlbumId { get; set; }
        public String AlbumTitle { get; set; }

        /// <summary>
        /// Dereferences track.Album.Artist, so the track, its Album and that album's Artist must
        /// all be non-null or a NullReferenceException is thrown.
        /// </summary>
        public static TrackDto Track2TrackDto(Track track)
        {
            return new TrackDto()
            {
                Id = track.Id,
                ArtistName = track.Album.Artist.ArtistName,
                AlbumId = track.Album.Id,
                AlbumTitle = track.Album.AlbumTitle,
                TrackName = track.TrackName
            };
        }
    }
}
