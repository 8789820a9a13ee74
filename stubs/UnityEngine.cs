// Stand-in for the Unity engine (UnityEngine.dll), which no registry serves. Plain: nothing is
// rendered. It keeps the members the mod and the hub call, runs frames (Awake on AddComponent,
// then Update and OnGUI on every live MonoBehaviour, by reflection as the engine does), keeps
// what each frame drew, and hands one user action a frame to Input and GUI. Engine is the
// host's side of it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        /// <summary>The texts the last frame drew, each with its rectangle on screen.</summary>
        public static readonly List<KeyValuePair<Rect, string>> Drawn = new List<KeyValuePair<Rect, string>>();

        /// <summary>A new game process: no behaviour of an earlier one runs on.</summary>
        public static void Reset()
        {
            Live.Clear();
        }

        public static void Press(KeyCode key)
        {
            Input.Pressed = key;
        }

        public static void Click(Vector2 at)
        {
            GUI.Mouse = at;
            GUI.ClickPending = true;
        }

        public static void Type(string text)
        {
            GUI.Typed = text;
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledTime += 1f / 60f;
            foreach (MonoBehaviour b in Live.ToArray()) Call(b, "Update");
            Drawn.Clear();
            GUI.FieldCount = 0;
            foreach (MonoBehaviour b in Live.ToArray()) Call(b, "OnGUI");
            Input.Pressed = KeyCode.None;
            GUI.ClickPending = false;
            GUI.Typed = null;
        }

        internal static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null && m.GetParameters().Length == 0) m.Invoke(b, null);
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Time moves only when Engine.Frame runs, by a fixed 1/60 s each frame. This differs from
        /// Unity, where unscaledTime follows the real clock.
        /// </summary>
        public static float unscaledTime { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random Rng = new System.Random();

        /// <summary>From 0 up to, not including, 1.</summary>
        public static float value
        {
            // This never gives exactly 1, unlike Unity's Random.value, whose range includes both 0
            // and 1.
            get { return (float)Rng.NextDouble(); }
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
        // Halves go to even, as in the engine.
        public static float Round(float f) { return (float)Math.Round(f); }

        public static float InverseLerp(float a, float b, float value)
        {
            return a != b ? Clamp01((value - a) / (b - a)) : 0f;
        }
    }

    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in _components)
                if (c is T found) return found;
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour b)
            {
                Engine.Live.Add(b);
                // Only Awake is called when a component is added, and Start and OnEnable are never
                // called in this stub. Unity, by contrast, calls OnEnable right after Awake and
                // calls Start before the first Update.
                Engine.Call(b, "Awake");
            }
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    // Nothing is rendered here, so a texture keeps no pixels.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero
        {
            get { return new Vector2(0f, 0f); }
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }

        public bool Contains(Vector2 p)
        {
            return p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f, 1f); }
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only three keys are defined here, with the same values Unity gives them, so far fewer
        /// names parse than in Unity.
        /// </summary>
        None = 0,
        Escape = 27,
        F7 = 288
    }

    public static class Input
    {
        internal static KeyCode Pressed;

        public static bool GetKeyDown(KeyCode key)
        {
            return key != KeyCode.None && key == Pressed;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 1920 by 1080 that code may assign. In Unity, Screen.width and
        /// Screen.height are read-only and report the actual window.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public class Event
    {
        public static readonly Event current = new Event();

        /// <summary>Inside a scroll view, in the view's content coordinates.</summary>
        public Vector2 mousePosition
        {
            get { return new Vector2(GUI.Mouse.x - GUI.Offset.x, GUI.Mouse.y - GUI.Offset.y); }
        }
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextClipping
    {
        Overflow,
        Clip
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleLeft,
        MiddleCenter,
        MiddleRight
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public static readonly GUIStyle none = new GUIStyle();

        public GUIStyleState normal = new GUIStyleState();
        public FontStyle fontStyle;
        public int fontSize = 14;
        public TextClipping clipping;
        public bool wordWrap;
        public TextAnchor alignment;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal.textColor = other.normal.textColor;
            fontStyle = other.fontStyle;
            fontSize = other.fontSize;
            clipping = other.clipping;
            wordWrap = other.wordWrap;
            alignment = other.alignment;
        }

        /// <summary>Lines of half a font size a character, each line 1.4 font sizes high.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int lines = 1;
            if (wordWrap && width > 0f)
                lines = Math.Max(1, (int)Math.Ceiling(content.text.Length * fontSize * 0.5f / width));
            return lines * fontSize * 1.4f;
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    /// <summary>
    /// Immediate-mode controls. A pending click goes to the first enabled control drawn that holds
    /// it; inside a scroll view only where the view shows it.
    /// </summary>
    public static class GUI
    {
        public static bool enabled = true;
        public static Color color = Color.white;

        internal static Vector2 Mouse;
        internal static bool ClickPending;
        internal static string Typed;
        internal static int FieldCount;
        private static int _focusedField;
        internal static Vector2 Offset;
        private static Rect? _clip;

        private static void Record(Rect r, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            Rect s = new Rect(r.x + Offset.x, r.y + Offset.y, r.width, r.height);
            Rect? c = _clip;
            if (c.HasValue && (s.yMax <= c.Value.y || s.y >= c.Value.yMax || s.xMax <= c.Value.x || s.x >= c.Value.xMax))
                return;
            Engine.Drawn.Add(new KeyValuePair<Rect, string>(s, text));
        }

        private static bool Hit(Rect r)
        {
            if (!ClickPending || !enabled) return false;
            if (_clip.HasValue && !_clip.Value.Contains(Mouse)) return false;
            if (!r.Contains(Event.current.mousePosition)) return false;
            ClickPending = false;
            return true;
        }

        /// <summary>
        /// Every control in this stub ignores its style and keeps only the text and rectangle,
        /// unlike Unity, which draws with the style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record(position, text);
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            Record(position, content.text);
        }

        public static bool Button(Rect position, string text)
        {
            Record(position, text);
            return Hit(position);
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            return Button(position, content.text);
        }

        public static string TextField(Rect position, string text)
        {
            int id = ++FieldCount;
            if (Hit(position)) _focusedField = id;
            if (_focusedField == id && Typed != null)
            {
                text += Typed;
                Typed = null;
            }
            Record(position, text);
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue,
            GUIStyle slider, GUIStyle thumb)
        {
            if (!Hit(position)) return value;
            float t = Mathf.InverseLerp(position.x, position.xMax, Event.current.mousePosition.x);
            return leftValue + t * (rightValue - leftValue);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect,
            bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            // Only one scroll view works at a time: EndScrollView clears the clip instead of
            // restoring an outer one, whereas Unity's scroll views nest. The scroll position also
            // comes back unchanged, so nothing scrolls by wheel or drag as it would in Unity.
            _clip = position;
            Offset = new Vector2(position.x - scrollPosition.x, position.y - scrollPosition.y);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            _clip = null;
            Offset = Vector2.zero;
        }
    }
}
