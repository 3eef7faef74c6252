// Stand-in for Unity's immediate-mode GUI (GUI, GUIUtility, Event, GUIStyle). Not Unity's code: it
// draws nothing, but keeps the input rules the mod relies on (matrix, windows and their drag,
// scroll views and clipping, buttons, text fields and focus, hot control) and remembers every text
// drawn in the last repaint pass with its screen point, for the host's `screen` command.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
    public enum FocusType { Keyboard = 1, Passive = 2 }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        public KeyCode keyCode;
        public char character;
        /// <summary>Wheel movement: positive y scrolls towards the end.</summary>
        public Vector2 delta;
        private readonly Vector2 _screen;

        /// <summary>An event at a screen point in pixels from the top-left.</summary>
        public Event(EventType type, Vector2 screenPosition) { this.type = type; _screen = screenPosition; }

        /// <summary>The pointer in the coordinates of the current matrix, window and scroll view.</summary>
        public Vector2 mousePosition => GUI.ToGui(_screen) - GUI.Top.offset;
        internal Vector2 GuiPosition => GUI.ToGui(_screen);

        public void Use() => type = EventType.Used;

        public EventType GetTypeForControl(int id)
        {
            bool mouse = type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag || type == EventType.MouseMove;
            if (mouse && GUIUtility.hotControl != 0 && GUIUtility.hotControl != id) return EventType.Ignore;
            return type;
        }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; internal set; }
        /// <summary>
        /// IDs are a plain count that ProcessEvent restarts at 1 for each OnGUI handler, and the
        /// focus type is ignored.
        /// </summary>
        public static int GetControlID(FocusType focus) => ++GUI.NextId;
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public bool richText, wordWrap;
        public TextClipping clipping;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            richText = other.richText; wordWrap = other.wordWrap; clipping = other.clipping;
        }
        private static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };
        public static GUIStyle none => new GUIStyle();
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text = "") { this.text = text; }
        public static GUIContent none => new GUIContent();
    }

    public class GUISkin : Object { public Font font = new Font(); }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        internal struct Clip { public Rect rect; public Vector2 offset; }

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>Texts of the last repaint pass: screen point of the centre (pixels from the top-left) and text.</summary>
        public static readonly List<KeyValuePair<Vector2, string>> DrawnTexts = new List<KeyValuePair<Vector2, string>>();

        internal static int NextId;
        private static readonly List<Clip> Clips = new List<Clip>();
        private static string _nextName, _focusedName;
        private static bool _focusClaimed;
        private static int _dragWindow = -1, _windowId;
        private static Rect _windowRect;
        private static Vector2 _dragMouse, _dragPos;
        private const int DragControl = int.MaxValue;

        internal static Clip Top => Clips.Count > 0 ? Clips[Clips.Count - 1] : new Clip { rect = new Rect(-1e6f, -1e6f, 2e6f, 2e6f) };
        internal static Vector2 ToGui(Vector2 screen) => matrix.inverse.MultiplyPoint(screen);
        private static Event E => Event.current;
        private static bool MouseInClip => Top.rect.Contains(E.GuiPosition);
        private static bool Hit(Rect r) => r.Contains(E.mousePosition) && MouseInClip;

        /// <summary>One IMGUI pass: every OnGUI handler sees the event in turn, as Unity calls them.</summary>
        public static void ProcessEvent(Event e, IEnumerable<Action> onGUI)
        {
            Event.current = e;
            if (e.type == EventType.Repaint) DrawnTexts.Clear();
            bool press = e.type == EventType.MouseDown;
            _focusClaimed = false;
            foreach (Action handler in onGUI)
            {
                matrix = Matrix4x4.identity;
                color = Color.white;
                Clips.Clear();
                NextId = 0;
                _nextName = null;
                handler();
            }
            // A press anywhere but on a text field takes the keyboard focus away.
            if (press && !_focusClaimed) FocusControl(null);
            Event.current = null;
        }

        private static void Push(Rect local, Vector2 origin)
        {
            Clip top = Top;
            Rect a = new Rect(local.x + top.offset.x, local.y + top.offset.y, local.width, local.height);
            float x0 = Mathf.Max(a.x, top.rect.x), y0 = Mathf.Max(a.y, top.rect.y);
            float x1 = Mathf.Min(a.xMax, top.rect.xMax), y1 = Mathf.Min(a.yMax, top.rect.yMax);
            Clips.Add(new Clip { rect = new Rect(x0, y0, Mathf.Max(0f, x1 - x0), Mathf.Max(0f, y1 - y0)), offset = top.offset + origin });
        }

        private static void Record(Rect r, string text)
        {
            if (E.type != EventType.Repaint || string.IsNullOrEmpty(text)) return;
            Vector2 c = r.center + Top.offset;
            if (Top.rect.Contains(c)) DrawnTexts.Add(new KeyValuePair<Vector2, string>(matrix.MultiplyPoint(c), text));
        }

        /// <summary>
        /// Runs the window function at once, inside this call, and records no title text. Unity
        /// instead queues windows, calls them after OnGUI in focus order and draws their titles.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            Push(clientRect, clientRect.position);
            int prevId = _windowId; Rect prevRect = _windowRect;
            _windowId = id; _windowRect = clientRect;
            try { func(id); return _windowRect; }
            finally { Clips.RemoveAt(Clips.Count - 1); _windowId = prevId; _windowRect = prevRect; }
        }

        /// <summary>A press inside r starts moving the current window; the drags and the release
        /// that follow move it and let it go, when this is called for them too.</summary>
        public static void DragWindow(Rect r)
        {
            Event e = E;
            if (e.type == EventType.MouseDown && Hit(r))
            {
                _dragWindow = _windowId;
                _dragMouse = e.GuiPosition;
                _dragPos = _windowRect.position;
                GUIUtility.hotControl = DragControl;
                e.Use();
            }
            else if (_dragWindow == _windowId && e.type == EventType.MouseDrag)
            {
                _windowRect.position = _dragPos + (e.GuiPosition - _dragMouse);
                e.Use();
            }
            else if (_dragWindow == _windowId && e.type == EventType.MouseUp)
            {
                _dragWindow = -1;
                GUIUtility.hotControl = 0;
                e.Use();
            }
        }

        /// <summary>
        /// Both alwaysShow flags are ignored and no scrollbar takes space or can be dragged, unlike
        /// Unity's scroll view. Only the wheel moves the view, by 20 units for each unit of delta.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            Event e = E;
            float maxX = Mathf.Max(0f, viewRect.width - position.width), maxY = Mathf.Max(0f, viewRect.height - position.height);
            if (e.type == EventType.ScrollWheel && Hit(position))
            {
                scrollPosition += e.delta * 20f;
                e.Use();
            }
            scrollPosition = new Vector2(Mathf.Clamp(scrollPosition.x, 0f, maxX), Mathf.Clamp(scrollPosition.y, 0f, maxY));
            Push(position, position.position - scrollPosition - viewRect.position);
            return scrollPosition;
        }

        public static void EndScrollView() => Clips.RemoveAt(Clips.Count - 1);

        public static void Label(Rect position, string text, GUIStyle style) => Record(position, text);
        public static void DrawTexture(Rect position, Texture image) { }

        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);

        /// <summary>True when a press and its release both land on the button.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            _nextName = null;
            Event e = E;
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (Hit(position)) { GUIUtility.hotControl = id; e.Use(); }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); return Hit(position); }
                    break;
                case EventType.Repaint:
                    Record(position, content.text);
                    break;
            }
            return false;
        }

        /// <summary>A single-line field: a press focuses it, then typed characters and Backspace
        /// edit its text up to maxLength. Return is left for the caller.</summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            // Edits only at the end of the text. There is no caret, selection, Delete, arrow keys
            // or clipboard, all of which Unity's text field supports.
            text = text ?? string.Empty;
            int id = GUIUtility.GetControlID(FocusType.Keyboard);
            string name = _nextName;
            _nextName = null;
            Event e = E;
            bool focused = GUIUtility.keyboardControl != 0 && (name != null ? name == _focusedName : GUIUtility.keyboardControl == id);
            if (e.type == EventType.MouseDown && Hit(position))
            {
                _focusedName = name;
                GUIUtility.keyboardControl = id;
                _focusClaimed = true;
                e.Use();
            }
            else if (e.type == EventType.KeyDown && focused)
            {
                if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); }
                else if (e.character >= ' ' && e.character != (char)127) { if (text.Length < maxLength) text += e.character; e.Use(); }
            }
            Record(position, text);
            return text;
        }

        public static void SetNextControlName(string name) => _nextName = name;
        public static string GetNameOfFocusedControl() => GUIUtility.keyboardControl != 0 ? _focusedName ?? string.Empty : string.Empty;

        public static void FocusControl(string name)
        {
            _focusedName = string.IsNullOrEmpty(name) ? null : name;
            GUIUtility.keyboardControl = _focusedName == null ? 0 : -1;
        }
    }
}
