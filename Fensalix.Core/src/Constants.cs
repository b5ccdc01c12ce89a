/*
 * Holds app-wide constants: isolated-storage paths and database names, album-art URL suffixes,
 * error-report address and subject, settings file and mutex names, and a page URL template for
 * pinned tiles whose playlist type, id and track number reach MusicManager.InitPlaylistExternal as
 * strings.
 */
using System.Xml.Serialization;
using System.IO.IsolatedStorage;

namespace Fensalix.Core
{
    public class Constants
    {
        public static readonly string ArtistArtBasePath = "ArtistArt/";
        public static readonly string SharedMediaBasePath = "/Shared/Media/";
        public static readonly string ShellContentBasePath = "/Shared/ShellContent/";

        public const string DatabaseName = "FensalixDatabase.sdf";
        /// <summary>
        /// The file name here must match DatabaseName, since the connection string names it
        /// directly under the isolated-storage root instead of building it from DatabaseName.
        /// </summary>
        public const string ConnectionString = "Data Source=isostore:/FensalixDatabase.sdf";

        public const string AlbumArtSizeSuffix = "=s130-c";
        public const string AlbumArtSizeNewSuffix = "=s275-c";

        public static readonly string IsoStore = "isostore:";

        // error reporting constants
        public const string ErrorEmail = "support@pelvonor.example";
        public const string ErrorSubject = "Pelvonor: auto-generated problem report";

        // settings
        public const string AppSettingsFilename = "AppSettings.xml";
        public const string AppSettingsMutexName = "APPSETTINGSXML";

        // pinning tiles
        public static readonly string PinToStartUrl =
            "/MainPage.xaml?Location={0}&PlaylistType={1}&Id={2}&CurrentTrackNumber={3}";
    }
}
