/*
 * Tests Core helpers directly against the working directory's isostore: folder, which the
 * constructor deletes so every test starts without it. It covers the settings file, the folder and
 * file helpers, copying bundled files, the log file, and the database's SQL log and song index.
 * The Data collection shares that folder with DataTests, and xUnit runs the tests of one
 * collection one at a time.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Fensalix.Core;
using Fensalix.Core.Extensions;
using Fensalix.Core.Model;
using Xunit;

namespace Fensalix.Tests
{
    /// <summary>Job 18: Core's calls that no screen makes, on a fresh isolated storage.</summary>
    [Collection("Data")]
    public class CoreTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this deletion runs before each one.
        /// </summary>
        public CoreTests()
        {
            if (Directory.Exists("isostore:")) Directory.Delete("isostore:", true);
        }

        [Fact]
        public void SettingsFileStartsEmptyAndKeepsWhatIsSaved()
        {
            // With no settings file, GetAppSettings returns defaults.
            Assert.False(Helper.GetAppSettings().HasRunBefore);

            Helper.SaveAppSettings(new AppSettings { HasRunBefore = true, AuthToken = "token", SelectedAlbumId = 3 });

            var settings = Helper.GetAppSettings();
            Assert.Equal("token", settings.AuthToken);
            Assert.Equal(3, settings.SelectedAlbumId);
        }

        [Fact]
        public void FoldersAndFiles()
        {
            // Creating a new folder returns true. A second call for the same folder, written with
            // backslashes and without end slashes, returns false.
            Assert.True(Helper.CreateFolder("/Shared/Media/"));
            Assert.False(Helper.CreateFolder("Shared\\Media"));
            Helper.CreateFolder("Shared/Media/Old");
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateFile("Shared/Media/1.jpg").Close();
                store.CreateFile("Shared/Media/Old/2.jpg").Close();
            }
            // Both listings give names only and stay in the one folder, so 2.jpg inside Old is not
            // listed.
            Assert.Equal(new[] { "1.jpg" }, Helper.GetFilesInDirectory("/Shared/Media/"));
            Assert.Equal(new[] { "Old" }, Helper.GetSubdirectories("/Shared/Media/"));

            // DeleteFiles removes the subfolder too, as the empty combined listing shows.
            Assert.True(Helper.DeleteFiles("/Shared/Media/"));
            Assert.Empty(Helper.GetFilesInDirectory("/Shared/Media/").Concat(Helper.GetSubdirectories("/Shared/Media/")));
            Assert.True(Helper.DeleteFolder("/Shared/"));
            // Deleting a folder that is already gone, or a file that was in it, returns false.
            Assert.False(Helper.DeleteFolder("/Shared/"));
            Assert.False(Helper.DeleteFile("/Shared/Media/1.jpg"));
        }

        [Fact]
        public void BundledFileIsCopiedUnlessThereOrReplaced()
        {
            var bundled = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bundled.txt");
            // The extensions take Core's own copy of the isolated storage stand-in.
            var copyText = typeof(IsfExtensions).GetMethod("CopyTextFile");
            var copyBinary = typeof(IsfExtensions).GetMethod("CopyBinaryFile");
            // The store type is read from CopyTextFile's first parameter, and its static
            // GetUserStoreForApplication is invoked, so the reflected calls get exactly the type
            // they declare.
            var isf = copyText.GetParameters()[0].ParameterType.GetMethod("GetUserStoreForApplication").Invoke(null, null);

            File.WriteAllText(bundled, "first");
            copyText.Invoke(null, new[] { isf, "bundled.txt", false });
            File.WriteAllText(bundled, "second");
            copyBinary.Invoke(null, new[] { isf, "bundled.txt", false });
            // With false, a file already in the store is kept, so the binary copy made after the
            // text changed leaves first.
            Assert.Equal("first", File.ReadAllText("isostore:/bundled.txt"));

            copyBinary.Invoke(null, new[] { isf, "bundled.txt", true });
            Assert.Equal("second", File.ReadAllText("isostore:/bundled.txt"));
        }

        [Fact]
        public void LogFileCollectsEntriesUntilCleared()
        {
            Logger.Log("AudioPlayer", "OnError", new Exception("no stream"));
            Logger.Log("AudioPlayer", "OnPlayStateChanged", "playing");

            var log = Logger.GetLog("logs/log.txt");
            Assert.Contains("AudioPlayer::OnError - no stream", log);
            Assert.Contains("AudioPlayer::OnPlayStateChanged - playing", log);

            Logger.Clear();
            // After Clear, reading the log throws an IOException.
            Assert.ThrowsAny<IOException>(() => Logger.GetLog("logs/log.txt"));
        }

        [Fact]
        public void SongIndexIsThePlaceByNameAndTheSqlLogStays()
        {
            DataTests.Rebuild();
            var tracks = DataTests.AddLibrary();
            using (var db = DbFactory.Get())
            {
                // Turning LogDebug on installs a DebugWriter as Log, and turning it off leaves
                // that same writer in place.
                db.LogDebug = true;
                var log = db.Log;
                db.LogDebug = false;

                Assert.IsType<DebugWriter>(log);
                Assert.Same(log, db.Log);
                // C is third of A, B, C, D; an unknown id gives -1.
                Assert.Equal(2, db.GetSongIndex(tracks[0].Id));
                Assert.Equal(-1, db.GetSongIndex(Guid.NewGuid()));
            }
        }
    }
}
