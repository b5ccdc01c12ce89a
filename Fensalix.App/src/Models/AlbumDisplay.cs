namespace Fensalix.App.Models
{
    /// <summary>
    /// Album as shown in lists.
    /// </summary>
    public class AlbumDisplay
    {
        public int Id { get; set; }

        public string AlbumTitle { get; set; }

        public int? AlbumYear { get; set; }

        public string AlbumArtist { get; set; }
    }
}
