// Stand-in for the Unity engine (not Unity itself): input, time and screen, set by the frame loop for each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        private static bool[] held = new bool[3];
        private static bool[] wasHeld = new bool[3];
        private static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Touch[] touches { get; private set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static Vector3 mousePosition { get; private set; }

        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetMouseButton(int button) { return held[button]; }
        public static bool GetMouseButtonDown(int button) { return held[button] && !wasHeld[button]; }
        public static bool GetMouseButtonUp(int button) { return wasHeld[button] && !held[button]; }

        public static float GetAxis(string axisName)
        {
            // An axis name that is not known gives 0 here, whereas Unity throws an
            // ArgumentException.
            return axes.ContainsKey(axisName) ? axes[axisName] : 0f;
        }

        // as Unity, the first touch is also the mouse and its left button
        internal static void SetFrame(FrameInput input)
        {
            wasHeld = held;
            held = new bool[3];
            touches = input.touches.ToArray();
            if (touches.Length > 0)
            {
                mousePosition = touches[0].position;
                held[0] = touches.Any(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);
            }
            // Nothing sets the middle button, so it is never held in this stub.
            held[1] = input.rightButton;
            axes = new Dictionary<string, float>(input.axes);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// This is the raw deltaTime, unlike Unity, which smooths it over frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; internal set; }
        public static int height { get; internal set; }
    }
}
