// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// and the inspector attributes the scripts carry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Plain reference equality, so a destroyed object does not Equals null, unlike Unity's
        /// Equals, which treats it as null.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives the bare name; Unity's ToString appends the type in parentheses.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Copy(original, (position, rotation));

        // Copies the object and its children with their components; references inside the copy point into the copy.
        static Object Copy(Object original, (Vector3, Quaternion)? place)
        {
            var source = original is Component c ? c.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CopyTree(source, null, map);
            root.name = source.name + "(Clone)";
            if (place.HasValue)
            {
                root.transform.position = place.Value.Item1;
                root.transform.rotation = place.Value.Item2;
            }
            // All instance fields are copied, private and unserialized ones too, with lists,
            // arrays and dictionaries rebuilt and other objects shared; Unity copies only
            // serialized fields.
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            f.SetValue(pair.Value, Remap(f.GetValue(from), map));
            Engine.Awake(root);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject g, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(g.name) { tag = g.tag, layer = g.layer };
            copy.activeSelf = g.activeSelf;
            map[g] = copy;
            map[g.transform] = copy.transform;
            copy.transform.localPosition = g.transform.localPosition;
            copy.transform.localRotation = g.transform.localRotation;
            copy.transform.parentT = parent;
            parent?.children.Add(copy.transform);
            foreach (var c in g.components.Where(c => !(c is Transform)))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in g.transform.children)
                CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            if (value is IDictionary dictionary)
            {
                var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry e in dictionary) copy[e.Key] = Remap(e.Value, map);
                return copy;
            }
            return value;
        }

        public static void Destroy(Object obj)
        {
            // Takes effect at once; Unity destroys at the end of the frame and calls OnDisable
            // before OnDestroy.
            if (obj is GameObject g)
            {
                foreach (var child in g.transform.children.ToList()) Destroy(child.gameObject);
                foreach (var c in g.components.ToList()) Destroy(c);
                g.transform.parentT?.children.Remove(g.transform);
                GameObject.all.Remove(g);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                if (c.awoken) Engine.Call(c, "OnDestroy");
            }
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target) =>
            ((target as Component)?.gameObject ?? (GameObject)target).transform.root.gameObject.persistent = true;

        public static T FindObjectOfType<T>() where T : Object => Engine.Live().OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab, persistent;

        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            all.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool live => !destroyed && activeInHierarchy && !transform.root.gameObject.isPrefab;

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public void SetActive(bool value)
        {
            // Deactivating calls nothing on the components, whereas Unity raises OnDisable.
            activeSelf = value;
            if (value) Engine.Awake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(r.requiredType.IsInstanceOfType)) AddComponent(r.requiredType);
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (live) Engine.Awake(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        /// <summary>
        /// A tag that is not defined simply gives false here, unlike Unity, which reports an error.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        // Calls the method of that name, private too, on every MonoBehaviour of the object.
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToList()) Engine.Call(c, methodName, value);
        }

        /// <summary>
        /// A name with slashes is compared whole, whereas Unity treats it as a path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.live && g.name == name);
        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => all.FirstOrDefault(g => g.live && g.tag == tag);
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        // The engine's own work for a component, before its first Start and after each frame's Updates.
        internal virtual void Starting() { }
        internal virtual void Tick() { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain property: changing it raises no OnEnable or OnDisable as in Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent => parentT;
        public Transform root => parentT == null ? this : parentT.root;

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.position + parentT.rotation * localPosition;
            set => localPosition = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform p)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            position = pos;
            rotation = rot;
        }

        /// <summary>
        /// Looks only at direct children by exact name, whereas Unity's Transform.Find also follows
        /// a path with slashes.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : rotation * translation;
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    }

    public abstract class PropertyAttribute : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class SpaceAttribute : PropertyAttribute { }
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }

    public class RequireComponent : Attribute
    {
        public Type requiredType;
        public RequireComponent(Type requiredComponent) { requiredType = requiredComponent; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
}
