// Stands in for Unity's UnityEngine.Application, RuntimePlatform, NetworkReachability and SystemLanguage: values the host and tests set.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;

        /// <summary>
        /// Unlike Unity, where these are read-only values from the player, every property from here
        /// to targetFrameRate has a setter and starts from the fixed default shown.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "PelvaNix", "persistent");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string dataPath { get; set; } = AppContext.BaseDirectory;
        public static string temporaryCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "PelvaNix", "cache");
        public static string version { get; set; } = "1.0.0";
        public static string unityVersion { get; set; } = "2019.4.0f1";
        public static string identifier { get; set; } = "com.pelvanix.app";
        public static string productName { get; set; } = "PelvaNix";
        public static string companyName { get; set; } = "PelvaNix";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;
        public static bool isFocused { get; set; } = true;
        public static bool isMobilePlatform { get; set; }
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>The last URL passed to OpenURL (nothing is opened).</summary>
        public static string lastOpenedURL { get; private set; }
        /// <summary>True once Quit was called (the process is not ended).</summary>
        public static bool hasQuit { get; private set; }

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit() => Quit(0);
        /// <summary>
        /// The exit code is not used, whereas Unity ends the player with it.
        /// </summary>
        public static void Quit(int exitCode)
        {
            hasQuit = true;
            quitting?.Invoke();
        }

        /// <summary>logMessageReceivedThreaded at once; logMessageReceived on the frame loop's thread, as Unity does.</summary>
        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            if (logMessageReceived != null) Engine.RunOnMainThread(() => logMessageReceived?.Invoke(condition, stackTrace, type));
        }

        internal static void RaiseFocusChanged(bool focus) => focusChanged?.Invoke(focus);
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }
}
