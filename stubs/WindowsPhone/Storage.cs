// Stand-in for WinRT's Windows.Storage on the phone: the app's folders are folders under the data folder
// (LocalFolder is the data folder itself), their files real files; plus the System.IO stream extensions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3
    }

    public sealed class ApplicationData
    {
        private static readonly ApplicationData ms_current = new ApplicationData();

        public static ApplicationData Current
        {
            get { return ms_current; }
        }

        public StorageFolder LocalFolder
        {
            get { return new StorageFolder(WindowsPhone.StandInFiles.DataFolder); }
        }

        public StorageFolder RoamingFolder
        {
            get { return Sub("Roaming"); }
        }

        public StorageFolder TemporaryFolder
        {
            get { return Sub("Temp"); }
        }

        private static StorageFolder Sub(string name)
        {
            string path = Path.Combine(WindowsPhone.StandInFiles.DataFolder, name);
            Directory.CreateDirectory(path);
            return new StorageFolder(path);
        }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar)); }
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName)
        {
            return CreateFileAsync(desiredName, CreationCollisionOption.FailIfExists);
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncOperation<StorageFile>.Run(delegate
            {
                string path = Place(desiredName, options, File.Exists);
                if (options == CreationCollisionOption.OpenIfExists && File.Exists(path))
                {
                    return new StorageFile(path);
                }
                File.WriteAllBytes(path, new byte[0]);
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            return AsyncOperation<StorageFile>.Run(delegate
            {
                string path = Child(name);
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                }
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncOperation<StorageFolder>.Run(delegate
            {
                string path = Place(desiredName, options, Directory.Exists);
                if (options == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            });
        }

        public IAsyncOperation<StorageFolder> GetFolderAsync(string name)
        {
            return AsyncOperation<StorageFolder>.Run(delegate
            {
                string path = Child(name);
                if (!Directory.Exists(path))
                {
                    throw new FileNotFoundException("The system cannot find the folder specified.", path);
                }
                return new StorageFolder(path);
            });
        }

        public IAsyncOperation<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            return AsyncOperation<IReadOnlyList<StorageFile>>.Run(delegate
            {
                var files = new List<StorageFile>();
                foreach (string path in Directory.GetFiles(Path))
                {
                    files.Add(new StorageFile(path));
                }
                return (IReadOnlyList<StorageFile>)files;
            });
        }

        private string Child(string name)
        {
            if (string.IsNullOrEmpty(name) || System.IO.Path.IsPathRooted(name) || name.Split('/', '\\').Contains(".."))
            {
                throw new ArgumentException("The name is not a valid name inside the folder: " + name);
            }
            return System.IO.Path.Combine(Path, name.Replace('/', System.IO.Path.DirectorySeparatorChar).Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }

        /// <summary>The path for a new item under the name asked, following the collision option.</summary>
        private string Place(string name, CreationCollisionOption options, Func<string, bool> exists)
        {
            string path = Child(name);
            if (!exists(path))
            {
                return path;
            }
            switch (options)
            {
                case CreationCollisionOption.FailIfExists:
                    throw new IOException("Cannot create a file when that file already exists: " + name);
                case CreationCollisionOption.GenerateUniqueName:
                    string stem = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileNameWithoutExtension(path));
                    string extension = System.IO.Path.GetExtension(path);
                    for (int n = 2; ; n++)
                    {
                        string candidate = stem + " (" + n + ")" + extension;
                        if (!exists(candidate))
                        {
                            return candidate;
                        }
                    }
                default:
                    return path;
            }
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public IAsyncAction DeleteAsync()
        {
            return AsyncAction.Run(delegate
            {
                if (!File.Exists(Path))
                {
                    throw new FileNotFoundException("The system cannot find the file specified.", Path);
                }
                File.Delete(Path);
            });
        }
    }
}

namespace System.IO
{
    using global::Windows.Storage;

    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this StorageFile file)
        {
            return Task.Run(() => (Stream)new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        /// <summary>Opens the file for writing at its start; what is not overwritten stays, as on the phone.</summary>
        public static Task<Stream> OpenStreamForWriteAsync(this StorageFile file)
        {
            return Task.Run(() => (Stream)new FileStream(file.Path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
        }
    }
}
