// Stand-in for the phone's System.IO.IsolatedStorage (IsolatedStorageFile, IsolatedStorageFileStream,
// IsolatedStorageSettings): the store is the folder "isostore:" in the working directory.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageFile : IDisposable
    {
        private readonly string _root;

        private IsolatedStorageFile()
        {
            _root = Path.GetFullPath("isostore:");
            Directory.CreateDirectory(_root);
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile();
        }

        /// <summary>Stand-in helper: the real path of a store path ('/' or '\' separated, rooted or not).</summary>
        public string GetFullPath(string path)
        {
            return Path.Combine(_root, path.Replace('\\', '/').TrimStart('/'));
        }

        public bool FileExists(string path)
        {
            return File.Exists(GetFullPath(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(GetFullPath(path));
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(GetFullPath(path));
        }

        public void DeleteFile(string path)
        {
            if (!FileExists(path)) throw new IsolatedStorageException("Unable to delete file.");
            File.Delete(GetFullPath(path));
        }

        public void DeleteDirectory(string path)
        {
            Directory.Delete(GetFullPath(path));
        }

        public string[] GetFileNames(string searchPattern)
        {
            return Find(searchPattern, Directory.GetFiles);
        }

        public string[] GetDirectoryNames(string searchPattern)
        {
            return Find(searchPattern, Directory.GetDirectories);
        }

        private string[] Find(string searchPattern, Func<string, string, string[]> list)
        {
            var dir = GetFullPath(Path.GetDirectoryName(searchPattern.Replace('\\', '/')) ?? "");
            return Directory.Exists(dir) ? list(dir, Path.GetFileName(searchPattern)).Select(Path.GetFileName).ToArray() : new string[0];
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return new IsolatedStorageFileStream(path, mode, this);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(path, mode, access, this);
        }

        public IsolatedStorageFileStream CreateFile(string path)
        {
            return new IsolatedStorageFileStream(path, FileMode.Create, this);
        }

        public void CopyFile(string sourceFileName, string destinationFileName)
        {
            File.Copy(GetFullPath(sourceFileName), GetFullPath(destinationFileName));
        }

        /// <summary>
        /// Does nothing in this stub, so the store keeps working after disposal; on the phone
        /// Dispose closes the store.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf)
            : this(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, isf)
        {
        }

        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, IsolatedStorageFile isf)
            : this(path, mode, access, access == FileAccess.Read ? FileShare.Read : FileShare.None, isf)
        {
        }

        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, FileShare share, IsolatedStorageFile isf)
            : base(isf.GetFullPath(path), mode, access, share)
        {
        }
    }

    /// <summary>
    /// Kept in the store file __ApplicationSettings: a line of the values' type names, then the
    /// dictionary as DataContract XML.
    /// </summary>
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = Load()); }
        }

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object o;
            var found = base.TryGetValue(key, out o) && o is T;
            value = found ? (T)o : default(T);
            return found;
        }

        /// <summary>
        /// Settings reach the file only when Save is called here; the phone also saves
        /// ApplicationSettings on its own when the app closes normally.
        /// </summary>
        public void Save()
        {
            var types = Values.Where(v => v != null).Select(v => v.GetType()).Distinct().ToList();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(FileName))
            {
                var line = System.Text.Encoding.UTF8.GetBytes(string.Join("\t", types.Select(t => t.AssemblyQualifiedName)) + "\n");
                stream.Write(line, 0, line.Length);
                new DataContractSerializer(typeof(Dictionary<string, object>), types).WriteObject(stream, new Dictionary<string, object>(this));
            }
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return settings;
                var text = File.ReadAllText(store.GetFullPath(FileName));
                var lineEnd = text.IndexOf('\n');
                var types = text.Substring(0, lineEnd).Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(n => Type.GetType(n, true));
                using (var reader = new StringReader(text.Substring(lineEnd + 1)))
                using (var xml = System.Xml.XmlReader.Create(reader))
                {
                    var values = (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), types).ReadObject(xml);
                    foreach (var pair in values) settings[pair.Key] = pair.Value;
                }
            }
            return settings;
        }
    }
}
