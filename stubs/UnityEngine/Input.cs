// Stand-in of the Unity engine's input and device queries: Input (the pointer and keys that the host drives through
// EngineHost.Pointer/PressKey; no touches), Touch,
// TouchPhase, KeyCode, Screen (640x960 unless set), SleepTimeout and SystemInfo (a stable id for this machine and user).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        // the state of this frame; "was" is the state at the last frame's end, so down/up last one frame
        internal static Vector3 mPos;
        internal static bool mHeld, mWasHeld;
        internal static KeyCode mKey;

        internal static void EndFrame() { mWasHeld = mHeld; mKey = KeyCode.None; }

        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == mKey; }
        public static bool GetMouseButton(int button) { return button == 0 && mHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mHeld && !mWasHeld; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !mHeld && mWasHeld; }
        public static Vector3 mousePosition { get { return mPos; } }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width = 640;
        public static int height = 960;
        public static int sleepTimeout = -2; // SleepTimeout.SystemSetting
    }

    public static class SystemInfo
    {
        static string mId;
        // Unity gives a hex hash of the device's ids; here a SHA-1 of the machine and user names, the same on every run
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (mId == null)
                {
                    byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    mId = Convert.ToHexString(h).ToLowerInvariant();
                }
                return mId;
            }
        }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
    }
}
