// Stand-in for XNA 4.0's StorageDevice (a hard drive or memory unit for save data): the device is
// one folder, "SavedGames" under Environment.SpecialFolder.LocalApplicationData (so XDG_DATA_HOME
// moves it), and a container is a folder in it named by the title. The selector shows no window:
// it picks that folder on a later GamerServicesDispatcher.Update, or reports a cancel (null) when
// the folder cannot be made.
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string m_szPath;

        private StorageDevice(string szPath)
        {
            m_szPath = szPath;
        }

        /// <summary>
        /// False once the device's folder is gone, as if a memory unit were pulled out.
        /// </summary>
        public bool IsConnected { get { return Directory.Exists(m_szPath); } }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, int sizeInBytes, int directoryCount,
            AsyncCallback callback, object state)
        {
            return GamerServicesDispatcher.BeginOnUpdate(SelectDevice, callback, state);
        }

        /// <summary>
        /// The device, or null when the selector was cancelled.
        /// </summary>
        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)CAsyncResult.End(result);
        }

        /// <summary>
        /// Unlike the other calls, the container opens on a worker thread, not on a later
        /// GamerServicesDispatcher.Update: CFile.OpenStorageContainer waits on AsyncWaitHandle on
        /// the game thread right after this call, so waiting for Update would deadlock.
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            CAsyncResult r = new CAsyncResult(() =>
            {
                string szPath = Path.Combine(m_szPath, displayName);
                Directory.CreateDirectory(szPath);
                return new StorageContainer(szPath);
            }, callback, state);

            ThreadPool.QueueUserWorkItem(_ => r.Complete());
            return r;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)CAsyncResult.End(result);
        }

        private static object SelectDevice()
        {
            try
            {
                string szPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                    "SavedGames");
                Directory.CreateDirectory(szPath);
                return new StorageDevice(szPath);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
