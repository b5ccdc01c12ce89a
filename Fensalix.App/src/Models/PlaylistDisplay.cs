/*
 * Holds a playlist's id, name and optional track count for display.
 */
using System;

namespace Fensalix.App.Models
{
    public class PlaylistDisplay
    {
        public Guid Id { get; set; }
        public string PlaylistName { get; set; }
        public int? TrackCount { get; set; }
    }
}
