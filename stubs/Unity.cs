// Stand-in for the Unity engine and its Input System: only the members the plug-in calls.
// The host (example/) advances Time and sets the keyboard; GUI writes its text to standard output.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static readonly List<Object> live = new List<Object>();
        public string name;
        public Object() { live.Add(this); }
        internal static IEnumerable<Object> Live => live;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object { }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public static class Time
    {
        public static float unscaledTime;
        public static int frameCount;
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public static class GUI
    {
        public static void Box(Rect position, string text) => Console.WriteLine("[" + text + "]");
        public static void Label(Rect position, string text) => Console.WriteLine(text);
    }
}

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current;
        public readonly KeyControl f9Key = new KeyControl();
    }

    public class KeyControl
    {
        public bool wasPressedThisFrame;
    }
}
