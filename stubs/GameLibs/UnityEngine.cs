// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI and TMPro): only what the plugin in src/
// uses, with a flat screen-pixel layout and no renderer. The host calls Start and Update by reflection,
// as Unity's frame loop would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static void Send(object target, string method)
        {
            target.GetType().GetMethod(method, Any, null, Type.EmptyTypes, null)?.Invoke(target, null);
        }

        /// <summary>
        /// Here destruction is immediate and takes GameObjects only: a component passed in is
        /// ignored, and only the object's own components get OnDestroy, not its children's. Unity
        /// defers destruction to the end of the frame, also destroys components and children, and
        /// afterwards the object compares equal to null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is GameObject gameObject)) return;
            gameObject.transform.SetParent(null, false);
            gameObject.SetActive(false);
            foreach (var component in gameObject.components.ToArray()) Send(component, "OnDestroy");
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; }

        public GameObject(string name, params Type[] types)
        {
            transform = (Transform)Add(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in types)
                if (type != typeof(RectTransform)) Add(type);
        }

        Component Add(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Awake runs at once, as in Unity, but OnEnable and Start are never sent; the host
            // calls Start itself.
            Send(component, "Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component { return (T)Add(typeof(T)); }
        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }
        public void SetActive(bool value) { active = value; }
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform node, bool includeInactive, List<T> found) where T : Component
        {
            if (!includeInactive && !node.gameObject.activeInHierarchy) return;
            found.AddRange(node.gameObject.components.OfType<T>());
            foreach (var child in node.children) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>() where T : Component
        {
            for (var node = transform; node != null; node = node.parent)
            {
                var component = node.GetComponent<T>();
                if (component != null) return component;
            }
            return null;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }
    public class Camera : Behaviour { }
    public class CanvasRenderer : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored, so positions stay local, where Unity, given true, adjusts
        /// the local position to keep the world one.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    /// <summary>
    /// World units are screen pixels: the pivot point is the parent's pivot point plus
    /// anchoredPosition, and the rect spans sizeDelta around it by its pivot.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, anchoredPosition, sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// The anchors play no part: anchoredPosition is measured from the parent's pivot point,
        /// where Unity measures it from the anchors' reference point.
        /// </summary>
        internal Vector2 PivotPoint
        {
            get
            {
                var origin = parent is RectTransform rect ? rect.PivotPoint : new Vector2(0f, 0f);
                return new Vector2(origin.x + anchoredPosition.x, origin.y + anchoredPosition.y);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var point = PivotPoint;
            float left = point.x - sizeDelta.x * pivot.x, bottom = point.y - sizeDelta.y * pivot.y;
            corners[0] = new Vector3(left, bottom, 0f);
            corners[1] = new Vector3(left, bottom + sizeDelta.y, 0f);
            corners[2] = new Vector3(left + sizeDelta.x, bottom + sizeDelta.y, 0f);
            corners[3] = new Vector3(left + sizeDelta.x, bottom, 0f);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera camera, Vector3 point) { return new Vector2(point.x, point.y); }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screen, Camera camera, out Vector2 local)
        {
            var point = rect.PivotPoint;
            local = new Vector2(screen.x - point.x, screen.y - point.y);
            return true;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public float scaleFactor = 1f;

        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var node = transform.parent; node != null; node = node.parent)
                    root = node.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    public static class Screen { public static int width = 1920, height = 1080; }
    public static class Time { public static float unscaledTime; }
    public static class Application { public static bool isFocused = true; }
    public static class Input { public static Vector2 mouseScrollDelta; }

    public static class Debug
    {
        public static void LogWarning(object message) { Console.WriteLine("[Warning:Unity] " + message); }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float sqrMagnitude => x * x + y * y;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour { }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { Center }
    public enum TextOverflowModes { Ellipsis }
    public class TMP_FontAsset : Object { }

    public class TMP_Text : Behaviour
    {
        public TMP_FontAsset font;
        public string text;
        public Color color;
        public bool raycastTarget = true;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public float fontSize;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
