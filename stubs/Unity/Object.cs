// Stand-in for UnityEngine's object model (Object, GameObject, Component, Transform,
// MonoBehaviour, ScriptableObject). It keeps real state: components added to an object are the
// ones found again, Instantiate copies a whole hierarchy, destroyed objects compare equal to null,
// and Awake/OnDestroy are called as the engine would. Engine runs the frames (Update) for a host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId = 1;
        private readonly int _id = _nextId++;
        private string _name = "";
        internal bool m_destroyed;

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public int GetInstanceID() => _id;

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) =>
            !Alive(a) && !Alive(b) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o) || o == null && !Alive(this);
        public override int GetHashCode() => _id;
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, position, rotation);

        private static T Clone<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Other objects are copied field by field, so their reference fields stay shared with
            // the original; Unity copies their serialized data instead.
            if (src == null) { var copy = (T)original.MemberwiseClone(); copy.name = original.name + "(Clone)"; return copy; }
            GameObject made = GameObject.CloneTree(src, position, rotation);
            if (original is GameObject) return made as T;
            int i = Array.IndexOf(src.m_components.ToArray(), original);
            return made.m_components[i] as T;
        }

        public static void Destroy(Object obj)
        {
            if (!Alive(obj)) return;
            // Destroying a Transform here removes its whole object; Unity refuses to destroy a
            // Transform and logs an error.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform t) t.gameObject.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.m_destroyed = true;
        }

        /// <summary>
        /// Both calls destroy at once in this stub; Unity's Destroy waits until the end of the
        /// current frame.
        /// </summary>
        public static void DestroyImmediate(Object obj) => Destroy(obj);
        /// <summary>
        /// Does nothing here; Unity keeps the object's root alive through later scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.m_components.OfType<T>()).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here; Unity also calls Awake and OnEnable on a new
        /// ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        internal virtual void AfterClone() { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub, so changing it calls no OnEnable or OnDisable as Unity does.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;
        /// <summary>
        /// Runs the method at once and ignores the delay; Unity calls it after the given number of
        /// seconds.
        /// </summary>
        public void Invoke(string method, float time) => Call(method);
        /// <summary>
        /// Does nothing; since Invoke runs at once, nothing is ever pending.
        /// </summary>
        public void CancelInvoke() { }

        internal void Call(string method)
        {
            for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public int childCount => m_children.Count;
        public Transform GetChild(int i) => m_children[i];
        public Transform root => m_parent == null ? this : m_parent.root;
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position; Quaternion wr = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; }
        }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            // The setter undoes only the parent's position and rotation, not its scale, so under a
            // scaled parent the position read back differs from the one set; Unity accounts for
            // scale both ways.
            set => localPosition = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        /// <summary>
        /// Only this transform's own localScale is applied to the point, not its ancestors' scales;
        /// Unity applies the full accumulated scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(localScale, p);
        /// <summary>
        /// Scale is ignored here; Unity's InverseTransformPoint also divides by scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);

        public Transform Find(string n)
        {
            // Matches direct children by exact name only; Unity's Transform.Find also accepts a
            // slash-separated path.
            foreach (Transform c in m_children) if (c.name == n) return c;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        // Every live object, in creation order: the stand-in's scene.
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        private bool _activeSelf = true;

        public Transform transform { get; }
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            All.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            _activeSelf = value;
            // Awake and OnEnable run only on the first activation; later activations call no
            // OnEnable, and deactivating calls no OnDisable, unlike Unity.
            if (!was && activeInHierarchy) AwakeTree();
        }

        private void Attach(Component c) { c.gameObject = this; m_components.Add(c); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy && c is MonoBehaviour mb) Wake(mb);
            return c;
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb.m_awoken) return;
            mb.m_awoken = true;
            mb.Call("Awake");
            if (mb.enabled && !mb.m_destroyed) mb.Call("OnEnable");
        }

        private void AwakeTree()
        {
            foreach (Component c in m_components.ToList()) if (c is MonoBehaviour mb && !c.m_destroyed) Wake(mb);
            foreach (Transform ch in transform.m_children.ToList()) if (ch.gameObject.activeSelf) ch.gameObject.AwakeTree();
        }

        internal void RemoveComponent(Component c)
        {
            // No OnDisable is called before OnDestroy here; Unity calls OnDisable first on an
            // enabled behaviour.
            if (c is MonoBehaviour mb && mb.m_awoken) mb.Call("OnDestroy");
            c.m_destroyed = true;
            m_components.Remove(c);
        }

        internal void DestroyTree()
        {
            foreach (Transform ch in transform.m_children.ToList()) ch.gameObject.DestroyTree();
            foreach (Component c in m_components.ToList()) if (!(c is Transform)) RemoveComponent(c);
            transform.m_parent?.m_children.Remove(transform);
            transform.m_destroyed = true;
            m_destroyed = true;
            All.Remove(this);
        }

        public T GetComponent<T>() { foreach (Component c in m_components) if (c is T t) return t; return default(T); }
        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        private IEnumerable<GameObject> Tree(bool includeInactive)
        {
            // Activity is judged below the searched object, so a prefab kept under an inactive
            // holder can be searched, as a prefab asset can.
            if (!includeInactive && !activeSelf) yield break;
            yield return this;
            foreach (Transform ch in transform.m_children.ToList())
                foreach (GameObject g in ch.gameObject.Tree(includeInactive)) yield return g;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree(includeInactive).SelectMany(g => g.m_components.OfType<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.m_parent) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        public static GameObject Find(string name) => All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        // Copies the hierarchy, remaps references inside it, deep-copies plain serialized data,
        // then wakes the copy when it is active.
        internal static GameObject CloneTree(GameObject src, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject made = CopyNode(src, null, map);
            foreach (var pair in map)
                if (pair.Value is Component c) FixFields(c, map);
            made.name = src.name + "(Clone)";
            if (position.HasValue) made.transform.localPosition = position.Value;
            if (rotation.HasValue) made.transform.localRotation = rotation.Value;
            foreach (var pair in map) if (pair.Value is Component c) c.AfterClone();
            if (made.activeInHierarchy) made.AwakeTree();
            return made;
        }

        private static GameObject CopyNode(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, _activeSelf = src._activeSelf };
            map[src] = go;
            Transform t = go.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            map[src.transform] = t;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            foreach (Component c in src.m_components)
            {
                if (c is Transform) continue;
                var copy = (Component)c.MemberwiseCloneInternal();
                copy.m_destroyed = false;
                if (copy is MonoBehaviour mb) { mb.m_awoken = false; mb.m_started = false; }
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform ch in src.transform.m_children) CopyNode(ch.gameObject, t, map);
            return go;
        }

        private static void FixFields(Component c, Dictionary<Object, Object> map)
        {
            for (Type type = c.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    if (v is Object o) { if (map.TryGetValue(o, out Object n)) f.SetValue(c, n); }
                    else if (v != null && f.FieldType.IsClass && f.FieldType.IsSerializable && f.FieldType.Namespace == null)
                        f.SetValue(c, DeepCopy(v));
                }
        }

        // Plain serialized game data (no namespace, [Serializable]) is copied per instance, as the
        // engine does; collections inside it are copied too.
        internal static object DeepCopy(object v)
        {
            if (v == null || v is Object || v is string || v.GetType().IsValueType) return v;
            Type t = v.GetType();
            if (v is IDictionary d && t.IsGenericType) { var n = (IDictionary)Activator.CreateInstance(t); foreach (DictionaryEntry e in d) n[e.Key] = e.Value; return n; }
            if (v is IList l && t.IsGenericType) { var n = (IList)Activator.CreateInstance(t); foreach (object e in l) n.Add(e); return n; }
            if (!t.IsSerializable || t.Namespace != null) return v;
            object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsValueType) f.SetValue(copy, DeepCopy(f.GetValue(copy)));
            return copy;
        }
    }

    public static class ObjectExtensions
    {
        internal static object MemberwiseCloneInternal(this Object o) =>
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
    }

    /// <summary>The stand-in's frame loop: what the engine does for a host between frames.</summary>
    public static class Engine
    {
        public static int FrameCount { get; private set; }

        /// <summary>Runs one frame: Start once, then Update on every enabled behaviour of an
        /// active object; keys pressed for this frame are released afterwards.</summary>
        public static void RunFrame(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (GameObject go in GameObject.All.ToList())
            {
                // Only Start and Update run in this loop; it calls no FixedUpdate or LateUpdate,
                // which Unity also calls.
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_destroyed || !mb.enabled) continue;
                    if (!mb.m_started) { mb.m_started = true; mb.Call("Start"); }
                    mb.Call("Update");
                }
            }
            Input.EndFrame();
            FrameCount++;
        }
    }
}
