/*
 * Contract for getting an artist image URL at a given width and downloading that image.
 */
using System.IO;
using System.Threading.Tasks;

namespace Fensalix.Zune
{
    public interface IZuneService
    {
        Task<string> GetArtistArtUrl(
            string artistName,
            int width);
        Task<Stream> GetArtistArtAsync(string artistArtUrl);
    }
}
