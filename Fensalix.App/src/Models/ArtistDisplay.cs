/*
 * A plain display model pairing an artist's numeric id with its name.
 */
namespace Fensalix.App.Models
{
    public class ArtistDisplay
    {
        public int Id { get; set; }

        public string ArtistName { get; set; }
    }
}
