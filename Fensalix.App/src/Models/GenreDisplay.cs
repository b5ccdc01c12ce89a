/*
 * A plain display model pairing a genre's numeric id with its name.
 */
namespace Fensalix.App.Models
{
    public class GenreDisplay
    {
        public int Id { get; set; }

        public string GenreName { get; set; }
    }
}
