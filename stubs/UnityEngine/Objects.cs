// Stand-in for the engine's scene graph (UnityEngine.Object, GameObject, Component, Transform, MonoBehaviour): a plain in-memory hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        internal bool destroyed;
        public HideFlags hideFlags;
        private string _name = "";
        public virtual string name { get { return _name; } set { _name = value ?? ""; } }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object other ? this == other : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Copy made by Instantiate; Components and GameObjects override it to copy their hierarchy.</summary>
        internal virtual Object CloneObject() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            T copy = Instantiate(original);
            GameObject go = copy is GameObject g ? g : (copy as Component)?.gameObject;
            if (go != null) go.transform.SetParent(parent, worldPositionStays);
            return copy;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            GameObject go = copy is GameObject g ? g : (copy as Component)?.gameObject;
            if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
            return copy;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Instantiate(original, parent);
            GameObject go = copy is GameObject g ? g : (copy as Component)?.gameObject;
            if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component c)
            {
                GameObject go = (GameObject)Instantiate(c.gameObject);
                int index = Array.IndexOf(c.gameObject.components.ToArray(), c);
                return go.components[index];
            }
            Object copy;
            if (original is GameObject src)
            {
                var map = new Dictionary<Object, Object>();
                GameObject clone = src.DeepCopy(map, null);
                foreach (var pair in map) if (pair.Value is Component comp) comp.RemapAfterClone(map);
                clone.transform.parentInternal = null;
                SceneRoots.Add(clone);
                clone.name = src.name + "(Clone)";
                // Awake and OnEnable run here while the copy is still a root, before the overloads
                // apply a parent or position; Unity places and parents the copy first, so a copy
                // made under an inactive parent gets no Awake there, while in this stub it gets
                // Awake, OnEnable and then OnDisable.
                clone.AwakeTree();
                copy = clone;
            }
            else
            {
                copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
            }
            return copy;
        }

        public static void Destroy(Object obj) { Destroy(obj, 0); }
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t <= 0) EngineLoop.pendingDestroy.Add(obj);
            else EngineLoop.delayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            obj.DestroyNow();
        }
        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>
        /// Does nothing here; Unity moves the object's root into a scene that is kept across scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var root in SceneRoots.All)
                if (root.activeSelf) list.AddRange(root.GetComponentsInChildren<Component>().OfType<T>());
            return list.ToArray();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var root in SceneRoots.All)
                if (includeInactive || root.activeSelf) list.AddRange(root.GetComponentsInChildren<Component>(includeInactive).OfType<T>());
            return list.ToArray();
        }
    }

    /// <summary>The objects that have no parent, in creation order (the loaded scenes' roots and new objects).</summary>
    internal static class SceneRoots
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal static void Add(GameObject go) { if (!All.Contains(go)) All.Add(go); }
        internal static void Remove(GameObject go) { All.Remove(go); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;
        /// <summary>A prefab held by a bundle: never in a scene, never active.</summary>
        internal bool asset;
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag only compares strings; Unity
        /// rejects a tag that is not defined in the project, both when it is set and when it is
        /// compared.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>Scene the object belongs to (null: created at run time).</summary>
        internal string sceneName;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            AttachComponent(t);
            SceneRoots.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) AddComponent(type);
        }
        private GameObject(bool bare) { }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Sets the flag without running the enable/disable messages (building placeholders).</summary>
        internal void SetActiveSilently(bool value) { _activeSelf = value; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) ActiveChanged(now);
        }

        /// <summary>Runs Awake/OnEnable or OnDisable down the hierarchy when the object's effective state changes.</summary>
        internal void ActiveChanged(bool now)
        {
            foreach (var c in components.ToArray())
            {
                if (c is Behaviour b)
                {
                    if (now) { b.CallAwakeOnce(); if (b.enabled) b.Message("OnEnable"); }
                    else if (b.enabled) { b.Message("OnDisable"); b.StopAllCoroutines(); }
                }
            }
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject._activeSelf) child.gameObject.ActiveChanged(now);
        }

        internal void AwakeTree()
        {
            if (activeInHierarchy) ActiveChanged(true);
        }

        public bool CompareTag(string t) => tag == t;

        /// <summary>Swaps the plain Transform for a RectTransform (UI objects), keeping place and children.</summary>
        internal RectTransform UseRectTransform()
        {
            if (components[0] is RectTransform r) return r;
            var old = transform;
            var rt = new RectTransform { localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale, gameObject = this };
            rt.parentInternal = old.parentInternal;
            rt.children.AddRange(old.children);
            foreach (var c in old.children) c.parentInternal = rt;
            if (old.parentInternal != null) old.parentInternal.children[old.parentInternal.children.IndexOf(old)] = rt;
            components[0] = rt;
            return rt;
        }

        internal void AttachComponent(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            if (c is Behaviour b && activeInHierarchy) { b.CallAwakeOnce(); if (b.enabled) b.Message("OnEnable"); }
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        /// <summary>Finds an active object by name, or by path ("a/b/c", a leading "/" for a root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string[] parts = name.TrimStart('/').Split('/');
            bool rooted = name.StartsWith("/");
            foreach (var root in SceneRoots.All.ToArray())
            {
                if (!root.activeSelf) continue;
                if (parts.Length > 1 || rooted)
                {
                    if (root.name != parts[0]) continue;
                    Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else
                {
                    GameObject hit = FindActiveByName(root.transform, name);
                    if (hit != null) return hit;
                }
            }
            return null;
        }

        private static GameObject FindActiveByName(Transform t, string name)
        {
            if (!t.gameObject.activeSelf) return null;
            if (t.name == name) return t.gameObject;
            foreach (var child in t.children)
            {
                var hit = FindActiveByName(child, name);
                if (hit != null) return hit;
            }
            return null;
        }

        internal GameObject DeepCopy(Dictionary<Object, Object> map, Transform parent)
        {
            var copy = new GameObject(true) { _activeSelf = _activeSelf, layer = layer, tag = tag, sceneName = null };
            copy.name = name;
            map[this] = copy;
            foreach (var c in components)
            {
                if (c.destroyed) continue;
                var cc = c.CloneComponent();
                map[c] = cc;
                copy.AttachComponent(cc);
            }
            var t = copy.transform;
            t.children.Clear();
            t.parentInternal = parent;
            foreach (var child in transform.children)
                t.children.Add(child.gameObject.DeepCopy(map, t).transform);
            return copy;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) ActiveChanged(false);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) { if (c is Behaviour b && b.awoken) b.Message("OnDestroy"); c.destroyed = true; }
            var parent = transform.parent;
            if (parent != null) parent.children.Remove(transform);
            SceneRoots.Remove(this);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject != null ? gameObject.name : base.name; } set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string t) => gameObject.tag == t;

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        /// <summary>The object itself is always searched; includeInactive decides which children are (as the engine documents).</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            list.AddRange(gameObject.GetComponents<T>());
            foreach (var child in transform.children) Collect(child, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (var child in t.children) Collect(child, includeInactive, list);
        }

        /// <summary>Field-by-field copy; RemapAfterClone points references into the copied hierarchy.</summary>
        internal virtual Component CloneComponent() => (Component)MemberwiseClone();

        /// <summary>
        /// Only fields typed as Object, or as arrays of Object, are pointed into the copy; Object
        /// references held in lists or nested objects keep pointing at the original hierarchy,
        /// which Unity would remap.
        /// </summary>
        internal virtual void RemapAfterClone(Dictionary<Object, Object> map)
        {
            for (Type type = GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        var v = f.GetValue(this) as Object;
                        if (!ReferenceEquals(v, null) && map.TryGetValue(v, out var mapped)) f.SetValue(this, mapped);
                    }
                    else if (f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()) && f.GetValue(this) is Array arr)
                    {
                        var copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object o && map.TryGetValue(o, out var m)) copy.SetValue(m, i);
                        f.SetValue(this, copy);
                    }
                }
            }
        }

        internal override void DestroyNow()
        {
            // Destroying a Transform destroys its whole GameObject here; Unity refuses to destroy
            // a Transform component and logs an error.
            if (this is Transform) { gameObject.DestroyNow(); return; }
            if (this is Behaviour b && b.awoken)
            {
                if (b.enabled && gameObject.activeInHierarchy) b.Message("OnDisable");
                b.StopAllCoroutines();
                b.Message("OnDestroy");
            }
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentInternal;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal override Component CloneComponent()
        {
            var t = (Transform)base.CloneComponent();
            typeof(Transform).GetField(nameof(children), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t, new List<Transform>());
            return t;
        }
        internal override void RemapAfterClone(Dictionary<Object, Object> map) { }

        public Transform parent
        {
            get { return parentInternal; }
            set { SetParent(value, true); }
        }
        public Transform root => parentInternal == null ? this : parentInternal.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentInternal) return;
            Vector3 wp = position; Quaternion wr = rotation;
            bool was = gameObject.activeInHierarchy;
            if (parentInternal != null) parentInternal.children.Remove(this); else SceneRoots.Remove(gameObject);
            parentInternal = p;
            if (p != null) p.children.Add(this); else SceneRoots.Add(gameObject);
            // Only world position and rotation are kept here; Unity also changes localScale so
            // that the world scale stays as it was.
            if (worldPositionStays) { position = wp; rotation = wr; }
            bool now = gameObject.activeInHierarchy;
            if (was != now) gameObject.ActiveChanged(now);
        }

        /// <summary>Child by name, or by path "a/b/c" below this transform; inactive children are found too.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                if (part == "") continue;
                if (part == "..") { t = t.parentInternal; if (t == null) return null; continue; }
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 lossyScale => parentInternal == null ? localScale : Vector3.Scale(parentInternal.lossyScale, localScale);
        public Quaternion rotation
        {
            get { return parentInternal == null ? localRotation : parentInternal.rotation * localRotation; }
            set { localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value; }
        }
        public Vector3 position
        {
            get { return parentInternal == null ? localPosition : parentInternal.TransformPoint(localPosition); }
            set { localPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value); }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * new Vector3(1, 0, 0);

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal override Component CloneComponent()
        {
            var b = (Behaviour)base.CloneComponent();
            b.awoken = false; b.started = false;
            typeof(Behaviour).GetField(nameof(coroutines), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(b, new List<Coroutine>());
            return b;
        }

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && awoken) Message(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;

        internal void CallAwakeOnce()
        {
            if (awoken) return;
            awoken = true;
            Message("Awake");
        }

        /// <summary>Calls the engine message of that name (Awake, Start, Update ...) if the script declares it.</summary>
        internal void Message(string method)
        {
            for (Type t = GetType(); t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    // Any IEnumerator the message returns is dropped without running its body,
                    // whereas Unity runs an IEnumerator Start as a coroutine.
                    try { m.Invoke(this, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    return;
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.stopped = true;
            coroutines.Clear();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even when the object is inactive; Unity refuses to start it
            // then and logs an error.
            var c = new Coroutine(routine, this);
            coroutines.Add(c);
            EngineLoop.Start(c);
            return c;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.stopped = true;
            coroutines.Remove(routine);
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.routine == routine).ToList()) StopCoroutine(c);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
}
