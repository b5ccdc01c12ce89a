using System.Collections.Generic;
using Caliburn.Micro;

namespace Fensalix.App.Models {
   /// <summary>
   /// The one ISharedData instance, a singleton in the container; views bound to the artist's
   /// lists follow them when a page puts new ones here.
   /// </summary>
   public class SharedData : PropertyChangedBase, ISharedData {
       private List<AlbumDisplay> _artistAlbums;
       private List<TrackDisplay> _artistSongs;

       public bool IsResuming { get; set; }
       public bool IsMainBackKeyPress { get; set; }
       public List<AlbumDisplay> ArtistAlbums {
           get { return this._artistAlbums; }
           set { this._artistAlbums = value; this.NotifyOfPropertyChange(() => this.ArtistAlbums); }
       }
       public List<TrackDisplay> ArtistSongs {
           get { return this._artistSongs; }
           set { this._artistSongs = value; this.NotifyOfPropertyChange(() => this.ArtistSongs); }
       }
       public bool IsTrial { get; set; }
       public string ApplicationId { get; set; }
       public string AdUnitId { get; set; }
       public bool IgnoreTheAndA { get; set; }
       public bool IsShuffling { get; set; }
       public int RepeatFlag { get; set; }
    }
}
