// Stand-in for the Unity engine: the host API (Engine), frames, lifecycle calls, coroutines, Invoke, Time and Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host side of the stand-in engine.</summary>
    public static class Engine
    {
        public static bool QuitRequested;                    // set by Application.Quit
        public static bool Offline;                          // internetReachability is NotReachable while true
        public static string DataPath = Path.Combine(Path.GetTempPath(), "slotgame-data"); // persistentDataPath
        public static int LoadedScene = -1;                  // index of the scene last loaded
        /// <summary>Exceptions thrown by game code in lifecycle calls, coroutines and Invoke: logged and kept, as Unity logs them.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>Every live object (scene and DontDestroyOnLoad), in creation order, active or not.</summary>
        public static IEnumerable<GameObject> Objects { get { return objects.ToArray(); } }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static bool building;
        internal static int frame;
        internal static double time, realTime;
        internal static AsyncOperation pendingLoad;
        const double Eps = 1e-6;

        public static void RegisterScene(int index, Action builder) { builders[index] = builder; }

        /// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) { pressed.Add(key); }
        internal static bool IsDown(KeyCode key) { return down.Contains(key); }

        /// <summary>Destroys every object (kept ones too) and resets time, flags, keys and prefs; keeps the builders.</summary>
        public static void Reset()
        {
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.comps) c.destroyed = true; }
            objects.Clear(); components.Clear(); coroutines.Clear(); invokes.Clear(); Errors.Clear();
            pressed.Clear(); down.Clear();
            building = false; pendingLoad = null; frame = 0; time = 0; realTime = 0; LoadedScene = -1;
            Time.timeScale = 1; QuitRequested = false; Offline = false;
            PlayerPrefs.Reload();
            UnityEngine.Advertisements.Advertisement.Reset();
            UnityEngine.Purchasing.UnityPurchasing.Reset();
        }

        /// <summary>One frame: pending Starts, Update, FixedUpdate, coroutines, Invoke timers.</summary>
        public static void Frame()
        {
            down.Clear(); down.UnionWith(pressed); pressed.Clear();
            frame++; realTime += 1.0 / 60; time += Time.deltaTime;
            if (pendingLoad != null) { var op = pendingLoad; pendingLoad = null; LoadNow(op.sceneIndex); op.Finish(); }

            foreach (var mb in Behaviours())
                if (!mb.started && mb.awoken && Runs(mb)) { mb.started = true; mb.Run(Hook.Start); }
            foreach (var mb in Behaviours()) if (mb.started && Runs(mb)) mb.Run(Hook.Update);
            // FixedUpdate runs here once per frame, after Update, and only while timeScale is
            // above zero. In Unity it runs on its own fixed timestep before Update, so a frame can
            // have zero, one or several FixedUpdate calls.
            if (Time.timeScale > 0) foreach (var mb in Behaviours()) if (mb.started && Runs(mb)) mb.Run(Hook.FixedUpdate);

            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed) { co.done = true; continue; }
                if (co.owner.gameObject.activeInHierarchy && Ready(co)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);

            foreach (var inv in invokes.ToArray())
            {
                if (inv.cancelled || time + Eps < inv.due) continue;
                if (inv.owner != null && inv.owner.destroyed) { inv.cancelled = true; continue; }
                if (inv.owner != null && !inv.owner.gameObject.activeInHierarchy) continue;
                inv.cancelled = true;
                Guard(inv.Fire);
            }
            invokes.RemoveAll(i => i.cancelled);
            down.Clear();
        }

        static IEnumerable<MonoBehaviour> Behaviours() { return components.OfType<MonoBehaviour>().ToArray(); }
        static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        // ---- scenes ----
        internal static void RequestLoad(AsyncOperation op) { pendingLoad = op; }

        internal static void LoadNow(int index)
        {
            Action builder;
            if (!builders.TryGetValue(index, out builder)) throw new ArgumentException("Scene " + index + " is not registered with Engine.RegisterScene");
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.kept) DestroyObject(go);
            LoadedScene = index;
            building = true;
            try { builder(); } finally { building = false; }
            foreach (var c in components.ToArray())
            {
                if (!c.destroyed && !c.awoken && c.gameObject.activeInHierarchy) Wake(c);
            }
        }

        // ---- activation ----
        internal static List<GameObject> ActiveTree(GameObject go)
        {
            var l = new List<GameObject>();
            if (go.activeInHierarchy) Collect(go, l, true);
            return l;
        }

        static void Collect(GameObject go, List<GameObject> l, bool activeOnly)
        {
            l.Add(go);
            foreach (var t in go.transform.children.ToArray())
                if (!activeOnly || t.gameObject.self) Collect(t.gameObject, l, activeOnly);
        }

        internal static void Activate(GameObject go)
        {
            if (building) return;   // the pass after the builder does it
            foreach (var o in ActiveTree(go))
                foreach (var c in o.comps.ToArray())
                {
                    if (c.destroyed || !o.activeInHierarchy) continue;
                    if (!c.awoken) Wake(c);
                    else if (c.IsOn) c.EngineEnable();
                }
        }

        internal static void Deactivate(List<GameObject> tree)
        {
            foreach (var o in tree)
                foreach (var c in o.comps.ToArray())
                {
                    if (c.destroyed) continue;
                    if (c.awoken && c.IsOn) c.EngineDisable();
                    var mb = c as MonoBehaviour;
                    if (mb != null) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
                }
        }

        internal static void AddComponent(GameObject go, Component c)
        {
            c.gameObject = go;
            go.comps.Add(c);
            components.Add(c);
            if (!building && go.activeInHierarchy) Wake(c);
        }

        // Awake, then OnEnable while the component is still on and active.
        static void Wake(Component c)
        {
            c.awoken = true; c.EngineAwake();
            if (!c.destroyed && c.IsOn && c.gameObject.activeInHierarchy) c.EngineEnable();
        }

        internal static void DestroyObject(GameObject go)
        {
            if (go.destroyed) return;
            Deactivate(ActiveTree(go));
            var all = new List<GameObject>();
            Collect(go, all, false);
            foreach (var o in all) foreach (var c in o.comps.ToArray()) if (c.awoken && !c.destroyed) c.EngineDestroy();
            foreach (var o in all)
            {
                o.destroyed = true;
                foreach (var c in o.comps) { c.destroyed = true; var mb = c as MonoBehaviour; if (mb != null) { mb.StopAllCoroutines(); mb.CancelInvoke(); } }
            }
            var p = go.transform.parent;
            if (p != null) p.children.Remove(go.transform);
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed || c is Transform) return;
            if (c.awoken && c.IsOn && c.gameObject.activeInHierarchy) c.EngineDisable();
            if (c.awoken) c.EngineDestroy();
            c.destroyed = true;
            var mb = c as MonoBehaviour;
            if (mb != null) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            c.gameObject.comps.Remove(c);
            components.Remove(c);
        }

        // ---- coroutines ----
        static bool Ready(Coroutine co)
        {
            if (frame < co.resumeFrame) return false;
            var w = co.waitFor;
            if (w is WaitForSeconds) return time + Eps >= co.resumeTime;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).done;
            return true;
        }

        internal static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); co.done = true; break; }
                if (co.done) break;
                if (!moved) { co.stack.Pop(); if (co.stack.Count == 0) co.done = true; continue; }
                var y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                co.waitFor = y;
                co.resumeFrame = frame + 1;
                if (y is WaitForSeconds) co.resumeTime = time + ((WaitForSeconds)y).seconds;
                break;
            }
        }

        // ---- reflection and errors ----
        static readonly Dictionary<Type, MethodInfo[]> hookCache = new Dictionary<Type, MethodInfo[]>();
        static readonly string[] hookNames = Enum.GetNames(typeof(Hook));

        internal static MethodInfo Hooks(Type t, Hook h)
        {
            MethodInfo[] ms;
            if (!hookCache.TryGetValue(t, out ms))
            {
                ms = new MethodInfo[hookNames.Length];
                for (int i = 0; i < ms.Length; i++) ms[i] = FindMethod(t, hookNames[i], 0);
                hookCache[t] = ms;
            }
            return ms[(int)h];
        }

        /// <summary>A method by name with at most maxParams parameters, private ones and base classes' too.</summary>
        internal static MethodInfo FindMethod(Type t, string name, int maxParams)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= maxParams) return m;
            return null;
        }

        internal static object Guard(Func<object> f)
        {
            try { return f(); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            catch (Exception e) { Report(e); }
            return null;
        }

        internal static void Report(Exception e) { Errors.Add(e); Debug.LogException(e); }
    }

    /// <summary>
    /// Only these seven messages are ever sent. LateUpdate, OnApplicationPause and Unity's other
    /// messages are never called in this stub, unlike Unity.
    /// </summary>
    internal enum Hook { Awake, OnEnable, Start, Update, FixedUpdate, OnDisable, OnDestroy }

    internal sealed class Invocation
    {
        public MonoBehaviour owner; public MethodInfo method; public Action action;
        public double due; public bool cancelled;
        public object Fire() { if (action != null) action(); else method.Invoke(owner, null); return null; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner; internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done; internal int resumeFrame; internal double resumeTime; internal object waitFor;
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (awoken && !destroyed && gameObject.activeInHierarchy) { if (value) EngineEnable(); else EngineDisable(); }
            }
        }
        internal override bool IsOn { get { return on; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Run(Hook h)
        {
            var m = Engine.Hooks(GetType(), h);
            if (m == null) return;
            var r = Engine.Guard(() => m.Invoke(this, null));
            if (h == Hook.Start && r is IEnumerator && !destroyed) StartCoroutine((IEnumerator)r);
        }
        internal override void EngineAwake() { Run(Hook.Awake); }
        internal override void EngineEnable() { Run(Hook.OnEnable); }
        internal override void EngineDisable() { Run(Hook.OnDisable); }
        internal override void EngineDestroy() { Run(Hook.OnDestroy); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var args = m.GetParameters().Length == 1 ? new[] { value } : null;
            IEnumerator e;
            try { e = (IEnumerator)m.Invoke(this, args); }
            catch (TargetInvocationException x) { Engine.Report(x.InnerException ?? x); return null; }
            catch (ArgumentException x) { Engine.Report(x); return null; }
            return Begin(e, methodName);
        }

        Coroutine Begin(IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this, name = name };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }

        public void StopCoroutine(string methodName) { foreach (var c in Engine.coroutines) if (c.owner == this && c.name == methodName) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.coroutines) if (c.owner == this) c.done = true; }

        public void Invoke(string methodName, float time)
        {
            var m = Engine.FindMethod(GetType(), methodName, 0);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called."); return; }
            Engine.invokes.Add(new Invocation { owner = this, method = m, due = Engine.time + time });
        }

        public void CancelInvoke() { foreach (var i in Engine.invokes) if (i.owner == this) i.cancelled = true; }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        /// <summary>
        /// Every frame lasts a fixed 1/60 second times timeScale, unlike Unity, where deltaTime is
        /// the measured length of the last frame. Engine.Frame advances time by this amount, so
        /// timeScale 0.5 gives about 0.00833 s a frame.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f * timeScale; } }
        public static float time { get { return (float)Engine.time; } }
    }

    public static class Input
    {
        /// <summary>True during the frame after Engine.PressKey(key).</summary>
        public static bool GetKeyDown(KeyCode key) { return Engine.IsDown(key); }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only Escape is defined, with Unity's value of 27. Unity's KeyCode names every key.
        /// </summary>
        Escape = 27
    }
}
