/*
 * Stores app data in the application's isolated storage and guards shared files with named
 * mutexes. Read and Write XML-serialize any type to a file while holding a mutex named by the
 * caller, and the AppSettings pair routes through them with fixed names from Constants.
 * BackgroundData travels as one string joined on '~'. The folder and file methods pass every path
 * through SanitizePath first. DeleteFolder and DeleteFiles walk a tree through DeleteRecursively,
 * which lists entries with GetFilesInDirectory and GetSubdirectories and removes files with
 * DeleteFile.
 */
namespace Fensalix.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Threading;
    using System.Xml.Serialization;
    using Fensalix.Core.Model;

    public static class Helper
    {
        public static AppSettings GetAppSettings()
        {
            // Returns a default-constructed AppSettings when the file is missing or empty, because
            // Read creates an empty file and then skips deserialization.
            return Read<AppSettings>(Constants.AppSettingsFilename, Constants.AppSettingsMutexName);
        }

        public static void SaveAppSettings(AppSettings appSettings)
        {
            // Replaces the whole settings file under the same mutex that GetAppSettings takes, so
            // reads and writes that use this name do not overlap.
            Write(appSettings, Constants.AppSettingsFilename, Constants.AppSettingsMutexName);
        }

        public static string SerializeBackgroundData(BackgroundData backgroundData)
        {
            // A Guid formats with hyphens and no braces, so the result has the form id~state. A
            // null State gives a trailing '~', and that comes back as an empty string.
            return backgroundData.Id + "~" + backgroundData.State;
        }

        public static BackgroundData DeserializeBackgroundData(string backgroundData)
        {
            // State must not contain '~', because only parts[1] is kept and anything after a
            // second '~' is lost. A string without '~' throws IndexOutOfRangeException on
            // parts[1], and a first part that is not a Guid throws FormatException.
            var parts = backgroundData.Split('~');
            return new BackgroundData {Id = new Guid(parts[0]), State = parts[1]};
        }

        /// <summary>
        /// Pull data from isolated storage
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="mutexName"></param>
        public static T Read<T>(string fileName, string mutexName) where T : new()
        {
            // A named mutex is shared by every process that opens the same name, so readers and
            // writers of one file wait for each other. Passing false means the constructor does
            // not take ownership; WaitOne below does.
            var mtx = new Mutex(false, mutexName);
            // This is the result when the file has no content.
            T returnedObject = new T();

            mtx.WaitOne();
            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, storage))
                using (StreamReader reader = new StreamReader(stream))
                {
                    // OpenOrCreate creates an empty file when none exists, so EndOfStream is true
                    // and the default new T() is returned instead of a deserialization error.
                    if (!reader.EndOfStream)
                    {
                        var serializer = new XmlSerializer(typeof(T));
                        returnedObject = (T)serializer.Deserialize(reader);
                    }
                }
            }
            finally
            {
                // Released in finally so that an exception from the serializer does not leave the
                // mutex held and block later callers.
                mtx.ReleaseMutex();
                mtx.Dispose();
            }
            return returnedObject;
        }

        /// <summary>
        /// Write data to isolated storage
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        /// <param name="mutexName"></param>
        public static void Write<T>(T data, string fileName, string mutexName)
        {
            // Uses the same locking scheme as Read, so callers must pass the mutex name that the
            // readers of this file use.
            var mtx = new Mutex(false, mutexName);
            mtx.WaitOne();
            try
            {
                // FileMode.Create truncates an existing file, so the new XML fully replaces the
                // old content instead of overlaying it.
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, storage))
                {
                    var settingsSerializer = new XmlSerializer(typeof(T));
                    settingsSerializer.Serialize(stream, data);
                }
            }
            finally
            {
                mtx.ReleaseMutex();
                mtx.Dispose();
            }
        }

        public static Uri GetArtUri(string basePath, int id)
        {
            // For id 42, ChangeExtension turns "42" into "42.jpg". With basePath "Art", Combine
            // then joins them with the platform separator.
            string artFileName = Path.ChangeExtension(id.ToString(), "jpg");

            // path: <basePath>\<artId>.jpg
            string artUriStr = Path.Combine(basePath, artFileName);
            // RelativeOrAbsolute yields a relative Uri for a path like that, and an absolute one
            // only when basePath is itself absolute.
            return new Uri(artUriStr, UriKind.RelativeOrAbsolute);
        }

        public static bool CreateFolder(string directoryPath)
        {
            // Returns true only when the directory was created by this call, and false when it
            // already existed.
            var path = SanitizePath(directoryPath);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(path))
                {
                    store.CreateDirectory(path);
                    return true;
                }

                return false;
            }
        }

        public static bool DeleteFolder(string directoryPath)
        {
            var path = SanitizePath(directoryPath);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.DirectoryExists(path))
                {
                    // DeleteRecursively either returns true or throws, so false from this method
                    // only means the directory was not there.
                    return DeleteRecursively(path);
                }
                return false;
            }
        }

        public static bool DeleteFiles(string directoryPath)
        {
            var path = SanitizePath(directoryPath);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // If the directory does not exist then return false
                if (store.DirectoryExists(path))
                {
                    // Removes every file and subdirectory but keeps the directory itself.
                    return DeleteRecursively(path, deleteParentDirectory: false);
                }
                return false;
            }
        }

        private static bool DeleteRecursively(string path, bool deleteParentDirectory = true)
        {
            // GetFilesInDirectory yields bare names, so each name is joined to path before it is
            // deleted.
            var files = Helper.GetFilesInDirectory(path);
            // If any file fails to delete then throw an exception
            if (files.Any(file => !DeleteFile(Path.Combine(path, file))))
            {
                // Any stops at the first file that fails to delete. Files removed before it stay
                // deleted, while the remaining files and all folders are left in place.
                throw new Exception("Could not delete file");
            }
            var subdirectories = Helper.GetSubdirectories(path);
            // If any folder fails to delete then throw an exception
            if (subdirectories.Any(folder => !DeleteRecursively(Path.Combine(path, folder))))
            {
                // Subdirectories are always removed together with their own folder, because the
                // recursive call uses the default deleteParentDirectory of true.
                throw new Exception("Could not delete folder");
            }
            // After everything has been deleted then delete itself
            if (deleteParentDirectory)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // This runs only after the contents are gone, because isolated storage refuses
                    // to delete a directory that is not empty.
                    store.DeleteDirectory(path);
                }
            }
            return true;
        }

        /// <summary>
        /// Delete a file in isolated storage
        /// </summary>
        /// <param name="fileLocation"></param>
        public static bool DeleteFile(string fileLocation)
        {
            // Returns false instead of throwing when the file is absent; DeleteRecursively turns
            // that false into an exception.
            var sanitizedPath = SanitizePath(fileLocation);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(sanitizedPath))
                {
                    store.DeleteFile(sanitizedPath);
                    return true;
                }
                return false;
            }
        }

        public static IEnumerable<string> GetSubdirectories(string directoryPath)
        {
            var sanitizedPath = SanitizePath(directoryPath);

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // If the directory does not exist then return an empty list
                if (!store.DirectoryExists(sanitizedPath))
                {
                    return new List<string>();
                }
                // The pattern path plus * lists immediate subdirectories by name only, not as full
                // paths. The array is built before the store is disposed.
                return store.GetDirectoryNames(Path.Combine(sanitizedPath, "*"));
            }
        }

        public static IEnumerable<string> GetFilesInDirectory(string directory)
        {
            var sanitizedPath = SanitizePath(directory);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(sanitizedPath))
                {
                    return new List<string>();
                }
                // Returns the bare names of the directory's immediate files, matched by the *
                // pattern.
                return store.GetFileNames(Path.Combine(sanitizedPath, "*"));
            }
        }

        private static string SanitizePath(string fileLocation)
        {
            // Splitting on both separators and dropping empty pieces removes leading, trailing and
            // doubled slashes. For example, "/Art//covers\" becomes the pieces Art and covers,
            // which Aggregate rejoins with Path.Combine into a path relative to the store root.
            var split = fileLocation.Split(new[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
            return split.Aggregate(string.Empty, Path.Combine);
        }
    }
}
