/*
 * Declares one track list kind, ArtistSongs, valued 0.
 */
namespace Fensalix.App.Framework {
    public enum TrackListType {
        ArtistSongs
    }
}
