// Stand-in for Unity's immediate-mode GUI: the calls the game makes, drawing nothing. The texts
// drawn in a frame's Repaint are kept, with their rects, as the screen the host reads.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>One text drawn on the screen: where, whether it is a button, and how opaque.</summary>
    public sealed class ScreenText
    {
        public string Text;
        public Rect Rect;
        public bool IsButton;
        public float Alpha;

        public override string ToString() => IsButton ? "[" + Text + "]" : Text;
    }

    /// <summary>The GUI's drawing and control calls.</summary>
    public static class GUI
    {
        static readonly List<ScreenText> drawing = new List<ScreenText>();
        static readonly Stack<(Vector2 offset, Rect clip)> groups = new Stack<(Vector2, Rect)>();
        static Vector2 offset;
        static Rect clip = new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
        static string nextControlName;
        static string focusedControl;
        static GUISkin skinValue;

        /// <summary>The texts of the last Repaint, in drawing order.</summary>
        internal static List<ScreenText> Shown => drawing;

        /// <summary>Tints everything drawn after it.</summary>
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }

        /// <summary>The calling script's depth: lower draws on top and gets input first.</summary>
        public static int depth { get; set; }

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static GUISkin skin
        {
            get => skinValue ?? (skinValue = new GUISkin());
            set => skinValue = value;
        }

        internal static void ClearScreen() => drawing.Clear();

        /// <summary>Resets the state each script's OnGUI starts from.</summary>
        internal static void BeginCall(int scriptDepth)
        {
            color = backgroundColor = contentColor = Color.white;
            enabled = true;
            matrix = Matrix4x4.identity;
            depth = scriptDepth;
            groups.Clear();
            offset = Vector2.zero;
            clip = new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
        }

        static Event Current => Event.current ?? new Event { type = EventType.Layout };

        static bool Repainting => Current.type == EventType.Repaint;

        /// <summary>The rect on the screen: the group's offset, then the matrix.</summary>
        static Rect OnScreen(Rect r)
        {
            var a = matrix.MultiplyPoint3x4(new Vector3(r.x + offset.x, r.y + offset.y, 0f));
            var b = matrix.MultiplyPoint3x4(new Vector3(r.xMax + offset.x, r.yMax + offset.y, 0f));
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        static void Record(Rect r, string text, GUIStyle style, bool button)
        {
            if (!Repainting || string.IsNullOrEmpty(text)) return;
            var s = OnScreen(r);
            if (!s.Overlaps(clip)) return;
            if (style != null && style.richText) text = Regex.Replace(text, "</?(b|i|color|size)(=[^>]*)?>", "");
            float textAlpha = style == null ? 1f : style.normal.textColor.a;
            drawing.Add(new ScreenText { Text = text, Rect = s, IsButton = button, Alpha = color.a * contentColor.a * textAlpha });
        }

        public static void Label(Rect position, string text) => Label(position, text, skin.label);

        public static void Label(Rect position, string text, GUIStyle style) => Record(position, text, style, false);

        public static void Label(Rect position, GUIContent content) => Label(position, content, skin.label);

        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record(position, content?.text, style, false);

        public static void DrawTexture(Rect position, Texture image) { }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend = true, float imageAspect = 0f) { }

        public static bool Button(Rect position, string text) => Button(position, text, skin.button);

        /// <summary>True on the pass whose mouse press lands inside it; the press is used up.</summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record(position, text, style, true);
            var e = Current;
            if (!enabled || e.type != EventType.MouseDown || e.button != 0 || !position.Contains(e.mousePosition)) return false;
            e.Use();
            changed = true;
            return true;
        }

        public static void SetNextControlName(string name) => nextControlName = name;

        public static void FocusControl(string name) => focusedControl = name;

        public static string TextField(Rect position, string text) => TextField(position, text, int.MaxValue, skin.textField);

        public static string TextField(Rect position, string text, int maxLength) => TextField(position, text, maxLength, skin.textField);

        /// <summary>Typed characters land in the focused field; Backspace takes the last one off.</summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            string name = nextControlName;
            nextControlName = null;
            text = text ?? "";
            var e = Current;
            if (e.type == EventType.MouseDown && position.Contains(e.mousePosition)) focusedControl = name;
            bool focused = name != null && name == focusedControl;
            if (focused && e.type == EventType.KeyDown)
            {
                if (e.keyCode == KeyCode.Backspace && text.Length > 0) { text = text.Substring(0, text.Length - 1); e.Use(); changed = true; }
                else if (e.character != '\0' && e.character != '\n' && text.Length < maxLength) { text += e.character; e.Use(); changed = true; }
            }
            Record(position, text, style, false);
            return text;
        }

        /// <summary>Moves the origin to the group's corner and clips to it.</summary>
        public static void BeginGroup(Rect position)
        {
            groups.Push((offset, clip));
            var onScreen = new Rect(position.x + offset.x, position.y + offset.y, position.width, position.height);
            clip = Rect.MinMaxRect(Mathf.Max(clip.xMin, onScreen.xMin), Mathf.Max(clip.yMin, onScreen.yMin),
                Mathf.Min(clip.xMax, onScreen.xMax), Mathf.Min(clip.yMax, onScreen.yMax));
            offset = onScreen.position;
            if (Event.current != null) Event.current.mousePosition -= position.position;
        }

        public static void EndGroup()
        {
            if (groups.Count == 0) return;
            var previous = offset;
            (offset, clip) = groups.Pop();
            if (Event.current != null) Event.current.mousePosition += previous - offset;
        }
    }

    /// <summary>Helpers of the GUI.</summary>
    public static class GUIUtility
    {
        /// <summary>Turns later drawing around a point on the screen.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            var p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one)
                * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    /// <summary>How a texture fills its rect; nothing is drawn here.</summary>
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    /// <summary>Where text sits in its rect.</summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextClipping { Overflow, Clip }

    /// <summary>Text and an image for a GUI control.</summary>
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public string text;
        public Texture image;
        public string tooltip;

        public GUIContent() { }

        public GUIContent(string text) => this.text = text;

        public GUIContent(string text, Texture image)
        {
            this.text = text;
            this.image = image;
        }
    }

    /// <summary>Space around a control's content.</summary>
    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    /// <summary>The look of a style in one state.</summary>
    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    /// <summary>How a control draws its text. Sizes are approximate: half the font size a character.</summary>
    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText;
        public TextClipping clipping;
        public Vector2 contentOffset;
        public float fixedWidth, fixedHeight;
        public bool stretchWidth = true, stretchHeight;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
            focused = new GUIStyleState(), onNormal = new GUIStyleState(), onHover = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset(), overflow = new RectOffset();
        public string name = "";

        public static GUIStyle none => new GUIStyle();

        public GUIStyle() { }

        /// <summary>A copy, with states and spacings of its own.</summary>
        public GUIStyle(GUIStyle other)
        {
            foreach (var f in typeof(GUIStyle).GetFields()) f.SetValue(this, f.GetValue(other));
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            focused = Copy(other.focused); onNormal = Copy(other.onNormal); onHover = Copy(other.onHover);
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border); overflow = Copy(other.overflow);
        }

        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };

        static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);

        float Size => fontSize > 0 ? fontSize : 13f;

        public float lineHeight => Size * 1.2f;

        /// <summary>The size of the text on one line a paragraph.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Mathf.Max(longest, l.Length);
            return new Vector2(longest * Size * 0.5f + padding.horizontal, lines.Length * lineHeight + padding.vertical);
        }

        /// <summary>The height of the text wrapped at the width, word by word.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            if (!wordWrap) return CalcSize(content).y;
            float room = Mathf.Max(Size * 0.5f, width - padding.horizontal);
            int lines = 0;
            foreach (var paragraph in (content?.text ?? "").Split('\n'))
            {
                lines++;
                float used = 0f;
                foreach (var word in paragraph.Split(' '))
                {
                    float w = (word.Length + 1) * Size * 0.5f;
                    if (used > 0f && used + w > room) { lines++; used = 0f; }
                    used += w;
                }
            }
            return lines * lineHeight + padding.vertical;
        }
    }

    /// <summary>The default styles.</summary>
    public class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle { wordWrap = true, name = "label", normal = { textColor = new Color(0.9f, 0.9f, 0.9f) } };
        public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter, name = "button", normal = { textColor = new Color(0.9f, 0.9f, 0.9f) } };
        public GUIStyle box = new GUIStyle { alignment = TextAnchor.UpperCenter, name = "box", normal = { textColor = new Color(0.8f, 0.8f, 0.8f) } };
        public GUIStyle textField = new GUIStyle { name = "textfield", normal = { textColor = new Color(0.8f, 0.8f, 0.8f) } };
        public GUIStyle textArea = new GUIStyle { wordWrap = true, name = "textarea", normal = { textColor = new Color(0.8f, 0.8f, 0.8f) } };
        public GUIStyle window = new GUIStyle { name = "window", normal = { textColor = Color.white } };
    }

    /// <summary>An input or drawing event that OnGUI runs for.</summary>
    public sealed class Event
    {
        public static Event current { get; set; }

        public EventType type;
        public Vector2 mousePosition;
        public Vector2 delta;
        public int button;
        public int clickCount;
        public KeyCode keyCode;
        public char character;
        public bool shift, control, alt;

        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag || type == EventType.ScrollWheel;

        /// <summary>Marks the event handled, so later controls skip it.</summary>
        public void Use() => type = EventType.Used;
    }

    public enum EventType { MouseDown, MouseUp, MouseMove, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, MouseDrag, Used, Ignore }

    /// <summary>A mode of the display.</summary>
    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;

        public override string ToString() => width + " x " + height;
    }

    /// <summary>A display refresh rate.</summary>
    public struct RefreshRate
    {
        public uint numerator, denominator;

        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    /// <summary>The display: 1920 by 1080, with a few modes to choose from.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static float dpi => 96f;

        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        /// <summary>The stand-in keeps its 1920 by 1080 screen, so the host's points stay where they were; the mode is kept.</summary>
        public static void SetResolution(int w, int h, bool fullscreen) => fullScreen = fullscreen;

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            fullScreenMode = mode;
            fullScreen = mode != FullScreenMode.Windowed;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    /// <summary>The pointer's lock and visibility, kept for the host to read.</summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
