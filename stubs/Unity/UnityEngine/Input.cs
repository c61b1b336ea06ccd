// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323,
        Mouse1 = 324
    }

    // No device: a key is held from SetKey(key, true) to SetKey(key, false), and the pointer
    // rests where it was last put.
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> pressedFrames = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> releasedFrames = new Dictionary<KeyCode, int>();

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetKey(KeyCode key) { return pressedFrames.ContainsKey(key); }
        public static bool GetKeyDown(KeyCode key) { return IsThisFrame(pressedFrames, key); }
        public static bool GetKeyUp(KeyCode key) { return IsThisFrame(releasedFrames, key); }
        public static string[] GetJoystickNames() { return new string[0]; }

        // Stand-in only: presses or releases a key, as a device does; GetKeyDown or GetKeyUp
        // answers true in the frame that follows.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed == pressedFrames.ContainsKey(key))
            {
                return;
            }
            if (pressed)
            {
                pressedFrames[key] = Time.frameCount + 1;
            }
            else
            {
                pressedFrames.Remove(key);
                releasedFrames[key] = Time.frameCount + 1;
            }
        }

        private static bool IsThisFrame(Dictionary<KeyCode, int> frames, KeyCode key)
        {
            int frame;
            return frames.TryGetValue(key, out frame) && frame == Time.frameCount;
        }
    }
}
