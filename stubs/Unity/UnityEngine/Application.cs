// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        English = 10,
        Unknown = 42
    }

    public static class Application
    {
        private static string s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "Siege", "persistent");

        internal static bool s_QuitRequested;
        internal static bool s_QuitSent;

        // Settable: a stand-in-only setter, for the start to choose the folder.
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set
            {
                s_PersistentDataPath = value;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(Path.GetTempPath(), "Siege", "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get; internal set; } = true;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.dalvodor.siege";
        public static string productName { get; set; } = "Siege";
        public static string companyName { get; set; } = "Dalvodor";
        public static string unityVersion { get { return "2018.4.0f1"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;

        // Stand-in only: true once Quit() was called.
        public static bool isQuitting { get { return s_QuitRequested; } }

        // Ends EngineLoop.Run after the current frame; OnApplicationQuit is sent then.
        public static void Quit()
        {
            s_QuitRequested = true;
        }

        public static void Quit(int exitCode)
        {
            Environment.ExitCode = exitCode;
            Quit();
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public static class SystemInfo
    {
        private static string s_DeviceUniqueIdentifier;

        public static string deviceModel { get; set; } = "Headless";
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }

        // Kept beside PlayerPrefs so that one install keeps one id.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceUniqueIdentifier == null)
                {
                    string file = Path.Combine(Application.persistentDataPath, "device-id");
                    if (File.Exists(file))
                    {
                        s_DeviceUniqueIdentifier = File.ReadAllText(file).Trim();
                    }
                    else
                    {
                        s_DeviceUniqueIdentifier = Guid.NewGuid().ToString("N");
                        File.WriteAllText(file, s_DeviceUniqueIdentifier);
                    }
                }
                return s_DeviceUniqueIdentifier;
            }
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get { return 326f; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool fullScreen { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int GetQualityLevel()
        {
            return s_Level;
        }

        public static void SetQualityLevel(int index)
        {
            s_Level = index;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = index;
        }

        private static int s_Level;
    }

    public class TouchScreenKeyboard
    {
        public static bool visible { get { return false; } }
    }

    // No Java VM here: Android's JNI answers with empty handles, and an int field reads as the SDK level below.
    public static class AndroidJNI
    {
        public static int sdkLevel = 28;

        public static IntPtr FindClass(string name)
        {
            return IntPtr.Zero;
        }

        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig)
        {
            return IntPtr.Zero;
        }

        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID)
        {
            return sdkLevel;
        }
    }
}
