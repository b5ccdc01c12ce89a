namespace Fensalix.Core.Model
{
    /// <summary>
    /// Holds a track together with the authentication data needed to stream it
    /// </summary>
    public class PlaylistItem
    {
        public string AuthToken { get; set; }
        public string Sid { get; set; }
        /// <summary>
        /// Holds a TrackDto, not the database Track entity.
        /// </summary>
        public TrackDto TrackDto { get; set; }
    }
}
