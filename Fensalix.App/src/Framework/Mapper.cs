/*
 * Flattens a Track, with its album and artist, into the display model used by views.
 */
namespace Fensalix.App.Framework
{
    using Models;
    using Core.Model;

    public class Mapper
    {
        public static TrackDisplay Track2TrackDisplay(Track track)
        {
            // The track, its Album and Album.Artist must be non-null. The artist id is read from
            // the album, not from the track.
            return new TrackDisplay
            {
                Id = track.Id,
                ArtistId = track.Album.ArtistId,
                ArtistName = track.Album.Artist.ArtistName,
                AlbumId = track.AlbumId,
                AlbumTitle = track.Album.AlbumTitle,
                TrackName = track.TrackName,
                TrackNumber = track.TrackNumber
            };
        }
    }
}
