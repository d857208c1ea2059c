// Stands in for Windows.Storage (StorageFolder, StorageFile, CreationCollisionOption) on real files.
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        ReplaceExisting
    }

    /// <summary>
    /// A folder on disk.
    /// </summary>
    public sealed class StorageFolder
    {
        private StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path) =>
            Directory.Exists(path)
                ? Task.FromResult(new StorageFolder(IOPath.GetFullPath(path)))
                : Task.FromException<StorageFolder>(new DirectoryNotFoundException($"No folder '{path}'."));

        /// <summary>Creates an empty file in the folder, replacing one of the same name.</summary>
        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string path = IOPath.Combine(Path, desiredName);
            File.Create(path).Dispose();
            return Task.FromResult(new StorageFile(path));
        }
    }

    /// <summary>
    /// A file on disk.
    /// </summary>
    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
