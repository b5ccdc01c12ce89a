/*
 * A LINQ to SQL data context over the app's database, exposing one table property per entity and
 * Single-based lookups by key. CreateIfNotExists is meant to run before queries on a fresh store:
 * it copies a database embedded as a manifest resource into isolated storage, or builds an empty
 * schema when no such resource is found. GetSongIndex ranks a track by name in memory, and
 * LogDebug attaches a DebugWriter so the context's SQL goes into it.
 */
namespace Fensalix.Core.Model
{
    using System;
    using System.Data.Linq;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Reflection;

    public class FensalixDatabaseContext : DataContext
    {
        /// <summary>
        /// These are public static fields, not constants, so any code can reassign them, and that
        /// affects every later reader.
        /// </summary>
        public static string ConnectionString = Constants.ConnectionString;
        public static string ConnectionStringReadOnly = "Data Source=appdata:/FensalixDatabase.sdf;File Mode=Read Only;";
        public static string FileName = Constants.DatabaseName;

        public Artist FindArtist(int id)
        {
            // Single throws InvalidOperationException when no row or more than one row matches, so
            // the Find methods suit only keys that are known to exist.
            return Artists.Single(a => a.Id == id);
        }

        public Album FindAlbum(int id)
        {
            return Albums.Single(a => a.Id == id);
        }

        public Track FindTrack(Guid id)
        {
            return Tracks.Single(t => t.Id == id);
        }

        public Track FindTrack(string id)
        {
            // id must be in a format that Guid accepts, otherwise FormatException is thrown.
            return Tracks.Single(t => t.Id == new Guid(id));
        }

        public Playlist FindPlaylist(Guid id)
        {
            return Playlists.Single(p => p.Id == id);
        }

        public PlaylistTrack FindPlaylistTrack(Guid id)
        {
            return PlaylistTracks.Single(p => p.Id == id);
        }

        public Genre FindGenre(int id)
        {
            return Genres.Single(g => g.Id == id);
        }

        /// <summary>
        /// Returns the zero-based position of the track in TrackName order, or -1 when it is not
        /// there. AsEnumerable moves the indexed Select into memory, so all tracks are loaded.
        /// </summary>
        public int GetSongIndex(Guid trackId)
        {
            var songsOrdered = Tracks
                .OrderBy(t => t.TrackName)
                .AsEnumerable();

            // Indices are assigned after the ordering, so for tracks named A, B and C the id of B
            // gives 1. SingleOrDefault yields null for an unknown id and throws if the id appears
            // twice.
            var found = songsOrdered
                .Select((track, index) => new { Id = track.Id, Index = index })
                .SingleOrDefault(t => t.Id == trackId);

            if (found == null) return -1;

            return found.Index;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FensalixDatabaseContext"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public FensalixDatabaseContext(string connectionString)
            : base(connectionString)
        {
        }

        public bool CreateIfNotExists()
        {
            var hasCreated = false;

            // When the database already exists, nothing is touched and false is returned.
            if (!DatabaseExists())
            {
                // First, try to load the database from an embedded file
                var resources = GetType().Assembly.GetManifestResourceNames();
                // Matches by suffix, so a resource whose name ends with FileName after any
                // namespace prefix qualifies, and the first match is taken.
                var resourceName = resources.Where(n => n.EndsWith(FileName)).FirstOrDefault();
                if (resourceName != null)
                {                    
                    using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (stream != null)
                        {
                            // The copy goes to the store root under FileName, and FileMode.Create
                            // replaces any file already there.
                            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                            using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(FileName, FileMode.Create, iso))
                            using (BinaryWriter writer = new BinaryWriter(isoStream))
                            {
                                // Write to disk
                                long iBytesSize = stream.Length;
                                // Copies in 32-byte chunks until the byte count reaches the
                                // resource length. The last read may return fewer bytes, which is
                                // why only n bytes are written each time.
                                byte[] buffer = new byte[32];
                                int iBytesRead = 0;
                                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
                                {
                                    while (iBytesRead < iBytesSize)
                                    {
                                        var n = reader.Read(buffer, 0, buffer.Length);
                                        iBytesRead = iBytesRead + n;
                                        writer.Write(buffer, 0, n);

                                    }
                                }
                            }
                            hasCreated = true;
                        }
                        // The database file cannot be found so simply create a empty database
                        else
                        {
                            // CreateDatabase builds tables from the mapped entity classes, with no
                            // rows in them.
                            this.CreateDatabase();
                            hasCreated = true;
                        }
                    }
                }
                // The database file cannot be found so simply create a empty database
                else
                {
                    this.CreateDatabase();
                    hasCreated = true;
                }
            }
            return hasCreated;
        }

        public bool LogDebug
        {
            set 
            {
                // Only true has an effect; setting false leaves any existing Log in place.
                if (value)
                {
                    // DataContext writes the SQL commands it sends to Log, so they pass into the
                    // DebugWriter buffer.
                    Log = new DebugWriter();
                }
            }
        }

        public Table<Album> Albums
        {
            get
            {
                // GetTable returns this context's table for the mapped type, and queries against
                // it are translated to SQL.
                return GetTable<Album>();
            }
        }

        public Table<Artist> Artists
        {
            get
            {
                return GetTable<Artist>();
            }
        }

        public Table<Genre> Genres
        {
            get
            {
                return GetTable<Genre>();
            }
        }

        public Table<Playlist> Playlists
        {
            get
            {
                return GetTable<Playlist>();
            }
        }

        public Table<PlaylistTrack> PlaylistTracks
        {
            get
            {
                return GetTable<PlaylistTrack>();
            }
        }

        public Table<Track> Tracks
        {
            get
            {
                return GetTable<Track>();
            }
        }
    }
}
