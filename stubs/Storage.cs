// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have. The device is
// a folder on this machine (StorageDevice.RootDirectory) and a container a folder in it; only the
// members the save code calls are here, in XNA's shape. The asynchronous calls complete at once.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// <summary>
        /// The folder that stands for the device (not in XNA): ProjectB in the user's local
        /// application data (~/.local/share/ProjectB on Linux). Tests point it elsewhere.
        /// </summary>
        public static string RootDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProjectB");

        private StorageDevice() { }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        /// <summary>
        /// True when the folder can be made and a file written in it.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    Directory.CreateDirectory(RootDirectory);
                    string probe = Path.Combine(RootDirectory, ".probe");
                    File.WriteAllBytes(probe, new byte[0]);
                    File.Delete(probe);
                    return true;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Opens the container of that name, making its folder if there is none yet.
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string path = Path.Combine(RootDirectory, displayName);
            Directory.CreateDirectory(path);
            return Complete(new StorageContainer(path), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        private static IAsyncResult Complete<T>(T value, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>(state);
            source.SetResult(value);
            if (callback != null)
            {
                callback(source.Task);
            }
            return source.Task;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// The names (without folder) of the container's files that match the pattern.
        /// </summary>
        public string[] GetFileNames(string searchPattern)
        {
            string[] files = Directory.GetFiles(m_path, searchPattern);
            for (int i = 0; i < files.Length; ++i)
            {
                files[i] = Path.GetFileName(files[i]);
            }
            return files;
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(m_path, file), fileMode);
        }

        public void Dispose() { }

        private string m_path;
    }
}
