// Stand-in for the Unity engine (UnityEngine): a plain object hierarchy with only the members that
// the plugin, its example and its tests call. It renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Copies original with its components and children under parent, as spawning a prefab does.
        public static GameObject Instantiate(GameObject original, GameObject parent)
        {
            var copy = new GameObject(original.name + "(Clone)", parent);
            foreach (var component in original.components)
                copy.Attach(component.Clone());
            foreach (var child in original.children)
                Instantiate(child, copy);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();

        public GameObject(string name, GameObject parent = null)
        {
            this.name = name;
            parent?.children.Add(this);
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // As in Unity, the new component's Awake runs at once.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = Attach(new T());
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(children.SelectMany(c => c.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component { }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];

        // Unity hands out a copy of the array: edits count only once it is assigned back.
        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value;
        }
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
    }
}
