using System.Collections.Generic;

namespace Fensalix.App.Models {
   /// <summary>
   /// The one ISharedData instance, a singleton in the container.
   /// </summary>
   public class SharedData : ISharedData {
       public bool IsResuming { get; set; }
       public bool IsMainBackKeyPress { get; set; }
       public List<AlbumDisplay> ArtistAlbums { get; set; }
       public List<TrackDisplay> ArtistSongs { get; set; }
       public bool IsTrial { get; set; }
       public string ApplicationId { get; set; }
       public string AdUnitId { get; set; }
       public bool IgnoreTheAndA { get; set; }
       public bool IsShuffling { get; set; }
       public int RepeatFlag { get; set; }
    }
}
