// Stand-in for the engine's runtime services (UnityEngine): frame loop, coroutines, time, application paths, logging, prefs, device info, touch input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's frame loop. Whoever drives the program (host/, tests) calls RunFrames; one frame
    /// advances time by 1/30 s and runs Start/Update/LateUpdate, coroutines, the plug-in ticks and the
    /// continuations posted to the frame thread's SynchronizationContext.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>Engine time one frame takes (a setting; 1/30 s unless a driver simulates a slow device).</summary>
        public static float FrameTime = 1f / 30f;
        private static readonly List<Coroutine> running = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<KeyValuePair<float, Object>> delayedDestroy = new List<KeyValuePair<float, Object>>();
        private static readonly FrameContext context = new FrameContext();

        /// <summary>Plug-in ticks (tweens, animators, Spine, video), run once a frame after Update.</summary>
        public static event Action OnFrame;
        /// <summary>The engine's own ticks (animators), kept across Reset.</summary>
        internal static event Action OnFrameInternal;

        /// <summary>Makes the calling thread the frame thread: await continuations come back here.</summary>
        public static void Install() { SynchronizationContext.SetSynchronizationContext(context); }

        public static void RunFrames(int count)
        {
            // Each call installs the frame context again, so the thread that drives frames is the
            // one that receives await continuations.
            Install();
            for (int i = 0; i < count; i++) Frame();
        }

        private static readonly List<KeyValuePair<double, Action>> later = new List<KeyValuePair<double, Action>>();

        /// <summary>Runs an engine job at the start of the next frame, or of the first frame at least the given engine time later (scene loads).</summary>
        internal static void Later(Action job, double seconds = 0) { later.Add(new KeyValuePair<double, Action>(Time.timeAsDouble + seconds, job)); }

        private static void Frame()
        {
            Time.Advance(FrameTime);
            foreach (var job in later.Where(j => j.Key <= Time.timeAsDouble).ToList()) { later.Remove(job); job.Value(); }
            context.Run();
            var behaviours = new List<Behaviour>();
            foreach (var root in SceneRoots.All.ToArray()) Collect(root.transform, behaviours);
            // A behaviour gets Start on the first frame it is found in an active hierarchy, and
            // only here; this stub sends no Awake or OnEnable messages from the loop.
            foreach (var b in behaviours.Where(b => !b.started && !b.destroyed)) { b.started = true; b.Message("Start"); }
            foreach (var b in behaviours.Where(b => !b.destroyed && b.isActiveAndEnabled)) b.Message("Update");
            foreach (var c in running.ToArray()) Step(c, false);
            OnFrameInternal?.Invoke();
            OnFrame?.Invoke();
            context.Run();
            foreach (var b in behaviours.Where(b => !b.destroyed && b.isActiveAndEnabled)) b.Message("LateUpdate");
            foreach (var c in running.ToArray()) Step(c, true);
            foreach (var d in delayedDestroy.Where(d => d.Key <= Time.time).ToList()) { delayedDestroy.Remove(d); pendingDestroy.Add(d.Value); }
            foreach (var o in pendingDestroy.ToArray()) o.DestroyNow();
            pendingDestroy.Clear();
            Time.frameCount++;
        }

        private static void Collect(Transform t, List<Behaviour> list)
        {
            if (!t.gameObject.activeSelf) return;
            foreach (var c in t.gameObject.components) if (c is Behaviour b) list.Add(b);
            foreach (var child in t.children.ToArray()) Collect(child, list);
        }

        internal static void Start(Coroutine c)
        {
            running.Add(c);
            Advance(c);
        }

        /// <summary>Moves a coroutine on when what it waits for is over.</summary>
        private static void Step(Coroutine c, bool endOfFrame)
        {
            if (c.stopped || c.owner != null && (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)) { Finish(c); return; }
            object w = c.waitingFor;
            if (endOfFrame != w is WaitForEndOfFrame) return;
            if (w is WaitForSeconds s && Time.timeAsDouble < s.until) return;
            if (w is Coroutine inner && !inner.done) return;
            if (w is AsyncOperation op && !op.isDone) return;
            if (w is CustomYieldInstruction cy && cy.keepWaiting) return;
            // A plain yield return null resumes on a later frame. The frame number checked here
            // keeps it from resuming in the same frame in which it yielded.
            if (w == null && c.lastAdvanceFrame == Time.frameCount) return;
            Advance(c);
        }

        private static void Advance(Coroutine c)
        {
            while (!c.stopped)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.stopped) break;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is WaitForSeconds s) s.until = Time.timeAsDouble + s.seconds;
                c.waitingFor = y;
                c.lastAdvanceFrame = Time.frameCount;
                return;
            }
            Finish(c);
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
            c.owner?.coroutines.Remove(c);
        }

        /// <summary>Drops every coroutine, object and pending call (a fresh engine for the next run).</summary>
        public static void Reset()
        {
            running.Clear();
            later.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            foreach (var root in SceneRoots.All.ToArray()) root.DestroyNow();
            SceneRoots.All.Clear();
            context.Clear();
        }

        private sealed class FrameContext : SynchronizationContext
        {
            private readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state)); }
            public override void Send(SendOrPostCallback d, object state) { d(state); }
            public override SynchronizationContext CreateCopy() => this;
            internal void Clear() { lock (queue) queue.Clear(); }
            internal void Run()
            {
                while (true)
                {
                    KeyValuePair<SendOrPostCallback, object> item;
                    lock (queue) { if (queue.Count == 0) return; item = queue.Dequeue(); }
                    try { item.Key(item.Value); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator routine;
        internal readonly Behaviour owner;
        internal object waitingFor;
        internal bool stopped, done;
        internal int lastAdvanceFrame;
        internal Coroutine(IEnumerator routine, Behaviour owner) { this.routine = routine; this.owner = owner; stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal double until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool done;
        public virtual bool isDone { get { return done; } internal set { done = value; } }
        /// <summary>
        /// Progress jumps straight from 0 to 1 in this stub; Unity reports values in between while
        /// the operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public static class Time
    {
        /// <summary>Kept in double, as the Animator's state time is, so a wait of a clip's length ends with the clip.</summary>
        public static double timeAsDouble { get; private set; }
        public static float time => (float)timeAsDouble;
        public static float deltaTime { get; private set; }
        /// <summary>
        /// There is no timeScale in this stub, so unscaled and scaled delta are the same.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        /// <summary>
        /// This is engine time, the sum of FrameTime steps, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => time;
        /// <summary>
        /// This equals the frame time; Unity gives the time of the last fixed physics step.
        /// </summary>
        public static float fixedTime => time;
        public static int frameCount { get; internal set; }
        internal static void Advance(float dt) { deltaTime = dt; timeAsDouble += dt; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        /// <summary>A setting of the stand-in (default IPhonePlayer).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.IPhonePlayer;
        public static string streamingAssetsPath { get; set; } = Path.GetFullPath("StreamingAssets");
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "persistent");
        /// <summary>
        /// The loop ignores this value; only EngineLoop.FrameTime sets the pace.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        internal static void Log(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        /// <summary>Where log lines go (the driver may replace it); by default standard error.</summary>
        public static Action<LogType, string> Sink = (type, text) => Console.Error.WriteLine("[" + type + "] " + text);

        private static void Write(LogType type, object message, string trace)
        {
            string text = message == null ? "Null" : message.ToString();
            Sink?.Invoke(type, text);
            Application.Log(text, trace, type);
        }
        public static void Log(object message) { Write(LogType.Log, message, ""); }
        /// <summary>
        /// The context object is dropped here, whereas the Editor uses it to highlight the object.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }
        public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? ""); }
    }

    /// <summary>Key-value store kept in a JSON-free text file under the persistent path, one "key\tvalue" a line.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Every set writes the whole file at once; Unity keeps changes in memory until Save or
        /// application quit.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
        /// <summary>Forgets the loaded values so the next read comes from the file (after the path changes).</summary>
        public static void Reload() { values = null; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These device values are fixed in this stub; Unity reads them from the device.
        /// </summary>
        public static string deviceModel => "stand-in device";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => "stand-in cpu";
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 0;
        public static int systemMemorySize => 4096;
        public static string graphicsDeviceName => "none";
        public static string graphicsDeviceVersion => "none";
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        /// <summary>
        /// The fullscreen flag is ignored; only the size is stored.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static int level { get; private set; }
        public static void SetQualityLevel(int index) { level = index; }
        /// <summary>
        /// The extra flag is ignored; only the level index is kept.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }
}
