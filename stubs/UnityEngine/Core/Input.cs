// Stand-in for UnityEngine.Input and Touch: state the console player and tests set with the simulate* methods;
// button/key "Down"/"Up" and axis values set between frames are seen during the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1 = 49, Alpha2 = 50,
        A = 97, D = 100, E = 101, Q = 113, S = 115, W = 119, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, RightShift = 303, LeftShift = 304
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly Dictionary<int, int> downFrame = new Dictionary<int, int>(), upFrame = new Dictionary<int, int>();
        static readonly HashSet<int> held = new HashSet<int>();
        static readonly Dictionary<string, KeyValuePair<float, int>> axes = new Dictionary<string, KeyValuePair<float, int>>();
        static Touch[] touchList = new Touch[0];
        static int touchFrame;
        static Gyroscope gyroscope;
        static Compass compassInst;
        static LocationService locationInst;
        const int Mouse = 100000;

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static int touchCount { get { return current().Length; } }
        public static Touch[] touches { get { return current().ToArray(); } }
        public static Touch GetTouch(int index) { return current()[index]; }
        public static Gyroscope gyro { get { return gyroscope ?? (gyroscope = (Gyroscope)Activator.CreateInstance(typeof(Gyroscope), true)); } }
        public static Compass compass { get { return compassInst ?? (compassInst = (Compass)Activator.CreateInstance(typeof(Compass), true)); } }
        public static LocationService location { get { return locationInst ?? (locationInst = (LocationService)Activator.CreateInstance(typeof(LocationService), true)); } }

        static bool isDown(int code) { return downFrame.TryGetValue(code, out var f) && f == Time.frameCount; }
        static bool isUp(int code) { return upFrame.TryGetValue(code, out var f) && f == Time.frameCount; }

        public static bool GetKey(KeyCode key) { return held.Contains((int)key); }
        public static bool GetKeyDown(KeyCode key) { return isDown((int)key); }
        public static bool GetKeyUp(KeyCode key) { return isUp((int)key); }
        public static bool GetMouseButton(int button) { return held.Contains(Mouse + button); }
        public static bool GetMouseButtonDown(int button) { return isDown(Mouse + button); }
        public static bool GetMouseButtonUp(int button) { return isUp(Mouse + button); }
        public static string[] GetJoystickNames() { return new string[0]; }

        public static float GetAxis(string axisName) {
            return axes.TryGetValue(axisName, out var v) && v.Value == Time.frameCount ? v.Key : 0f;
        }

        // Touches set between frames show their phases in the next frame; later frames see them held still
        // (Stationary, no delta) and the ended ones gone, until the next simulateTouches.
        static Touch[] current() {
            if (Time.frameCount <= touchFrame) return touchList;
            return touchList.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }

        public static void simulateTouches(params Touch[] list) { touchList = list; touchFrame = Time.frameCount + 1; }
        public static void simulateAxis(string axisName, float value) { axes[axisName] = new KeyValuePair<float, int>(value, Time.frameCount + 1); }
        public static void simulateMouseButton(int button, bool down) { simulate(Mouse + button, down); }
        public static void simulateKey(KeyCode key, bool down) { simulate((int)key, down); }

        static void simulate(int code, bool down) {
            (down ? downFrame : upFrame)[code] = Time.frameCount + 1;
            if (down) held.Add(code); else held.Remove(code);
        }

        internal static void reset() {
            downFrame.Clear(); upFrame.Clear(); held.Clear(); axes.Clear();
            touchList = new Touch[0];
            gyroscope = null; compassInst = null;
            SystemInfo.simulateGyroscope(SystemInfo.gyroscopeInEnvironment());
            mousePosition = acceleration = Vector3.zero;
            locationInst = null;
        }
    }
}
