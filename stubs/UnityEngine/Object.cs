// Stand-in for the Unity engine (not Unity itself): objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId = 1;
        private readonly int instanceId = nextInstanceId++;
        internal bool destroyed;

        public string name = "";

        public int GetInstanceID() { return instanceId; }

        // Unity's null rules: a destroyed object is null and false
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return instanceId; }

        public static void Destroy(Object o)
        {
            if (o)
            {
                Player.destroyQueue.Add(o);
            }
        }

        public static void DestroyImmediate(Object o)
        {
            if (o)
            {
                o.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            List<MonoBehaviour> created = new List<MonoBehaviour>();
            GameObject copy = Clone(source, null, created);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (MonoBehaviour behaviour in created)
            {
                Player.Send(behaviour, "Awake");
            }
            return original is GameObject ? copy : copy.GetComponent(original.GetType());
        }

        private static GameObject Clone(GameObject source, Transform parent, List<MonoBehaviour> created)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            Transform t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (parent)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                // Every instance field from the component's own type down to Component is copied,
                // public or private alike, and references pass through CopyValue unchanged. Unity
                // copies only serialized fields and redirects references that point inside the
                // cloned hierarchy to the copies.
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                for (Type type = c.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(n, CopyValue(field.GetValue(c)));
                    }
                }
                copy.Attach(n);
                if (n is MonoBehaviour)
                {
                    created.Add((MonoBehaviour)n);
                }
            }
            foreach (Transform child in source.transform.children)
            {
                Clone(child.gameObject, t, created);
            }
            return copy;
        }

        // a list is copied into a new list, a material into a new material, so that no two clones share one
        private static object CopyValue(object value)
        {
            if (value is IList && value.GetType().IsGenericType)
            {
                return Activator.CreateInstance(value.GetType(), value);
            }
            if (value is Material)
            {
                return new Material((Material)value);
            }
            return value;
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Player.sceneObjects.SelectMany(go => go.GetComponents<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object") {}

        public GameObject(string name) : this(name, false) {}

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            components.Add(new Transform { gameObject = this });
            if (!asset)
            {
                Player.sceneObjects.Add(this);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public ConstantForce constantForce { get { return GetComponent<ConstantForce>(); } }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(string type)
        {
            return AddComponent(FindType(type));
        }

        private Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour)
            {
                Player.Send((MonoBehaviour)c, "Awake");
            }
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour && !isAsset)
            {
                Player.behaviours.Add((MonoBehaviour)c);
            }
        }

        private static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name))
                .First(t => t != null);
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public Component GetComponent(string type)
        {
            return GetComponent(FindType(type));
        }

        internal Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        }

        public T[] GetComponents<T>() where T : Component
        {
            return components.OfType<T>().Where(c => c).ToArray();
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return GetComponents<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An unknown tag gives an empty array in this stub, whereas Unity throws for a tag
            // that is not defined.
            return Player.sceneObjects.Where(go => go.tag == tag).ToArray();
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            transform.parent = null;
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            Player.sceneObjects.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
        public ConstantForce constantForce { get { return gameObject.constantForce; } }

        public string tag { get { return gameObject.tag; } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : Component { return gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() where T : Component { return gameObject.GetComponentsInChildren<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }

        internal override void DestroyNow()
        {
            gameObject.components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In this stub enabled is a plain field, so changing it sends no OnEnable or OnDisable as
        /// it does in Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 lossyScale
        {
            get { return parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale; }
        }

        public Vector3 position
        {
            get
            {
                return parentTransform ? parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition) + parentTransform.position : localPosition;
            }
            set
            {
                if (parentTransform)
                {
                    Vector3 scale = parentTransform.lossyScale;
                    Vector3 p = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                    localPosition = new Vector3(p.x / scale.x, p.y / scale.y, p.z / scale.z);
                }
                else
                {
                    localPosition = value;
                }
            }
        }

        public Quaternion rotation
        {
            get { return parentTransform ? parentTransform.rotation * localRotation : localRotation; }
            set { localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public int childCount { get { return children.Count; } }

        // setting the parent keeps the world pose
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                if (parentTransform)
                {
                    parentTransform.children.Remove(this);
                }
                parentTransform = value ? value : null;
                if (parentTransform)
                {
                    parentTransform.children.Add(this);
                }
                position = p;
                rotation = r;
            }
        }

        public void Rotate(Vector3 eulerAngles)
        {
            localRotation = localRotation * Quaternion.Euler(eulerAngles);
        }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray())
            {
                child.parent = null;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }
}
