// Stand-in for Unity's object model (UnityEngine is not rebuilt): Object, GameObject, Component, MonoBehaviour
// and Transform, with only the members that src/ and host/ call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;
        internal bool kept;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (original as GameObject).Clone(null, original.name + "(Clone)");
            clone.transform.position = position;
            return clone as T;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (original as GameObject).Clone(parent, original.name + "(Clone)") as T;

        public static void Destroy(Object obj) => Engine.pending.Add(obj);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object obj) => obj.kept = true;

        public static Object[] FindObjectsOfType(Type type)
            => Engine.Active<Component>().Where(type.IsInstanceOfType).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "GameObject") : this(name, true) { }

        GameObject(string name, bool withTransform)
        {
            this.name = name;
            if (withTransform) AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Neither this nor Engine calls Awake or OnEnable, while Unity calls Awake as soon as
        /// AddComponent adds a MonoBehaviour.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Engine.Objects.Where(o => o.activeInHierarchy && o.tag == tag).ToArray();

        internal GameObject Clone(Transform parent, string cloneName)
        {
            var clone = new GameObject(cloneName, false) { tag = tag, activeSelf = activeSelf };
            foreach (var c in components) clone.components.Add(c.CloneFor(clone));
            clone.transform.parent = parent;
            foreach (Transform child in transform) child.gameObject.Clone(clone.transform, child.gameObject.name);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            if (own != null) return own;
            // Searches children whether they are active or not; Unity's default skips inactive
            // objects.
            foreach (Transform child in transform)
            {
                var found = child.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal virtual Component CloneFor(GameObject owner)
        {
            // A shallow copy: fields pointing into the original hierarchy still point there in the
            // clone, while Unity's Instantiate redirects such references to the copied objects.
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        List<Transform> children = new List<Transform>();
        Vector3 angles;
        public Vector3 localPosition;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        // rotation is the object's own: it is not applied to children
        public Vector3 eulerAngles
        {
            get => angles;
            set => angles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
        }
        public Vector3 localEulerAngles { get => eulerAngles; set => eulerAngles = value; }
        static float Wrap(float a) => (a % 360 + 360) % 360;

        static float Rad(float degrees) => degrees * MathF.PI / 180;
        public Vector3 forward => new Vector3(MathF.Sin(Rad(angles.y)) * MathF.Cos(Rad(angles.x)), -MathF.Sin(Rad(angles.x)), MathF.Cos(Rad(angles.y)) * MathF.Cos(Rad(angles.x)));
        public Vector3 right => new Vector3(MathF.Cos(Rad(angles.y)), 0, -MathF.Sin(Rad(angles.y)));
        public Vector3 up => new Vector3(MathF.Sin(Rad(angles.y)) * MathF.Sin(Rad(angles.x)), MathF.Cos(Rad(angles.x)), MathF.Cos(Rad(angles.y)) * MathF.Sin(Rad(angles.x)));

        public void Translate(Vector3 translation, Space relativeTo)
            => position += relativeTo == Space.World ? translation : right * translation.x + up * translation.y + forward * translation.z;

        public void Translate(float x, float y, float z, Transform relativeTo)
            => position += relativeTo.right * x + relativeTo.up * y + relativeTo.forward * z;

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal override Component CloneFor(GameObject owner)
        {
            var t = (Transform)base.CloneFor(owner);
            t.parentTransform = null;
            t.children = new List<Transform>();
            return t;
        }
    }
}
