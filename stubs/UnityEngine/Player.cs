// Stand-in for the Unity engine (not Unity itself): the scene and the frame loop, this stand-in's own API for the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // what the host hands the frame loop for one frame; touches in screen coordinates, origin bottom left
    public class FrameInput
    {
        public Touch[] touches = new Touch[0];
        public bool rightButton;
        public Dictionary<string, float> axes = new Dictionary<string, float>();
    }

    public static class Player
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        // what the GUI drew in the last frame: that is the screen
        public static IReadOnlyList<Drawn> Record { get { return GUI.drawn; } }

        // an empty scene on a screen of that size
        public static void NewScene(int width, int height)
        {
            sceneObjects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            started.Clear();
            Screen.width = width;
            Screen.height = height;
            Time.time = 0f;
            Input.SetFrame(new FrameInput());
            GUI.BeginFrame(null, null);
        }

        // an asset: the frame loop, tags and raycasts never see it; Instantiate makes scene objects of it
        public static GameObject Prefab(string name)
        {
            return new GameObject(name, true);
        }

        // one frame: Start for new behaviours, Update, LateUpdate, OnGUI, then the frame's destroys
        public static void Frame(FrameInput input)
        {
            Input.SetFrame(input);
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            foreach (MonoBehaviour behaviour in Live())
            {
                if (started.Add(behaviour))
                {
                    Send(behaviour, "Start");
                }
            }
            Vector2? press = null, click = null;
            if (Input.GetMouseButtonDown(0))
            {
                press = ToGUI(Input.mousePosition);
            }
            if (Input.GetMouseButtonUp(0))
            {
                click = ToGUI(Input.mousePosition);
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in Live().Where(started.Contains))
                {
                    Send(behaviour, message);
                }
            }
            GUI.BeginFrame(press, click);
            foreach (MonoBehaviour behaviour in Live().Where(started.Contains))
            {
                Send(behaviour, "OnGUI");
            }
            foreach (Object o in destroyQueue.ToArray())
            {
                Object.DestroyImmediate(o);
            }
            destroyQueue.Clear();
        }

        private static Vector2 ToGUI(Vector3 screenPoint)
        {
            return new Vector2(screenPoint.x, Screen.height - screenPoint.y);
        }

        private static List<MonoBehaviour> Live()
        {
            return behaviours.Where(b => b && b.enabled).ToList();
        }

        // calls the behaviour's message if it has one; an exception is printed and the frame goes on, as in Unity
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method == null)
            {
                return;
            }
            try
            {
                // A message written as an iterator only returns its enumerator here, unrun, unlike
                // Unity, which runs a Start written that way as a coroutine.
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }
}
