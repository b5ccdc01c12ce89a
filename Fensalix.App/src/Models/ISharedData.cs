/*
 * Declares settable shared state: resume and back-key flags, an artist's albums and songs, trial
 * status, application and ad unit ids, and playback options for shuffle and a repeat flag.
 */
using System;
using System.Collections.Generic;

namespace Fensalix.App.Models {
   public interface ISharedData {
       bool IsResuming { get; set; }
       bool IsMainBackKeyPress { get; set; }
       List<AlbumDisplay> ArtistAlbums { get; set; }
       List<TrackDisplay> ArtistSongs { get; set; }
       bool IsTrial { get; set; }
       string ApplicationId { get; set; }
       string AdUnitId { get; set; }
       bool IgnoreTheAndA { get; set; }
       bool IsShuffling { get; set; }
       int RepeatFlag { get; set; }
    }
}
