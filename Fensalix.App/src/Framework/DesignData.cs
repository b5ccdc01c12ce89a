/*
 * Static factories that return fixed sample display models for views in design mode. The
 * design-time constructor of AlbumDetailPageViewModel uses SongsDesignData. Every method builds
 * new objects on each call, so a caller may change the returned list or items without affecting
 * later calls. Only the display fields a list row shows are filled in. Ids and other fields keep
 * their default values.
 */
namespace Fensalix.App.Framework
{
    using System.Collections.Generic;
    using Fensalix.App.Models;

    public static class DesignData
    {
        /// <summary>
        /// Returns four artists with only ArtistName set.
        /// </summary>
        public static IEnumerable<ArtistDisplay> ArtistsDesignData()
        {
            var list = new List<ArtistDisplay>();
            list.Add(new ArtistDisplay { ArtistName = "Alter Bridge" });
            list.Add(new ArtistDisplay { ArtistName = "Blink-182" });
            list.Add(new ArtistDisplay { ArtistName = "Bon Jovi" });
            list.Add(new ArtistDisplay { ArtistName = "Clutch" });

            return list;
        }

        /// <summary>
        /// Returns four albums with title, year and artist set; all four share the year 2011.
        /// </summary>
        public static IEnumerable<AlbumDisplay> AlbumsDesignData()
        {
            var list = new List<AlbumDisplay>();
            list.Add(new AlbumDisplay { AlbumTitle = "AB III", AlbumYear = 2011, AlbumArtist = "Alter Bridge" });
            list.Add(new AlbumDisplay { AlbumTitle = "Carnival Ride", AlbumYear = 2011, AlbumArtist = "Carrie Underwood" });
            // This title is much longer than the others, so a view shows how it lays out long
            // text.
            list.Add(new AlbumDisplay { AlbumTitle = "Auguest And Everything After and this is really really long", AlbumYear = 2011, AlbumArtist = "Counting Crows" });
            list.Add(new AlbumDisplay { AlbumTitle = "Division", AlbumYear = 2011, AlbumArtist = "10 Years" });

            return list;
        }

        /// <summary>
        /// Returns four tracks with artist, album and track names. Id, AlbumId and TrackNumber stay
        /// at zero.
        /// </summary>
        public static IEnumerable<TrackDisplay> SongsDesignData()
        {
            var list = new List<TrackDisplay>();
            list.Add(new TrackDisplay { ArtistName = "Avenged Sevenfold", AlbumTitle = "Avenged Sevenfold II", TrackName = "Almost Easy" });
            list.Add(new TrackDisplay { ArtistName = "Breaking Benjamin", AlbumTitle = "Wretched", TrackName = "Away" });
            list.Add(new TrackDisplay { ArtistName = "Counting Crows", AlbumTitle = "Recovering The Satellites", TrackName = "A Murder Of One" });
            list.Add(new TrackDisplay { ArtistName = "Goo Goo Dolls", AlbumTitle = "Black", TrackName = "All Eyes On Me" });

            return list;
        }

        /// <summary>
        /// Returns a single new track whose values match the first entry of SongsDesignData.
        /// </summary>
        public static TrackDisplay SongDesignData()
        {
            return new TrackDisplay { ArtistName = "Avenged Sevenfold", AlbumTitle = "Avenged Sevenfold II", TrackName = "Almost Easy" };
        }

        /// <summary>
        /// Returns three playlists with a name and a track count. It is typed as List rather than
        /// IEnumerable, unlike the other collection methods.
        /// </summary>
        public static List<PlaylistDisplay> PlaylistDisplayDesignData()
        {
            return new List<PlaylistDisplay>
                           {
                               new PlaylistDisplay {PlaylistName = "Fav Songs", TrackCount = 100},
                               new PlaylistDisplay {PlaylistName = "My Toons", TrackCount = 77},
                               new PlaylistDisplay {PlaylistName = "Drinking Tunes", TrackCount = 77}
                           };
        }

        /// <summary>
        /// These are the same four tracks as SongsDesignData, except that each AlbumTitle starts
        /// with ", ".
        /// </summary>
        public static IEnumerable<TrackDisplay> PlaylistTrackDesignData()
        {
            var list = new List<TrackDisplay>();
            list.Add(new TrackDisplay { ArtistName = "Avenged Sevenfold", AlbumTitle = ", Avenged Sevenfold II", TrackName = "Almost Easy" });
            list.Add(new TrackDisplay { ArtistName = "Breaking Benjamin", AlbumTitle = ", Wretched", TrackName = "Away" });
            list.Add(new TrackDisplay { ArtistName = "Counting Crows", AlbumTitle = ", Recovering The Satellites", TrackName = "A Murder Of One" });
            list.Add(new TrackDisplay { ArtistName = "Goo Goo Dolls", AlbumTitle = ", Black", TrackName = "All Eyes On Me" });

            return list;
        }
    }
}
