// Stand-in for the Unity engine's player loop: Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnGUI/
// OnDisable/OnDestroy, coroutines with their yield instructions, Invoke, Time, Debug, Application and Screen.
// EngineLoop is the stand-in's own entry point: a host (or a test) calls EngineLoop.Frame() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<Behaviour> s_Active = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_Destroy = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        static readonly List<IEngineTick> s_Ticking = new List<IEngineTick>();
        static float s_FixedAccumulator;

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeat;
        }

        /// <summary>Called once per frame before each frame's work, e.g. by the host to feed input.</summary>
        public static event Action BeforeFrame;

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            if (s_Methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
                if (m != null) break;
            }
            s_Methods[key] = m;
            return m;
        }

        static object Call(Behaviour b, string name)
        {
            if (!(b is MonoBehaviour)) return null;
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return null;
            try
            {
                return m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Has t advanced once a frame, after Update, until its EngineTick returns false.</summary>
        internal static void StartTicking(IEngineTick t)
        {
            if (!s_Ticking.Contains(t)) s_Ticking.Add(t);
        }

        internal static void Activate(Behaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null || !b.m_GameObject.activeInHierarchy) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Call(b, "Awake");
                if (b.m_Destroyed || !b.m_GameObject.activeInHierarchy) return;
            }
            if (b.enabled && !b.m_OnEnabledCalled)
            {
                b.m_OnEnabledCalled = true;
                if (!s_Active.Contains(b)) s_Active.Add(b);
                if (b is IEngineTick t) StartTicking(t);
                Call(b, "OnEnable");
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.m_OnEnabledCalled) return;
            b.m_OnEnabledCalled = false;
            s_Active.Remove(b);
            Call(b, "OnDisable");
        }

        internal static void Deactivate(Behaviour b)
        {
            Disable(b);
            if (b is MonoBehaviour mb)
                foreach (Coroutine c in mb.m_Coroutines.ToArray()) c.Stop();
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            obj.m_PendingDestroy = true;
            s_Destroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.m_Transform.m_Children.ToArray()) DestroyNow(child.m_GameObject);
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is Transform) continue;
                    DestroyNow(c);
                }
                if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                go.m_Transform.OnDestroyInternal();
                go.OnDestroyInternal();
                return;
            }
            if (obj is Transform tr)
            {
                DestroyNow(tr.m_GameObject);
                return;
            }
            if (obj is Behaviour b)
            {
                bool wasAwake = b.m_Awoken;
                Deactivate(b);
                if (wasAwake) Call(b, "OnDestroy");
            }
            obj.OnDestroyInternal();
        }

        internal static void StartCoroutine(Coroutine c)
        {
            // Runs to its first yield at once, as Unity does.
            c.Step(WaitPhase.Update);
            if (!c.m_Done) s_Coroutines.Add(c);
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_Invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return s_Invokes.Any(i => i.target == target && (method == null || i.method == method));
        }

        /// <summary>Runs one frame of the player loop, advancing time by deltaTime (scaled by Time.timeScale).</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            BeforeFrame?.Invoke();
            Time.unscaledDeltaTime = deltaTime;
            // Unlike Unity, which limits Time.deltaTime to Time.maximumDeltaTime, this stub never
            // reads maximumDeltaTime. A long frame is passed on whole, and the fixed-step loop
            // below then runs every step it owes.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.unscaledTime += deltaTime;
            Time.time += Time.deltaTime;
            // This advances by the deltaTime given to Frame, not by the wall clock as in Unity, so
            // WaitForSecondsRealtime counts the frames fed in.
            Time.realtimeSinceStartup += deltaTime;
            Time.frameCount++;
            InputSystem.LowLevel.InputState.BeginFrame();

            // FixedUpdate at a fixed step.
            s_FixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                foreach (Behaviour b in s_Active.ToArray())
                    if (Live(b)) Call(b, "FixedUpdate");
                Time.inFixedTimeStep = false;
                RunCoroutines(WaitPhase.FixedUpdate);
            }
            Time.deltaTime = frameDelta;

            foreach (Behaviour b in s_Active.ToArray())
            {
                if (!Live(b) || b.m_Started) continue;
                b.m_Started = true;
                object r = Call(b, "Start");
                if (r is IEnumerator routine && b is MonoBehaviour mb && Live(b)) mb.StartCoroutine(routine);
            }
            foreach (Behaviour b in s_Active.ToArray())
                if (Live(b) && b.m_Started) Call(b, "Update");

            foreach (InvokeEntry i in s_Invokes.ToArray())
            {
                if (i.time > Time.time) continue;
                if (i.target == null) { s_Invokes.Remove(i); continue; }
                if (i.repeat > 0f) i.time += i.repeat;
                else s_Invokes.Remove(i);
                if (i.target.isActiveAndEnabled)
                {
                    MethodInfo m = FindMethod(i.target.GetType(), i.method);
                    // Unlike Call, this does not catch the TargetInvocationException. An exception
                    // from an invoked method leaves Frame and skips the rest of the frame, whereas
                    // Unity logs it and goes on.
                    if (m != null) m.Invoke(i.target, null);
                }
            }
            RunCoroutines(WaitPhase.Update);

            // Animations, sounds and particles advance after Update, as the engine's do.
            foreach (IEngineTick t in s_Ticking.ToArray())
                if (((Object)t).m_Destroyed || !t.EngineTick()) s_Ticking.Remove(t);

            foreach (Behaviour b in s_Active.ToArray())
                if (Live(b) && b.m_Started) Call(b, "LateUpdate");
            GUILayout.BeginFrame();
            // OnGUI runs once a frame here, whereas Unity calls it once for each GUI event, at
            // least once for layout and once for repaint.
            foreach (Behaviour b in s_Active.ToArray())
                if (Live(b) && b.m_Started) Call(b, "OnGUI");
            RunCoroutines(WaitPhase.EndOfFrame);

            foreach (KeyValuePair<Object, float> d in s_Destroy.ToArray())
            {
                if (d.Value > Time.time) continue;
                s_Destroy.Remove(d);
                DestroyNow(d.Key);
            }
        }

        static bool Live(Behaviour b) { return !b.m_Destroyed && b.isActiveAndEnabled; }

        static void RunCoroutines(WaitPhase phase)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) { s_Coroutines.Remove(c); continue; }
                if (c.m_Owner == null || !c.m_Owner.gameObject.activeInHierarchy) { c.Stop(); s_Coroutines.Remove(c); continue; }
                c.Step(phase);
                if (c.m_Done) s_Coroutines.Remove(c);
            }
        }

        /// <summary>Destroys every object and clears the loop, so that a test starts from an empty scene.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.Roots()) DestroyNow(g);
            s_Active.Clear();
            s_Coroutines.Clear();
            s_Destroy.Clear();
            s_Invokes.Clear();
            s_Ticking.Clear();
            Time.timeScale = 1f;
            Application.ResetQuit();
        }

        /// <summary>Sends OnApplicationQuit to the live behaviours, as the player does before it exits.</summary>
        public static void Quit()
        {
            foreach (Behaviour b in s_Active.ToArray())
                if (Live(b)) Call(b, "OnApplicationQuit");
        }
    }

    internal enum WaitPhase { Update, FixedUpdate, EndOfFrame }

    /// <summary>A component that plays over time (animation, sound, particles); false from EngineTick stops its ticks.</summary>
    internal interface IEngineTick
    {
        bool EngineTick();
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_Until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        /// <summary>
        /// Progress is only ever 0 or 1 here, unlike Unity, which reports fractions as a load
        /// proceeds.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// This is stored but never read, so a scene load is not held at 0.9 when it is false, as
        /// Unity holds it.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        object m_Wait;
        float m_WaitUntil;
        bool m_Fresh = true;
        int m_YieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner?.m_Coroutines.Remove(this);
        }

        bool Waiting(WaitPhase phase)
        {
            if (m_Fresh) return false;
            if (phase == WaitPhase.Update && Time.frameCount <= m_YieldFrame && !(m_Wait is WaitForEndOfFrame)) return true;
            switch (m_Wait)
            {
                case null: return phase != WaitPhase.Update;
                case WaitForSeconds _: return phase != WaitPhase.Update || Time.time < m_WaitUntil;
                case WaitForEndOfFrame _: return phase != WaitPhase.EndOfFrame;
                case WaitForFixedUpdate _: return phase != WaitPhase.FixedUpdate;
                case Coroutine c: return phase != WaitPhase.Update || !c.m_Done;
                case CustomYieldInstruction cy: return phase != WaitPhase.Update || cy.keepWaiting;
                case AsyncOperation op: return phase != WaitPhase.Update || !op.isDone;
                default: return phase != WaitPhase.Update;
            }
        }

        internal void Step(WaitPhase phase)
        {
            if (m_Done || Waiting(phase)) return;
            m_Fresh = false;
            while (m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_Wait = y;
                m_YieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) m_WaitUntil = Time.time + w.m_Seconds;
                return;
            }
            Stop();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
        /// <summary>
        /// This returns the raw deltaTime, unlike Unity, which smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        /// <summary>
        /// This always equals Time.time in this stub, whereas Unity counts from the latest scene
        /// load.
        /// </summary>
        public static float timeSinceLevelLoad { get { return time; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static bool inFixedTimeStep { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>Where log lines go; the console's error stream unless a host sets another writer.</summary>
        public static TextWriter output = Console.Error;

        public static void Log(object message) { output.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { output.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { output.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { output.WriteLine("Exception: " + exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Break() { Log("Debug.Break"); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public enum RuntimePlatform { LinuxPlayer = 13, WindowsPlayer = 2, OSXPlayer = 1, LinuxEditor = 16, WindowsEditor = 7 }

    public static class Application
    {
        /// <summary>The persistent-data folder: UNITY_PERSISTENT_DATA_PATH, else a folder under the user's data folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MechGame");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return System.IO.Path.Combine(dataPath, "StreamingAssets"); } }
        /// <summary>
        /// This is a fixed string here, unlike Unity, which returns the version set for the
        /// project.
        /// </summary>
        public static string version { get { return "1.0"; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// This is always LinuxPlayer here, whatever the host system, unlike Unity, which reports
        /// the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>Set by Quit(); the host ends its loop when it sees it.</summary>
        public static bool quitRequested { get; private set; }
        public static event Action quitting;
        public static void Quit() { Quit(0); }
        /// <summary>
        /// The exitCode is ignored and the process is not ended here, unlike a Unity player, which
        /// exits with that code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (quitRequested) return;
            quitRequested = true;
            EngineLoop.Quit();
            quitting?.Invoke();
        }
        internal static void ResetQuit() { quitRequested = false; }
        /// <summary>
        /// This only logs the URL, whereas Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        /// <summary>
        /// This is a fixed 96 here, unlike Unity, which reports the display's dpi, or 0 when that
        /// is unknown.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions
        {
            get
            {
                // This is a fixed pair of modes here, unlike Unity, which lists the modes the
                // monitor supports.
                return new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
            }
        }
        /// <summary>
        /// Both overloads take effect at once here, whereas Unity applies a resolution change only
        /// when the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
    }
}
