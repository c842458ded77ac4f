// Stand-in for the Nanolink networking client: no network here. init records the mode, connect never
// connects (no address is contacted), and the status stays "disconnected".
using System;

namespace Nanolink
{
    public enum ServerMode { NONE = 0 }

    public class NanoClient
    {
        static int s_Mode = -1;
        protected bool disconnectedBySelf;

        public static void init(string appId, ServerMode mode) { s_Mode = (int)mode; }
        public static void config(string name, string value) { }
        public static void connect(string room, int timeoutMs) { }
        public static string getStatus() { return "disconnected"; }
        public static int getInt(string name, int defaultValue) { return name == "mode" && s_Mode >= 0 ? s_Mode : defaultValue; }
        public static string getString(string name) { return name == "status" ? getStatus() : ""; }

        public void doUpdate() { }

        protected virtual void onMessage(byte[] data, byte fromIndex) { }
        protected virtual void onResync(byte fromIndex) { }
        protected virtual void onStatusChanged(String newStatus, String oldStatus) { }
        protected virtual void onConnected() { }
        protected virtual void onDisconnected(int error) { }
        protected virtual void onPlayer(byte clientIndex, string e) { }
    }
}
