/*
 * Checks against the shared local server that an artist name resolves to an art URL ending with
 * the requested width, which downloads as a stream, and that an unknown artist yields an empty
 * string.
 */
using System.Threading.Tasks;
using Fensalix.Zune;
using Xunit;

namespace Fensalix.Tests
{
    [Collection("Services")]
    public class ZuneTests
    {
        [Fact]
        public async Task ArtistArtUrlLeadsToTheImage()
        {
            var zune = new ZuneService();
            var url = await zune.GetArtistArtUrl("The Examples", 99);
            Assert.EndsWith("6f0e2b1c-0001-4a5b-8c9d-0123456789ab?width=99", url);
            using (var image = await zune.GetArtistArtAsync(url))
            {
                Assert.Equal(0x89, image.ReadByte());
            }
        }

        [Fact]
        public async Task UnknownArtistHasNoArtUrl()
        {
            Assert.Equal("", await new ZuneService().GetArtistArtUrl("Null Pointers", 99));
        }
    }
}
