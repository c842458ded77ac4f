// Stand-in for the parts of Steamworks.NET the game names: callbacks, call results and remote storage.
// Steam is not running here: callbacks never fire and remote storage holds no files.
namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct RemoteStorageFileWriteAsyncComplete_t
    {
        public EResult m_eResult;
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        DispatchDelegate m_Func;
        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T> { m_Func = func }; }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        APIDispatchDelegate m_Func;
        public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T> { m_Func = func }; }
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null) { if (func != null) m_Func = func; }
    }

    public static class SteamRemoteStorage
    {
        public static bool FileExists(string pchFile) { return false; }
        public static int GetFileSize(string pchFile) { return 0; }
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) { return 0; }
        /// <summary>
        /// Writes nothing and returns a zeroed handle, where Steamworks.NET starts an asynchronous
        /// write and returns its call's handle.
        /// </summary>
        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData) { return new SteamAPICall_t(); }
    }
}
