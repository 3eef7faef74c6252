/*
 * Shows mod settings by instantiating the game's settings panel prefab, hiding its built-in pages,
 * and adding three things: a tab per mod category, a scroll list of rows cloned from
 * display-setting templates, and an apply/reset bar. Open creates or re-shows the panel and, the
 * first time, records a setup frame. Tick then waits two frames and runs Setup and Refresh once;
 * any exception there calls MenuUI.Open instead. Row controls stage edits through ConfigModel and
 * ChangeSet, and the buttons and hint line follow the pending count. Closing with pending edits
 * asks first and reverts on accept. All state is static, so there is only one panel; SafeDestroy
 * drops every reference after a failure. The SelfTest methods drive the same paths for
 * diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BetterModMenu
{
    /// <summary>
    /// Configuration UI built on a clone of the game's own settings panel: the left
    /// column holds one tab per mod, the right side a scrollable list of rows cloned
    /// from the display settings page, with an apply / reset bar underneath.
    /// </summary>
    internal static class NativeMenu
    {
        /// <summary>
        /// True from a successful Open until DoClose or a failure; TryToggle uses it to choose
        /// between closing and opening.
        /// </summary>
        internal static bool Visible;

        /// <summary>
        /// Clone of the game's settings prefab. It is null before the first Open and again after
        /// SafeDestroy, which makes the next Open instantiate a fresh clone.
        /// </summary>
        private static UIPrefab_Setting _panel;
        // The game menu we hid to show our own. Kept as a field so a later Open()
        // can hide it again.
        private static UIPrefabScript _prev;

        /// <summary>
        /// Display page inside the clone; only used to find row templates by child name.
        /// </summary>
        private static UIPrefab_DisplaySetting _display;
        /// <summary>
        /// Found lazily in Open, or in ShowCloseConfirm if still missing; SafeDestroy keeps it.
        /// </summary>
        private static UIManager _uiman;
        private static Transform _content;     // our own scrollable list — NOT the game's, so rows never cover its title
        /// <summary>
        /// Also read by SelectCategory and Refresh to reset or restore the reading position.
        /// </summary>
        private static ScrollRect _scroll;
        /// <summary>
        /// Templates stay inside the clone under the hidden display page; rows are always
        /// instantiated copies, never the templates themselves.
        /// </summary>
        private static Transform _tplSlider;   // brightness / gamma  -> number
        private static Transform _tplToggle;   // vsync / crosshair   -> on-off
        /// <summary>
        /// Default row heights until Setup measures the templates with HeightOf.
        /// </summary>
        private static float _tplSliderH = 72f;
        private static float _tplToggleH = 72f;

        /// <summary>
        /// Frame on which Open first showed the panel, or -1 when no deferred setup is pending. For
        /// example, opened on frame 100 means setup runs on frame 102 or later.
        /// </summary>
        private static int _setupFrame = -1;
        /// <summary>
        /// Once set, nothing here clears it, so Available stays false and later opens fall through
        /// to the classic menu.
        /// </summary>
        private static bool _failed;
        /// <summary>
        /// Cursor state captured on Open and put back on DoClose.
        /// </summary>
        private static bool _prevCursor;
        private static CursorLockMode _prevLock;

        /// <summary>
        /// Rows currently in the list, with the header always at index 0; Refresh destroys and
        /// rebuilds them all.
        /// </summary>
        private static readonly List<GameObject> _rows = new List<GameObject>();
        /// <summary>
        /// Parallel to _cats: _tabs[i] is the button for _cats[i], and _selected indexes both.
        /// </summary>
        private static readonly List<Button> _tabs = new List<Button>();
        private static readonly List<ModCategory> _cats = new List<ModCategory>();
        private static int _selected;

        // Action bar on the right only, so the left column stays free for the mod list.
        private const float BarH = 70f;      // action bar height
        /// <summary>
        /// The bar spans 94..164 units above the canvas bottom, and BuildScroll starts the list 20
        /// units higher, at 184.
        /// </summary>
        private const float BarBottom = 94f; // bar bottom above the wide panel border
        /// <summary>
        /// Apply sits flush with the bar's right edge; Reset sits 176 + 14 = 190 units left of it.
        /// </summary>
        private const float BtnW = 176f;     // apply / reset
        private const float BtnH = 54f;

        private static Button _btnReset;
        private static Button _btnApply;
        private static CanvasGroup _cgReset;   // dim/lock the buttons
        private static CanvasGroup _cgApply;
        private static TMP_Text _lblReset;
        private static TMP_Text _lblApply;
        private static TMP_Text _hint;
        private static RectTransform _hintRt;
        private static Vector3 _hintHome;
        private static Color _hintBase;
        private static float _shake;            // remaining shake time, seconds (unscaled)
        private static bool _shaking;           // hint sits off-home, needs one settle frame
        private static bool _confirmOpen;       // close confirmation already on screen

        private static readonly Color DimTabColor = new Color(1f, 1f, 1f, 0.45f); // unselected tab text
        /// <summary>
        /// Plaque alpha for the selected tab and for a hovered one; an alpha of 0 also deactivates
        /// the plaque object.
        /// </summary>
        private const float TabBgSelected = 0.16f;
        private const float TabBgHover = 0.08f;
        private static readonly Color TabBgColor = new Color(0.933f, 0.808f, 0.373f, 1f); // tab plaque tint
        private static readonly Color WarnRed = new Color(1f, 0.34f, 0.30f, 1f);
        private static readonly Color Accent = new Color(1f, 0.62f, 0.24f, 1f);    // apply — the game's accent orange
        /// <summary>
        /// Cached reflection handle for the game's click sound, resolved on first use in ClickSfx.
        /// </summary>
        private static MethodInfo _clickSfx;

        internal static bool Available
        {
            // Needs both the mod setting and no earlier failure; the TryOpen and TryToggle paths
            // return false when this is false.
            get { return ModMenuMod.NativeUIEnabled && !_failed; }
        }
        /// <summary>
        /// Picks the Chinese or English text from Localization.IsChinese at call time, so labels
        /// built earlier keep their language until rebuilt or relabelled.
        /// </summary>
        private static string L(string zh, string en) { return Localization.IsChinese ? zh : en; }

        internal static void Tick()
        {
            // Runs before the setup check so a hint shake keeps animating on every call, not only
            // during setup.
            AnimateHint();
            // No deferred setup pending.
            if (_setupFrame < 0) return;

            // Give the clone one frame to wake up before reading component state.
            if (Time.frameCount < _setupFrame + 2) return;

            // The clone was destroyed before setup could run, so the pending setup is dropped.
            if (_panel == null) { _setupFrame = -1; return; }
            // The panel was hidden again before setup; keep the request and run it on a later tick
            // once it is active.
            if (!_panel.gameObject.activeSelf) return;
            // Cleared before Setup runs, so a throwing Setup is tried only once instead of every
            // frame.
            _setupFrame = -1;
            try
            {
                Setup();
                Refresh();
                ModMenuMod.Log?.Msg("[原生] 界面已就绪，" + ConfigModel.EntryCount + " 项配置");
            }
            catch (Exception ex)
            {
                // On failure, mark the native menu unavailable, drop the half-built clone and open
                // the classic window in its place.
                ModMenuMod.Log?.Warning("[原生] 初始化失败，改用经典窗口：" + ex);
                _failed = true;
                // Closing first brings back the menu underneath and the cursor.
                DoClose(false);
                SafeDestroy();
                Visible = false;
                MenuUI.Open();
            }
        }

        /// <summary>The key: true when handled, false to fall through to the classic menu.</summary>
        internal static bool TryToggle()
        {
            // While visible, the key routes through RequestClose, which may show a confirmation
            // instead of closing. Even a failing close returns true, so the key press is not also
            // handled by the classic menu.
            if (Visible) { try { RequestClose(); return true; } catch (Exception ex) { Fail(ex); return true; } }
            if (!Available) return false;
            // Returns Open's result; false lets the caller fall through to the classic menu.
            try { return Open(); }
            catch (Exception ex) { Fail(ex); return false; }
        }

        internal static bool TryOpen()
        {
            if (!Available) return false;
            // Already on screen: report success without reopening or re-saving the cursor state.
            if (Visible) return true;
            try { return Open(); }
            catch (Exception ex) { Fail(ex); return false; }
        }

        /// <summary>
        /// Unlike Tick's failure path, this does not open the classic window itself; the callers'
        /// return values decide that.
        /// </summary>
        private static void Fail(Exception ex)
        {
            ModMenuMod.Log?.Warning("[原生] 打开失败，改用经典窗口：" + ex);
            _failed = true;
            // A menu that was open gives back the menu underneath and the cursor.
            if (Visible) { if (_prev != null) _prev.Show(true); Cursor.visible = _prevCursor; Cursor.lockState = _prevLock; }
            Visible = false;
            SafeDestroy();
        }

        private static bool Open()
        {
            // Language detection is refreshed before any label is built or refreshed.
            Localization.DetectLanguage();
            // First open, or first after SafeDestroy: the clone is built here and reused by later
            // opens.
            if (_panel == null)
            {
                _uiman = UnityEngine.Object.FindFirstObjectByType<UIManager>();
                // The settings prefab reference on UIManager is the source of the whole panel;
                // without it the native menu is marked failed.
                if (_uiman == null || _uiman.prefab_GameSettings == null)
                {
                    ModMenuMod.Log?.Warning("[原生] 找不到 UIManager 或设置面板预制体");
                    _failed = true;
                    return false;
                }

                // The menu underneath is hidden and stored as the panel's prevUI, which DoClose
                // relies on when hiding the panel.
                _prev = FindPrev();
                if (_prev != null) _prev.Hide(true);

                // InstatiateUIPrefab is the game's own method, called with its spelling; the panel
                // goes on the Height_Sub layer.
                _panel = _uiman.InstatiateUIPrefab<UIPrefab_Setting>(_uiman.prefab_GameSettings, eUIHeight.Height_Sub);
                if (_panel == null) { _failed = true; return false; }
                _panel.gameObject.name = "BetterModMenuNative";
                _panel.prevUI = _prev;
                _panel.SetFullScreenFrameVisible(true);
            }

            _panel.Show(true);
            // No content yet means Setup has not run; it is deferred to Tick instead of running on
            // the frame of instantiation.
            if (_content == null) _setupFrame = Time.frameCount;
            else
            {
                // Reopen: the menu underneath is looked up again, because the player may now come
                // from a different menu than last time.
                var prev = FindPrev();
                if (prev != null) { prev.Hide(true); _prev = prev; _panel.prevUI = prev; }
                // Tab visuals and rows are rebuilt, so values changed while the menu was closed
                // show up.
                ApplySelection();
                Refresh();
            }

            Visible = true;
            // Saved after the Visible guard in the callers, so a second open cannot overwrite the
            // state saved from before the first.
            _prevCursor = Cursor.visible;
            _prevLock = Cursor.lockState;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            ModMenuMod.Log?.Msg("原生菜单已打开");
            return true;
        }

        // The menu the settings panel is opened from: the main menu first, then the
        // in-game menu.
        private static UIPrefabScript FindPrev()
        {
            // The main menu wins over the in-game menu; only an instance active in the hierarchy
            // counts.
            var m = UnityEngine.Object.FindFirstObjectByType<UIPrefab_MainMenu>();
            if (m != null && m.gameObject.activeInHierarchy) return m;
            var g = UnityEngine.Object.FindFirstObjectByType<UIPrefab_InGameMenu_new>();
            if (g != null && g.gameObject.activeInHierarchy) return g;
            return null;
        }

        // Esc / back button route here. Unsaved changes are the priority — the
        // chance to save outweighs flashing the hint, so ask first; if the
        // confirmation cannot be shown, fall back to highlighting the pending count.
        private static void RequestClose()
        {
            // While the popup is on screen, further close requests do nothing, so repeated presses
            // do not stack popups.
            if (_confirmOpen) return;
            if (ChangeSet.Count > 0)
            {
                // When the popup is shown, the panel stays open and the popup callbacks decide
                // what happens.
                if (ShowCloseConfirm()) return;
                SetHint(L("有未应用的修改，请先点「应用」", "Unsaved changes — press Apply first"), warn: true);
                ShakeHint();
                return;
            }
            // No pending edits, so the panel closes without any revert.
            DoClose(revert: false);
        }

        /// <summary>Confirmation via the game's own popup; false when it could not be shown.</summary>
        private static bool ShowCloseConfirm()
        {
            // ShowCloseConfirm can run before Open ever found the manager, so it looks the manager
            // up itself.
            if (_uiman == null) _uiman = UnityEngine.Object.FindFirstObjectByType<UIManager>();
            if (_uiman == null) return false;

            // Set before the popup call; both callbacks and both failure paths clear it again.
            _confirmOpen = true;
            try
            {
                // The first callback discards the staged edits and closes; the second only clears
                // the flag, leaving the menu and its edits as they are.
                _uiman.ShowSystemPopup(
                    L("有未应用的修改", "Unsaved changes"),
                    L("关闭菜单会丢弃这 " + ChangeSet.Count + " 项修改。", "Closing will discard " + ChangeSet.Count + " pending change(s)."),
                    string.Empty, string.Empty,
                    _ => { _confirmOpen = false; DoClose(revert: true); },
                    _ => { _confirmOpen = false; });
                // A null popup reference after the call is treated as "not shown", so RequestClose
                // falls back to the warning hint.
                if (_uiman.systemPopupUI == null) { _confirmOpen = false; return false; }
                return true;
            }
            catch (Exception ex)
            {
                _confirmOpen = false;
                ModMenuMod.Log?.Warning("[原生] 确认框弹出失败：" + ex.Message);
                return false;
            }
        }

        private static void DoClose(bool revert)
        {
            // Revert runs only for a confirmed discard, before the log line below reads
            // ChangeSet.Count.
            if (revert) ChangeSet.Revert();
            Visible = false;
            Cursor.visible = _prevCursor;
            Cursor.lockState = _prevLock;
            // The panel is hidden, not destroyed, so the next Open reuses it and skips setup.
            if (_panel != null) _panel.Hide(true);    // restores the previous screen
            ModMenuMod.Log?.Msg(ChangeSet.Count > 0 ? "原生菜单已关闭，仍有未应用的修改" : "原生菜单已关闭");
        }

        private static void SafeDestroy()
        {
            // Destroys the clone and clears every reference into it. _uiman, _prev, Visible and
            // the cursor fields are left as they are. AnimateHint stops touching the hint because
            // _hintRt becomes null.
            if (_panel != null) UnityEngine.Object.Destroy(_panel.gameObject);
            _panel = null; _display = null; _content = null; _scroll = null; _tplSlider = null; _tplToggle = null;
            _btnReset = null; _btnApply = null; _cgReset = null; _cgApply = null;
            _lblReset = null; _lblApply = null; _hint = null; _hintRt = null;
            _rows.Clear(); _tabs.Clear(); _cats.Clear();
            _selected = 0;
        }

        // ---------- anatomy resolution ----------

        private static void Setup()
        {
            // Idempotent: once the list body exists, later calls do nothing.
            if (_content != null || _panel == null) return;

            Transform disp = _panel.UE_UIPrefab_DisplaySetting;

            // Resolve searches the node, then its children, then its parents.
            _display = Resolve<UIPrefab_DisplaySetting>(disp);
            if (_display == null) throw new Exception("找不到显示设置页");

            // Templates are found by child name, trying each spelling in order. Booleans and
            // unknown types need the toggle template and numbers the slider; an entry whose
            // template is missing gets no row at all.
            _tplSlider = _display.PickTransform("UI_SettingListItem_Brightness")
                ?? _display.PickTransform("UI_SettingListItem_brightness")
                ?? _display.PickTransform("UI_SettingListItem_Gamma");
            _tplToggle = _display.PickTransform("UI_SettingListItem_VSync")
                ?? _display.PickTransform("UI_SettingListItem_Crosshair");
            // At least one template is needed, otherwise Tick's catch switches to the classic
            // window.
            if (_tplSlider == null && _tplToggle == null) throw new Exception("找不到可用的行模板");

            // HeightOf returns 72 for a missing template.
            _tplSliderH = HeightOf(_tplSlider);
            _tplToggleH = HeightOf(_tplToggle);

            // Hides the game's own page buttons, checkmarks, extra buttons and pages so only the
            // mod UI remains. BuildTabs repeats part of this because Relocalize calls it on its
            // own.
            Hide(_panel.UE_UI_MenuTextButtonAudio);
            Hide(_panel.UE_UI_MenuTextButtonControl);
            Hide(_panel.UE_Checkmark_Audio);
            Hide(_panel.UE_Checkmark_Control);
            Hide(_panel.UE_Checkmark_Display);
            Hide(_panel.UE_UI_Button_ResetSetting);
            Hide(_panel.UE_UI_Button_CreatorCode);
            Hide(_panel.UE_UIPrefab_AudioSetting);
            Hide(_panel.UE_UIPrefab_ControlSetting);
            // Hiding the display page hides the row templates too; Clone activates each copy
            // explicitly.
            Hide(disp);

            // Back button: route it through RequestClose so unsaved changes are guarded.
            Button back = _panel.UE_UI_Button_Back;
            if (back != null)
            {
                // The back button's game handler is swapped for one that plays the click sound and
                // goes through the unsaved-changes check.
                back.onClick.RemoveAllListeners();
                back.onClick.AddListener(() => { ClickSfx(); RequestClose(); });
            }

            // Split point: the right edge of the left column, as a fraction of the
            // canvas width; a fixed fallback when it can't be measured.
            float leftFrac = 0f;
            // The left column's right edge, relative to the canvas centre, as a fraction of canvas
            // width. For example, an edge 200 units left of centre on a 1000-wide canvas gives
            // -0.2 + 0.5 = 0.3, so body and bar start at 30% of the width.
            var canvasRt = _panel.transform.Find("rootNode") as RectTransform;
            var tabGroup = canvasRt != null ? canvasRt.Find("L") as RectTransform : null;
            if (canvasRt != null && tabGroup != null && canvasRt.rect.width > 1f)
                leftFrac = Mathf.Clamp01((tabGroup.position.x + tabGroup.rect.width * (1f - tabGroup.pivot.x) - canvasRt.position.x) / canvasRt.rect.width + 0.5f);
            else
                leftFrac = 0.43f;

            // Body and bar are both parented to rootNode when it exists, so their anchors use the
            // same canvas as the split fraction.
            BuildScroll(canvasRt != null ? canvasRt : _panel.transform, leftFrac);
            BuildBottomBar(canvasRt != null ? canvasRt : _panel.transform, leftFrac);
            // Tabs come last. UpdateButtons in BuildBottomBar therefore sees no categories yet,
            // and Reset stays dimmed until Refresh updates it.
            BuildTabs();
        }

        // Clone one of the game's own page buttons per mod, into the existing left
        // group, so the group's own layout stacks them at the game's spacing.
        private static void BuildTabs()
        {
            // The game's left column group; its own layout stacks the tabs.
            var group = _panel.transform.Find("rootNode/L/UI_MenuGroup") as RectTransform;
            Button tpl = _panel.UE_UI_MenuTextButtonDisplay;
            if (group == null || tpl == null) throw new Exception("找不到左列页签组");

            // Our list replaces the game's pages entirely.
            Hide(_panel.UE_UI_MenuTextButtonAudio);
            Hide(_panel.UE_UI_MenuTextButtonControl);
            Hide(_panel.UE_Checkmark_Audio);
            Hide(_panel.UE_Checkmark_Control);
            var sub = group.Find("SubButtons");
            if (sub != null) sub.gameObject.SetActive(false);   // the game's submenu

            // Tabs from an earlier build are destroyed, except the template, which is reused as
            // tab 0. SetActive(false) first removes them from layout immediately, since Destroy is
            // deferred.
            for (int i = 0; i < _tabs.Count; i++)
                if (_tabs[i] != null && _tabs[i].gameObject != tpl.gameObject)
                { _tabs[i].gameObject.SetActive(false); UnityEngine.Object.Destroy(_tabs[i].gameObject); }
            _tabs.Clear(); _cats.Clear();

            // Categories are re-read every build, and only those with at least one entry get a
            // tab.
            ConfigModel.Refresh();
            for (int i = 0; i < ConfigModel.Categories.Count; i++)
            {
                var c = ConfigModel.Categories[i];
                if (c.Entries.Count > 0) _cats.Add(c);
            }

            // With nothing to show, the template is hidden and _tabs stays empty; Refresh then
            // shows the "no configurable mods" header.
            if (_cats.Count == 0) { Hide(tpl); ModMenuMod.Log?.Warning("[原生] 没有任何可显示的配置分类"); return; }

            for (int i = 0; i < _cats.Count; i++)
            {
                // The template itself becomes tab 0 and is cloned for the rest. Clones made after
                // an earlier build already carry its TabHover and ModTabBg, which is why HookHover
                // and MakeTabBg reuse existing components.
                GameObject go = i == 0
                    ? tpl.gameObject
                    : UnityEngine.Object.Instantiate(tpl.gameObject, group, false);
                go.name = "ModTab_" + i;
                go.SetActive(true);

                // Clears the template's page-switching handlers from the tab and all its child
                // buttons.
                foreach (var b in go.GetComponentsInChildren<Button>(true)) b.onClick.RemoveAllListeners();
                StripL10N(go);                       // UIApplyL10N would overwrite the mod name

                // A per-iteration copy, so each click handler captures its own index.
                int idx = i;
                Button btn = go.GetComponent<Button>();
                if (btn != null) btn.onClick.AddListener(() => { ClickSfx(); SelectCategory(idx); });

                HookHover(go, btn);
                Label(go, _cats[i].DisplayName);
                _tabs.Add(btn);
            }

            // Keeps the selection in range when the category list shrank, for example from 5 tabs
            // to 3 with _selected = 4, which becomes 2.
            _selected = Mathf.Clamp(_selected, 0, Mathf.Max(0, _tabs.Count - 1));
            ApplySelection();
            // Sizing runs after selection, once all tabs exist.
            FitTabs(group);
            ModMenuMod.Log?.Msg("[原生] 左列 " + _cats.Count + " 个模组");
        }

        // Many mods overflow the group's body. Fit the stack to the space above the
        // back button: past five tabs the spacing drops to 8px, and the slot height
        // shrinks within 28..66px.
        private static void FitTabs(RectTransform group)
        {
            // Worked example: avail 600, gap 36 and 8 tabs give (600 - 252) / 8 = 43.5, which is
            // too small. The gap then drops to 8, giving (600 - 56) / 8 = 68, clamped to 66. With
            // 12 tabs it gives (600 - 88) / 12 ≈ 42.7.
            int n = _tabs.Count;
            if (n == 0) return;

            var vlg = group.GetComponent<VerticalLayoutGroup>();
            // Without a layout group, 36 is the assumed gap.
            float gap = vlg != null ? vlg.spacing : 36f;

            // Top edge of the group and top of the back button plus 20 units, both in world y,
            // using each rect's pivot.
            float bodyTop = group.position.y + group.rect.height * (1f - group.pivot.y);
            var back = _panel.UE_UI_Button_Back;
            float backTop = back != null
                ? back.transform.position.y + ((RectTransform)back.transform).rect.height * (1f - ((RectTransform)back.transform).pivot.y) + 20f
                : 220f;

            // A floor of 120 keeps the division positive when the back button sits above the group
            // top.
            float avail = Mathf.Max(120f, bodyTop - backTop);
            float bestH = (avail - gap * (n - 1)) / n;
            // Enough room: spacing and tab heights are left exactly as the game set them.
            if (bestH >= 66f) return;    // the game's own size already fits

            if (vlg != null && n > 5)    // a little less air before shrinking whole tabs
            { vlg.spacing = 8f; gap = 8f; }
            float slotH = Mathf.Clamp((avail - gap * (n - 1)) / n, 28f, 66f);
            for (int i = 0; i < _tabs.Count; i++)
            {
                if (_tabs[i] == null) continue;
                var rt = (RectTransform)_tabs[i].transform;
                rt.sizeDelta = new Vector2(rt.sizeDelta.x, slotH);
                // The layout group sizes children from their LayoutElement, so the height is
                // written there as well as into sizeDelta.
                var le = rt.GetComponent<LayoutElement>();
                if (le == null) le = rt.gameObject.AddComponent<LayoutElement>();
                le.preferredHeight = slotH;
                le.minHeight = slotH;
            }
            ModMenuMod.Log?.Msg("[原生] 左列压到 " + slotH.ToString("0") + "px / 项（共 " + n + " 项）");
        }

        // Selected tab: checkmark on and white text; the others are dimmed.
        private static void ApplySelection()
        {
            for (int i = 0; i < _tabs.Count; i++)
            {
                if (_tabs[i] == null) continue;
                bool on = i == _selected;
                var tr = _tabs[i].transform;

                for (int c = 0; c < tr.childCount; c++)
                {
                    var ch = tr.GetChild(c);
                    // Only the selected tab shows its checkmark children; the game's SelectGroup
                    // visuals are always off because the plaque from MakeTabBg replaces them.
                    if (ch.name.StartsWith("Checkmark_", StringComparison.Ordinal)) ch.gameObject.SetActive(on);
                    else if (ch.name == "SelectGroup") ch.gameObject.SetActive(false);
                }
                Color tab = on ? Color.white : DimTabColor;
                var txt = tr.GetComponentInChildren<TMP_Text>(true);
                if (txt != null) txt.color = tab;
                var hov = tr.GetComponent<TabHover>();
                // The selected tab refuses hover, so a pointer resting on it keeps the white text
                // and the selected plaque alpha.
                if (hov != null) { hov.selected = on; hov.SetBase(tab, hoveringAllowed: !on); }
            }
        }

        // ---------- tab plaque hover ----------
        //
        // Borrows the hover color of the game's own ButtonHoverPressedTint but does
        // NOT keep the component attached: it replaces the target graphic's color
        // while playing, which would overwrite the mod-name text color. The plaque
        // tint is applied to a stretched sibling image behind the content instead.
        private static void HookHover(GameObject go, Button btn)
        {
            var hover = go.GetComponent<TabHover>();
            // The component may already exist when go is the reused template or a copy of it.
            if (hover == null) hover = go.AddComponent<TabHover>();
            hover.button = btn;
            hover.label = go.GetComponentInChildren<TMP_Text>(true);
            // Must run before anything else reads the tab's components, because TakeHoverColor
            // destroys the game's tint component. A tab built before, whose tint is gone, keeps
            // the color it took then.
            hover.activeColor = TakeHoverColor(go, hover.activeColor);
            hover.bg = MakeTabBg(go);
            // Starts from the label's current color; ApplySelection later sets the real base color
            // per tab.
            hover.SetBase(hover.label != null ? hover.label.color : Color.white, hoveringAllowed: true);
            EnsureHoverRelay(go);
        }

        // Sibling image stretched over the whole tab, underneath everything. The game's
        // 9-slice button sprite is reused when present so the plaque keeps its shape.
        private static Image MakeTabBg(GameObject go)
        {
            // The game's selection plaque image, whose sprite and image type are copied when
            // present.
            var parentBg = go.transform.Find("SelectGroup/SelectBG/Bg") as RectTransform;
            var srcImg = parentBg != null ? parentBg.GetComponent<Image>() : null;

            // Reused when the tab already carries one, as copies of the template do after the
            // first build.
            var existing = go.transform.Find("ModTabBg");
            GameObject bgGo = existing != null ? existing.gameObject : new GameObject("ModTabBg", typeof(RectTransform), typeof(Image));
            // First sibling, so it draws behind the label and checkmark.
            if (existing == null) { bgGo.transform.SetParent(go.transform, false); bgGo.transform.SetAsFirstSibling(); }

            var rt = (RectTransform)bgGo.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(-18f, -2f);   // slight overhang so the plaque shape reads
            rt.offsetMax = new Vector2(18f, 2f);
            rt.pivot = new Vector2(0.5f, 0.5f);

            var img = bgGo.GetComponent<Image>();
            if (img == null) img = bgGo.AddComponent<Image>();
            if (srcImg != null) { img.sprite = srcImg.sprite; img.type = srcImg.type; }
            img.raycastTarget = false;               // never steal the tab's own clicks
            // Starts fully transparent and inactive; TabHover.Highlight raises the alpha and
            // activates it.
            img.color = new Color(TabBgColor.r, TabBgColor.g, TabBgColor.b, 0f);
            bgGo.SetActive(false);
            return img;
        }

        // The component can't stay attached (it replaces the target graphic's color).
        // We only borrow its activeColor value, grabbed BEFORE it's destroyed.
        private static Color TakeHoverColor(GameObject go, Color fallback)
        {
            // Matched by type name through reflection, so the game's type is never referenced
            // directly. Every match in the subtree is removed, and the last color that passes the
            // check wins.
            Color c = fallback;
            var hovers = go.GetComponentsInChildren<MonoBehaviour>(true);
            for (int h = 0; h < hovers.Length; h++)
            {
                var mb = hovers[h];
                if (mb == null || mb.GetType().Name != "ButtonHoverPressedTint") continue;
                var f = mb.GetType().GetField("activeColor", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object v = f != null ? f.GetValue(mb) : null;
                // Skips nearly invisible or very dark colors. For example, (0.1, 0.1, 0.1, 1) sums
                // to 0.3 and is kept, while (0.05, 0.05, 0.1, 1) sums to 0.2 and is skipped.
                if (v is Color col && col.a > 0.1f && (col.r + col.g + col.b) > 0.24f) c = col;   // skip washed-out picks
                // DestroyImmediate, so the component is already gone for any lookup later in the
                // same frame.
                UnityEngine.Object.DestroyImmediate(mb);
            }
            return c;
        }

        private static void EnsureHoverRelay(GameObject go)
        {
            // Reuses the relay a copied tab already has, and points it at the current panel.
            var relay = go.GetComponent<UIElementSfxRelay>();
            if (relay == null) relay = go.AddComponent<UIElementSfxRelay>();
            relay.owner = _panel;
            relay.hoverSfx = true;
        }

        private static void SelectCategory(int idx)
        {
            // Clicking the already selected tab does nothing, so the list is neither rebuilt nor
            // scrolled.
            if (idx < 0 || idx >= _cats.Count || idx == _selected) return;
            _selected = idx;
            ApplySelection();
            Refresh();
            // Set after Refresh, because Refresh restores the previous scroll position and would
            // otherwise undo the jump to the top.
            if (_scroll != null) _scroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>Jump to a category by index into the current _cats list.
        /// Mirrors exactly what a left-tab click does.</summary>
        internal static bool SelectIndex(int idx)
        {
            // Same guard as SelectCategory, but reported as false so callers can tell a no-op from
            // a switch.
            if (idx < 0 || idx >= _cats.Count || idx == _selected) return false;
            SelectCategory(idx);
            ModMenuMod.Log?.Msg("[原生] 已切到 " + _cats[idx].DisplayName);
            return true;
        }

        internal static bool SelfTestDirty()
        {
            if (_cats.Count == 0) return false;
            // Uses the first boolean entry of the selected category; a category without one
            // returns false.
            var bools = _cats[Mathf.Clamp(_selected, 0, _cats.Count - 1)].Entries.Where(x => x.ValueType == typeof(bool)).ToList();
            if (bools.Count == 0) return false;
            var target = bools.First();
            // A null or non-bool current value counts as false, so it is staged as true.
            bool before = ChangeSet.Current(target) is bool b && b;
            // Stages through ChangeSet directly and updates only the buttons and hint; the row is
            // not rebuilt, so its label keeps the old value.
            ChangeSet.Set(target, !before);
            UpdateButtons();
            SetHint(IdleHint(), warn: false);
            ModMenuMod.Log?.Msg("[原生] 自检：改了一项 " + target.Name + " -> " + (!before));
            return true;
        }

        internal static void SelfTestClose() { RequestClose(); }

        /// <summary>Drive the real Apply path.</summary>
        internal static void SelfTestApply()
        {
            ClickSfx();
            ApplyChanges();
        }

        internal static bool SelfTestSelectOwn()
        {
            // Finds the mod's own category by identifier, ignoring case.
            int idx = _cats.FindIndex(c => string.Equals(c.Identifier, "BetterModMenu", StringComparison.OrdinalIgnoreCase));
            if (idx < 0) return false;
            SelectCategory(idx);
            ModMenuMod.Log?.Msg("[原生] 自检：选中 " + _cats[idx].DisplayName);
            return true;
        }

        /// <summary>Flip our own language entry and stage it.</summary>
        internal static bool SelfTestPickLanguage()
        {
            // The language entry is searched across all categories, not only the selected one.
            var target = _cats.SelectMany(c => c.Entries).FirstOrDefault(Localization.IsLanguageEntry);
            if (target == null) return false;
            object before = ChangeSet.Current(target);
            // Anything other than Chinese, including null, flips to Chinese; Chinese flips to
            // English.
            object newVal = before is MenuLanguage cur && cur == MenuLanguage.Chinese
                ? MenuLanguage.English : MenuLanguage.Chinese;
            ClickSfx();
            // Only staged; the UI is relabelled in ApplyChanges once DetectLanguage reports a
            // change.
            ConfigModel.SetStaged(target, newVal);
            Refresh();
            SetHint(IdleHint(), warn: false);
            ModMenuMod.Log?.Msg("[原生] 自检：菜单语言 " + before + " -> " + newVal);
            return true;
        }

        internal static bool SelfTestDeny()
        {
            // First category holding an entry that is not bool, numeric or enum. These are the
            // rows CycleRow treats as free-form and answers with the warning.
            int idx = _cats.FindIndex(c => c.Entries.Any(x => !IsEditable(x.ValueType)));
            if (idx < 0) return false;
            if (idx != _selected) SelectCategory(idx);
            ClickSfx();
            SetHint(L("该项要改配置文件，菜单里改不了", "Edit this one in the config file"), warn: true);
            ShakeHint();
            ModMenuMod.Log?.Msg("[原生] 自检：触发不可改项提示");
            return true;
        }

        private static bool IsEditable(Type t)
        {
            // The same three kinds BuildRow gives a working control; everything else only shows
            // its value.
            return t == typeof(bool) || ChangeSet.IsNumericType(t) || t?.IsEnum == true;
        }

        private static void StripL10N(GameObject go)
        {
            var comps = go.GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = 0; i < comps.Length; i++)
            {
                var c = comps[i];
                if (c == null) continue;
                // The game's localisation component is removed by type name before a label is
                // written, so it cannot overwrite the mod text later.
                if (c.GetType().Name == "UIApplyL10N") UnityEngine.Object.DestroyImmediate(c);
            }
        }

        // ---------- scroll ----------

        // Clamped scrolling by default; the game's own scroll tuning is borrowed when present.
        private static void BuildScroll(Transform parent, float leftFrac)
        {
            // The body object is its own viewport: RectMask2D clips the rows to its rect.
            var go = new GameObject("BetterModMenuBody", typeof(RectTransform), typeof(ScrollRect));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = new Vector2(leftFrac, 0f);
            rt.anchorMax = new Vector2(1f, 1f);
            // Bottom offset 94 + 70 + 20 = 184 keeps the list 20 units above the action bar; the
            // top is 92 units below the canvas top.
            rt.offsetMin = new Vector2(24f, BarBottom + BarH + 20f);   // clears the action bar
            rt.offsetMax = new Vector2(-24f, -92f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Ignored by any layout group on the parent, so only its anchors place it.
            go.AddComponent<LayoutElement>().ignoreLayout = true;
            go.AddComponent<RectMask2D>();
            // A fully transparent image that still catches raycasts, so the wheel works over empty
            // space between rows.
            var bodyBg = go.AddComponent<Image>();
            bodyBg.color = Color.clear;
            bodyBg.raycastTarget = true;

            var scroll = go.GetComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.vertical = true;
            // Defaults that CopyScrollSettings replaces when the game has a ScrollRect to borrow
            // from.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 40f;

            var tpl = FindScrollTemplate();
            if (tpl != null) CopyScrollSettings(tpl, scroll);

            var contentGo = new GameObject("Content", typeof(RectTransform));
            var content = (RectTransform)contentGo.transform;
            content.SetParent(rt, false);
            // Content hangs from the top edge and stretches across the width. Its height comes
            // from the layout group and the size fitter, and that height sets the scroll range.
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = Vector2.zero;

            var vlg = contentGo.AddComponent<VerticalLayoutGroup>();
            vlg.spacing = 6f;
            vlg.childAlignment = TextAnchor.UpperLeft;
            // The group takes row heights from each row's LayoutElement, which Clone and Header
            // set.
            vlg.childControlHeight = true;
            vlg.childControlWidth = true;
            vlg.childForceExpandHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.padding = new RectOffset(6, 6, 6, 6);
            var fit = contentGo.AddComponent<ContentSizeFitter>();
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

            scroll.viewport = rt;
            scroll.content = content;

            _content = content;
            _scroll = scroll;
        }

        private static ScrollRect FindScrollTemplate()
        {
            if (_panel == null) return null;
            // Prefer the Controls panel's scroll over any other in the panel.
            var c = _panel.UE_UIPrefab_ControlSetting;
            // The control page is hidden by Setup, but both lookups still find its ScrollRect:
            // GetComponent ignores active state, and the child search includes inactive objects.
            if (c != null)
            {
                var s = c.GetComponent<ScrollRect>();
                if (s == null) s = c.GetComponentInChildren<ScrollRect>(true);
                if (s != null) return s;
            }
            return _panel.GetComponentInChildren<ScrollRect>(true);
        }

        private static void CopyScrollSettings(ScrollRect src, ScrollRect dst)
        {
            // Only movement tuning is copied; viewport and content stay the ones built here.
            dst.movementType = src.movementType;
            dst.elasticity = src.elasticity;
            dst.inertia = src.inertia;
            dst.decelerationRate = src.decelerationRate;
            dst.scrollSensitivity = src.scrollSensitivity;
            ModMenuMod.Log?.Msg("[原生] 滚动参数取自 " + src.gameObject.name
                + "：movement=" + src.movementType + " elasticity=" + src.elasticity.ToString("0.##")
                + " inertia=" + src.inertia + " decel=" + src.decelerationRate.ToString("0.###")
                + " sensitivity=" + src.scrollSensitivity.ToString("0.##"));
        }

        // Rows cover the body's whole width and swallow the wheel event, so relay it
        // explicitly to our ScrollRect.
        private static void AttachScrollRelay(GameObject row)
        {
            if (_scroll == null || row == null) return;
            var relay = row.GetComponent<ScrollRelay>();
            if (relay == null) relay = row.AddComponent<ScrollRelay>();
            relay.target = _scroll;
        }

        private sealed class ScrollRelay : MonoBehaviour, UnityEngine.EventSystems.IScrollHandler
        {
            public ScrollRect target;
            public void OnScroll(UnityEngine.EventSystems.PointerEventData eventData)
            {
                if (target != null) target.OnScroll(eventData);
            }
        }

        // Hover / press tint for a left tab: text takes the hover color, the plaque
        // behind it fades in. The selected tab keeps its plaque.
        private sealed class TabHover : MonoBehaviour,
            UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler,
            UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler
        {
            public Button button;
            public TMP_Text label;
            public Image bg;
            public bool selected;
            public float hoverHighlight = TabBgHover;
            public Color activeColor = Color.white;
            public Color baseColor = Color.white;
            private bool _hovering;

            /// <summary>
            /// A tab without a Button counts as hoverable.
            /// </summary>
            private bool CanHover
            {
                get { return button == null || button.interactable; }
            }

            public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData e)
            {
                if (!CanHover) return;
                _hovering = true;
                Apply();
            }

            /// <summary>
            /// Exit always restores, even on a non-interactable tab, so no highlight stays behind.
            /// </summary>
            public void OnPointerExit(UnityEngine.EventSystems.PointerEventData e)
            {
                _hovering = false;
                Restore();
            }

            public void OnPointerDown(UnityEngine.EventSystems.PointerEventData e)
            {
                if (CanHover) Apply();
            }

            /// <summary>
            /// On release, hover visuals stay if the pointer is still over the tab; otherwise the
            /// tab returns to its base look.
            /// </summary>
            public void OnPointerUp(UnityEngine.EventSystems.PointerEventData e)
            {
                if (!CanHover) return;
                if (_hovering) Apply();
                else Restore();
            }

            /// <summary>
            /// Called by ApplySelection with the new base color. A hovered tab re-applies hover
            /// only when allowed; otherwise it snaps back to base.
            /// </summary>
            public void SetBase(Color c, bool hoveringAllowed)
            {
                baseColor = c;
                if (_hovering && hoveringAllowed) Apply();
                else Restore();
            }

            private void Apply()
            {
                if (label != null) label.color = activeColor;
                // The selected tab keeps its stronger plaque even while hovered.
                Highlight(selected ? TabBgSelected : hoverHighlight);
            }

            private void Restore()
            {
                if (label != null) label.color = baseColor;
                Highlight(selected ? TabBgSelected : 0f);
            }

            private void Highlight(float alpha)
            {
                if (bg == null) return;
                Color c = bg.color;
                c.a = alpha;
                bg.color = c;
                // The object is toggled only when its state has to change, and it is active
                // exactly while alpha > 0.
                if (bg.gameObject.activeSelf != alpha > 0f) bg.gameObject.SetActive(alpha > 0f);
            }

            private void OnDisable()
            {
                // Clears the hover flag when the panel hides, so the next SetBase after reopening
                // restores the base look instead of re-applying hover.
                _hovering = false;
            }
        }

        // ---------- bottom bar (apply / reset) ----------

        private static void BuildBottomBar(Transform parent, float leftFrac)
        {
            var bar = new GameObject("BetterModMenuBottom", typeof(RectTransform));
            var rt = (RectTransform)bar.transform;
            rt.SetParent(parent, false);
            // Anchored along the bottom edge from the split point to the right edge, 94 to 164
            // units up.
            rt.anchorMin = new Vector2(leftFrac, 0f);
            rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.offsetMin = new Vector2(24f, BarBottom);
            rt.offsetMax = new Vector2(-24f, BarBottom + BarH);
            bar.AddComponent<LayoutElement>().ignoreLayout = true;

            Button back = _panel.UE_UI_Button_Back;
            if (back != null)
            {
                // Both buttons are copies of the back button. Apply is flush right (x = 0) in the
                // accent color; Reset is 190 units to its left in white.
                _btnApply = CloneBarButton(back, rt, "btn_apply", L("应用", "Apply"), BtnW, 0f, Accent, ApplyChanges);
                _btnReset = CloneBarButton(back, rt, "btn_reset", L("重置", "Reset"), BtnW, -(BtnW + 14f), Color.white, ResetCategory);
                // A CanvasGroup carried over from the back button is used for dimming; without
                // one, SetInteractable fades the label instead.
                _cgApply = _btnApply != null ? _btnApply.GetComponent<CanvasGroup>() : null;
                _cgReset = _btnReset != null ? _btnReset.GetComponent<CanvasGroup>() : null;
                _lblApply = _btnApply != null ? _btnApply.GetComponentInChildren<TMP_Text>(true) : null;
                _lblReset = _btnReset != null ? _btnReset.GetComponentInChildren<TMP_Text>(true) : null;
            }

            // feedback line (staged count / apply result)
            var hintGo = new GameObject("hint", typeof(RectTransform));
            var hintRt = (RectTransform)hintGo.transform;
            hintRt.SetParent(rt, false);
            hintRt.anchorMin = new Vector2(0f, 0.5f);
            hintRt.anchorMax = new Vector2(1f, 0.5f);
            hintRt.offsetMin = new Vector2(2f, -16f);
            // The right inset of 378 clears both buttons (176 + 14 + 176 = 366) with a 12-unit
            // gap; the text is right-aligned against that edge.
            hintRt.offsetMax = new Vector2(-378f, 16f);

            var hint = hintGo.AddComponent<TextMeshProUGUI>();
            // Borrows the row font and shrinks it to 85%, never below 18. For example, 30 becomes
            // 25.5 and 20 becomes 18.
            var srcText = FindAny(_tplToggle) ?? FindAny(_tplSlider);
            if (srcText != null)
            {
                hint.font = srcText.font;
                hint.fontSharedMaterial = srcText.fontSharedMaterial;
                hint.fontSize = Mathf.Max(18f, srcText.fontSize * 0.85f);
            }
            else hint.fontSize = 20f;
            hint.color = new Color(0.93f, 0.95f, 1f, 0.62f);
            hint.alignment = TextAlignmentOptions.Right;
            hint.textWrappingMode = TextWrappingModes.NoWrap;
            hint.overflowMode = TextOverflowModes.Ellipsis;
            _hint = hint;
            _hintRt = hintRt;
            // The shake offsets are measured from this resting position, and SetHint and
            // AnimateHint return the hint to it.
            _hintHome = hintRt.localPosition;
            // The resting color that warnings and the shake fade back to.
            _hintBase = hint.color;

            UpdateButtons();
        }

        // action-bar button — clone of the game's back button, only the label and
        // the handler differ
        private static Button CloneBarButton(Button tpl, RectTransform bar, string name,
            string label, float width, float x, Color labelColor, Action onClick)
        {
            // A copy of the back button, made active even if the back button itself is hidden.
            var go = UnityEngine.Object.Instantiate(tpl.gameObject, bar, false);
            go.name = name;
            go.SetActive(true);

            var rt = (RectTransform)go.transform;
            // Anchor and pivot on the right edge, so x is the offset of the button's right edge
            // from the bar's right edge.
            rt.anchorMin = new Vector2(1f, 0.5f);
            rt.anchorMax = new Vector2(1f, 0.5f);
            rt.pivot = new Vector2(1f, 0.5f);
            rt.anchoredPosition = new Vector2(x, 0f);
            rt.sizeDelta = new Vector2(width, BtnH);

            foreach (var c in go.GetComponentsInChildren<Button>(true)) c.onClick.RemoveAllListeners();
            StripL10N(go);   // would otherwise overwrite "应用" with the panel's own text

            // Hide the back button's icons and arrows; log the child names.
            var childNames = new List<string>();
            // Icon or arrow children are deactivated by name, and all child names are collected
            // for the log line.
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                if (t == go.transform) continue;
                childNames.Add(t.name);
                string lower = t.name.ToLowerInvariant();
                if (lower.Contains("icon") || lower.Contains("arrow")) t.gameObject.SetActive(false);
            }
            // The label is chosen after hiding icons, so text inside a hidden icon node is
            // skipped.
            var labelText = go.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault(t => t.gameObject.activeInHierarchy);

            if (labelText != null)
            {
                var lrt = labelText.rectTransform;
                lrt.anchorMin = Vector2.zero;
                lrt.anchorMax = Vector2.one;
                lrt.offsetMin = new Vector2(10f, 4f);
                lrt.offsetMax = new Vector2(-10f, -4f);
                labelText.alignment = TextAlignmentOptions.Center;
                labelText.textWrappingMode = TextWrappingModes.NoWrap;
                labelText.overflowMode = TextOverflowModes.Overflow;
                labelText.fontSize = 26f;
                labelText.color = labelColor;
                labelText.text = label;
            }

            var b = go.GetComponent<Button>();
            // The handler plays the click sound, then runs the given action.
            if (b != null) b.onClick.AddListener(() => { ClickSfx(); onClick(); });

            ModMenuMod.Log?.Msg("[原生] 按钮 " + name + " 子节点: " + string.Join(" | ", childNames));
            return b;
        }

        // After a language change the tabs are rebuilt (keeping the selected mod)
        // and the button labels re-read.
        private static void Relocalize()
        {
            // The selected identifier is remembered because the rebuilt category list may order
            // mods differently.
            string keepId = _cats.Count > 0 && _selected >= 0 && _selected < _cats.Count ? _cats[_selected].Identifier : null;

            // BuildTabs clamps _selected and applies selection itself; the block below only moves
            // the selection to follow the same mod.
            BuildTabs();   // re-reads ConfigModel — the list header follows in Refresh

            if (keepId != null)
            {
                int idx = _cats.FindIndex(c => string.Equals(c.Identifier, keepId, StringComparison.OrdinalIgnoreCase));
                if (idx >= 0 && idx != _selected) { _selected = idx; ApplySelection(); }
            }

            // The bar buttons are not rebuilt, so their labels are rewritten in the new language.
            if (_lblApply != null) _lblApply.text = L("应用", "Apply");
            if (_lblReset != null) _lblReset.text = L("重置", "Reset");
        }

        private static void ApplyChanges()
        {
            // Applies every staged edit and reports success and failure counts.
            ChangeSet.Apply(out int ok, out int fail);
            // When DetectLanguage reports a change, the tabs and button labels are relabelled
            // before the rows are rebuilt.
            if (Localization.DetectLanguage()) Relocalize();
            // Refresh sets the idle hint, so the result message has to be written after it.
            Refresh();
            if (fail > 0) SetHint(L("已应用 " + ok + " 项，" + fail + " 项失败", "Applied " + ok + ", " + fail + " failed"), warn: true);
            else SetHint(L("已应用 " + ok + " 项", "Applied " + ok + " change(s)"), warn: false);
        }

        private static void ResetCategory()
        {
            if (_cats.Count == 0) return;
            _selected = Mathf.Clamp(_selected, 0, _cats.Count - 1);
            // Stages defaults for the selected mod only; nothing is saved until Apply.
            ChangeSet.ResetCategory(_cats[_selected]);
            // Rows are rebuilt from the staged values; the hint is set afterwards for the same
            // reason as in ApplyChanges.
            Refresh();
            SetHint(L("已恢复默认值，点「应用」生效", "Defaults restored — press Apply"), warn: false);
        }

        private static void UpdateButtons()
        {
            // Apply is enabled only with pending edits; Reset whenever at least one mod is listed.
            bool applicable = ChangeSet.Count > 0;
            SetInteractable(_btnApply, _cgApply, _lblApply, Accent, applicable);
            SetInteractable(_btnReset, _cgReset, _lblReset, Color.white, _cats.Count > 0);
        }

        // Dim through the CanvasGroup when there is one, else through the label's alpha.
        private static void SetInteractable(Button b, CanvasGroup cg, TMP_Text label, Color baseColor, bool on)
        {
            if (b != null) b.interactable = on;
            // The CanvasGroup dims the whole button to 0.45; otherwise only the label drops to
            // 0.32 alpha with its base color kept.
            if (cg != null) cg.alpha = on ? 1f : 0.45f;
            else if (label != null) label.color = new Color(baseColor.r, baseColor.g, baseColor.b, on ? 1f : 0.32f);
        }

        // Status line when nothing else is being reported.
        private static string IdleHint()
        {
            // For example, 3 staged edits read "3 pending"; with none, the line explains that
            // Apply is needed.
            int n = ChangeSet.Count;
            if (n > 0) return L(n + " 项待应用", n + " pending");
            return L("改动需点「应用」生效", "Press Apply to save changes");
        }

        private static void SetHint(string text, bool warn)
        {
            if (_hint == null) return;
            // Null text is shown as empty.
            _hint.text = text ?? string.Empty;
            _hint.color = warn ? WarnRed : _hintBase;
            // A new message cancels any shake still animating — it ends back home.
            _shake = 0f;
            if (_hintRt != null) _hintRt.localPosition = _hintHome;
        }

        private static void ShakeHint()
        {
            // The shake lasts 0.55 seconds of unscaled time; _shaking asks for one settling frame
            // after it ends.
            _shake = 0.55f;
            _shaking = true;
        }

        // Update-driven small shake while the hint sits on a warning line.
        private static void AnimateHint()
        {
            if (_hintRt == null || _hint == null) return;
            // k falls from 1 to 0 over the shake, so the side-to-side offset shrinks from 9 units
            // and red fades back to the base color. For example, with 0.275 s left, k = 0.5 and
            // the offset is at most 4.5 units.
            if (_shake > 0f)
            {
                // Unscaled time keeps the shake running while the game's time scale is zero.
                _shake -= Time.unscaledDeltaTime;
                float k = Mathf.Clamp01(_shake / 0.55f);
                float off = Mathf.Sin(Time.unscaledTime * 62f) * 9f * k;
                _hintRt.localPosition = _hintHome + new Vector3(off, 0f, 0f);
                _hint.color = Color.Lerp(_hintBase, WarnRed, k);
            }
            else if (_shaking)
            {
                _shaking = false;
                _hintRt.localPosition = _hintHome;
                _hint.color = _hintBase;
            }
        }

        // ---------- body ----------

        private static void Refresh()
        {
            if (_content == null) return;
            // The current scroll position is read before the rows are torn down.
            float savedScroll = _scroll != null ? _scroll.verticalNormalizedPosition : 1f;

            // Rows are deactivated before the deferred Destroy, so this frame's layout does not
            // count old rows next to the new ones.
            for (int i = 0; i < _rows.Count; i++)
                if (_rows[i] != null) { _rows[i].SetActive(false); UnityEngine.Object.Destroy(_rows[i]); }
            _rows.Clear();

            // Without categories the list shows only a header, Reset is disabled and the hint is
            // empty.
            if (_cats.Count == 0)
            {
                _rows.Add(Header(L("没有可配置的模组", "No configurable mods")));
                AttachScrollRelay(_rows[0]);
                UpdateButtons();
                SetHint(string.Empty, warn: false);
                return;
            }

            _selected = Mathf.Clamp(_selected, 0, _cats.Count - 1);
            var cat = _cats[_selected];
            // The header shows the category's full entry count, which includes entries that get no
            // row.
            _rows.Add(Header(cat.DisplayName + "    " + cat.Entries.Count + L(" 项", " settings")));
            AttachScrollRelay(_rows[0]);

            for (int i = 0; i < cat.Entries.Count; i++)
            {
                var row = BuildRow(cat.Entries[i]);
                if (row != null) { _rows.Add(row); AttachScrollRelay(row); }
            }

            UpdateButtons();
            SetHint(IdleHint(), warn: false);
            // Keep the reading position across a value tweak or a reset; only a CLICK
            // (which passes through SelectCategory) jumps to the top. Rebuild-induced
            // scroll-to-top otherwise teleported the list right out from under a thumb
            // that was still mid-drag on the slider being adjusted.
            if (_scroll != null && savedScroll < 0.999f)
            {
                var contentRt = _content as RectTransform;
                // Forces the content to its new height first; otherwise the saved position would
                // apply to the old height. For example, a saved 0.4 would land on the wrong row.
                if (contentRt != null) LayoutRebuilder.ForceRebuildLayoutImmediate(contentRt);
                _scroll.verticalNormalizedPosition = savedScroll;
            }
        }

        private static GameObject BuildRow(ModEntry e)
        {
            var t = e.ValueType;
            if (t == null) return null;

            // Bool uses the toggle row and numbers the slider row. Everything else, including a
            // number whose slider template is missing, becomes a cycle row on the toggle template.
            // Without a toggle template, bools and non-numbers get no row.
            if (t == typeof(bool) && _tplToggle != null) return ToggleRow(e);
            if (ChangeSet.IsNumericType(t) && _tplSlider != null) return SliderRow(e);
            if (_tplToggle != null) return CycleRow(e);   // string/enum -> treat as a cycle button
            return null;
        }

        private static GameObject ToggleRow(ModEntry e)
        {
            var go = Clone(_tplToggle, "bool", _tplToggleH);
            // A null or non-bool value shows as off.
            bool v = ChangeSet.Current(e) is bool b && b;

            var toggle = go.GetComponentInChildren<Toggle>(true);
            if (toggle != null)
            {
                // Detached from any toggle group, so each row switches on its own.
                toggle.group = null;
                toggle.onValueChanged.RemoveAllListeners();
                // Sets the starting state without firing, so building a row never stages an edit.
                toggle.SetIsOnWithoutNotify(v);
                toggle.onValueChanged.AddListener((bool on) =>
                {
                    ClickSfx();
                    ConfigModel.SetStaged(e, on);
                    // Only this row's text, the buttons and the hint update; there is no full
                    // Refresh, so the scroll and other rows stay untouched.
                    Text(go, e.Name, on ? L("开", "On") : L("关", "Off"));
                    UpdateButtons();
                    SetHint(IdleHint(), warn: false);
                });
            }
            else
            {
                // A template without a Toggle flips from the current staged value on every click
                // rather than from the value captured when the row was built.
                BindClick(go, () =>
                {
                    bool cur = ChangeSet.Current(e) is bool q && q;
                    ClickSfx();
                    ConfigModel.SetStaged(e, !cur);
                    Text(go, e.Name, !cur ? L("开", "On") : L("关", "Off"));
                    UpdateButtons();
                    SetHint(IdleHint(), warn: false);
                }, false);
            }

            Text(go, e.Name, v ? L("开", "On") : L("关", "Off"));
            return go;
        }

        private static GameObject SliderRow(ModEntry e)
        {
            var go = Clone(_tplSlider, "num", _tplSliderH);
            var t = e.ValueType;
            // Only int, long, short and byte count as whole; other numeric types get a fractional
            // slider.
            bool whole = IsInteger(t);
            object cur = ChangeSet.Current(e);
            double v;
            // A value that cannot convert starts the slider at 0.
            try { v = cur == null ? 0 : Convert.ToDouble(cur, CultureInfo.InvariantCulture); }
            catch { v = 0; }

            // MenuUI.NumericRange chooses the range from the current value.
            MenuUI.NumericRange(v, out double min, out double max);
            if (whole) { min = Math.Round(min); max = Math.Round(max); }
            // Keeps the range non-empty. For example, min = max = 5 becomes 5..6, as does 0.2..0.4
            // on an integer slider once rounding collapses it to 0..0.
            if (max <= min) max = min + 1;

            var slider = go.GetComponentInChildren<Slider>(true);
            if (slider != null)
            {
                // Old listeners are cleared and the range is set before the value, so the value is
                // clamped to the new bounds and setting it stages nothing.
                slider.onValueChanged.RemoveAllListeners();
                slider.minValue = (float)min;
                slider.maxValue = (float)max;
                slider.wholeNumbers = whole;
                slider.value = (float)v;
                slider.onValueChanged.AddListener((float f) =>
                {
                    // Whole sliders stage a rounded int and others a float; ConfigModel.Coerce
                    // then converts it to the entry's own type.
                    object val = whole ? (object)(int)Math.Round(f) : f;
                    try { ConfigModel.SetStaged(e, ConfigModel.Coerce(val, t)); }
                    catch (Exception ex) { ModMenuMod.Log?.Warning("[原生] 写入 " + e.Name + " 失败: " + ex.Message); }
                    // The label shows the slider value itself, not the coerced one.
                    Text(go, e.Name, Num(f, whole));
                    UpdateButtons();
                    SetHint(IdleHint(), warn: false);
                });
                // Release sound on the slider, like the game's own elements.
                var sfx = slider.GetComponent<UIElementSfxRelay>();
                // The release sound relay is added only when the slider does not already have one.
                if (sfx == null) { sfx = slider.gameObject.AddComponent<UIElementSfxRelay>(); sfx.owner = _panel; sfx.pointerUpSfx = true; }
            }
            else
            {
                // A template without a Slider still gets its click handlers replaced, with an
                // action that does nothing.
                BindClick(go, () => { }, false);
            }

            Text(go, e.Name, Num(v, whole));
            return go;
        }

        private static GameObject CycleRow(ModEntry e)
        {
            var go = Clone(_tplToggle, e.ValueType.IsEnum ? "enum" : "text", _tplToggleH);
            object cur = ChangeSet.Current(e);

            if (e.ValueType.IsEnum)
            {
                // Enum values are read once when the row is built; each click moves to the next
                // one.
                var values = Enum.GetValues(e.ValueType);
                BindClick(go, () =>
                {
                    if (values == null || values.Length == 0) return;
                    object now = ChangeSet.Current(e);
                    // A value not found in the list gives index -1, so the next is index 0. With 3
                    // values, index 2 wraps round to 0.
                    int i = Array.IndexOf(values, now);
                    i = (i + 1) % values.Length;
                    object nv = values.GetValue(i);
                    ClickSfx();
                    try { ConfigModel.SetStaged(e, nv); }
                    catch (Exception ex) { ModMenuMod.Log?.Warning("[原生] 写入 " + e.Name + " 失败: " + ex.Message); }
                    Text(go, e.Name, Localization.ValueText(e, nv));
                    UpdateButtons();
                    SetHint(IdleHint(), warn: false);
                }, true);
            }
            else
            {
                // Free-form string: point at the file rather than inventing a picker.
                BindClick(go, () =>
                {
                    ClickSfx();
                    SetHint(L("该项要改配置文件，菜单里改不了", "Edit this one in the config file"), warn: true);
                    ShakeHint();
                }, true);
            }

            Text(go, e.Name, Localization.ValueText(e, cur));
            return go;
        }

        // `restoreVisual` undoes the transition's self-state change after a Toggle
        // fires, so a read-only row never looks checked.
        private static void BindClick(GameObject go, Action onActivate, bool restoreVisual)
        {
            var tg = go.GetComponentInChildren<Toggle>(true);
            if (tg != null)
            {
                tg.group = null;
                // The toggle's state when bound; restoring it after each change keeps the row
                // looking the same.
                bool boundIsOn = tg.isOn;
                tg.onValueChanged.RemoveAllListeners();
                tg.onValueChanged.AddListener((bool _) =>
                {
                    onActivate();
                    if (restoreVisual) tg.SetIsOnWithoutNotify(boundIsOn);
                });
                // A Toggle is preferred over a Button when the row has both.
                return;
            }

            var b = go.GetComponentInChildren<Button>(true);
            if (b != null)
            {
                b.onClick.RemoveAllListeners();
                b.onClick.AddListener(() => onActivate());
                return;
            }

            DisableInteractive(go);
        }

        private static void DisableInteractive(GameObject go)
        {
            var tg = go.GetComponentInChildren<Toggle>(true);
            if (tg != null) tg.interactable = false;
            var b = go.GetComponentInChildren<Button>(true);
            if (b != null) b.interactable = false;
        }

        private static GameObject Clone(Transform tpl, string tag, float height)
        {
            // Rows are instantiated under the list content. Every handler, toggle group and
            // dropdown listener from the game page is stripped before new ones are bound.
            var go = UnityEngine.Object.Instantiate(tpl.gameObject, _content, false);
            go.name = "row_" + tag;

            foreach (var b in go.GetComponentsInChildren<Button>(true)) b.onClick.RemoveAllListeners();
            foreach (var s in go.GetComponentsInChildren<Slider>(true)) s.onValueChanged.RemoveAllListeners();
            foreach (var tg in go.GetComponentsInChildren<Toggle>(true))
            { tg.group = null; tg.onValueChanged.RemoveAllListeners(); }
            foreach (var d in go.GetComponentsInChildren<TMP_Dropdown>(true)) d.onValueChanged.RemoveAllListeners();

            var le = go.GetComponent<LayoutElement>();
            if (le == null) le = go.AddComponent<LayoutElement>();
            // The template height is forced through a LayoutElement, which the content's layout
            // group reads. ignoreLayout is cleared in case the template had it set.
            le.ignoreLayout = false;
            le.preferredHeight = height;
            le.minHeight = height;
            // Made active explicitly, even if the template was not.
            go.SetActive(true);
            return go;
        }

        private static GameObject Header(string text)
        {
            var go = new GameObject("header", typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(_content, false);
            var le = go.AddComponent<LayoutElement>();
            // Headers have a fixed height of 40 units.
            le.preferredHeight = 40f;
            le.minHeight = 40f;

            var txt = go.AddComponent<TextMeshProUGUI>();
            // Copies the font, size and color of the first text in the toggle template, or the
            // slider template when there is no toggle template.
            var src = FindAny(_tplToggle) ?? FindAny(_tplSlider);
            if (src != null)
            {
                txt.font = src.font;
                txt.fontSharedMaterial = src.fontSharedMaterial;
                txt.fontSize = src.fontSize;
                txt.color = src.color;
            }
            else
            {
                txt.fontSize = 24f;
                txt.color = Color.white;
            }
            txt.text = text;
            txt.alignment = TextAlignmentOptions.Left;
            txt.textWrappingMode = TextWrappingModes.NoWrap;
            txt.overflowMode = TextOverflowModes.Ellipsis;
            return go;
        }

        private static TMP_Text FindAny(Transform tpl)
        {
            if (tpl == null) return null;
            return tpl.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault();
        }

        /// <summary>Paint the row's labels in place of the built-in ones.</summary>
        private static void Text(GameObject row, string label, string value)
        {
            // Texts are ordered left to right by world x. The leftmost gets the name and the
            // rightmost the value; any texts between keep their template text.
            var texts = row.GetComponentsInChildren<TMP_Text>(true)
                .Where(t => t != null)
                .OrderBy(t => PosX(t.transform))
                .ToArray();
            if (texts.Length == 0) return;

            // A row with a single text gets "name    value" in it.
            if (texts.Length == 1) { texts[0].text = label + "    " + value; return; }
            texts[0].text = label;
            texts[texts.Length - 1].text = value;
        }

        private static float PosX(Transform t)
        {
            var rt = t as RectTransform;
            // A non-rect transform sorts as x = 0.
            return rt != null ? rt.position.x : 0f;
        }

        private static void Label(GameObject root, string text)
        {
            // Tabs are labelled through their first text, including inactive ones.
            var t = root.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault();
            if (t != null) t.text = text;
        }

        private static void Hide(Component c) { if (c != null) c.gameObject.SetActive(false); }

        private static float HeightOf(Transform t)
        {
            // Fallback order: LayoutElement preferred height, then the rect's height, then 72 when
            // neither is above 1.
            if (t == null) return 72f;
            var le = t.GetComponent<LayoutElement>();
            if (le != null && le.preferredHeight > 1f) return le.preferredHeight;
            var rt = t as RectTransform;
            if (rt != null && rt.rect.height > 1f) return rt.rect.height;
            return 72f;
        }

        /// <summary>
        /// Look for the component on the node, then its children, then its parents.
        /// </summary>
        private static T Resolve<T>(Transform t) where T : Component
        {
            if (t == null) return null;
            var c = t.GetComponent<T>();
            if (c != null) return c;
            c = t.GetComponentInChildren<T>(true);
            if (c != null) return c;
            return t.GetComponentInParent<T>();
        }

        private static string Num(double v, bool whole)
        {
            // Whole values round to a long first; Math.Round rounds halves to even, so 2.5 shows
            // as "2". Others show up to two decimals with invariant formatting, so 3.14159 shows
            // as "3.14" and 2.0 as "2".
            return whole ? ((long)Math.Round(v)).ToString(CultureInfo.InvariantCulture)
                         : v.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static void ClickSfx()
        {
            try
            {
                // Resolve the game's click sound once and play it on our panel.
                if (_clickSfx == null || _clickSfx.DeclaringType != typeof(UIPrefabScript))
                {
                    // The method is looked up on the game's base class, public or not, and invoked
                    // on the panel with no arguments. Any exception is swallowed because it only
                    // affects sound.
                    _clickSfx = typeof(UIPrefabScript).GetMethod("PlayClickSfx", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (_clickSfx == null) ModMenuMod.Log?.Warning("[原生] 找不到 PlayClickSfx，点击音效会缺");
                }
                _clickSfx?.Invoke(_panel, null);
            }
            catch { /* cosmetic only */ }
        }

        internal static string SelfTestTabInfo()
        {
            // One line per tab with its text, color, behaviours, sound relay and button
            // transition, plus the game's hover text color.
            if (_tabs.Count == 0) return "没有页签";
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < _tabs.Count; i++)
            {
                var b = _tabs[i];
                if (b == null) { sb.Append("#" + i + "=null; "); continue; }
                var go = b.gameObject;
                var comps = go.GetComponents<MonoBehaviour>().Where(m => m != null).Select(m => m.GetType().Name).ToArray();
                var text = go.GetComponentInChildren<TMP_Text>(true);
                var relay = go.GetComponent<UIElementSfxRelay>();
                sb.Append("#" + i + " text=" + (text != null ? "'" + text.text + "'" : "(无)")
                    + " color=" + (text != null ? ColorUtility.ToHtmlStringRGBA(text.color) : "-")
                    + " comps=" + string.Join(",", comps)
                    + " relay=" + (relay == null ? "无" : "hover=" + relay.hoverSfx + ",owner=" + (relay.owner != null))
                    + " transition=" + b.transition + "; ");
            }
            if (_uiman != null) sb.Append(" 游戏悬停色=" + ColorUtility.ToHtmlStringRGBA(_uiman.mouseOverTextColor));
            return sb.ToString();
        }

        internal static string SelfTestDump(int index)
        {
            // Recursive dump of one tab's hierarchy. It skips transform and renderer components
            // and adds CanvasGroup alpha, Image color and text details.
            void Walk(Transform t, int depth, System.Text.StringBuilder s)
            {
                s.Append('\n').Append(new string(' ', depth * 2)).Append(t.name).Append(t.gameObject.activeSelf ? "" : "(停用)");
                var comps = t.GetComponents<Component>().Where(c => c != null).Select(c => c.GetType().Name)
                    .Where(n => n != "RectTransform" && n != "CanvasRenderer" && n != "Transform").ToArray();
                if (comps.Length > 0) s.Append(" {").Append(string.Join(",", comps)).Append('}');
                var cg = t.GetComponent<CanvasGroup>();
                if (cg != null) s.Append(" [CanvasGroup alpha=").Append(cg.alpha.ToString("0.00")).Append(']');
                var img = t.GetComponent<Image>();
                if (img != null) s.Append(" [Image ").Append(ColorUtility.ToHtmlStringRGBA(img.color)).Append(" on=").Append(img.enabled).Append(']');
                var tmp = t.GetComponent<TMP_Text>();
                if (tmp != null) s.Append(" [TMP '").Append(tmp.text).Append("' color=").Append(ColorUtility.ToHtmlStringRGBA(tmp.color))
                    .Append(" alpha=").Append(tmp.alpha.ToString("0.00")).Append(']');
                for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), depth + 1, s);
            }
            // The index must name an existing tab.
            if (index < 0 || index >= _tabs.Count || _tabs[index] == null) return "没有这个页签";
            var sb = new System.Text.StringBuilder();
            Walk(_tabs[index].transform, 0, sb);
            return sb.ToString();
        }

        /// <summary>Synthetic pointer enter/exit to one tab plaque — for dev diagnostics.</summary>
        internal static bool SelfTestHover(int index, bool enter)
        {
            if (index < 0 || index >= _tabs.Count || _tabs[index] == null) return false;
            if (UnityEngine.EventSystems.EventSystem.current == null) return false;
            var go = _tabs[index].gameObject;
            var rt = (RectTransform)go.transform;
            // Sends enter or exit straight to the tab object at its centre; the screen point uses
            // no camera.
            var pd = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            {
                position = RectTransformUtility.WorldToScreenPoint(null, rt.TransformPoint(rt.rect.center)),
                button = UnityEngine.EventSystems.PointerEventData.InputButton.Left,
            };
            if (enter)
                UnityEngine.EventSystems.ExecuteEvents.Execute(go, pd, UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
            else
                UnityEngine.EventSystems.ExecuteEvents.Execute(go, pd, UnityEngine.EventSystems.ExecuteEvents.pointerExitHandler);
            var text = go.GetComponentInChildren<TMP_Text>(true);
            ModMenuMod.Log?.Msg("[原生] 自检：" + (enter ? "指针进入" : "离开") + "页签 #" + index
                + "，文字颜色 " + (text != null ? ColorUtility.ToHtmlStringRGBA(text.color) : "-"));
            return true;
        }

        /// <summary>Select the category with the most entries so the scroll path has
        /// real content to scroll.</summary>
        internal static void SelfTestSelectLongest()
        {
            int best = -1, bestN = -1;
            for (int i = 0; i < _cats.Count; i++)
                if (_cats[i].Entries.Count > bestN) { bestN = _cats[i].Entries.Count; best = i; }
            if (best < 0) return;
            SelectCategory(best);
            ModMenuMod.Log?.Msg("[原生] 自检：选中 " + _cats[best].DisplayName + "（" + bestN + " 项）");
        }

        internal static string SelfTestScrollState()
        {
            if (_scroll == null) return "没有滚动区";
            float vp = _scroll.viewport != null ? _scroll.viewport.rect.height : -1f;
            float ct = _scroll.content != null ? _scroll.content.rect.height : -1f;
            // The list counts as scrollable when the content is more than 1 unit taller than the
            // viewport.
            return string.Format(CultureInfo.InvariantCulture,
                "pos={0:0.###} content={1:0} viewport={2:0} 可滚={3}",
                _scroll.verticalNormalizedPosition, ct, vp, ct > vp + 1f);
        }

        /// <summary>Synthetic wheel event through the REAL pipeline: raycast the UI at
        /// the list centre, then hand the event to whatever IScrollHandler it hit — the
        /// same two steps the EventSystem runs for a physical wheel tick.</summary>
        internal static bool SelfTestWheel(float delta)
        {
            if (_scroll == null || UnityEngine.EventSystems.EventSystem.current == null) return false;
            var vp = (RectTransform)_scroll.transform;
            var canvas = _scroll.GetComponentInParent<Canvas>();
            // Overlay canvases use no camera for the screen conversion; other render modes use the
            // canvas camera.
            var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Vector2 center = RectTransformUtility.WorldToScreenPoint(cam, vp.TransformPoint(vp.rect.center));

            var pd = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            {
                position = center,
                scrollDelta = new Vector2(0f, delta),
                button = UnityEngine.EventSystems.PointerEventData.InputButton.Left,
            };
            var hits = new List<UnityEngine.EventSystems.RaycastResult>();
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(pd, hits);

            GameObject target = _scroll.gameObject;
            // The top raycast hit receives the event. ExecuteHierarchy walks up from it to the
            // first scroll handler, usually a row's ScrollRelay or the body ScrollRect. With no
            // hit, the event goes to the body directly.
            if (hits.Count > 0) { pd.pointerCurrentRaycast = hits[0]; target = hits[0].gameObject; }
            UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(target, pd, UnityEngine.EventSystems.ExecuteEvents.scrollHandler);

            // Diagnostics: which object took the event and which raycasters answered.
            var sb = new System.Text.StringBuilder();
            sb.Append("[原生] 自检：滚轮 ").Append(delta).Append(" 派发给 ").Append(target.name).Append("（命中 ").Append(hits.Count).Append(" 个）");
            // Only the first four hits are listed in the log.
            for (int i = 0; i < hits.Count && i < 4; i++)
            {
                var go = hits[i].gameObject;
                sb.Append("\n    命中[").Append(i).Append("] ").Append(PathOf(go.transform))
                  .Append(" raycaster=").Append(hits[i].module != null ? hits[i].module.name : "-");
            }
            ModMenuMod.Log?.Msg(sb.ToString());
            return true;
        }

        private static string PathOf(Transform t)
        {
            var parts = new List<string>();
            // At most eight names, collected upward from t and then reversed, so the path ends at
            // t itself.
            for (Transform cur = t; cur != null && parts.Count < 8; cur = cur.parent) parts.Add(cur.name);
            parts.Reverse();
            return string.Join("/", parts);
        }

        /// <summary>
        /// Integer types for the slider; anything else numeric is treated as fractional.
        /// </summary>
        private static bool IsInteger(Type t) { return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte); }
    }
}
