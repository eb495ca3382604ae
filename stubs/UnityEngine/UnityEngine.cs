// Stand-in for Unity's engine: the game objects, components, coroutines and frame loop that the
// battle scripts use, with only the members they call (and the few the example needs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class GameObject
    {
        public string name;
        public readonly Transform transform;
        readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
        }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; unlike Unity, no OnEnable or OnDisable runs, and the
        /// object's coroutines keep going where Unity would stop them.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            // Unlike Unity, which runs Awake as soon as a component is added to an active object,
            // this stub calls nothing here and leaves Start to Engine.Frame.
            var component = new T { gameObject = this };
            components.Add(component);
            Engine.components.Add(component);
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Transform
    {
        readonly List<Transform> children = new List<Transform>();

        internal Transform(GameObject gameObject) => this.gameObject = gameObject;

        public GameObject gameObject { get; }
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class MonoBehaviour
    {
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Unlike Unity, which by default skips components on inactive objects, this search also
        /// returns them.
        /// </summary>
        public T GetComponentInChildren<T>() => FindInChildren<T>(transform);

        static T FindInChildren<T>(Transform node)
        {
            T found = node.gameObject.GetComponent<T>();
            for (int i = 0; found == null && i < node.childCount; i++)
            {
                found = FindInChildren<T>(node.GetChild(i));
            }
            return found;
        }

        public void StartCoroutine(IEnumerator routine) => Engine.Step(routine);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Random
    {
        /// <summary>A whole number from min up to, but not including, max.</summary>
        public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
    }

    /// <summary>
    /// The engine's frame loop: the host calls Frame once a frame with that frame's seconds.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        static List<(IEnumerator routine, float time, int frame)> waiting = new List<(IEnumerator, float, int)>();
        static float time;
        static int frame;

        public static void Frame(float seconds)
        {
            time += seconds;
            frame++;
            for (int i = 0; i < components.Count; i++)
            {
                var component = components[i];
                // Start runs in the order components were added, a fixed order that Unity does not
                // give between objects by default.
                if (!component.started && component.gameObject.activeInHierarchy)
                {
                    component.started = true;
                    component.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
                }
            }
            var due = waiting;
            waiting = new List<(IEnumerator, float, int)>();
            foreach (var entry in due)
            {
                if (time >= entry.time && frame >= entry.frame)
                {
                    Step(entry.routine);
                }
                else
                {
                    waiting.Add(entry);
                }
            }
        }

        /// <summary>Runs a coroutine up to its next yield and sets when it resumes.</summary>
        internal static void Step(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                float wait = routine.Current is WaitForSeconds delay ? delay.seconds : 0;
                waiting.Add((routine, time + wait, frame + 1));
            }
        }
    }
}
