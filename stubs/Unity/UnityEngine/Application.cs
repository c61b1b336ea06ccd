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

        /// <summary>
        /// Android unless set in this stub; in Unity this is read-only and reports the platform the
        /// player really runs on.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;
        public static string identifier { get; } = "com.example.player";

        // Ends EngineLoop.Run after the current frame; OnApplicationQuit is sent then.
        public static void Quit()
        {
            s_QuitRequested = true;
        }

        /// <summary>
        /// Only logs the address here; Unity hands it to the system to open.
        /// </summary>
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
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        /// <summary>
        /// Always 0 in this stub; Unity reports the graphics card's memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize { get { return 0; } }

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

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class QualitySettings
    {
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = index;
        }

        private static int s_Level;
    }

    /// <summary>
    /// The keyboard never shows here, so visible is always false.
    /// </summary>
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
