// Stand-in for the Windows.Storage API (StorageFolder, StorageFile, FileIO) of the Windows SDK,
// used only by the Linux test build of the model classes. It does the real work over System.IO,
// with the UWP behaviour the model relies on: CreateFileAsync(name) fails when the file exists,
// and a file renamed while a write stream is open keeps receiving the writes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    /// <summary>
    /// The Windows SDK enum also has GenerateUniqueName as its first member, which this stub lacks,
    /// so these members do not carry the SDK's numeric values.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    /// <summary>
    /// Only ReplaceExisting here, while the Windows SDK enum also has GenerateUniqueName and
    /// FailIfExists.
    /// </summary>
    public enum NameCollisionOption
    {
        ReplaceExisting
    }

    public sealed class StorageFolder
    {
        private StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return Task.Run(() =>
            {
                if (!global::System.IO.Directory.Exists(path))
                    throw new global::System.IO.DirectoryNotFoundException($"Could not find the folder '{path}'.");
                return new StorageFolder(path);
            });
        }

        public Task<StorageFile> CreateFileAsync(string desiredName)
        {
            return CreateFileAsync(desiredName, CreationCollisionOption.FailIfExists);
        }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return Task.Run(() =>
            {
                string path = global::System.IO.Path.Combine(Path, desiredName);
                if (global::System.IO.File.Exists(path))
                {
                    if (options == CreationCollisionOption.FailIfExists)
                        throw new global::System.IO.IOException($"The file '{desiredName}' already exists.");
                    if (options == CreationCollisionOption.OpenIfExists)
                        return new StorageFile(path);
                }
                global::System.IO.File.WriteAllBytes(path, new byte[0]);
                return new StorageFile(path);
            });
        }

        public Task<StorageFile> GetFileAsync(string name)
        {
            return StorageFile.GetFileFromPathAsync(global::System.IO.Path.Combine(Path, name));
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name { get { return global::System.IO.Path.GetFileName(Path); } }

        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            return Task.Run(() =>
            {
                if (!global::System.IO.File.Exists(path))
                    throw new global::System.IO.FileNotFoundException($"Could not find the file '{path}'.");
                return new StorageFile(path);
            });
        }

        public Task<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return Task.Run(() => (IRandomAccessStreamWithContentType)new FileRandomAccessStream(
                new global::System.IO.FileStream(Path, global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read, global::System.IO.FileShare.ReadWrite | global::System.IO.FileShare.Delete)));
        }

        public Task<global::System.IO.Stream> OpenStreamForWriteAsync()
        {
            return Task.Run(() => (global::System.IO.Stream)new global::System.IO.FileStream(Path, global::System.IO.FileMode.OpenOrCreate, global::System.IO.FileAccess.ReadWrite, global::System.IO.FileShare.ReadWrite | global::System.IO.FileShare.Delete));
        }

        public Task RenameAsync(string desiredName, NameCollisionOption option)
        {
            return Task.Run(() =>
            {
                string path = global::System.IO.Path.Combine(global::System.IO.Path.GetDirectoryName(Path), desiredName);
                global::System.IO.File.Move(Path, path, option == NameCollisionOption.ReplaceExisting);
                Path = path;
            });
        }

        public Task DeleteAsync()
        {
            return Task.Run(() => global::System.IO.File.Delete(Path));
        }
    }

    public static class FileIO
    {
        public static Task<IList<string>> ReadLinesAsync(StorageFile file)
        {
            return Task.Run(() => (IList<string>)global::System.IO.File.ReadAllLines(file.Path));
        }

        public static Task WriteTextAsync(StorageFile file, string contents)
        {
            return Task.Run(() => global::System.IO.File.WriteAllText(file.Path, contents));
        }
    }
}

namespace Windows.Storage.Streams
{
    /// <summary>
    /// Empty here apart from Dispose, whereas the Windows SDK interface also gives the content
    /// type, size, position and seeking.
    /// </summary>
    public interface IRandomAccessStreamWithContentType : IDisposable
    {
    }

    internal sealed class FileRandomAccessStream : IRandomAccessStreamWithContentType
    {
        internal FileRandomAccessStream(global::System.IO.Stream stream)
        {
            Stream = stream;
        }

        internal global::System.IO.Stream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        /// <summary>
        /// Works only on this stub's FileRandomAccessStream and throws InvalidCastException for any
        /// other implementation, while the SDK extension takes any IRandomAccessStream.
        /// </summary>
        public static Stream AsStreamForRead(this global::Windows.Storage.Streams.IRandomAccessStreamWithContentType stream)
        {
            return ((global::Windows.Storage.Streams.FileRandomAccessStream)stream).Stream;
        }
    }
}
