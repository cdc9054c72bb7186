// Stand-in for Windows.Storage: real files. ms-appx:/// is read as the program's own folder,
// ms-appdata:///temp/ as the temporary folder; a missing file fails with .NET's
// FileNotFoundException (HResult 0x80070002).
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    /// <summary>
    /// The options argument is ignored and the file is always truncated to zero bytes. That matches
    /// WinRT's ReplaceExisting, but WinRT also honours other options, such as FailIfExists.
    /// </summary>
    public enum FileAccessMode
    {
        Read = 0,
        ReadWrite = 1,
    }

    public enum CreationCollisionOption
    {
        ReplaceExisting = 1,
    }

    public sealed class StorageFile
    {
        private StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return AsyncOperation.Run(_ =>
            {
                if (!File.Exists(path))
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                return Task.FromResult(new StorageFile(System.IO.Path.GetFullPath(path)));
            });
        }

        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            string relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            string folder;
            if (uri.Scheme == "ms-appx")
                folder = AppContext.BaseDirectory;
            else if (uri.Scheme == "ms-appdata" && relative.StartsWith("temp/"))
            {
                folder = ApplicationData.Current.TemporaryFolder.Path;
                relative = relative.Substring("temp/".Length);
            }
            else
                throw new ArgumentException("Unsupported application URI: " + uri);
            return GetFileFromPathAsync(System.IO.Path.Combine(folder, relative));
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return AsyncOperation.Run(_ => Task.FromResult<IRandomAccessStream>(new StreamAdapter(accessMode == FileAccessMode.Read
                ? new FileStream(Path, FileMode.Open, FileAccess.Read)
                : new FileStream(Path, FileMode.Open, FileAccess.ReadWrite))));
        }

        internal static StorageFile create(string path) => new StorageFile(path);
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncOperation.Run(_ =>
            {
                string path = System.IO.Path.Combine(Path, desiredName);
                File.WriteAllBytes(path, Array.Empty<byte>());
                return Task.FromResult(StorageFile.create(path));
            });
        }
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        /// <summary>
        /// A folder of this program's own under the system's temporary folder.
        /// </summary>
        public StorageFolder TemporaryFolder
        {
            get
            {
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Plugin.BravoRia");
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            }
        }
    }
}
