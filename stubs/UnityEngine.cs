// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, lights, maths,
// time and keyboard input, with only what the mod calls. No rendering happens here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        private bool m_destroyed;
        public string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            bool xYok = (object)x == null || x.m_destroyed, yYok = (object)y == null || y.m_destroyed;
            return xYok || yYok ? xYok && yYok : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object o) => o is Object obj && this == obj;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Destroys at once: a GameObject with its children, each component getting OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            // Unity delays Destroy until the end of the frame. This stub destroys at once, so
            // right after the call the object compares equal to null and its children are gone.
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToList()) Destroy(child.gameObject);
                foreach (Component c in go.m_components.ToList()) Destroy(c);
                go.transform.SetParent(null, false);
            }
            else if (obj is Component comp)
            {
                comp.gameObject.SendTo(comp, "OnDestroy");
                if (!(comp is Transform)) comp.gameObject.m_components.Remove(comp);
            }
            obj.m_destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the behaviours
        /// whose active state changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        internal bool ActiveInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.ActiveInHierarchy);

        /// <summary>Adds the component and runs its Awake, as Unity does.</summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            m_components.Add(c);
            SendTo(c, "Awake");
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !ActiveInHierarchy) return new T[0];
            return m_components.OfType<T>()
                .Concat(transform.m_children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        /// <summary>Calls the named method on every MonoBehaviour here, as the engine calls Update each frame.</summary>
        public void SendMessage(string methodName)
        {
            // Here a method that no component has is skipped silently; Unity's SendMessage with
            // default options logs an error when no receiver is found.
            foreach (Component c in m_components.ToList()) SendTo(c, methodName);
        }

        internal void SendTo(Component c, string methodName)
        {
            if (!(c is MonoBehaviour)) return;
            MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored and localPosition is kept. In Unity, when it is true,
            // the local position changes so that the world position stays the same.
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        /// <summary>Bottom-left, top-left, top-right, bottom-right of the rect, around the pivot.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            // The size comes from sizeDelta alone, which matches Unity only when anchorMin equals
            // anchorMax; for stretched anchors, Unity's rect also adds the parent's span. With the
            // default pivot and a 590 by 300 size, the corners run from (-295, -150) to (295,
            // 150).
            float x0 = -pivot.x * sizeDelta.x, y0 = -pivot.y * sizeDelta.y;
            float x1 = x0 + sizeDelta.x, y1 = y0 + sizeDelta.y;
            fourCornersArray[0] = new Vector3(x0, y0, 0f);
            fourCornersArray[1] = new Vector3(x0, y1, 0f);
            fourCornersArray[2] = new Vector3(x1, y1, 0f);
            fourCornersArray[3] = new Vector3(x1, y0, 0f);
        }
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; }
        public float spotAngle { get; set; }
        public float intensity { get; set; }
        public Color color { get; set; }
    }

    public class Sprite : Object { }
    public class Material : Object { }
    public class Font : Object { }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_builtin = new Dictionary<string, Object>();

        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            if (!s_builtin.TryGetValue(path, out Object o)) s_builtin[path] = o = new T { name = path };
            return (T)o;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object o) => o is Vector2 v && v == this;
        public override int GetHashCode() => (x, y).GetHashCode();
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static class Time
    {
        /// <summary>Seconds of the current frame; the host sets it for the frames it runs.</summary>
        public static float deltaTime { get; set; } = 0.02f;
    }

    public enum KeyCode { None, B, C, N, V, X, Z, Alpha1, Alpha2, Alpha3 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        /// <summary>Stand-in only: the host presses a key for the current frame.</summary>
        public static void Press(KeyCode key) => s_down.Add(key);
        /// <summary>Stand-in only: the host ends the frame, so no key is down any more.</summary>
        public static void EndFrame() => s_down.Clear();
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
