/*
 * Stores preference data as files in Steam remote storage. When Steam has initialized, Awake
 * registers the write-completion handler and installs this component as PrefsUtil's storage
 * backend. From then on, Load reads a whole file synchronously, and Save starts an asynchronous
 * write whose result arrives in OnFileWriteComplete.
 */
using UnityEngine;
using Steamworks;

namespace Steamworks
{
    public class SteamCloud : MonoBehaviour, IPrefs
    {
        CallResult<RemoteStorageFileWriteAsyncComplete_t> fileWriteCompleted;

        void Awake()
        {
            if (SteamManager.Initialized)
            {
                fileWriteCompleted = CallResult<RemoteStorageFileWriteAsyncComplete_t>.Create(OnFileWriteComplete);
                PrefsUtil.StorageBackend = this;
            }
        }

        void OnFileWriteComplete(RemoteStorageFileWriteAsyncComplete_t ev, bool ioFailure)
        {
            if (ev.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogError("Error write Steam Cloud: " + ev.m_eResult);
            }
        }

        public byte[] Load(string key)
        {
            bool fileExists = SteamRemoteStorage.FileExists(key);
            if (!fileExists) return null;
            
            int size = SteamRemoteStorage.GetFileSize(key);
            byte[] fileBuf = new byte[size];
            int bytesRead = SteamRemoteStorage.FileRead(key, fileBuf, size);
            // A read that returns zero or fewer bytes is reported as null, the same as a file that
            // does not exist.
            if (bytesRead <= 0) return null;
            return fileBuf;
        }
        public void Save(string key, byte[] value)
        {
            uint size = (uint)value.Length;
            SteamAPICall_t handle = SteamRemoteStorage.FileWriteAsync(key, value, size);
            // Binding the handle routes this write's completion to OnFileWriteComplete, which only
            // logs results other than OK.
            fileWriteCompleted.Set(handle);
        }
    }
}
