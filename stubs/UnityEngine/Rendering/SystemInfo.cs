// Stand-in for UnityEngine.SystemInfo and Cursor: the machine's description from .NET; the cursor's
// settings are kept.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (OperatingSystem.IsWindows()) return OperatingSystemFamily.Windows;
                if (OperatingSystem.IsLinux()) return OperatingSystemFamily.Linux;
                return OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Other;
            }
        }
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// Always 0 in this stub, where Unity reports the processor's frequency in MHz when it can.
        /// </summary>
        public static int processorFrequency { get { return 0; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// Empty here, so the cursor image never changes; Unity swaps it for the given texture and
        /// hotspot.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
