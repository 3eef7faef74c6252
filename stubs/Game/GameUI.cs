// Stand-in for the game's own UI scripts that the mod names, and for the game's title scene. Not
// the game's code: plain classes with the members the mod calls, and a title screen and settings
// panel built in code with the anatomy the mod looks up. No art, no sound.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the title scene in code: Build makes an event system, a canvas, a UIManager and a main
/// menu whose Start, Settings and Quit buttons sit in a vertical layout group. SettingsPrefab
/// builds the settings panel once, leaves it inactive and stores it as the manager's
/// prefab_GameSettings; InstatiateUIPrefab copies it under the canvas and activates the copy. Node
/// always adds a RectTransform first, so the RectTransform casts in Node and Row hold. A screen's
/// Hide reactivates its prevUI. ShowSystemPopup keeps systemPopupUI set until either of the popup's
/// buttons destroys it.
/// </summary>
public enum eUIHeight { Height_Main, Height_Sub, Height_Popup }

public class UIPrefabScript : MonoBehaviour
{
    public UIPrefabScript prevUI;

    public void Show(bool immediately) => gameObject.SetActive(true);

    /// <summary>Hides this screen and brings back the one it was opened from.</summary>
    public void Hide(bool immediately)
    {
        gameObject.SetActive(false);
        if (prevUI != null) prevUI.Show(immediately);
    }

    public void SetFullScreenFrameVisible(bool visible) { }
    protected void PlayClickSfx() { }
}

public class UIPrefab_MainMenu : UIPrefabScript { }
public class UIPrefab_InGameMenu_new : UIPrefabScript { }

public class UIPrefab_DisplaySetting : UIPrefabScript
{
    /// <summary>The first descendant with that name, hidden ones included.</summary>
    public Transform PickTransform(string name)
    {
        foreach (var t in GetComponentsInChildren<Transform>(true))
            if (t != transform && t.name == name) return t;
        return null;
    }
}

public class UIPrefab_Setting : UIPrefabScript
{
    public Button UE_UI_MenuTextButtonDisplay, UE_UI_MenuTextButtonAudio, UE_UI_MenuTextButtonControl;
    public Image UE_Checkmark_Display, UE_Checkmark_Audio, UE_Checkmark_Control;
    public Transform UE_UIPrefab_DisplaySetting, UE_UIPrefab_AudioSetting, UE_UIPrefab_ControlSetting;
    public Button UE_UI_Button_Back, UE_UI_Button_ResetSetting, UE_UI_Button_CreatorCode;
}

public class UIElementSfxRelay : MonoBehaviour
{
    public UIPrefabScript owner;
    public bool hoverSfx, pointerUpSfx;
}

public class UIManager : MonoBehaviour
{
    public GameObject prefab_GameSettings;
    public Transform canvas;
    public Color mouseOverTextColor = new Color(1f, 0.85f, 0.4f, 1f);
    public UIPrefabScript systemPopupUI;

    /// <summary>A copy of the prefab under the canvas, shown, and its script.</summary>
    public T InstatiateUIPrefab<T>(GameObject prefab, eUIHeight height) where T : UIPrefabScript
    {
        var go = Instantiate(prefab, canvas, false);
        go.SetActive(true);
        return go.GetComponent<T>();
    }

    /// <summary>A modal popup with a title, a message and two buttons; each button closes it and
    /// runs its callback.</summary>
    public void ShowSystemPopup(string title, string message, string okText, string cancelText,
        Action<UIPrefabScript> onOk, Action<UIPrefabScript> onCancel)
    {
        var root = TitleScene.Node("UIPrefab_SystemPopup", canvas, Vector2.zero, Vector2.one, typeof(Image), typeof(UIPrefabScript));
        root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
        var popup = root.GetComponent<UIPrefabScript>();
        var panel = TitleScene.Node("Panel", root, new Vector2(0.3f, 0.35f), new Vector2(0.7f, 0.65f), typeof(Image));
        TitleScene.Label(panel, "Title", title, new Vector2(0f, 0.7f), new Vector2(1f, 0.95f));
        TitleScene.Label(panel, "Message", message, new Vector2(0f, 0.4f), new Vector2(1f, 0.7f));
        void Close(Action<UIPrefabScript> then) { systemPopupUI = null; Destroy(root.gameObject); then?.Invoke(popup); }
        TitleScene.MakeButton(panel, "Button_OK", string.IsNullOrEmpty(okText) ? "OK" : okText, new Vector2(0.1f, 0.08f), new Vector2(0.45f, 0.3f))
            .onClick.AddListener(() => Close(onOk));
        TitleScene.MakeButton(panel, "Button_Cancel", string.IsNullOrEmpty(cancelText) ? "Cancel" : cancelText, new Vector2(0.55f, 0.08f), new Vector2(0.9f, 0.3f))
            .onClick.AddListener(() => Close(onCancel));
        systemPopupUI = popup;
    }
}

/// <summary>The game's title scene: event system, canvas, UI manager, the title menu with its
/// Start / Settings / Quit group, and the settings-panel prefab that the manager holds.</summary>
public static class TitleScene
{
    public static void Load() => SceneManager.LoadScene("MainMenu", Build);

    private static void Build()
    {
        new GameObject("EventSystem", typeof(EventSystem));
        var canvas = Node("Canvas", null, Vector2.zero, Vector2.one, typeof(Canvas), typeof(GraphicRaycaster));
        var ui = new GameObject("UIManager").AddComponent<UIManager>();
        ui.canvas = canvas;
        ui.prefab_GameSettings = SettingsPrefab();

        var menu = Node("UIPrefab_MainMenu", canvas, Vector2.zero, Vector2.one, typeof(UIPrefab_MainMenu));
        Label(menu, "Title", "MAIN MENU", new Vector2(0.02f, 0.8f), new Vector2(0.4f, 0.9f));
        var group = Node("ButtonGroup", menu, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), typeof(VerticalLayoutGroup));
        group.pivot = new Vector2(0f, 0.5f);
        group.sizeDelta = new Vector2(240f, 400f);
        group.anchoredPosition = new Vector2(40f, -100f);
        Stack(group.GetComponent<VerticalLayoutGroup>(), 16f);
        foreach (string label in new[] { "Start", "Settings", "Quit" })
            Row(MakeButton(group, "MenuTextButton_" + label, label, Vector2.zero, Vector2.one).transform, 64f);
    }

    // The settings panel: left column of page buttons, the display page with a slider row and a
    // toggle row, audio and control pages, and the Back / Reset / Creator code buttons.
    private static GameObject SettingsPrefab()
    {
        var root = Node("UIPrefab_Setting", null, Vector2.zero, Vector2.one, typeof(UIPrefab_Setting));
        root.gameObject.SetActive(false);
        var s = root.GetComponent<UIPrefab_Setting>();
        var rootNode = Node("rootNode", root, Vector2.zero, Vector2.one, typeof(Image));
        rootNode.GetComponent<Image>().color = new Color(0.08f, 0.08f, 0.1f, 0.96f);
        Label(rootNode, "Title", "SETTINGS", new Vector2(0.03f, 0.9f), new Vector2(0.3f, 0.97f));

        var left = Node("L", rootNode, Vector2.zero, new Vector2(0.3f, 1f));
        left.offsetMin = new Vector2(60f, 160f);
        left.offsetMax = new Vector2(0f, -120f);
        var menuGroup = Node("UI_MenuGroup", left, Vector2.zero, Vector2.one, typeof(VerticalLayoutGroup));
        Stack(menuGroup.GetComponent<VerticalLayoutGroup>(), 36f);
        s.UE_UI_MenuTextButtonDisplay = PageButton(menuGroup, "Display", out s.UE_Checkmark_Display);
        var select = Node("SelectGroup", s.UE_UI_MenuTextButtonDisplay.transform, Vector2.zero, Vector2.one);
        Node("Bg", Node("SelectBG", select, Vector2.zero, Vector2.one), Vector2.zero, Vector2.one, typeof(Image)).GetComponent<Image>().raycastTarget = false;
        s.UE_UI_MenuTextButtonAudio = PageButton(menuGroup, "Audio", out s.UE_Checkmark_Audio);
        s.UE_UI_MenuTextButtonControl = PageButton(menuGroup, "Control", out s.UE_Checkmark_Control);

        var right = Node("R", rootNode, new Vector2(0.3f, 0f), Vector2.one);
        right.offsetMin = new Vector2(24f, 184f);
        right.offsetMax = new Vector2(-24f, -92f);
        var display = Node("UIPrefab_DisplaySetting", right, Vector2.zero, Vector2.one, typeof(UIPrefab_DisplaySetting), typeof(VerticalLayoutGroup));
        Stack(display.GetComponent<VerticalLayoutGroup>(), 6f);
        s.UE_UIPrefab_DisplaySetting = display;
        var brightness = ListItem(display, "UI_SettingListItem_Brightness", "Brightness", "50");
        var slider = Node("Slider", brightness, new Vector2(0.45f, 0.3f), new Vector2(0.8f, 0.7f), typeof(Image), typeof(Slider)).GetComponent<Slider>();
        slider.m_Value = 0.5f;
        var vsync = ListItem(display, "UI_SettingListItem_VSync", "VSync", "On");
        Node("Toggle", vsync, new Vector2(0.45f, 0.2f), new Vector2(0.8f, 0.8f), typeof(Image), typeof(Toggle)).GetComponent<Toggle>().m_IsOn = true;

        var audio = Node("UIPrefab_AudioSetting", right, Vector2.zero, Vector2.one);
        Label(audio, "Label", "Master volume", new Vector2(0f, 0.9f), new Vector2(0.5f, 1f));
        audio.gameObject.SetActive(false);
        s.UE_UIPrefab_AudioSetting = audio;
        var control = Node("UIPrefab_ControlSetting", right, Vector2.zero, Vector2.one, typeof(ScrollRect));
        var cs = control.GetComponent<ScrollRect>();
        cs.horizontal = false;
        cs.movementType = ScrollRect.MovementType.Clamped;
        cs.scrollSensitivity = 35f;
        control.gameObject.SetActive(false);
        s.UE_UIPrefab_ControlSetting = control;

        s.UE_UI_Button_Back = CornerButton(rootNode, "UI_Button_Back", "Back", 0f, 60f);
        Node("Icon", s.UE_UI_Button_Back.transform, new Vector2(0f, 0.2f), new Vector2(0.15f, 0.8f), typeof(Image));
        s.UE_UI_Button_ResetSetting = CornerButton(rootNode, "UI_Button_ResetSetting", "Reset", 1f, -320f);
        s.UE_UI_Button_CreatorCode = CornerButton(rootNode, "UI_Button_CreatorCode", "Creator code", 1f, -60f);
        return root.gameObject;
    }

    internal static RectTransform Node(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, params Type[] components)
    {
        var types = new Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        components.CopyTo(types, 1);
        var rt = (RectTransform)new GameObject(name, types).transform;
        rt.SetParent(parent, false);
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.sizeDelta = Vector2.zero;
        return rt;
    }

    internal static TMP_Text Label(Transform parent, string name, string text, Vector2 anchorMin, Vector2 anchorMax)
    {
        var t = Node(name, parent, anchorMin, anchorMax, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        t.text = text;
        t.fontSize = 30f;
        return t;
    }

    internal static Button MakeButton(Transform parent, string name, string text, Vector2 anchorMin, Vector2 anchorMax)
    {
        var b = Node(name, parent, anchorMin, anchorMax, typeof(Image), typeof(Button));
        Label(b, "Text", text, Vector2.zero, Vector2.one).alignment = TextAlignmentOptions.Center;
        return b.GetComponent<Button>();
    }

    private static void Stack(VerticalLayoutGroup g, float spacing)
    {
        g.spacing = spacing;
        g.childForceExpandHeight = false;
    }

    private static void Row(Transform t, float height)
    {
        t.gameObject.AddComponent<LayoutElement>().preferredHeight = height;
        ((RectTransform)t).sizeDelta = new Vector2(1000f, height);
    }

    private static Button PageButton(Transform group, string page, out Image checkmark)
    {
        var b = MakeButton(group, "UI_MenuTextButton" + page, page, Vector2.zero, Vector2.one);
        Row(b.transform, 66f);
        checkmark = Node("Checkmark_" + page, b.transform, new Vector2(0.9f, 0.3f), new Vector2(0.95f, 0.7f), typeof(Image)).GetComponent<Image>();
        return b;
    }

    private static RectTransform ListItem(Transform page, string name, string label, string value)
    {
        var row = Node(name, page, Vector2.zero, Vector2.one, typeof(Image));
        Row(row, 72f);
        Label(row, "Label", label, new Vector2(0.02f, 0f), new Vector2(0.4f, 1f));
        Label(row, "Value", value, new Vector2(0.85f, 0f), new Vector2(1f, 1f)).alignment = TextAlignmentOptions.Right;
        return row;
    }

    private static Button CornerButton(Transform parent, string name, string text, float side, float x)
    {
        var b = MakeButton(parent, name, text, new Vector2(side, 0f), new Vector2(side, 0f));
        var rt = (RectTransform)b.transform;
        rt.pivot = new Vector2(side, 0f);
        rt.sizeDelta = new Vector2(240f, 64f);
        rt.anchoredPosition = new Vector2(x, 40f);
        return b;
    }
}
