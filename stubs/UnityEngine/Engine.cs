// Stand-in for the engine's player loop: frames, script messages, coroutines, time, level loading and quitting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // The host's handle on the player loop: Frame runs one frame, RunUntil runs frames, Reset empties the engine.
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> toDestroy = new List<Object>();
        internal static List<AsyncOperation> loads = new List<AsyncOperation>();
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;

        // Set once Application.Quit has gone through without CancelQuit.
        public static bool hasQuit;

        internal static object Send(MonoBehaviour mb, string message)
        {
            MethodInfo m;
            string key = mb.GetType().FullName + "." + message;
            if (!methods.TryGetValue(key, out m))
                methods[key] = m = mb.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                return m == null ? null : m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken)
                return;
            mb.awoken = true;
            // Unity follows Awake with OnEnable for an enabled script. This loop never sends
            // OnEnable.
            Send(mb, "Awake");
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour)
                    Awake((MonoBehaviour)c);
            foreach (Transform t in go.transform.children.ToArray())
                AwakeTree(t.gameObject);
        }

        internal static void Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                c.done = true;
                return;
            }
            c.wait = c.routine.Current;
            c.frame = Time.frameCount;
            WaitForSeconds w = c.wait as WaitForSeconds;
            if (w != null)
                c.until = Time.time + w.seconds;
        }

        static bool Ready(Coroutine c)
        {
            if (c.frame == Time.frameCount)
                return false;
            if (c.wait is WaitForSeconds)
                return Time.time >= c.until;
            if (c.wait is Coroutine)
                return ((Coroutine)c.wait).done;
            if (c.wait is AsyncOperation)
                return ((AsyncOperation)c.wait).isDone;
            if (c.wait is CustomYieldInstruction)
                return !((CustomYieldInstruction)c.wait).keepWaiting;
            return true;
        }

        static bool Ended(Coroutine c)
        {
            return c.done || c.stopped || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy;
        }

        static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        // One frame, paced to Application.targetFrameRate; Time.deltaTime is the real time since the last frame.
        public static void Frame()
        {
            if (Application.targetFrameRate > 0)
            {
                double wait = 1.0 / Application.targetFrameRate - (clock.Elapsed.TotalSeconds - lastFrame);
                if (wait > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            double now = clock.Elapsed.TotalSeconds;
            Time.unscaledDeltaTime = (float)(now - lastFrame);
            lastFrame = now;
            // There is no cap here, so a long stall passes whole into deltaTime and time. Unity
            // limits deltaTime to Time.maximumDeltaTime, which is a third of a second by default.
            Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            foreach (AsyncOperation op in loads.ToArray())
            {
                if (op.frame < Time.frameCount)
                {
                    // Only the name changes. Objects of the old level stay, and no
                    // OnLevelWasLoaded is sent. Unity instead destroys objects not marked to
                    // survive the load.
                    Application.loadedLevelName = op.level;
                    op.isDone = true;
                    loads.Remove(op);
                }
            }

            MonoBehaviour[] list = behaviours.ToArray();
            foreach (MonoBehaviour mb in list)
            {
                if (Live(mb) && !mb.started)
                {
                    mb.started = true;
                    IEnumerator e = Send(mb, "Start") as IEnumerator;
                    if (e != null)
                        mb.StartCoroutine(e);
                }
            }
            foreach (MonoBehaviour mb in list)
                if (Live(mb) && mb.started)
                    Send(mb, "Update");

            foreach (Coroutine c in coroutines.ToArray())
                if (!Ended(c) && Ready(c))
                    Step(c);
            coroutines.RemoveAll(Ended);

            Object[] gone = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (Object o in gone)
                DestroyNow(o);
        }

        // Runs frames until the condition holds (true) or the real-time bound passes (false).
        public static bool RunUntil(Func<bool> condition, float seconds = 60f)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > end)
                    return false;
                Frame();
            }
            return true;
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed)
                return;
            GameObject go = o as GameObject;
            if (go != null)
            {
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                foreach (Transform t in go.transform.children.ToArray())
                    DestroyNow(t.gameObject);
                foreach (Component c in go.components.ToArray())
                    DestroyNow(c);
                objects.Remove(go);
            }
            MonoBehaviour mb = o as MonoBehaviour;
            if (mb != null && mb.awoken)
                Send(mb, "OnDestroy");
            if (mb != null)
                behaviours.Remove(mb);
            Component comp = o as Component;
            if (comp != null)
                comp.gameObject.components.Remove(comp);
            o.destroyed = true;
        }

        // Empties the engine as at start-up: every object destroyed, no coroutines, level, quit, time, screen and globals reset.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            loads.Clear();
            hasQuit = false;
            Application.loadedLevelName = string.Empty;
            Application.targetFrameRate = 60;
            Application.backgroundLoadingPriority = ThreadPriority.Normal;
            Time.timeScale = 1f;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            lastFrame = clock.Elapsed.TotalSeconds;
            Screen.Reset();
            PlayerPrefs.prefs.Clear();
            Shader.globals.Clear();
            Input.axes.Clear();
        }
    }

    public class YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done, stopped;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string level;
        internal int frame;

        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float time;
        public static int frameCount;
    }

    public enum ThreadPriority
    {
        Low,
        BelowNormal,
        Normal,
        High
    }

    public static class Application
    {
        // Set by the host to the first scene; LoadLevelAsync changes it.
        public static string loadedLevelName = string.Empty;
        public static int targetFrameRate = 60;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;
        static bool quitting, cancelled;

        // Scenes are not written: the load only completes on a following frame and renames the level.
        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            op.level = name;
            op.frame = Time.frameCount;
            Engine.loads.Add(op);
            return op;
        }

        // GAME_DATA_PATH if set, else a folder under the user's local application data; created if missing.
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameData");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        // Sends OnApplicationQuit to every script; unless one calls CancelQuit, the player stops (Engine.hasQuit).
        public static void Quit()
        {
            if (quitting)
                return;
            quitting = true;
            cancelled = false;
            foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
                if (mb.awoken && !mb.destroyed)
                    Engine.Send(mb, "OnApplicationQuit");
            quitting = false;
            if (!cancelled)
                Engine.hasQuit = true;
        }

        public static void CancelQuit()
        {
            cancelled = quitting;
        }
    }
}
