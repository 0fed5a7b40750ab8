// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour, Rigidbody, Collider, Collision and the asset and inspector types), with only
// the members that src/ and example/ call. Rotation is held as one angle about the up axis (positive turns
// clockwise seen from above); a child's position is its parent's position plus its local position.
// No rendering, no physics forces, no scenes, no serialization, no Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        /// <summary>Adds the component; a script gets Awake at once.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour script) Engine.Send(script, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>This object's components of type T, then those of its active descendants.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = components.OfType<T>().ToList();
            foreach (var child in transform.children.Where(c => c.gameObject.activeSelf))
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Calls the named method on every script of this object, as Unity's SendMessage.</summary>
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (var script in gameObject.components.OfType<MonoBehaviour>().ToArray())
                received |= Engine.Send(script, methodName, value);
            if (!received) Console.Error.WriteLine("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        float angle;

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Vector3 position => parent == null ? localPosition : parent.position + localPosition;
        public Quaternion rotation { get => Quaternion.Euler(0f, angle, 0f); set => angle = value.yaw; }
        public Vector3 forward => new Vector3(MathF.Sin(angle * MathF.PI / 180f), 0f, MathF.Cos(angle * MathF.PI / 180f));
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        /// <summary>Turns by eulers.y degrees about the up axis; the other axes are not held.</summary>
        public void Rotate(Vector3 eulers) => angle += eulers.y;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(routine);
            return new Coroutine();
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }

    /// <summary>A contact begins when two colliders' centres come less than 1 unit apart (Engine).</summary>
    public class Collider : Component { }

    public class Collision
    {
        internal Collision(GameObject other) => gameObject = other;
        public GameObject gameObject { get; }
    }

    public class ScriptableObject : Object { }
    public class Texture2D : Object { }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
}
