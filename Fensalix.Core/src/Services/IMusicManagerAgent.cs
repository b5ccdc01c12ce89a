/*
 * Yields the first, next or previous PlaylistItem; next accepts track-ended and skip flags.
 */
using Fensalix.Core.Model;

namespace Fensalix.Core.Services
{
    public interface IMusicManagerAgent
    {
        PlaylistItem GetFirstTrack();
        PlaylistItem GetNextTrack(bool trackEnded = false, bool skipNext = false);
        PlaylistItem GetPreviousTrack();
    }
}
