// Stand-in for the Unity engine's object model (UnityEngine): objects, components, the transform
// hierarchy, the lifecycle (Awake, Start, Update), coroutines and Instantiate. No rendering.
// The host drives it with Engine.Frame; Engine.Reset destroys everything.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;
        internal bool keepOnLoad;

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Clone(original, position, rotation, parent);

        /// <summary>
        /// Unity defers destruction until after the current Update loop and calls OnDestroy. Here
        /// the object is marked destroyed at once, no OnDestroy runs, and a component leaves its
        /// object's list immediately.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c && c) { c.destroyed = true; c.gameObject.components.Remove(c); }
            else if (obj != null) obj.destroyed = true;
        }

        /// <summary>
        /// Gives the first active match in creation order; Unity promises no order among several
        /// matches.
        /// </summary>
        public static Object FindObjectOfType(Type type) =>
            GameObject.all.Where(go => go.activeInHierarchy).SelectMany(go => go.components).FirstOrDefault(type.IsInstanceOfType);

        public static void DontDestroyOnLoad(Object obj)
        {
            if (obj is Component c) obj = c.gameObject;
            obj.keepOnLoad = true;
        }

        // A deep copy of the original's hierarchy. Like Unity's serializer, it copies public and
        // [SerializeField] fields; references into the copied hierarchy point to their counterparts,
        // lists and arrays are new, and each UnityEvent is a new one without listeners.
        static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = source.CloneTree(map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            copy.transform.SetParent(parent, false);
            copy.transform.position = position ?? source.transform.position;
            copy.transform.rotation = rotation ?? source.transform.rotation;
            copy.AwakeTree();
            return (T)map[original];
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity's serializer also skips readonly and [NonSerialized] public fields,
                    // which this copy still carries over.
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                    field.SetValue(to, field.FieldType == typeof(UnityEvent) ? new UnityEvent() : MapValue(field.GetValue(from), map));
                }
            }
        }

        static object MapValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var counterpart) ? counterpart : o;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(MapValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(MapValue(item, map));
                return copy;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        public int layer;

        public bool activeInHierarchy =>
            !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        /// <summary>
        /// Activation here sends only Awake; Unity would also call OnEnable, and OnDisable on
        /// deactivation, neither of which this stub ever calls.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            AwakeTree();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            AwakeTree();
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        // Awake for each behaviour that has not had it, in this object and its children, while
        // they are active in the hierarchy.
        internal void AwakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.awoken || destroyed) continue;
                behaviour.awoken = true;
                behaviour.Call("Awake");
            }
            foreach (var child in transform.children.ToList()) child.gameObject.AwakeTree();
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name) { activeSelf = activeSelf, layer = layer };
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (var component in components.Where(c => !(c is Transform)))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(clone);
                map[component] = clone;
            }
            foreach (var child in transform.children) child.gameObject.CloneTree(map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
            destroyed = true;
            foreach (var component in components) component.destroyed = true;
            transform.SetParent(null, false);
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal void Call(string method)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (info == null) continue;
                try { info.Invoke(this, null); }
                catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
                return;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Coroutine.running.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }

        public Vector3 position
        {
            // Only parent positions are added; Unity also applies the parent's rotation and scale,
            // which this ignores, and rotation here is never combined with the parent's.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var world = position;
            _parent?.children.Remove(this);
            _parent = parent;
            _parent?.children.Add(this);
            if (worldPositionStays) position = world;
        }
    }

    public class YieldInstruction
    {
    }

    public class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    /// <summary>
    /// A routine and the routines it waits on, resumed by Engine.Frame. It ends with its object.
    /// </summary>
    public class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        int resumeFrame;
        float resumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Alive => !done && owner && owner.gameObject.activeInHierarchy;

        internal bool Ready => Time.frameCount >= resumeFrame && Time.time >= resumeTime - 1e-4f;

        internal void Step()
        {
            try
            {
                while (stack.Count > 0 && Alive)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext()) { stack.Pop(); continue; }
                    if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                    // In Unity, yielding a started Coroutine waits for it to finish; here anything
                    // that is not an IEnumerator, a Coroutine included, waits only until the next
                    // frame, or until the time of a WaitForSeconds.
                    resumeFrame = Time.frameCount + 1;
                    resumeTime = top.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                    return;
                }
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
            done = true;
        }
    }

    /// <summary>
    /// The host's handle on the stand-in engine.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// One frame: Start for behaviours that have not started, Update for every behaviour
        /// active in the hierarchy, then the coroutines that are due.
        /// </summary>
        public static void Frame()
        {
            Time.frameCount++;
            var behaviours = GameObject.all.ToList().SelectMany(go => go.components.OfType<MonoBehaviour>().ToList()).ToList();
            foreach (var behaviour in behaviours.Where(b => b.awoken && !b.started && b.gameObject.activeInHierarchy))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (var behaviour in behaviours.Where(b => b.started && b && b.gameObject.activeInHierarchy))
                behaviour.Call("Update");
            foreach (var coroutine in Coroutine.running.ToList())
                if (coroutine.Alive && coroutine.Ready) coroutine.Step();
            Coroutine.running.RemoveAll(c => !c.Alive);
            Input.Clear();
        }

        /// <summary>
        /// Destroys every object, scene-kept ones too, and sets the clock and the input back.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToList()) go.DestroyTree();
            Coroutine.running.Clear();
            Time.frameCount = 0;
            Input.Clear();
            Application.isQuitting = false;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Unity's deltaTime varies with the real frame time; here every frame is exactly 0.02 s,
        /// so Time.time is frameCount × 0.02.
        /// </summary>
        public const float deltaTime = 0.02f;
        public static int frameCount;
        public static float time => frameCount * deltaTime;
    }

    public static class Application
    {
        /// <summary>Set by Quit; the host's loop ends on it.</summary>
        public static bool isQuitting;

        public static void Quit() => isQuitting = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// The range is dropped here; Unity's RangeAttribute keeps min and max for the inspector
        /// slider.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }
}
