// Stand-in for Unity's UI packages: UnityEvents, the EventSystem with its pointer events, uGUI
// (graphics, selectables, scroll rect, layout) and TextMeshPro's text component. Not Unity's code:
// plain models of the members the mod calls, with no renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke(T0 arg) { foreach (var c in _calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour { public float alpha = 1f; }
    public class Canvas : Behaviour { public RenderMode renderMode; public Camera worldCamera; }

    public static class RectTransformUtility
    {
        /// <summary>World space is screen pixels from the bottom-left (overlay canvas, no camera).</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }
    public abstract class BaseRaycaster : UIBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        /// <summary>Screen pixels from the bottom-left.</summary>
        public Vector2 position;
        /// <summary>Wheel notches: positive y scrolls towards the start.</summary>
        public Vector2 scrollDelta;
        public InputButton button;
        public RaycastResult pointerCurrentRaycast;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
        public static readonly EventFunction<IScrollHandler> scrollHandler = (h, d) => h.OnScroll((PointerEventData)d);

        private static T[] Handlers<T>(GameObject go) where T : IEventSystemHandler =>
            go == null || !go.activeInHierarchy ? new T[0]
                : go.GetComponents<Component>().Where(c => !(c is Behaviour b) || b.enabled).OfType<T>().ToArray();

        /// <summary>Runs the function on every enabled handler of that kind on the object.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var hs = Handlers<T>(target);
            foreach (var h in hs) functor(h, eventData);
            return hs.Length > 0;
        }

        /// <summary>The first object from root upwards that handles the event.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Length > 0) return t.gameObject;
            return null;
        }
    }

    /// <summary>The scene's event system; its Pointer* methods play the input module for the host.</summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;
        public static EventSystem current => _current != null ? _current : (_current = FindFirstObjectByType<EventSystem>());

        private readonly List<GameObject> _hovered = new List<GameObject>();
        private GameObject _press, _drag;
        private bool _dragged;

        /// <summary>Active raycast-target graphics under the point, topmost first, clipped by RectMask2D.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<RaycastResult>();
            foreach (var root in SceneManagement.SceneManager.GetRootObjects())
                foreach (var g in root.GetComponentsInChildren<Graphic>(false))
                {
                    // Any enabled raycast-target graphic can be hit here, with no GraphicRaycaster
                    // needed on its canvas and no CanvasGroup check; Unity's GraphicRaycaster
                    // applies both.
                    if (!g.enabled || !g.raycastTarget || !(g.transform is RectTransform rt) || !rt.WorldRect.Contains(eventData.position)) continue;
                    bool clipped = false;
                    for (Transform t = rt; t != null && !clipped; t = t.parent)
                        clipped = t.GetComponent<RectMask2D>() != null && !((RectTransform)t).WorldRect.Contains(eventData.position);
                    if (!clipped) hits.Add(new RaycastResult { gameObject = g.gameObject, module = g.GetComponentInParent<BaseRaycaster>() });
                }
            // The order here is just the reverse of the hierarchy walk; Unity sorts hits by canvas
            // sort order and depth, and across raycasters.
            hits.Reverse();
            raycastResults.AddRange(hits);
        }

        private PointerEventData At(Vector2 position, out GameObject over)
        {
            var data = new PointerEventData(this) { position = position };
            var hits = new List<RaycastResult>();
            RaycastAll(data, hits);
            over = hits.Count > 0 ? hits[0].gameObject : null;
            if (over != null) data.pointerCurrentRaycast = hits[0];
            // Enter and exit go to the objects that the pointer leaves or reaches.
            var now = new List<GameObject>();
            for (Transform t = over != null ? over.transform : null; t != null; t = t.parent) now.Add(t.gameObject);
            foreach (var go in _hovered.Where(g => !now.Contains(g)).ToArray()) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
            foreach (var go in Enumerable.Reverse(now).Where(g => !_hovered.Contains(g)).ToArray()) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
            _hovered.Clear();
            _hovered.AddRange(now);
            return data;
        }

        public void PointerMove(Vector2 position) => At(position, out _);

        public void PointerDown(Vector2 position)
        {
            var data = At(position, out GameObject over);
            _press = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            _drag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            _dragged = false;
        }

        public void PointerDrag(Vector2 position)
        {
            var data = At(position, out _);
            // Every PointerDrag call counts as a drag and then suppresses the click. There is no
            // drag threshold and no begin-drag or end-drag event, both of which Unity's input
            // modules have.
            if (_drag != null) { ExecuteEvents.Execute(_drag, data, ExecuteEvents.dragHandler); _dragged = true; }
        }

        /// <summary>Release: pointer-up to the pressed object, and a click when no drag happened and
        /// the release is over the same click handler.</summary>
        public void PointerUp(Vector2 position)
        {
            var data = At(position, out GameObject over);
            GameObject press = _press;
            _press = _drag = null;
            if (press == null) return;
            ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler);
            if (!_dragged && press == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
                ExecuteEvents.Execute(press, data, ExecuteEvents.pointerClickHandler);
        }

        public void Scroll(Vector2 position, float notches)
        {
            var data = At(position, out GameObject over);
            data.scrollDelta = new Vector2(0f, notches);
            ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.scrollHandler);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
    }

    public class Text : MaskableGraphic { public string text; }

    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        protected bool Usable(PointerEventData e) => interactable && e.button == PointerEventData.InputButton.Left;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData) { if (Usable(eventData)) onClick.Invoke(); }
    }

    public class ToggleGroup : UIBehaviour { }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : Events.UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        /// <summary>
        /// The group is never consulted here, so other toggles in it stay on; in Unity a
        /// ToggleGroup switches them off when one turns on.
        /// </summary>
        public ToggleGroup group;
        public bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }

        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
        public void OnPointerClick(PointerEventData eventData) { if (Usable(eventData)) isOn = !isOn; }
    }

    /// <summary>The value follows the pointer's x across the slider's own rect.</summary>
    public class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        public class SliderEvent : Events.UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public float m_Value;

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void OnPointerDown(PointerEventData eventData) => Follow(eventData);
        public void OnDrag(PointerEventData eventData) => Follow(eventData);

        private void Follow(PointerEventData e)
        {
            if (!Usable(e)) return;
            Rect r = ((RectTransform)transform).WorldRect;
            value = minValue + Mathf.Clamp01((e.position.x - r.x) / Mathf.Max(1f, r.width)) * (maxValue - minValue);
        }
    }

    public class GraphicRaycaster : BaseRaycaster { }
    public class RectMask2D : UIBehaviour { }

    /// <summary>Wheel scrolling of a vertical list whose content hangs from the viewport's top.</summary>
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f, decelerationRate = 0.135f, scrollSensitivity = 1f;
        public RectTransform viewport, content;

        private float Hidden => content == null ? 0f : Mathf.Max(0f, content.rect.height - (viewport != null ? viewport : (RectTransform)transform).rect.height);

        /// <summary>1 at the top, 0 at the bottom.</summary>
        public float verticalNormalizedPosition
        {
            get => Hidden <= 0f ? 0f : 1f - content.anchoredPosition.y / Hidden;
            set => SetY((1f - value) * Hidden);
        }

        private void SetY(float y)
        {
            if (content != null) content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Clamp(y, 0f, Hidden));
        }

        public void OnScroll(PointerEventData data)
        {
            // Movement type, elasticity, inertia and the horizontal flag are ignored here: the
            // content is clamped at once, as in Unity's Clamped mode only.
            if (vertical && content != null) SetY(content.anchoredPosition.y - data.scrollDelta.y * scrollSensitivity);
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minHeight = -1f, preferredHeight = -1f;
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth = true, childControlHeight = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    /// <summary>Vertical groups stack their children by preferred height with spacing and
    /// padding; a preferred-size fitter gives its object that height.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null || !layoutRoot.gameObject.activeInHierarchy) return;
            var fit = layoutRoot.GetComponent<ContentSizeFitter>();
            // Only a vertical PreferredSize fit is applied; horizontal fitting and MinSize, which
            // Unity handles, do nothing here.
            if (fit != null && fit.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
                layoutRoot.sizeDelta = new Vector2(layoutRoot.sizeDelta.x, layoutRoot.sizeDelta.y + Preferred(layoutRoot) - layoutRoot.rect.height);
            var g = layoutRoot.GetComponent<VerticalLayoutGroup>();
            if (g != null) Arrange(layoutRoot, g);
            for (int i = 0; i < layoutRoot.childCount; i++) ForceRebuildLayoutImmediate(layoutRoot.GetChild(i) as RectTransform);
        }

        private static RectTransform[] Items(RectTransform rt) =>
            Enumerable.Range(0, rt.childCount).Select(rt.GetChild).OfType<RectTransform>()
                .Where(c => c.gameObject.activeSelf && c.GetComponent<LayoutElement>()?.ignoreLayout != true).ToArray();

        private static float Preferred(RectTransform rt)
        {
            var le = rt.GetComponent<LayoutElement>();
            if (le != null && (le.preferredHeight >= 0f || le.minHeight >= 0f)) return Mathf.Max(le.minHeight, le.preferredHeight);
            var g = rt.GetComponent<VerticalLayoutGroup>();
            // Without a LayoutElement or a group, the current height stands as the preferred one.
            // Unity asks the layout components, such as text, for a size from their content.
            if (g == null) return rt.rect.height;
            var items = Items(rt);
            return g.padding.top + g.padding.bottom + items.Sum(c => Preferred(c)) + g.spacing * Mathf.Max(0, items.Length - 1);
        }

        private static void Arrange(RectTransform rt, VerticalLayoutGroup g)
        {
            Rect r = rt.rect;
            var items = Items(rt);
            // childForceExpandHeight is ignored here, so spare height is never shared among
            // children as Unity does when it is on.
            float[] h = items.Select(c => g.childControlHeight ? Preferred(c) : c.rect.height).ToArray();
            float innerW = r.width - g.padding.left - g.padding.right;
            float innerH = r.height - g.padding.top - g.padding.bottom;
            float total = h.Sum() + g.spacing * Mathf.Max(0, items.Length - 1);
            float fx = (int)g.childAlignment % 3 * 0.5f, fy = (int)g.childAlignment / 3 * 0.5f;
            float y = g.padding.top + Mathf.Max(0f, innerH - total) * fy;
            for (int i = 0; i < items.Length; i++)
            {
                var c = items[i];
                float w = g.childControlWidth && g.childForceExpandWidth ? innerW : c.rect.width;
                c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
                c.sizeDelta = new Vector2(w, h[i]);
                c.anchoredPosition = new Vector2(g.padding.left + (innerW - w) * fx + w * c.pivot.x, -(y + h[i] * (1f - c.pivot.y)));
                y += h[i] + g.spacing;
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { Left, Center, Right }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : MaskableGraphic
    {
        public string text;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
        public float alpha => color.a;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEngine.Events.UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
    }
}
