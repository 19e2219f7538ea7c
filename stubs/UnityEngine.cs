// Stand-in for the Unity engine, the host that loads this library; the engine is not rebuilt here.
// It holds only what the library calls, plus Engine.PlayFrame, which plays one frame as the engine
// would: the example and the tests advance time with it alone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Component> Live = new List<Component> ();

        /// <summary>
        /// The first live component of type T, else null.
        /// </summary>
        public static T FindObjectOfType<T> () where T : Object
        {
            foreach (Component component in Live) {
                if (component is T)
                        return (T)(Object)component;
            }
            return null;
        }
    } // Object

    public class GameObject : Object
    {
        public string name;

        public GameObject () : this ("New Game Object")
        {
        }

        public GameObject (string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Makes the component, keeps it live and calls its Awake, as the engine does.
        /// </summary>
        public T AddComponent<T> () where T : Component
        {
            T component = (T)Activator.CreateInstance (typeof (T), true);
            Live.Add (component);
            Engine.Call (component, "Awake");
            return component;
        }
    } // GameObject

    public class Component : Object
    {
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine to its first yield now, and one step further on each frame after.
        /// </summary>
        public void StartCoroutine (IEnumerator routine)
        {
            if (routine.MoveNext ())
                    Engine.Coroutines.Add (routine);
        }
    } // MonoBehaviour

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void LogWarningFormat (string format, params object[] args)
        {
            Console.Error.WriteLine (format, args);
        }

        public static void LogErrorFormat (string format, params object[] args)
        {
            Console.Error.WriteLine (format, args);
        }
    } // Debug

    /// <summary>
    /// Fetches a file:// or http:// URL for real; the fetch is over when the constructor returns, so
    /// a coroutine that yields it goes on at the next frame.
    /// </summary>
    public class WWW : IDisposable
    {
        public readonly string text;
        public readonly string error;

        public WWW (string url)
        {
            try {
                Uri uri = new Uri (url);
                if (uri.IsFile)
                        text = File.ReadAllText (uri.LocalPath);
                else using (HttpClient client = new HttpClient ())
                        text = client.GetStringAsync (uri).GetAwaiter ().GetResult ();
            } catch (Exception e) {
                error = e.Message;
            }
        }

        public void Dispose ()
        {
        }
    } // WWW

    /// <summary>
    /// The stand-in's own: the engine's frame loop.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator> ();

        /// <summary>
        /// Sets Time.deltaTime, calls Update on each live component, then steps the coroutines.
        /// </summary>
        public static void PlayFrame (float deltaTime)
        {
            Time.deltaTime = deltaTime;

            foreach (Component component in Object.Live.ToArray ())
                    Call (component, "Update");

            foreach (IEnumerator routine in Coroutines.ToArray ()) {
                if (!routine.MoveNext ())
                        Coroutines.Remove (routine);
            }
        }

        /// <summary>
        /// Calls the component's parameterless method of that name, whatever its access.
        /// </summary>
        internal static void Call (Component component, string name)
        {
            MethodInfo method = component.GetType ().GetMethod (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
                    method.Invoke (component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    } // Engine
} // UnityEngine
