// Stand-in for the Unity engine's object model (UnityEngine): objects, game objects, components,
// transforms, MonoBehaviour messages and frames. Not Unity: only what the mod and its host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        static int nextId;
        int id = ++nextId;
        bool destroyed;
        string ownName;

        public Object() { live.Add(this); }

        public virtual string name { get => ownName; set => ownName = value; }
        public int GetInstanceID() => id;

        // Unity's truth test: false for null and for a destroyed object.
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Unity marks the object and destroys it only after the current Update loop; here it goes
        /// at once, with its children and components, and an awake behaviour's OnDestroy runs
        /// during the call.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            o.destroyed = true;
            live.Remove(o);
            o.OnDestroyed();
        }

        internal virtual void OnDestroyed() { }

        internal Object Clone()
        {
            Object copy = (Object)MemberwiseClone();
            copy.id = ++nextId;
            live.Add(copy);
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object =>
            live.OfType<T>().FirstOrDefault(o => !(o is Component c) || c.gameObject.activeInHierarchy);

        public static GameObject Instantiate(GameObject original) => Instantiate(original, null);

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = Copy(original, parent);
            Engine.Activate(copy);
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Copy(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.Activate(copy);
            return copy;
        }

        // Copies a game object with its components and children; the copy belongs to the active scene.
        static GameObject Copy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { layer = original.layer, active = original.active };
            Transform t = copy.transform, source = original.transform;
            t.localPosition = source.localPosition;
            t.localRotation = source.localRotation;
            t.localScale = source.localScale;
            if (parent) t.SetParent(parent, false);
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                // Unity copies only serialized fields, deep-copies their lists and arrays, and
                // points references into the prefab at the matching parts of the copy; this
                // shallow clone copies every field, so a copy shares the original's lists and
                // still points at the original's children and components.
                var clone = (Component)c.Clone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour m) m.awake = m.enabledSent = false;
                copy.components.Add(clone);
            }
            foreach (Transform child in source.children) Copy(child.gameObject, t);
            Physics.dirty = true;
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, asset;
        internal Scene ownScene = SceneManager.active;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public bool activeSelf => active;
        // An asset (a prefab) is never active in a scene; its instantiated copies are.
        public bool activeInHierarchy => active && (transform.parent ? transform.parent.gameObject.activeInHierarchy : !asset);
        public Scene scene => transform.parent ? transform.parent.gameObject.scene : ownScene;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Physics.dirty = true;
            if (value) Engine.Activate(this);
            else Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is Collider) Physics.dirty = true;
            if (c is ParticleSystem) AddComponent(typeof(ParticleSystemRenderer));
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.Wake(mb);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found)
        {
            if (!go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, found);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            // Unity gives a primitive its built-in mesh and the default material; here the mesh is
            // empty, the renderer has no material, and only the cube and capsule types exist.
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<CapsuleCollider>();
            return go;
        }

        internal override void OnDestroyed()
        {
            foreach (Transform child in transform.children.ToArray()) Destroy(child.gameObject);
            foreach (Component c in components.ToArray()) Destroy(c);
            transform.Detach();
        }
    }

    public class Component : Object
    {
        bool on = true;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        /// <summary>
        /// Unity sends OnEnable or OnDisable when this changes on an active object; the stub only
        /// stores the flag.
        /// </summary>
        public bool enabled { get => on; set { on = value; Physics.dirty = true; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
            Physics.dirty = true;
            if (this is MonoBehaviour mb && mb.awake) Engine.Send(mb, "OnDestroy");
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, enabledSent;

        public void StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
    }

    public enum Space { Self }
    public enum PrimitiveType { Capsule, Cube }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent ? parent.TransformPoint(inParent) : inParent;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent) p = parent.InverseTransformPoint(p);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            Detach();
            parent = newParent;
            if (newParent) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                localScale = newParent ? Vector3.Scale(s, new Vector3(1 / newParent.lossyScale.x, 1 / newParent.lossyScale.y, 1 / newParent.lossyScale.z)) : s;
            }
            Physics.dirty = true;
        }

        internal void Detach()
        {
            if (parent) parent.children.Remove(this);
            parent = null;
        }

        // The direct child of that name, active or not.
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position, Vector3.up);

        // About the object's own axes, the only space the mod turns in.
        public void Rotate(float x, float y, float z, Space relativeTo) => localRotation = localRotation * Quaternion.Euler(x, y, z);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public static class SystemInfo
    {
        // As in Unity, -nographics on the command line leaves no graphics device. A test may set it.
        public static GraphicsDeviceType graphicsDeviceType =
            Environment.GetCommandLineArgs().Contains("-nographics") ? GraphicsDeviceType.Null : GraphicsDeviceType.Vulkan;
    }

    /// <summary>
    /// The engine's message loop. The host calls Frame once a frame: Update, then the coroutines
    /// waiting on `yield return null`, then LateUpdate, on every enabled behaviour that is active.
    /// </summary>
    public static class Engine
    {
        static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Physics.dirty = true;
            MonoBehaviour[] running = Object.live.OfType<MonoBehaviour>().Where(Running).ToArray();
            // Unity sends Start before a behaviour's first Update and runs FixedUpdate on its own
            // clock; this loop sends neither.
            foreach (MonoBehaviour mb in running) if (Running(mb)) Send(mb, "Update");
            // Whatever a coroutine yields, it resumes next frame, where Unity would honour
            // WaitForSeconds and similar instructions; and a routine is dropped once its behaviour
            // is disabled, though Unity stops coroutines only when the object is deactivated or
            // the behaviour destroyed.
            foreach (var r in routines.ToArray())
                if (!Running(r.owner) || !r.routine.MoveNext()) routines.Remove(r);
            foreach (MonoBehaviour mb in running) if (Running(mb)) Send(mb, "LateUpdate");
        }

        static bool Running(MonoBehaviour mb) => mb && mb.enabled && mb.awake && mb.gameObject.activeInHierarchy;

        internal static void Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext()) routines.Add((owner, routine));
        }

        internal static void Send(MonoBehaviour target, string message)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
                messages[(type, message)] = method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { method?.Invoke(target, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        // Awake once, when first active in the hierarchy; OnEnable on each activation.
        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awake) { mb.awake = true; Send(mb, "Awake"); }
            if (mb && mb.enabled && !mb.enabledSent) { mb.enabledSent = true; Send(mb, "OnEnable"); }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray()) Wake(mb);
            foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            // Unity sends OnDisable here; this only clears the flag so that OnEnable is sent again
            // on the next activation.
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>()) mb.enabledSent = false;
            foreach (Transform child in go.transform.children) Deactivate(child.gameObject);
        }
    }
}
