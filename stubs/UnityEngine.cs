// Stand-in for the Unity engine, which cannot run here: a plain object model with only the
// members that the plugin, the example and the tests call. Time.RunFrame is the host's call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies the hierarchy: new components, public fields copied with references inside the
        /// original pointed at their copies, then each copy woken.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, null, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                foreach (FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = field.GetValue(pair.Key);
                    field.SetValue(pair.Value, value is Object item && copies.TryGetValue(item, out Object found) ? found : value);
                }
            }
            copy.SetActive(original.m_active);
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name);
            // The root stays inactive until every copy is made, so no Awake runs early.
            copy.m_active = parent != null && original.m_active;
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component component in original.m_components.Skip(1))
            {
                copies[component] = copy.Add((Component)Activator.CreateInstance(component.GetType(), true));
            }
            foreach (Transform child in original.transform.m_children)
            {
                Copy(child.gameObject, copy.transform, copies);
            }
            return copy;
        }

        /// <summary>
        /// Unity accepts a component too and defers destruction to the end of the frame; this stub
        /// takes only a GameObject (a component fails the cast) and removes it and its children at
        /// once, calling OnDestroy before returning.
        /// </summary>
        public static void Destroy(Object obj)
        {
            foreach (Transform item in ((GameObject)obj).GetComponentsInChildren<Transform>())
            {
                if (GameObject.s_scene.Remove(item.gameObject))
                {
                    foreach (Component component in item.gameObject.m_components)
                    {
                        if (component.m_awake)
                        {
                            component.Call("OnDestroy");
                        }
                    }
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_scene = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;

        /// <summary>
        /// A new object is live: it is in the scene.
        /// </summary>
        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            if (live)
            {
                s_scene.Add(this);
            }
            Add(new Transform());
        }

        public Transform transform => (Transform)m_components[0];

        public bool activeInHierarchy => m_active && s_scene.Contains(this) && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            m_active = value;
            Wake();
        }

        public Component AddComponent(Type componentType)
        {
            return Add((Component)Activator.CreateInstance(componentType, true));
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component Add(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
            Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Components on inactive objects are included here, whereas Unity's version without
        /// arguments skips inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            return m_components.OfType<T>().Concat(transform.m_children.SelectMany(x => x.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        /// <summary>
        /// A method that no component has is skipped silently here, whereas Unity's default
        /// SendMessage reports an error when there is no receiver.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in m_components.ToArray())
            {
                component.Call(methodName, value);
            }
        }

        /// <summary>
        /// Calls Awake once on each component of this object and those below it that is live.
        /// </summary>
        void Wake()
        {
            foreach (Transform item in GetComponentsInChildren<Transform>().Where(x => x.gameObject.activeInHierarchy))
            {
                foreach (Component component in item.gameObject.m_components.Where(x => !x.m_awake).ToArray())
                {
                    component.m_awake = true;
                    component.Call("Awake");
                }
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awake;

        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject.transform;

        public override string name
        {
            get => m_gameObject.name;
            set => m_gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        internal void Call(string methodName, params object[] parameters)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, parameters);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        Transform m_parent;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => m_parent;
            // Local values are kept, so the world position moves with the new parent; Unity's
            // setter is public and keeps the world position.
            internal set
            {
                m_parent?.m_children.Remove(this);
                m_parent = value;
                value?.m_children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>
        /// Only a direct child's name matches; Unity's Find also takes a path such as "a/b".
        /// </summary>
        public Transform Find(string n)
        {
            return m_children.Find(x => x.name == n);
        }

        /// <summary>
        /// Uses the shortest turn from forward, so the roll about the look direction is left free,
        /// whereas Unity also turns the object's up toward world up.
        /// </summary>
        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.FromToRotation(Vector3.forward, worldPosition - position);
        }
    }

    public class MonoBehaviour : Component
    {
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Time.s_invokes.Add(new Time.Repeating { m_behaviour = this, m_method = methodName, m_next = Time.time + time, m_rate = repeatRate });
        }
    }

    public class Collider : Component
    {
    }

    public static class Time
    {
        internal class Repeating
        {
            public MonoBehaviour m_behaviour;
            public string m_method;
            public float m_next;
            public float m_rate;
        }

        internal static readonly List<Repeating> s_invokes = new List<Repeating>();

        public static float deltaTime { get; private set; }

        public static float time { get; private set; }

        /// <summary>
        /// The host's call for one frame: due InvokeRepeating methods, then Update on each live
        /// MonoBehaviour.
        /// </summary>
        public static void RunFrame(float frameTime)
        {
            deltaTime = frameTime;
            time += frameTime;
            foreach (Repeating item in s_invokes.ToArray())
            {
                if (item.m_next <= time && item.m_behaviour.gameObject.activeInHierarchy)
                {
                    item.m_next += item.m_rate;
                    item.m_behaviour.Call(item.m_method);
                }
            }
            foreach (GameObject item in GameObject.s_scene.Where(x => x.activeInHierarchy).ToArray())
            {
                foreach (MonoBehaviour behaviour in item.m_components.OfType<MonoBehaviour>().Where(x => x.m_awake).ToArray())
                {
                    behaviour.Call("Update");
                }
            }
        }
    }

    public static class Physics
    {
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            // Only each collider's transform position is tested against the box, where Unity tests
            // the collider's shape, so a collider reaching into the box with its position outside
            // is missed.
            return GameObject.s_scene.Where(x => x.activeInHierarchy).SelectMany(x => x.m_components.OfType<Collider>()).Where(x =>
            {
                N.Vector3 offset = N.Vector3.Abs(Quaternion.Inverse(orientation) * (x.transform.position - center));
                return offset.X <= halfExtents.x && offset.Y <= halfExtents.y && offset.Z <= halfExtents.z;
            }).ToArray();
        }
    }

    public static class Random
    {
        static readonly System.Random s_random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return s_random.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            // NextDouble stays below 1, so maxInclusive is never returned, whereas Unity's float
            // Range can return it.
            return minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 forward => new Vector3(0, 0, 1);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;

        public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;

        public static Vector3 operator /(Vector3 a, float d) => (N.Vector3)a / d;

        public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);

        public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Quaternion identity => N.Quaternion.Identity;

        public static Quaternion operator *(Quaternion a, Quaternion b) => (N.Quaternion)a * (N.Quaternion)b;

        public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q);

        public static Quaternion Inverse(Quaternion q) => N.Quaternion.Inverse(q);

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => N.Quaternion.Lerp(a, b, Math.Min(Math.Max(t, 0), 1));

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            N.Vector3 from = N.Vector3.Normalize(fromDirection);
            N.Vector3 to = N.Vector3.Normalize(toDirection);
            N.Vector3 axis = N.Vector3.Cross(from, to);
            float w = 1 + N.Vector3.Dot(from, to);
            if (w < 1e-6f)
            {
                // Opposite directions: half a turn about an axis at right angles to both.
                axis = N.Vector3.Cross(from, Math.Abs(from.X) < 0.9f ? N.Vector3.UnitX : N.Vector3.UnitY);
                w = 0;
            }
            return N.Quaternion.Normalize(new N.Quaternion(axis, w));
        }

        public static implicit operator N.Quaternion(Quaternion q) => new N.Quaternion(q.x, q.y, q.z, q.w);

        public static implicit operator Quaternion(N.Quaternion q) => new Quaternion { x = q.X, y = q.Y, z = q.Z, w = q.W };
    }

    /// <summary>
    /// Reads the placeholder bundle: a text file of prefabs, one object a line, indented under its
    /// parent, each with an optional local position "x,y,z" and the names of its components.
    /// </summary>
    public class AssetBundle
    {
        Stream m_stream;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            return new AssetBundle { m_stream = stream };
        }

        /// <summary>
        /// Builds the prefab at that path, not live, or returns null when the bundle lacks it.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            // As in the engine, assets are read from the stream, which must stay open.
            m_stream.Position = 0;
            string[] lines = new StreamReader(m_stream, System.Text.Encoding.UTF8, false, 1024, true).ReadToEnd().Split('\n');
            List<GameObject> path = new List<GameObject>();
            foreach (string line in lines.Where(x => x.Trim().Length > 0 && !x.StartsWith("#")).SkipWhile(x => x.Trim().Split(' ')[0] != name))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] parts = line.Trim().Split(' ');
                if (depth == 0 && path.Count > 0)
                {
                    break;
                }
                GameObject item = new GameObject(depth == 0 ? Path.GetFileNameWithoutExtension(parts[0]) : parts[0], false);
                item.transform.parent = depth == 0 ? null : path[depth - 1].transform;
                path.RemoveRange(depth, path.Count - depth);
                path.Add(item);
                foreach (string part in parts.Skip(1))
                {
                    if (part.Contains(","))
                    {
                        float[] v = part.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                        item.transform.localPosition = new Vector3(v[0], v[1], v[2]);
                    }
                    else
                    {
                        item.AddComponent(typeof(AssetBundle).Assembly.GetType(part, true));
                    }
                }
            }
            return path.FirstOrDefault() as T;
        }
    }
}
