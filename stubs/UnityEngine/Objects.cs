// Stand-in for the Unity engine, which can't run here: objects, components and transforms. It is not
// Unity's code. A transform holds its world position and rotation; children do not follow their parent.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Clones a game object with its components; the clone joins the scene, so the loop runs it.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a game object's own components are copied here, each as a shallow copy, so
            // children are left behind and references still point at the original's objects. Unity
            // clones the whole hierarchy and remaps references inside it.
            GameObject source = original as GameObject;
            GameObject clone = new GameObject(source.name + "(Clone)") { tag = source.tag, activeSelf = source.activeSelf };
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (Component c in source.components.Skip(1))
            {
                Component copy = c.Clone();
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            return clone as T;
        }

        // Unity destroys at the end of the frame.
        public static void Destroy(Object obj) => PlayerLoop.destroyed.Add((GameObject)obj);
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        /// <summary>
        /// Only the flag changes here, where Unity also sends OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        /// <summary>
        /// A tag that no object carries gives an empty array here, while Unity throws for a tag
        /// that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            PlayerLoop.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform p)
        {
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            parent._children.Remove(this);
            parent._children.Insert(0, this);
        }

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position, Vector3.up);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public IEnumerator GetEnumerator() => _children.GetEnumerator();
    }
}
