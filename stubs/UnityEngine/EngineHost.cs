// Stand-in for the Unity engine: the frame loop host (not Unity API) that runs behaviours on simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float FrameSeconds { get; set; } = 1f / 30;
        public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int ScreenWidth { get; set; } = 1280;
        public static int ScreenHeight { get; set; } = 720;
        public static string DataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        public static string StreamingAssetsPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets", "StreamingAssets");
        public static string PersistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "persistent");
        static string _resourcesPath;
        public static string ResourcesPath { get { return _resourcesPath ?? DataPath + "/Resources"; } set { _resourcesPath = value; } }
        public static AndroidJavaObject Activity { get; set; } = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
        public static bool QuitCalled { get; set; }
        public static List<string> OpenedUrls { get; } = new List<string>();
        // What DontDestroyOnLoad was asked to keep, and what GUILayout drew ("Label:text", "Button:text", ...).
        public static List<Object> KeptOnLoad { get; } = new List<Object>();
        public static List<string> Gui { get; } = new List<string>();
        // The GUILayout.Button with this text reports a click.
        public static string GuiClick { get; set; }

        internal static List<GameObject> sceneObjects = new List<GameObject>();
        internal static double time, fixedTime;
        internal static int frameCount;
        internal static bool inFixedUpdate;
        internal const float FixedStep = 0.02f;

        class InvokeEntry { public MonoBehaviour target; public string method; public double due, interval; public bool cancelled; }
        class Run { public MonoBehaviour owner; public IEnumerator routine; public Coroutine handle; public object wait; public int lastFrame; }

        static List<InvokeEntry> invokes = new List<InvokeEntry>();
        static List<Run> runs = new List<Run>();
        static Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        public static void Reset()
        {
            foreach (GameObject go in sceneObjects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            sceneObjects.Clear();
            invokes.Clear();
            foreach (Run r in runs) r.handle.done = true;
            runs.Clear();
            time = fixedTime = 0;
            frameCount = 0;
            inFixedUpdate = false;
            PlayerPrefs.DeleteAllInternal();
            QuitCalled = false;
            OpenedUrls.Clear();
            KeptOnLoad.Clear();
            Gui.Clear();
            GuiClick = null;
            Activity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
            Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Shader.loaded.Clear();
            Resources.cache.Clear();
        }

        public static void Frame()
        {
            frameCount++;
            time += FrameSeconds;
            RunStarts();
            // Fixed steps catch up on all of the frame's elapsed time with no cap, so a large
            // FrameSeconds runs many FixedUpdate passes in one frame; Unity limits this catch-up
            // with Time.maximumDeltaTime.
            while (fixedTime + FixedStep <= time + 1e-6)
            {
                fixedTime += FixedStep;
                inFixedUpdate = true;
                try { ForEachRunning("FixedUpdate"); }
                finally { inFixedUpdate = false; }
            }
            RunStarts();
            ForEachRunning("Update");
            RunInvokes();
            RunCoroutines();
            ForEachRunning("LateUpdate");
            // OnGUI is sent once per frame here, so EngineHost.Gui gets one pass per frame; Unity
            // calls OnGUI at least twice per frame, for the Layout and Repaint events, and again
            // for input events.
            ForEachRunning("OnGUI");
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            if (condition()) return true;
            for (int i = 0; i < maxFrames; i++)
            {
                Frame();
                if (condition()) return true;
            }
            return false;
        }

        public static void SendFocus(bool focus)
        {
            foreach (MonoBehaviour b in LiveBehaviours())
                if (!b.destroyed && b.awoken && b.isActiveAndEnabled) Send(b, "OnApplicationFocus", focus);
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in sceneObjects)
                if (!go.destroyed)
                    foreach (Component c in go.components)
                        if (c is MonoBehaviour && !c.destroyed) list.Add((MonoBehaviour)c);
            return list;
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                if (b.destroyed || b.started || !b.awoken || !b.isActiveAndEnabled) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        static void ForEachRunning(string message)
        {
            foreach (MonoBehaviour b in LiveBehaviours())
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Send(b, message);
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            string key = type.TypeHandle.Value + ":" + name + ":" + paramCount;
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition) { found = m; break; }
            methodCache[key] = found;
            return found;
        }

        internal static object Call(MonoBehaviour target, MethodInfo m, object[] args)
        {
            object result;
            // An exception thrown by a message is rethrown, with its own stack, to whoever called
            // Frame or the engine call, and the rest of that frame does not run; Unity logs such
            // exceptions and goes on with the other behaviours.
            try { result = m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            IEnumerator routine = result as IEnumerator;
            if (routine != null && target.isActiveAndEnabled) StartCoroutine(target, routine);
            return result;
        }

        internal static void Send(Behaviour target, string message, params object[] args)
        {
            MonoBehaviour b = target as MonoBehaviour;
            if ((object)b == null) return;
            MethodInfo m = FindMethod(b.GetType(), message, args.Length);
            if (m != null) Call(b, m, args);
        }

        // ---- activation and destruction ----

        internal static void ChangeActivity(GameObject root, Action change)
        {
            List<GameObject> tree = new List<GameObject>();
            Subtree(root, tree);
            bool[] before = new bool[tree.Count];
            for (int i = 0; i < tree.Count; i++) before[i] = tree[i].activeInHierarchy;
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                GameObject go = tree[i];
                if (!go.Live) continue;
                bool now = go.activeInHierarchy;
                if (now && !before[i]) Activate(go);
                else if (!now && before[i]) Deactivate(go);
            }
        }

        static void Subtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform c in go.transform.children.ToArray()) Subtree(c.gameObject, into);
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if ((object)b == null || b.destroyed) continue;
                if (!go.Live || !go.activeInHierarchy) return;
                if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
                if (!b.destroyed && b.enabled && !b.onEnableSent && go.Live && go.activeInHierarchy)
                {
                    b.onEnableSent = true;
                    Send(b, "OnEnable");
                }
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if ((object)b == null || b.destroyed) continue;
                StopAll(b);
                if (b.onEnableSent) { b.onEnableSent = false; Send(b, "OnDisable"); }
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            Behaviour b = c as Behaviour;
            if ((object)b != null)
            {
                Retire(b);
                if (b.awoken && c.gameObject.Live) Send(b, "OnDestroy");
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        // Before OnDestroy: OnDisable, and the behaviour's coroutines and invokes end.
        static void Retire(Behaviour b)
        {
            if (b.onEnableSent) { b.onEnableSent = false; Send(b, "OnDisable"); }
            StopAll(b);
            CancelInvokes(b as MonoBehaviour, null);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            Transform t = go.transform;
            if (t._parent != null) { t._parent.children.Remove(t); t._parent = null; }
            DestroyTree(go);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if ((object)b != null && !b.destroyed) Retire(b);
            }
            foreach (Component c in go.components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if ((object)b != null && !b.destroyed && b.awoken && go.Live) Send(b, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
            sceneObjects.Remove(go);
        }

        internal static GameObject CloneTree(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneNode(original, null, map);
            copy.name = original.name + "(Clone)";
            foreach (Object o in map.Values)
            {
                MonoBehaviour b = o as MonoBehaviour;
                if ((object)b == null) continue;
                // Only fields whose declared type is an Object are remapped to the copies, so
                // references held in arrays or lists still point at the originals; Unity also
                // remaps serialized arrays and lists that refer into the cloned hierarchy.
                for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    {
                        Object v = typeof(Object).IsAssignableFrom(f.FieldType) ? f.GetValue(b) as Object : null;
                        Object n;
                        if ((object)v != null && map.TryGetValue(v, out n)) f.SetValue(b, n);
                    }
            }
            List<GameObject> tree = new List<GameObject>();
            Subtree(copy, tree);
            foreach (GameObject go in tree)
                if (go.Live && go.activeInHierarchy) Activate(go);
            return copy;
        }

        static GameObject CloneNode(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = (GameObject)src.CloneAsset();
            map[src] = go;
            go.inScene = true;
            go.components = new List<Component>();
            foreach (Component c in src.components)
            {
                if (c.destroyed) continue;
                // Each component is copied field by field, private and non-serialized fields
                // included; Unity's Instantiate copies only serialized data, so such fields start
                // from their initial values there.
                Component cc = (Component)c.CloneAsset();
                cc.gameObject = go;
                Behaviour b = cc as Behaviour;
                if ((object)b != null) b.awoken = b.started = b.onEnableSent = false;
                Transform t = cc as Transform;
                if ((object)t != null)
                {
                    t.children = new List<Transform>();
                    t._parent = parent;
                    if (parent != null) parent.children.Add(t);
                    go.SetTransform(t);
                }
                cc.OnCloned();
                go.components.Add(cc);
                map[c] = cc;
            }
            sceneObjects.Add(go);
            foreach (Transform child in src.transform.children)
                if (!child.destroyed) CloneNode(child.gameObject, go.transform, map);
            return go;
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float interval)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, due = time + delay, interval = interval });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method)
        {
            if ((object)target == null) return;
            foreach (InvokeEntry e in invokes)
                if (e.target == (object)target && (method == null || e.method == method)) e.cancelled = true;
            invokes.RemoveAll(e => e.cancelled);
        }

        static void RunInvokes()
        {
            List<InvokeEntry> due = invokes.FindAll(e => e.due <= time + 1e-6);
            due.Sort((a, b) => a.due.CompareTo(b.due));
            foreach (InvokeEntry e in due)
            {
                if (e.cancelled) continue;
                if (e.target.destroyed) { e.cancelled = true; continue; }
                if (e.interval < 0) e.cancelled = true;
                else e.due += Math.Max(e.interval, 1e-6);
                MethodInfo m = FindMethod(e.target.GetType(), e.method, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
                else Call(e.target, m, new object[0]);
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            Coroutine handle = new Coroutine();
            if (!owner.gameObject.Live || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                handle.done = true;
                return handle;
            }
            Run r = new Run { owner = owner, routine = routine, handle = handle };
            runs.Add(r);
            Step(r);
            return handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Run r in runs.ToArray())
                if (r.owner == (object)owner && r.routine == routine)
                    Finish(r);
        }

        static void StopAll(Behaviour owner)
        {
            foreach (Run r in runs.ToArray())
                if (r.owner == (object)owner) Finish(r);
        }

        static void Finish(Run r)
        {
            r.handle.done = true;
            runs.Remove(r);
        }

        static void Step(Run r)
        {
            bool more;
            try { more = r.routine.MoveNext(); }
            catch { Finish(r); throw; }
            if (r.handle.done) return;
            if (!more) { Finish(r); return; }
            r.lastFrame = frameCount;
            r.wait = r.routine.Current;
            if (r.wait is IEnumerator) r.wait = StartCoroutine(r.owner, (IEnumerator)r.wait);
        }

        /// <summary>
        /// Only WWW and Coroutine waits are honoured; any other yielded value, such as null or a
        /// timed wait, lets the routine resume on the next frame, whereas Unity's WaitForSeconds
        /// holds it for the given time.
        /// </summary>
        static bool Ready(Run r)
        {
            object w = r.wait;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).done;
            return true;
        }

        static void RunCoroutines()
        {
            foreach (Run r in runs.ToArray())
            {
                if (r.handle.done || r.lastFrame >= frameCount || r.owner.destroyed || !Ready(r)) continue;
                Step(r);
            }
        }
    }
}
