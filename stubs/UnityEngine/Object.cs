// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (other != null && (object)o == null) return false;
            return this == o;
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (comp != null) go = comp.gameObject;
            // An original that is neither a GameObject nor a Component is copied with its name
            // unchanged; Unity's Instantiate appends (Clone) to the copy's name.
            if ((object)go == null) return original.CloneAsset();
            GameObject copy = EngineHost.CloneTree(go);
            if (comp == null) return copy;
            return copy.components[go.components.IndexOf(comp)];
        }

        /// <summary>
        /// Destruction happens at once, sending OnDisable and OnDestroy inside this call; Unity's
        /// Destroy defers the actual destruction to the end of the current frame, so the object
        /// still counts as alive until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject) EngineHost.DestroyGameObject((GameObject)obj);
            else if (obj is Component) EngineHost.DestroyComponent((Component)obj);
            else obj.destroyed = true;
        }

        /// <summary>
        /// This only records the target; Unity also moves it into a scene that survives loads and
        /// warns when the target is not a root GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { EngineHost.KeptOnLoad.Add(target); }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool inScene;
        bool _activeSelf = true;
        Transform _transform;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            _transform = new Transform();
            _transform.gameObject = this;
            components.Add(_transform);
            if (inScene) EngineHost.sceneObjects.Add(this);
        }

        internal void SetTransform(Transform t) { _transform = t; }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool Live { get { return inScene && !destroyed; } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            EngineHost.ChangeActivity(this, () => _activeSelf = value);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject go in EngineHost.sceneObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
                Transform t = go.transform;
                bool ok = true;
                for (int i = path.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parent;
                    ok = t != null && t.name == path[i];
                }
                if (ok && (!rooted || t.parent == null)) return go;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException("componentType");
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (Live && activeInHierarchy) EngineHost.Activate(this);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, list);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }

        public void SendMessage(string methodName, object value)
        {
            if (!Live || !activeInHierarchy) return;
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if ((object)b == null || b.destroyed) continue;
                MethodInfo m = EngineHost.FindMethod(b.GetType(), methodName, 1) ?? EngineHost.FindMethod(b.GetType(), methodName, 0);
                if (m == null) continue;
                received = true;
                EngineHost.Call(b, m, m.GetParameters().Length == 1 ? new object[] { value } : new object[0]);
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } internal set { _gameObject = value; } }
        public Transform transform { get { return _gameObject == null ? null : _gameObject.transform; } }
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }

        internal virtual void OnCloned() { }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awoken, started, onEnableSent;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_gameObject != null && _gameObject.Live && _gameObject.activeInHierarchy && awoken)
                {
                    if (value && !onEnableSent) { onEnableSent = true; EngineHost.Send(this, "OnEnable"); }
                    else if (!value && onEnableSent) { onEnableSent = false; EngineHost.Send(this, "OnDisable"); }
                }
            }
        }

        internal bool isActiveAndEnabled { get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time, -1); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.AddInvoke(this, methodName, time, repeatRate); }

        public void CancelInvoke() { EngineHost.CancelInvokes(this, null); }

        public void CancelInvoke(string methodName) { EngineHost.CancelInvokes(this, methodName); }

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }

        public void StopCoroutine(IEnumerator routine) { EngineHost.StopCoroutine(this, routine); }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localEulerAngles { get; set; }

        public Transform parent
        {
            get { return _parent; }
            // Reparenting leaves localPosition and localEulerAngles as they were; Unity's parent
            // setter keeps the world position and rotation and changes the local values instead.
            set
            {
                if ((object)value == _parent) return;
                for (Transform t = value; t != null; t = t._parent)
                    if (t == this) throw new InvalidOperationException("A transform cannot be parented under itself.");
                EngineHost.ChangeActivity(gameObject, () =>
                {
                    if (_parent != null) _parent.children.Remove(this);
                    _parent = value;
                    if (value != null) value.children.Add(this);
                });
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in cur.children)
                    if (!c.destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool done;
    }
}
