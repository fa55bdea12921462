// Stands in for Unity's UnityEngine.SystemInfo, Screen, QualitySettings and DeviceType: fixed values the host and tests may set.
using System;

namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static string deviceModel { get; set; } = "PC";
        public static string deviceName { get; set; } = Environment.MachineName;
        public static string deviceUniqueIdentifier { get; set; } = "00000000000000000000000000000000";
        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
        public static int systemMemorySize { get; set; } = 8192;
        public static int graphicsMemorySize { get; set; } = 1024;
        public static int processorCount { get; set; } = Environment.ProcessorCount;
        public static int maxTextureSize { get; set; } = 8192;
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3,
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = -1;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        /// <summary>
        /// The safe area is always the whole screen here, with no insets for notches or cutouts.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        /// <summary>
        /// The new size takes effect at once here; Unity applies it when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
