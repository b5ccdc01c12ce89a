/*
 * Six playlist kinds; InitPlaylist takes one as its first argument.
 */
namespace Fensalix.Core.Model
{
    public enum PlaylistType
    {
        Artist,
        Album,
        Songs,
        Song,
        Playlist,
        Genre
    }
}
