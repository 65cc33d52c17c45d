/*
 * Gives each test its own directory under the system temporary folder. Open returns it as a
 * StorageFolder and File builds paths inside it. Dispose deletes the directory with everything in
 * it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;

namespace MyHealthHistory.Tests
{
    /// <summary>
    /// A document folder in the temporary folder, removed when the test ends.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = Directory.CreateTempSubdirectory("health-history-").FullName;
        }

        public string Path { get; }

        public Task<StorageFolder> Open()
        {
            return StorageFolder.GetFolderFromPathAsync(Path);
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
