// Stand-in for Unity's scene objects: Object, GameObject, Component, MonoBehaviour, Transform and RectTransform.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        static bool IsNull(Object o) => o is null || o.destroyed;

        // As in Unity, a destroyed object compares equal to null
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destroy takes effect at once in this stub: OnDisable is sent and the object compares
        /// equal to null straight after the call. In Unity, destruction is delayed until after the
        /// current Update loop.
        /// </summary>
        public static void Destroy(Object obj) => Player.Destroy(obj);
        public static void DestroyImmediate(Object obj) => Player.Destroy(obj);
        /// <summary>
        /// Empty in this stub, unlike Unity, which keeps the object alive across scene loads;
        /// Player.Unload destroys it like any other object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => Player.Objects().SelectMany(o => o.components).OfType<T>().FirstOrDefault();

        // Copies the object with its children and components; the copy is activated under its new parent
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = Copy(source, parent);
            if (copy.activeInHierarchy) Player.Activate(copy);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }

        static GameObject Copy(GameObject source, Transform parent)
        {
            // The copy keeps the source's name, unlike Unity, which appends "(Clone)" to the name
            // of the top copied object.
            GameObject copy = new GameObject(source.name, source.activeSelf);
            copy.components.Clear();
            foreach (Component component in source.components)
            {
                // Fields that reference objects in the copied hierarchy still point at the
                // originals, unlike Unity, which remaps such references to the copies.
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour) behaviour.state = new MonoBehaviour.State();
                if (clone is Transform transform)
                {
                    transform.children = new List<Transform>();
                    transform.parentTransform = null;
                    copy.transform = transform;
                }
                copy.components.Add(clone);
            }
            copy.transform.Attach(parent);
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, copy.transform);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            this.active = active;
            // Every new object gets a RectTransform here, where Unity gives a plain Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Player.Register(this);
        }

        public Transform transform { get; internal set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy)
            {
                if (value) Player.Activate(this);
                else Player.Deactivate(this);
            }
        }

        // A component added to an inactive object waits until the object is activated
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (activeInHierarchy) Player.Enable(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Inactive children are searched too, unlike Unity's GetComponentInChildren, which by
        /// default skips inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
            {
                if (found != null) break;
                found = child.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class MonoBehaviour : Component
    {
        internal class State
        {
            public bool awoken;
            public bool enabled;
            public bool started;
        }

        internal State state = new State();

        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Player.StopCoroutine(routine);
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Only a direct child with exactly this name matches, unlike Unity, which also accepts a
        /// slash-separated path.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

        // Plain values: a child's position and rotation add to its parent's
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Vector3 eulerAngles
        {
            get => parentTransform == null ? localEulerAngles : parentTransform.eulerAngles + localEulerAngles;
            set => localEulerAngles = parentTransform == null ? value : value - parentTransform.eulerAngles;
        }

        // Keeps the world position and rotation, as Unity's SetParent does
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Vector3 worldAngles = eulerAngles;
            parentTransform?.children.Remove(this);
            Attach(newParent);
            position = worldPosition;
            eulerAngles = worldAngles;
        }

        internal void Attach(Transform newParent)
        {
            parentTransform = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Rect rect;
    }
}
