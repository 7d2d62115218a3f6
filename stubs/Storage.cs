// Stand-in for Microsoft.Xna.Framework.Storage, the console's storage device, which MonoGame does not
// have. The device is a folder on this machine: FartGame/Storage under the user's local data folder
// (XDG_DATA_HOME, else ~/.local/share). Only the members that the game calls are here; each
// asynchronous call has already finished when it returns.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string folder;

        private StorageDevice(string folder)
        {
            this.folder = folder;
        }

        public bool IsConnected
        {
            get { return Directory.Exists(folder); }
        }

        /// <summary>
        /// Shows no device selector, unlike the XNA call; player and state are ignored, so the
        /// result's AsyncState is null, and the callback runs on the calling thread before this
        /// returns.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "FartGame", "Storage");
            Directory.CreateDirectory(folder);
            return Finished(new StorageDevice(folder), callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string path = Path.Combine(folder, displayName);
            Directory.CreateDirectory(path);
            return Finished(new StorageContainer(path), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        private static IAsyncResult Finished<T>(T value, AsyncCallback callback)
        {
            Task<T> task = Task.FromResult(value);
            if (callback != null)
            {
                callback(task);
            }
            return task;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        /// <summary>
        /// Does nothing here, unlike XNA, where disposing the container commits its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
