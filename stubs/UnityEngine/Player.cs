// Stand-in for the Unity player: scenes, frames on one main thread, lifecycle calls, coroutines,
// a main-thread SynchronizationContext, and the typed commands that play a person's clicks.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EnginePlayer
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static MainThreadContext context = new MainThreadContext();
        static readonly ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
        static Stopwatch clock = Stopwatch.StartNew();
        static int loading;
        static string sceneToLoad;
        internal static bool quitRequested;
        internal static int frame;

        public static bool HasQuit { get; private set; }
        public static string DataPath { get; set; } =
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorvoRix", "Connector");
        public static float Dpi { get; set; } = 96;

        public static void AddScene(string name, Action build) => scenes[name] = build;

        /// <summary>A prefab: Instantiate calls build for a fresh copy.</summary>
        public static GameObject Prefab(string name, Func<GameObject> build)
        {
            var prefab = new GameObject(name) { builder = build };
            Objects.Remove(prefab);
            return prefab;
        }

        public static void LoadScene(string name)
        {
            foreach (var go in Objects.Where(g => !Root(g).keep).ToList()) DestroyNow(go);
            if (scenes.TryGetValue(name, out var build)) Build(() => { build(); return null; }, null);
            else Debug.LogError($"Scene '{name}' couldn't be loaded");
        }

        internal static void RequestScene(string name) => sceneToLoad = name;

        static GameObject Root(GameObject g) => g.transform.parent == null ? g : Root(g.transform.parent.gameObject);

        static GameObject Build(Func<GameObject> build, Transform parent)
        {
            loading++;
            GameObject made;
            try
            {
                made = build();
                made?.transform.SetParent(parent);
            }
            finally { loading--; }
            var awake = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var b in awake.Where(b => b.gameObject.activeInHierarchy)) Activate(b);
            return made;
        }

        internal static GameObject Instantiate(GameObject original, Transform parent) => Build(original.builder, parent);

        internal static void Activate(MonoBehaviour b)
        {
            if (loading > 0) { pendingAwake.Add(b); return; }
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        static IEnumerable<GameObject> Subtree(GameObject go) =>
            new[] { go }.Concat(go.transform.children.Select(t => t.gameObject).Where(g => g.activeSelf).SelectMany(Subtree));

        static IEnumerable<MonoBehaviour> Behaviours(GameObject go) => go.components.OfType<MonoBehaviour>();

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var b in Subtree(go).SelectMany(Behaviours).ToList())
            {
                if (active) Activate(b);
                else
                {
                    if (b.awoken && b.enabled) Call(b, "OnDisable");
                    b.StopAllCoroutines();
                }
            }
        }

        /// <summary>
        /// A destroyed GameObject waits in pendingDestroy until the end of Frame, as in Unity. A
        /// component, though, is detached at once without OnDisable or OnDestroy, whereas Unity
        /// removes it at the frame's end and calls both.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj is GameObject go) pendingDestroy.Add(go);
            else if (obj is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
            bool active = go.activeInHierarchy;
            foreach (var b in Behaviours(go).Where(b => b.awoken).ToList())
            {
                if (active && b.enabled) Call(b, "OnDisable");
                Call(b, "OnDestroy");
                b.StopAllCoroutines();
            }
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
            go.transform.SetParent(null);
            Objects.Remove(go);
        }

        internal static object Call(MonoBehaviour b, string method)
        {
            var key = (b.GetType(), method);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            try { return m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        /// <summary>Runs one frame: posted work, scene change, Start, Update, coroutines, destroys.</summary>
        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            context.Run();
            while (typed.TryDequeue(out var line))
            {
                var output = Command(line);
                if (output.Length > 0) Console.Out.WriteLine(output);
            }
            if (sceneToLoad != null)
            {
                var name = sceneToLoad;
                sceneToLoad = null;
                LoadScene(name);
            }
            var live = Objects.Where(g => g.activeInHierarchy).SelectMany(Behaviours).Where(b => b.awoken).ToList();
            foreach (var b in live.Where(b => b.enabled && !b.started && !b.destroyed))
            {
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (var b in live.Where(b => b.enabled && b.started && !b.destroyed)) Call(b, "Update");
            foreach (var c in live.Where(b => !b.destroyed && b.gameObject.activeInHierarchy).SelectMany(b => b.coroutines.ToList()))
                if (c.lastFrame != frame && !c.done) c.Step();
            foreach (var go in pendingDestroy.ToList()) DestroyNow(go);
            pendingDestroy.Clear();
            frame++;
            if (quitRequested) Quit();
        }

        /// <summary>Runs frames until the condition holds or the time is up; tells which.</summary>
        public static bool RunUntil(Func<bool> condition, double seconds)
        {
            var limit = Stopwatch.StartNew();
            while (true)
            {
                Frame();
                if (condition()) return true;
                if (HasQuit || limit.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(15);
            }
        }

        /// <summary>The host's loop: frames at about 60 per second, typed commands from standard input, until quit.</summary>
        public static void Run()
        {
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) typed.Enqueue(line);
                typed.Enqueue("quit");
            }) { IsBackground = true }.Start();
            RunUntil(() => HasQuit, double.MaxValue);
        }

        public static void Quit()
        {
            if (HasQuit) return;
            foreach (var b in Objects.Where(g => g.activeInHierarchy).SelectMany(Behaviours).Where(b => b.awoken).ToList())
                Call(b, "OnApplicationQuit");
            foreach (var go in Objects.ToList()) DestroyNow(go);
            PlayerPrefs.Save();
            HasQuit = true;
        }

        /// <summary>Quits what is running and starts afresh (for tests).</summary>
        public static void Reset()
        {
            Quit();
            Objects.Clear();
            pendingAwake.Clear();
            pendingDestroy.Clear();
            while (typed.TryDequeue(out _)) { }
            context = new MainThreadContext();
            PlayerPrefs.Reload();
            sceneToLoad = null;
            quitRequested = HasQuit = false;
            frame = 0;
            Time.time = 0;
            clock = Stopwatch.StartNew();
        }

        public static T Find<T>(string name) where T : class =>
            Objects.Where(g => g.name == name && g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>One typed command, as a person clicks and types; returns what it prints.</summary>
        public static string Command(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3);
            string verb = parts[0], name = parts.Length > 1 ? parts[1] : "", arg = parts.Length > 2 ? parts[2] : "";
            try
            {
                switch (verb)
                {
                    case "":
                        return "";
                    case "screen":
                        return Screen();
                    case "quit":
                        quitRequested = true;
                        return "";
                    case "click":
                        var button = Find<Button>(name);
                        if (button == null || !button.enabled || !button.interactable) return $"error: no button {name} to click";
                        button.onClick.Invoke();
                        return "";
                    case "toggle":
                        var toggle = Find<Toggle>(name);
                        if (toggle == null || (arg != "on" && arg != "off")) return $"error: no toggle {name} to turn on or off";
                        toggle.isOn = arg == "on";
                        return "";
                    case "type":
                        var field = Find<TMP_InputField>(name);
                        if (field == null) return $"error: no input field {name}";
                        field.text = arg;
                        return "";
                    case "select":
                        var dropdown = Find<TMP_Dropdown>(name);
                        if (dropdown == null || !dropdown.options.Any(o => o.text == arg)) return $"error: no option {arg} in {name}";
                        dropdown.captionText.text = arg;
                        return "";
                    case "slide":
                        var slider = Find<Slider>(name);
                        if (slider == null || !float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return $"error: no slider {name} to set to {arg}";
                        slider.value = value;
                        return "";
                    case "hover":
                    case "leave":
                        var handlers = Objects.Where(g => g.name == name && g.activeInHierarchy).SelectMany(g => g.components).ToList();
                        if (handlers.Count == 0) return $"error: no {name} to point at";
                        foreach (var h in handlers.OfType<IPointerEnterHandler>()) if (verb == "hover") h.OnPointerEnter(new PointerEventData());
                        foreach (var h in handlers.OfType<IPointerExitHandler>()) if (verb == "leave") h.OnPointerExit(new PointerEventData());
                        return "";
                    default:
                        return $"error: unknown command {verb} (click, toggle, type, select, slide, hover, leave, screen, quit)";
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return "";
            }
        }

        /// <summary>Each active UI object by name, with what a person sees of it.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            foreach (var go in Objects.Where(g => g.activeInHierarchy))
            {
                var seen = go.components.Select(Describe).Where(s => s != null).ToList();
                if (seen.Count > 0) text.AppendLine($"{go.name}: {string.Join("; ", seen)}");
            }
            return text.ToString().TrimEnd();
        }

        static string Describe(Component c)
        {
            switch (c)
            {
                case TMP_Text t: return t.enabled ? $"text \"{t.text.Replace("\r", "").Replace("\n", "\\n")}\" {Name(t.color)}" : "text hidden";
                case Image i: return !i.enabled ? "image hidden" : $"image {Name(i.color)}" + (i.fillAmount != 1 ? $" fill {i.fillAmount.ToString(CultureInfo.InvariantCulture)}" : "") + (i.sprite ? $" sprite {i.sprite.name}" : "");
                case RawImage r: return !r.enabled ? "image hidden" : r.texture ? $"texture {r.texture.name}" : "no texture";
                case Button b: return b.enabled && b.interactable ? "button" : "button disabled";
                case Toggle t: return t.isOn ? "on" : "off";
                case Slider s: return $"slider {s.value.ToString(CultureInfo.InvariantCulture)}";
                case TMP_InputField f: return $"input \"{f.text}\"";
                case TMP_Dropdown d: return $"options [{string.Join(", ", d.options.Select(o => o.text))}]";
                case RectTransform r when r.sizeDelta.y != 0: return $"size {r.sizeDelta.x.ToString(CultureInfo.InvariantCulture)}x{r.sizeDelta.y.ToString(CultureInfo.InvariantCulture)}";
                default: return null;
            }
        }

        static readonly Dictionary<Color, string> colorNames = new Dictionary<Color, string>
        {
            { Color.red, "red" }, { Color.green, "green" }, { Color.blue, "blue" }, { Color.black, "black" }, { Color.white, "white" },
        };

        static string Name(Color c) =>
            colorNames.TryGetValue(c, out var n) ? n : "#" + string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => Mathf.RoundToInt(v * 255).ToString("X2")));

        /// <summary>
        /// Send is not overridden, so it runs the callback at once on the calling thread. Unity's
        /// main-thread context instead queues a Send from another thread and blocks until the main
        /// thread has run it.
        /// </summary>
        class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            public override SynchronizationContext CreateCopy() => this;

            internal void Run()
            {
                for (int n = posted.Count; n > 0 && posted.TryDequeue(out var work); n--)
                {
                    try { work.Item1(work.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        float resumeAt;
        internal bool done;
        internal int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        bool Ready()
        {
            switch (wait)
            {
                case WaitForSeconds _:
                // Both waits measure against Time.time, which here is unscaled stopwatch time.
                // Unity counts realtime waits in unscaled time and plain waits in scaled time.
                case WaitForSecondsRealtime _: return Time.time >= resumeAt;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        internal void Step()
        {
            lastFrame = EnginePlayer.frame;
            if (!Ready()) return;
            wait = null;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; stack.Clear(); }
                if (done) return;
                if (!more)
                {
                    if (stack.Count > 0) stack.Pop();
                    if (stack.Count == 0) { done = true; owner.coroutines.Remove(this); }
                    continue;
                }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                wait = top.Current;
                if (wait is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                if (wait is WaitForSecondsRealtime r) resumeAt = Time.time + r.seconds;
                return;
            }
        }
    }
}
