// Stand-in for the Unity engine core: Object, GameObject, Component, Behaviour, MonoBehaviour,
// their lifecycle messages, Instantiate/Destroy, coroutines, and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52 }
    public enum Space { World, Self }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj) { if (obj) EngineLoop.destroyQueue.Add(obj); }
        /// <summary>
        /// Does nothing in this stub; Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object =>
            EngineLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position, rotation);

        // Deep copy of the GameObject tree; placed, then woken if active.
        static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var copy = source.CopyTree(map);
            foreach (var kv in map)
                if (kv.Key is Component c) CopyFields(c, kv.Value, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.Attach(parent);
            if (position != null) { copy.transform.position = position.Value; copy.transform.rotation = rotation; }
            if (copy.activeInHierarchy) GameObject.ActivateTree(copy);
            return (T)map[original];
        }
        // Field-by-field copy (private and base-class fields too); references into the copied tree point at the copies.
        static void CopyFields(Component from, Object to, Dictionary<Object, Object> map)
        {
            // Copies every instance field not marked NonSerialized, private ones included. Unity's
            // Instantiate copies only serialized fields, so a private field without
            // SerializeField, such as SupportSubScreen's method string, keeps its value here but
            // is reset to its default in Unity.
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case UnityEventBase e: return e.Copy();
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Remap(x, map));
                    return nl;
            }
            return v;
        }

        internal virtual void DestroyNow() => destroyed = true;
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        bool active = true;
        public string tag { get; set; } = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject here gets a RectTransform; in Unity a new GameObject gets a plain
            // Transform.
            components.Add(new RectTransform { gameObject = this });
            EngineLoop.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == active || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour m) EngineLoop.behaviours.Add(m);
            if (activeInHierarchy) c.Activate();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in transform.children.ToArray())
                foreach (var g in c.gameObject.Tree(includeInactive)) yield return g;
        }

        public void SendMessage(string methodName, object value = null)
        {
            // A message that no component handles is ignored here; Unity's SendMessage logs an
            // error for a missing receiver by default.
            foreach (var m in components.OfType<MonoBehaviour>().ToArray()) m.Call(methodName, value);
        }

        /// <summary>
        /// Matches the whole name only; Unity's Find also accepts a path such as "Parent/Child".
        /// </summary>
        public static GameObject Find(string name) => EngineLoop.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => EngineLoop.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        internal static void ActiveChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (!was && now) ActivateTree(g);
            else if (was && !now) DeactivateTree(g);
        }

        internal static void ActivateTree(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (!g.activeInHierarchy) return;
                c.Activate();
            }
            foreach (var t in g.transform.children.ToArray())
                if (g.activeInHierarchy && t.gameObject.activeSelf) ActivateTree(t.gameObject);
        }

        static void DeactivateTree(GameObject g)
        {
            foreach (var c in g.components.ToArray()) c.Deactivate();
            foreach (var t in g.transform.children.ToArray()) DeactivateTree(t.gameObject);
        }

        internal GameObject CopyTree(Dictionary<Object, Object> map)
        {
            var g = new GameObject(name) { tag = tag, active = active };
            map[this] = g;
            foreach (var c in components)
            {
                if (c is Transform) { map[c] = g.transform; continue; }
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = g;
                g.components.Add(n);
                if (n is MonoBehaviour m) EngineLoop.behaviours.Add(m);
                map[c] = n;
            }
            foreach (var t in transform.children)
            {
                var child = t.gameObject.CopyTree(map).transform;
                child.parentTransform = g.transform;
                g.transform.children.Add(child);
            }
            return g;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) DeactivateTree(this);
            foreach (var t in transform.children.ToArray()) t.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) c.Gone();
            transform.parent?.children.Remove(transform);
            EngineLoop.objects.Remove(this);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);

        internal virtual void Activate() { }
        internal virtual void Deactivate() { }
        internal virtual void Gone() => destroyed = true;

        internal override void DestroyNow()
        {
            if (destroyed || this is Transform) return;
            if (gameObject.activeInHierarchy) Deactivate();
            Gone();
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool awoken, onEnabled, started;
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (value && gameObject.activeInHierarchy) Activate();
                else if (!value && onEnabled) { onEnabled = false; Call("OnDisable"); }
            }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;

        internal override void Activate()
        {
            if (!awoken) { awoken = true; Call("Awake"); }
            if (isEnabled && !onEnabled && !destroyed && gameObject.activeInHierarchy) { onEnabled = true; Call("OnEnable"); }
        }

        internal override void Deactivate()
        {
            if (onEnabled) { onEnabled = false; Call("OnDisable"); }
            EngineLoop.StopCoroutines(this);
        }

        internal override void Gone()
        {
            if (awoken) Call("OnDestroy");
            EngineLoop.StopCoroutines(this);
            EngineLoop.invokes.RemoveAll(i => i.target == this);
            destroyed = true;
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Calls a message by name, private or inherited, with one optional argument; exceptions are logged as Unity does.
        internal bool Call(string name, object arg = null)
        {
            var type = GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; m == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                methods[(type, name)] = m;
            }
            if (m == null) return false;
            try { m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (Exception e) { Debug.LogError((e is TargetInvocationException t ? t.InnerException : e).ToString()); }
            return true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) =>
            EngineLoop.invokes.Add(new EngineLoop.Invocation { target = this, method = methodName, at = EngineLoop.now + time, seq = EngineLoop.seq++ });
        public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => i.target == this && i.method == methodName);
        public bool IsInvoking(string methodName) => EngineLoop.invokes.Any(i => i.target == this && i.method == methodName);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            EngineLoop.coroutines.Add(co);
            co.Step();
            return co;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double waitUntil;
        internal Coroutine waitFor;
        internal bool done;
        internal int frame = -1;

        // Runs until the next yield: null waits a frame, WaitForSeconds simulated time, an IEnumerator runs nested.
        internal void Step()
        {
            frame = EngineLoop.frameCount;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                try { if (!top.MoveNext()) { stack.Pop(); continue; } }
                catch (Exception e) { Debug.LogError(e.ToString()); break; }
                switch (top.Current)
                {
                    case WaitForSeconds w: waitUntil = EngineLoop.now + w.seconds; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    case Coroutine c: waitFor = c; return;
                    default: return;
                }
            }
            done = true;
        }
    }
}
