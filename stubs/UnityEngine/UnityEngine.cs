// Stand-in for the Unity engine, which is not rebuilt here: only what the plugin in src/ and the
// example's host part use.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer,
        IPhonePlayer,
        Android
    }

    /// <summary>
    /// platform is settable here: it stands for the build target.
    /// </summary>
    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public class MonoBehaviour
    {
        public GameObject gameObject { get; internal set; }
    }

    public class GameObject
    {
        private const BindingFlags METHODS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

        private readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public string name { get; }

        public GameObject(string name)
        {
            this.name = name;
            objects[name] = this;
        }

        public static GameObject Find(string name)
        {
            objects.TryGetValue(name, out GameObject found);
            return found;
        }

        /// <summary>
        /// Calls the component's Awake, as Unity does when a component is added.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            typeof(T).GetMethod("Awake", METHODS)?.Invoke(component, null);
            return component;
        }

        /// <summary>
        /// Reaches non-public methods and logs what a receiver throws, as Unity's SendMessage does.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach(MonoBehaviour component in components) {
                try {
                    component.GetType().GetMethod(methodName, METHODS)?.Invoke(component, new[] { value });
                } catch(TargetInvocationException e) {
                    Debug.LogError(e.InnerException);
                }
            }
        }
    }
}
