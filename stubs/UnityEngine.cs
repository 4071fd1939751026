// Stand-in for the game engine's UnityEngine and UnityEngine.SceneManagement namespaces (Unity), which
// no registry serves: objects and components, maths, time, audio, 2D box physics, coroutines, scene
// loading and the frame loop that host/ drives, as ../shared/STANDIN.md sets out. Only the members that
// src/ and host/ call; no rendering (host/ prints the screen).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine.UIElements { }

namespace UnityEngine
{
    public class SerializeField : Attribute { }

    /// <summary>
    /// Being a record struct, == here compares components exactly, while Unity's Vector2 == treats
    /// vectors closer than about 1e-5 as equal.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new(0, 0);
        public static Vector2 up => new(0, 1);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(float f, Vector2 v) => new(f * v.x, f * v.y);
        public static float SignedAngle(Vector2 from, Vector2 to) =>
            MathF.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * 180f / MathF.PI;
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    }

    public record struct Vector3(float x, float y, float z = 0)
    {
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);
        public static Vector3 operator *(float f, Vector3 v) => v * f;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    }

    /// <summary>A rotation about z only, in degrees.</summary>
    public record struct Quaternion(float z)
    {
        public static Quaternion identity => new(0);
        /// <summary>
        /// Only z is kept and x and y are dropped, whereas Unity builds a full 3D rotation from all
        /// three.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new(z);
        public Vector3 eulerAngles => new(0, 0, Mathf.Repeat(z, 360));
    }

    public record struct Color(float r, float g, float b, float a = 1)
    {
        public static Color black => new(0, 0, 0);
        public static Color white => new(1, 1, 1);
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class Mathf
    {
        public static float Repeat(float t, float length) => t - MathF.Floor(t / length) * length;
        public static float Floor(float f) => MathF.Floor(f);
    }

    public static class Random
    {
        static System.Random random = new();
        public static void InitState(int seed) => random = new System.Random(seed);
        /// <summary>
        /// max is exclusive here, since NextDouble stays below 1, while Unity's float Range can
        /// return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1;
    }

    public class WaitForSecondsRealtime
    {
        internal double until;
        public WaitForSecondsRealtime(float seconds) => until = Engine.realtime + seconds;
    }

    public class Object
    {
        public static GameObject Instantiate(GameObject original, Transform parent = null) =>
            Engine.Instantiate(original, parent, null, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null) =>
            Engine.Instantiate(original, parent, position, rotation);
        public static void Destroy(GameObject obj) => Engine.toDestroy.Add(obj);
        public static void DontDestroyOnLoad(GameObject target) => target.keep = true;
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> components = new();
        internal bool activeSelf = true, awake, destroyed, keep;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            // Only objects made during a scene load join Engine.objects here. In Unity every new
            // GameObject joins the active scene at once.
            if (Engine.loading) Engine.objects.Add(this);
        }

        /// <summary>
        /// Adding a component calls no Awake here, while Unity runs Awake at once when the
        /// component is added to an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Wake(this);
        }

        public bool CompareTag(string other) => tag == other;
        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Inactive children are searched too here, while Unity's GetComponentInChildren skips
        /// inactive objects unless asked to include them.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class => Engine.Tree(this).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
        public void SendMessage(string methodName, object value = null) => Engine.Send(this, methodName, value);
        /// <summary>
        /// A tag that is not defined gives null here, and an empty array below, unlike Unity, which
        /// throws for a tag missing from its tag manager.
        /// </summary>
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(o => o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);

        public void BroadcastMessage(string methodName, object value = null)
        {
            foreach (var o in Engine.Tree(gameObject)) o.SendMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Engine.coroutines.Add((this, routine));
        }
    }

    /// <summary>Translation-only hierarchy: a child's position is its parent's plus its own offset.</summary>
    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new();
        internal Vector3 local;
        public Quaternion rotation;
        public Vector3 localScale = new(1, 1, 1);

        public Vector3 position
        {
            get => parent == null ? local : parent.position + local;
            set => local = parent == null ? value : value - parent.position;
        }

        public Vector3 up => new(-MathF.Sin(rotation.z * MathF.PI / 180), MathF.Cos(rotation.z * MathF.PI / 180));

        public Transform parent
        {
            get => parentTransform;
            set
            {
                var world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
        public int sortingOrder;
    }

    public class AudioSource : Behaviour
    {
        public float time;
        public float volume = 1;
        internal bool playing;
        public void Play() => playing = true;
        public void Pause() => playing = false;
    }

    /// <summary>Particles are drawn by the renderer, which the stand-in does not have.</summary>
    public class ParticleSystem : Component
    {
        public Color startColor;
        public MainModule main => new(this);
        public void Play() { }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;
            public Color startColor { set => system.startColor = value; }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float drag;
        internal Vector2 force;
        public void AddForce(Vector2 value) => force += value;
    }

    /// <summary>Every collider is an axis-aligned box of size scaled by the object's localScale.</summary>
    public class Collider2D : Component
    {
        public Vector2 size = new(1, 1);
        public bool isTrigger;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public GameObject gameObject;
    }

    public static class Physics2D
    {
        internal static HashSet<(int, int)> ignored = new();
        public static void IgnoreLayerCollision(int layer1, int layer2) => ignored.Add((layer1, layer2));
    }

    /// <summary>The engine's frame loop and the live objects of the loaded scenes.</summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60;
        public static double realtime;
        internal static List<GameObject> objects = new();
        public static Dictionary<string, Action> scenes = new();
        internal static bool loading;
        internal static string sceneToLoad;
        internal static List<GameObject> toDestroy = new();
        internal static List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new();
        static HashSet<(Collider2D, Collider2D)> contacts = new();
        static Dictionary<(Type, string), MethodInfo> methods = new();
        static double fixedTime;

        public static void Frame()
        {
            realtime += FrameTime;
            InputSystem.InputSystem.Process();
            foreach (var b in Behaviours().Where(b => b.enabled && !b.started))
            {
                b.started = true;
                Call(b, "Start", null);
            }
            for (fixedTime += FrameTime * Time.timeScale; fixedTime >= 0.02; fixedTime -= 0.02)
            {
                Time.deltaTime = 0.02f;
                foreach (var b in Behaviours().Where(b => b.enabled && b.started)) Call(b, "FixedUpdate", null);
                Step();
            }
            Time.deltaTime = FrameTime * Time.timeScale;
            foreach (var b in Behaviours().Where(b => b.enabled && b.started)) Call(b, "Update", null);
            foreach (var c in coroutines.ToList())
            {
                bool waiting = c.routine.Current is WaitForSecondsRealtime wait && realtime < wait.until;
                // A coroutine stops here only when its object is destroyed, while Unity also stops
                // coroutines when their object is deactivated.
                if (c.owner.gameObject.destroyed || !waiting && !c.routine.MoveNext()) coroutines.Remove(c);
            }
            foreach (var a in Live().SelectMany(o => o.components.OfType<AudioSource>()).Where(a => a.playing)) a.time += FrameTime;
            toDestroy.ForEach(Remove);
            toDestroy.Clear();
            if (sceneToLoad != null) Load(sceneToLoad);
        }

        /// <summary>Unloads every root not kept by DontDestroyOnLoad, builds the scene and wakes it.</summary>
        public static void Load(string name)
        {
            sceneToLoad = null;
            objects.Where(o => o.transform.parent == null && !o.keep).ToList().ForEach(Remove);
            loading = true;
            scenes[name]();
            loading = false;
            objects.ToList().ForEach(Wake);
            SceneManager.Loaded(new Scene { name = name });
        }

        public static IEnumerable<GameObject> Live() => objects.Where(o => o.activeInHierarchy);

        internal static List<GameObject> Tree(GameObject root) =>
            root.transform.children.SelectMany(c => Tree(c.gameObject)).Prepend(root).ToList();

        static IEnumerable<MonoBehaviour> Behaviours() =>
            Live().Where(o => o.awake).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

        internal static void Wake(GameObject root)
        {
            if (!objects.Contains(root)) return;
            foreach (var o in Tree(root).Where(o => o.activeInHierarchy && !o.awake))
            {
                o.awake = true;
                o.components.OfType<MonoBehaviour>().ToList().ForEach(b => Call(b, "Awake", null));
            }
        }

        /// <summary>Calls the named method, private or public, on every behaviour of a live active object.</summary>
        internal static void Send(GameObject target, string name, object value)
        {
            // A target without the named method is skipped silently here, while Unity's
            // SendMessage by default logs an error when nothing receives it.
            if (target.activeInHierarchy && objects.Contains(target))
                foreach (var b in target.components.OfType<MonoBehaviour>().ToList()) Call(b, name, value);
        }

        static void Call(MonoBehaviour b, string name, object value)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(b, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        static void Remove(GameObject root)
        {
            foreach (var o in Tree(root))
            {
                if (o.awake) o.components.OfType<MonoBehaviour>().ToList().ForEach(b => Call(b, "OnDestroy", null));
                o.destroyed = true;
                objects.Remove(o);
                o.components.OfType<PlayerInput>().ToList().ForEach(p => PlayerInput.all.Remove(p));
            }
            root.transform.parent = null;
        }

        internal static GameObject Instantiate(GameObject original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var copies = new Dictionary<object, object>();
            var copy = Clone(original, copies);
            foreach (var (from, to) in copies)
                for (var type = from.GetType(); from is Component and not Transform && type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        {
                            var value = field.GetValue(from);
                            field.SetValue(to, value != null && copies.TryGetValue(value, out var inside) ? inside : value);
                        }
            copy.transform.parent = parent;
            copy.transform.local = original.transform.local;
            if (position is Vector3 p) copy.transform.position = p;
            if (rotation is Quaternion r) copy.transform.rotation = r;
            Wake(copy);
            return copy;
        }

        static GameObject Clone(GameObject original, Dictionary<object, object> copies)
        {
            // The copy keeps the original's name here, while Unity names an instantiated copy with
            // (Clone) appended.
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer, activeSelf = original.activeSelf };
            objects.Add(copy);
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original.components.Skip(1))
            {
                var c = (Component)Activator.CreateInstance(component.GetType());
                c.gameObject = copy;
                copy.components.Add(c);
                copies[component] = c;
            }
            foreach (Transform child in original.transform)
            {
                var childCopy = Clone(child.gameObject, copies).transform;
                childCopy.parent = copy.transform;
                childCopy.local = child.local;
            }
            return copy;
        }

        /// <summary>A fixed step of physics: moves the bodies, then reports overlaps begun and ended.</summary>
        static void Step()
        {
            var live = Live().ToList();
            foreach (var rb in live.SelectMany(o => o.components.OfType<Rigidbody2D>()))
            {
                // Bodies here get no gravity and no collision response, only drag and added force.
                // Unity applies gravity by default and keeps solid colliders from passing through
                // each other.
                rb.velocity = 1 / (1 + 0.02f * rb.drag) * (rb.velocity + 0.02f * rb.force);
                rb.force = Vector2.zero;
                var p = rb.transform.position;
                rb.transform.position = new Vector3(p.x + rb.velocity.x * 0.02f, p.y + rb.velocity.y * 0.02f);
            }
            var colliders = live.SelectMany(o => o.components.OfType<Collider2D>()).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((a.GetComponent<Rigidbody2D>() != null || b.GetComponent<Rigidbody2D>() != null)
                        && !Physics2D.ignored.Contains((a.gameObject.layer, b.gameObject.layer))
                        && !Physics2D.ignored.Contains((b.gameObject.layer, a.gameObject.layer))
                        && Overlap(a, b, 0) && Overlap(a, b, 1))
                        now.Add((a, b));
                }
            foreach (var pair in now.Except(contacts).ToList()) Touch(pair, "Enter");
            foreach (var pair in contacts.Except(now).ToList()) Touch(pair, "Exit");
            contacts = now;
        }

        static bool Overlap(Collider2D a, Collider2D b, int axis)
        {
            float Along(Vector3 v) => axis == 0 ? v.x : v.y;
            float Half(Collider2D c) => Along(new Vector3(c.size.x * c.transform.localScale.x, c.size.y * c.transform.localScale.y)) / 2;
            return Math.Abs(Along(a.transform.position) - Along(b.transform.position)) < Half(a) + Half(b);
        }

        static void Touch((Collider2D a, Collider2D b) pair, string phase)
        {
            if (pair.a.isTrigger || pair.b.isTrigger)
            {
                pair.a.SendMessage("OnTrigger" + phase + "2D", pair.b);
                pair.b.SendMessage("OnTrigger" + phase + "2D", pair.a);
            }
            else
            {
                pair.a.SendMessage("OnCollision" + phase + "2D", new Collision2D { collider = pair.b, gameObject = pair.b.gameObject });
                pair.b.SendMessage("OnCollision" + phase + "2D", new Collision2D { collider = pair.a, gameObject = pair.a.gameObject });
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        static Scene active;

        public static Scene GetActiveScene() => active;

        /// <summary>The load happens at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;

        internal static void Loaded(Scene next)
        {
            var previous = active;
            active = next;
            sceneLoaded?.Invoke(next, LoadSceneMode.Single);
            activeSceneChanged?.Invoke(previous, next);
        }
    }
}
