// Stand-in for WinRT's Windows.Storage on the phone: the app's folders (ApplicationData), which are
// folders under the data folder (LocalFolder is the data folder itself); the project reads only their paths.
using System.IO;

namespace Windows.Storage
{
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
    }
}
