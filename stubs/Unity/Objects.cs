// Stand-in for Unity's object model (GameObject, components, transforms, scenes) and the engine
// services the mod reads (Time, Input, Screen, Cursor, Application, ScreenCapture). Not Unity's
// code: a plain model of what the mod's calls need, with no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string _name;
        public HideFlags hideFlags;

        public string name
        {
            get { return this is Component c ? c.gameObject.name : _name; }
            set { if (this is Component c) c.gameObject.name = value; else _name = value; }
        }

        // Unity's null check: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Destroys at once (Unity waits for the end of the frame; nothing here needs that).</summary>
        public static void Destroy(Object o) => DestroyImmediate(o);

        /// <summary>
        /// Destroying a Transform here marks it destroyed, so it compares equal to null while its
        /// GameObject stays. Unity refuses to destroy a Transform and leaves it intact.
        /// </summary>
        public static void DestroyImmediate(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                // OnDisable is the only callback sent here; Unity also calls OnDestroy on each
                // component of the destroyed objects.
                if (go.activeInHierarchy) go.NotifyDisable();
                go.transform.Detach();
                foreach (var t in go.GetComponentsInChildren<Transform>(true))
                {
                    t.gameObject.destroyed = true;
                    foreach (var c in t.gameObject.components) c.destroyed = true;
                }
            }
            else if (o is Component c && !(c is Transform))
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        /// <summary>Copies the whole tree: every component's fields, references into the tree
        /// pointing at the copies, and events starting without the original's listeners.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
        {
            GameObject src = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(src, map);
            foreach (var kv in map)
                if (kv.Key is Component sc) CopyFields(sc, (Component)kv.Value, map);
            copy.name = src.name + "(Clone)";
            copy.transform.SetParent(parent, worldPositionStays);
            // The copy gets no Awake or OnEnable call here, while Unity runs them on an active
            // clone before Instantiate returns.
            return original is GameObject ? (T)(object)copy : (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, null, false) { active = src.active };
            map[src] = go;
            foreach (var c in src.components)
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc._go = go;
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.transform.children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform._parent = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field without NonSerialized is copied here, private ones included.
                    // Unity copies only the fields it serializes and leaves the rest as the new
                    // object's constructor sets them.
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly) continue;
                    object v = f.GetValue(src);
                    if (v is Object o && map.TryGetValue(o, out Object m)) v = m;
                    else if (v is UnityEventBase) v = Activator.CreateInstance(v.GetType());
                    f.SetValue(dst, v);
                }
        }

        /// <summary>
        /// The sort mode is ignored and only components are gathered, so asking for GameObject
        /// finds nothing here, unlike Unity.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        {
            var list = new List<T>();
            foreach (var root in SceneManager.Roots.ToArray())
                if (root.activeSelf)
                    foreach (var c in root.GetComponentsInChildren<Component>(false))
                        if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true;

        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] types) : this(name, types, true) { }

        internal GameObject(string name, Type[] types, bool addTransform)
        {
            this.name = name;
            if (!addTransform) return;
            var tr = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            tr._go = this;
            components.Add(tr);
            SceneManager.Roots.Add(this);
            foreach (var t in types) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            if (was && !value) NotifyDisable();
            // Turning an object on sends no OnEnable here, though Unity sends it to behaviours
            // that become active in the hierarchy.
            active = value;
        }

        // OnDisable reaches every behaviour that stops being active in the hierarchy.
        internal void NotifyDisable()
        {
            foreach (var c in components.ToArray())
                c.GetType().GetMethod("OnDisable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
            foreach (var ch in transform.children.ToArray()) if (ch.gameObject.active) ch.gameObject.NotifyDisable();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // No Awake or OnEnable runs on the new component here; Unity calls them during
            // AddComponent when the object is active.
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.components.OfType<T>());
            foreach (var ch in go.transform.children) Collect(ch.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go.transform;
        public T GetComponent<T>() => _go.GetComponent<T>();
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
    }

    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }
    public class Camera : Behaviour { }

    public class Transform : Component
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        private Vector3 _localPosition;

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];

        // Local placement is kept: the object keeps its anchors and offsets under the new parent.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            // worldPositionStays is ignored. With true, Unity changes the local values so the
            // world position, rotation and scale stay the same.
            Detach();
            _parent = p;
            if (p != null) p.children.Add(this);
            else SceneManager.Roots.Add(gameObject);
        }

        internal void Detach()
        {
            if (_parent != null) _parent.children.Remove(this);
            else SceneManager.Roots.Remove(gameObject);
            _parent = null;
        }

        public int GetSiblingIndex() => _parent != null ? _parent.children.IndexOf(this) : SceneManager.Roots.IndexOf(gameObject);

        public void SetSiblingIndex(int index)
        {
            // Root objects keep their order here, while Unity also reorders root objects within
            // their scene.
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        /// <summary>A slash-separated path of direct child names.</summary>
        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (string part in path.Split('/'))
            {
                cur = cur.children.FirstOrDefault(c => c.name == part);
                if (cur == null) return null;
            }
            return cur;
        }

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Vector3 position => (_parent != null && !(this is RectTransform && !(_parent is RectTransform)) ? _parent.position : Vector3.zero) + localPosition;
        /// <summary>
        /// Position and TransformPoint only add up offsets; Unity also applies each parent's
        /// rotation and scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + p;
    }

    /// <summary>Unity's anchored layout: the parent's rect (the screen for a root) and the
    /// anchors, anchored position, size delta and pivot give the rect and world position.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, Screen.width, Screen.height);

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = Vector2.Scale(pr.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 aMin = pr.position + Vector2.Scale(anchorMin, pr.size);
                Vector2 aMax = pr.position + Vector2.Scale(anchorMax, pr.size);
                return aMin + Vector2.Scale(aMax - aMin, pivot) + anchoredPosition;
            }
            set => anchoredPosition += (Vector2)(value - localPosition);
        }

        /// <summary>World-space rect, the space of screen pixels from the bottom-left.</summary>
        internal Rect WorldRect
        {
            get
            {
                Rect r = rect;
                Vector3 p = position;
                return new Rect(p.x + r.x, p.y + r.y, r.width, r.height);
            }
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;
        public WaitForSecondsRealtime(float seconds) { _until = Time.realtimeSinceStartup + seconds; }
        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    /// <summary>Moved by the host, one fixed step a frame.</summary>
    public static class Time
    {
        public static int frameCount { get; set; }
        public static float realtimeSinceStartup { get; set; }
        public static float unscaledTime { get; set; }
        public static float unscaledDeltaTime { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is always 1920 by 1080 here; Unity reports the real window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>Key state for this frame, fed by the host.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static void BeginFrame() => Down.Clear();
        public static void Press(KeyCode k) { if (Held.Add(k)) Down.Add(k); }
        public static void Release(KeyCode k) => Held.Remove(k);
    }

    public static class Application
    {
        /// <summary>The game's data folder inside the current directory, so "../UserData" lands beside it.</summary>
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Game_Data");
        public static bool QuitRequested { get; private set; }
        /// <summary>
        /// Quit only records the request here; in a built Unity player it shuts the application
        /// down.
        /// </summary>
        public static void Quit() => QuitRequested = true;
    }

    public static class ScreenCapture
    {
        // 1x1 transparent PNG: the renderer is a stand-in, so every capture is a blank placeholder.
        private static readonly byte[] Blank =
        {
            0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
            0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x06, 0x00, 0x00, 0x00, 0x1F, 0x15, 0xC4,
            0x89, 0x00, 0x00, 0x00, 0x0B, 0x49, 0x44, 0x41, 0x54, 0x78, 0x9C, 0x63, 0x60, 0x00, 0x02, 0x00,
            0x00, 0x05, 0x00, 0x01, 0x7A, 0x5E, 0xAB, 0x3F, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44,
            0xAE, 0x42, 0x60, 0x82,
        };

        public static void CaptureScreenshot(string path) => File.WriteAllBytes(Path.GetFullPath(path), Blank);
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        /// <summary>
        /// SetPixel and Apply keep nothing here, so the texture holds no pixels, unlike Unity,
        /// which stores and uploads them.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { }
        public void Apply() { }
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string[] names, int size) => new Font();
        public static Font CreateDynamicFontFromOSFont(string name, int size) => new Font();
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
    }

    public class Sprite : Object { }
    public class Material : Object { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        private static Scene _active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => _active;

        /// <summary>Stand-in for loading a scene file: the old scene's objects go, the given code
        /// builds the new scene's objects, then sceneLoaded is raised.</summary>
        public static void LoadScene(string sceneName, Action build)
        {
            foreach (var go in Roots.ToArray()) Object.DestroyImmediate(go);
            _active = new Scene { name = sceneName };
            build();
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }

        /// <summary>The root objects of the loaded scene, in order (what the host lays out and draws).</summary>
        public static GameObject[] GetRootObjects() => Roots.ToArray();
    }
}
