// Stand-in for UnityEngine's Time, Input/KeyCode and Debug: the frame clock, keys pressed by the
// host for one frame, and log lines written to the standard output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime = 0.02f;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();

        /// <summary>Host side: the key goes down now and is released after the next frame.</summary>
        public static void Press(KeyCode key) { Held.Add(key); Down.Add(key); }
        internal static void EndFrame() { Held.Clear(); Down.Clear(); }

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKey(KeyCode key) => Held.Contains(key);
    }

    public static class Debug
    {
        public static event Action<string> Logged;
        public static void Log(object message) => Write(message?.ToString());
        public static void LogWarning(object message) => Write(message?.ToString());
        public static void LogError(object message) => Write(message?.ToString());
        public static void LogException(Exception e) => Write(e.ToString());

        private static void Write(string line)
        {
            if (Logged != null) Logged(line);
            else System.Console.WriteLine(line);
        }
    }
}
