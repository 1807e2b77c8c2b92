// Stand-in for Unity's object model (Object, GameObject, Component, Transform) and the host side
// of its frame loop, so that the game's scripts run without the engine. Not Unity's code.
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
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string name_ = "";

        public virtual string name { get => name_; set => name_ = value; }

        static bool alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static implicit operator bool(Object o) => alive(o);

        public static bool operator ==(Object a, Object b) =>
            alive(a) && alive(b) ? ReferenceEquals(a, b) : alive(a) == alive(b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Unity's ToString gives the name followed by the type in brackets; this stub gives the
        /// name alone.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, false);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Engine.Clone(original, null, true);
            var t = copy is GameObject go ? go.transform : (copy as Component).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Running<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Engine.SceneInfo sceneInfo;
        [NonSerialized] bool active = true;

        internal GameObject(string name, Transform t)
        {
            this.name = name;
            sceneInfo = Engine.NewObjectScene;
            attach(t);
        }

        public GameObject(string name = "New Game Object", params Type[] components)
            : this(name, components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform())
        {
            foreach (var type in components.Where(c => c != typeof(RectTransform)))
            {
                AddComponent(type);
            }
        }

        internal Component attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Engine.components.Add(c);
            return c;
        }

        internal Engine.SceneInfo Scene => transform.parent ? transform.parent.gameObject.Scene : sceneInfo;

        public Transform transform => (Transform)components[0];

        public bool activeSelf => active;

        public bool activeInHierarchy =>
            active && !destroyed && (transform.parent ? transform.parent.gameObject.activeInHierarchy : sceneInfo != null && sceneInfo.loaded);

        /// <summary>
        /// Activation here sends Awake and runs Activate, but this stub never sends OnEnable or
        /// OnDisable, unlike Unity, which sends them when an object becomes active or inactive.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (activeInHierarchy)
            {
                Engine.Activated(this);
            }
        }

        public Component AddComponent(Type type)
        {
            var c = attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy)
            {
                Engine.Awake(c);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            void walk(GameObject go)
            {
                if (!go.activeSelf) return;
                found.AddRange(go.components.OfType<T>());
                foreach (var child in go.transform.children.ToArray()) walk(child.gameObject);
            }
            walk(this);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken, started;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();

        public T[] GetComponents<T>() => go.GetComponents<T>();

        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();

        /// <summary>The engine's own work for this component when its object becomes active.</summary>
        internal virtual void Activate() { }

        /// <summary>The engine's own work for this component each frame.</summary>
        internal virtual void Advance() { }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        [NonSerialized] Transform parent_;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent { get => parent_; set => SetParent(value); }

        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent_ ? parent_.rotation * localPosition + parent_.position : localPosition;
            set => localPosition = parent_ ? Quaternion.Inverse(parent_.rotation) * (value - parent_.position) : value;
        }

        public Quaternion rotation
        {
            get => parent_ ? parent_.rotation * localRotation : localRotation;
            set => localRotation = parent_ ? Quaternion.Inverse(parent_.rotation) * value : value;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            gameObject.sceneInfo = gameObject.Scene;
            if (parent_) parent_.children.Remove(this);
            parent_ = parent;
            if (parent) parent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 offsetMin => anchoredPosition - sizeDelta / 2f;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    /// <summary>
    /// The host's side of the engine: scene builders, the frame loop, and the object bookkeeping
    /// behind Awake, Start, Update, FixedUpdate, OnTriggerStay and OnDestroy.
    /// </summary>
    public static class Engine
    {
        internal class SceneInfo
        {
            public string name;
            public bool loaded;
        }

        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<SceneInfo> scenes = new List<SceneInfo>();
        internal static SceneInfo activeScene, building;
        static readonly List<(Object obj, float due)> destroying = new List<(Object, float)>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Queue<(string, bool)> loads = new Queue<(string, bool)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static float fixedClock;

        static Engine() => Reset();

        internal static SceneInfo NewObjectScene => building ?? activeScene;

        /// <summary>Registers the code that builds a scene's objects, run by SceneManager.LoadScene.</summary>
        public static void RegisterScene(string name, Action build) => builders[name] = build;

        /// <summary>Drops every object and scene and starts the clocks and input again.</summary>
        public static void Reset()
        {
            components.Clear();
            scenes.Clear();
            destroying.Clear();
            loads.Clear();
            activeScene = new SceneInfo { name = "Untitled", loaded = true };
            scenes.Add(activeScene);
            building = null;
            fixedClock = 0;
            Time.time = Time.deltaTime = 0;
            AudioSettings.dspTime = 0;
            Input.Clear();
            Physics.simulationMode = SimulationMode.FixedUpdate;
            SceneManagement.SceneManager.Clear();
            Application.HasQuit = false;
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Tick(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            AudioSettings.dspTime += dt;
            foreach (var c in Running<Component>()) start(c);
            for (fixedClock += dt; fixedClock >= Time.fixedDeltaTime - 1e-5f; fixedClock -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var c in Running<Component>()) call(c, "FixedUpdate");
                if (Physics.simulationMode == SimulationMode.FixedUpdate) Physics.TriggerPass();
                Time.deltaTime = dt;
            }
            foreach (var c in Running<Component>())
            {
                // Only Update is sent in this pass; this stub never sends LateUpdate, which Unity
                // calls after every Update of the frame.
                call(c, "Update");
                if (running(c)) c.Advance();
            }
            foreach (var d in destroying.Where(d => d.due <= Time.time + 1e-5f).ToList())
            {
                destroying.Remove(d);
                destroyNow(d.obj);
            }
        }

        static bool running(Component c) =>
            c && c.go.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        /// <summary>The active, enabled components of loaded scenes, in creation order.</summary>
        public static IEnumerable<T> Running<T>() => components.ToList().Where(running).OfType<T>();

        static MethodInfo message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            }
            return messages[(type, name)] = found;
        }

        internal static void Send(Component c, string name, object arg = null)
        {
            var m = message(c.GetType(), name);
            // The value the message returns is dropped, so a Start written as an IEnumerator never
            // runs its body here, whereas Unity runs such a Start as a coroutine.
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { arg } : null, null);
        }

        static void start(Component c)
        {
            if (c.started || !running(c)) return;
            c.started = true;
            Send(c, "Start");
        }

        static void call(Component c, string name)
        {
            start(c);
            if (running(c)) Send(c, name);
        }

        internal static void Awake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Send(c, "Awake");
        }

        internal static void Activated(GameObject go)
        {
            foreach (var c in go.GetComponentsInChildren<Component>()) Awake(c);
            foreach (var c in go.GetComponentsInChildren<Component>()) c.Activate();
        }

        internal static void LoadScene(string name, bool additive)
        {
            // Unity finishes a LoadScene call in the next frame; this stub builds the scene before
            // the call returns. A load requested while another is in progress is only queued, and
            // the outer call builds it.
            loads.Enqueue((name, additive));
            if (building != null || loads.Count > 1) return;
            while (loads.Count > 0)
            {
                (name, additive) = loads.Peek();
                if (!builders.TryGetValue(name, out var build))
                {
                    loads.Clear();
                    // An unknown scene throws here and drops every queued load, where Unity logs
                    // an error instead.
                    throw new ArgumentException($"Scene '{name}' is not registered by the host");
                }
                if (!additive)
                {
                    scenes.ForEach(s => s.loaded = false);
                    // Components of the replaced scenes are dropped without OnDestroy, unlike
                    // Unity, which sends OnDestroy to objects of a scene that unloads.
                    components.RemoveAll(c => c.go.Scene != null);
                    scenes.Clear();
                }
                var scene = new SceneInfo { name = name };
                scenes.Add(scene);
                if (!additive) activeScene = scene;
                building = scene;
                build();
                building = null;
                scene.loaded = true;
                foreach (var go in components.Where(c => c.go.Scene == scene && !c.go.transform.parent).Select(c => c.go).Distinct().ToList())
                {
                    if (go.activeInHierarchy) Activated(go);
                }
                SceneManagement.SceneManager.Loaded(new SceneManagement.Scene(scene), additive);
                loads.Dequeue();
            }
        }

        /// <summary>Makes an object and its children an asset, such as a prefab: it never runs itself.</summary>
        public static void MakeAsset(GameObject go) => go.sceneInfo = null;

        internal static void Destroy(Object obj, float t) => destroying.Add((obj, Time.time + t));

        static void destroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.transform.parent) go.transform.parent.children.Remove(go.transform);
                foreach (var child in go.transform.children.ToList()) destroyNow(child.gameObject);
                go.destroyed = true;
                foreach (var c in go.components.ToList()) destroyNow(c);
            }
            else if (obj is Component c)
            {
                if (c.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
                if (!(c is Transform)) c.go.components.Remove(c);
                components.Remove(c);
            }
        }

        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var source = original is Component oc ? oc.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copyTree(GameObject from, Transform to)
            {
                var go = new GameObject(from.name, (Transform)Activator.CreateInstance(from.transform.GetType()));
                go.SetActive(from.activeSelf);
                map[from] = go;
                map[from.transform] = go.transform;
                foreach (var c in from.components.Skip(1))
                {
                    map[c] = go.attach((Component)Activator.CreateInstance(c.GetType(), true));
                }
                if (to) go.transform.SetParent(to, false);
                foreach (var child in from.transform.children) copyTree(child.gameObject, go.transform);
                return go;
            }
            var root = copyTree(source, null);
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
            {
                copyFields(pair.Key, pair.Value, map);
            }
            root.name = source.name + "(Clone)";
            if (parent) root.transform.SetParent(parent, worldPositionStays);
            if (root.activeInHierarchy) Activated(root);
            return (T)map[original];
        }

        static void copyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (copyValue(f.GetValue(from), map, out var value)) f.SetValue(to, value);
                }
            }
        }

        static bool copyValue(object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            var type = value?.GetType();
            if (value == null || value is string || type.IsValueType) return true;
            if (value is Object obj)
            {
                if (map.TryGetValue(obj, out var mapped)) copy = mapped;
                return true;
            }
            if (value is UnityEventBase)
            {
                // A UnityEvent field gets a new empty event, so listeners set on the original are
                // not carried over, whereas Unity's Instantiate copies persistent listeners.
                copy = Activator.CreateInstance(type);
                return true;
            }
            if (value is Array array)
            {
                var items = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (copyValue(array.GetValue(i), map, out var item)) items.SetValue(item, i);
                }
                copy = items;
                return true;
            }
            if (value is IList list && type.IsGenericType)
            {
                var items = (IList)Activator.CreateInstance(type);
                foreach (var entry in list)
                {
                    if (copyValue(entry, map, out var item)) items.Add(item);
                }
                copy = items;
                return true;
            }
            if ((type.Attributes & TypeAttributes.Serializable) != 0)
            {
                copy = Activator.CreateInstance(type, true);
                copyFields(value, copy, map);
                return true;
            }
            return false;
        }
    }
}
