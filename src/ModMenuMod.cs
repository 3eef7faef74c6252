/*
 * Adds a hotkey-driven mod-preferences menu with two front-ends, the game-styled `NativeMenu` and
 * the classic `MenuUI` window, and routes every open request through one place so that only one of
 * them is ever shown. `OnInitializeMelon` registers this mod's own preferences, reads launch flags
 * and sets the language before `MainMenuInjector.Install` runs. `OnUpdate` and `OnGUI` both watch
 * the hotkey, but only while no menu is visible, so they only ever open it. `OnUpdate` also logs a
 * one-off count of preference categories a few seconds after start. When a `--mm-selftest` flag is
 * present, a timed stage machine drives the menu, saves screenshots to `UserData` and quits the
 * game.
 */
using System;
using System.IO;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(BetterModMenu.ModMenuMod), BetterModMenu.BuildInfo.Name, BetterModMenu.BuildInfo.Version, BetterModMenu.BuildInfo.Author)]

namespace BetterModMenu
{
    /// <summary>
    /// Press F9 (or the configured key) to open the menu.
    /// The menu inspects the game's other mods at runtime instead of
    /// hard-coding a list, so it stays useful when you add mods later.
    /// </summary>
    public class ModMenuMod : MelonMod
    {
        /// <summary>
        /// Static so the menu classes can log through the same instance; it stays null until
        /// `OnInitializeMelon` assigns it, which is why a few call sites use `Log?.`.
        /// </summary>
        internal static MelonLoader.MelonLogger.Instance Log;

        /// <summary>
        /// `_hotkeyName` holds the preference text exactly as typed when it last parsed, not the
        /// enum name, so the ordinal comparison in `OnUpdate` only sees a change when the stored
        /// text itself changes.
        /// </summary>
        private KeyCode _hotkey = KeyCode.F9;
        private string _hotkeyName = "F9";

        /// <summary>
        /// Copied from the `NativeUI` preference once per `OnUpdate`; static so other classes can
        /// read it without a reference to this mod.
        /// </summary>
        internal static bool NativeUIEnabled = true;

        private const string PrefCategory = "BetterModMenu";
        /// <summary>
        /// These stay null if category or entry creation throws, and every later use checks for
        /// null first, so the mod then runs with the built-in defaults.
        /// </summary>
        private MelonPreferences_Entry<string> _hotkeyEntry;
        private MelonPreferences_Entry<bool> _nativeEntry;
        private MelonPreferences_Entry<MenuLanguage> _languageEntry;

        // Self-test harness (only active with --mm-selftest): open the menu after
        // a few seconds, capture a screenshot, switch pages, exit. Lets us iterate
        // on the main-menu UI without a human clicking around.
        private bool _selfTest, _selfTestShort, _selfTestReopen, _selfTestScroll, _selfTestLang, _selfTestClassic, _selfTestHover;
        /// <summary>
        /// Shared by every self-test runner: `_selfTestStage` picks the step and `_selfTestAt` is
        /// the realtime moment that step may run; only `Next` advances them after start-up.
        /// </summary>
        private int _selfTestStage;
        private float _selfTestAt;

        /// <summary>
        /// `_inventoryLogged` makes the preference count run once, even if it throws;
        /// `_inventoryAt` is set six seconds after initialisation.
        /// </summary>
        private bool _inventoryLogged;
        private float _inventoryAt;

        // Whichever front-end is up. Both can be built; only one is ever
        // shown, so there is no doubled cursor and no fighting over input.
        internal static bool AnyVisible
        {
            // Both `OnUpdate` and `OnGUI` handle the hotkey only while this is false, so a key
            // press never closes a menu from here; closing is left to the menus themselves.
            get { return MenuUI.Visible || NativeMenu.Visible; }
        }

        /// <summary>
        /// `NativeMenu.TryToggle` gets first try; a false return hands the request to the classic
        /// window, so either `TryToggle` handles it or the classic window does.
        /// </summary>
        internal static void ToggleMenu()
        {
            // Shift forces the classic window for that one open, which is
            // both an escape hatch and the only way to compare the two.
            if (ForceClassic())
            {
                // The native menu is toggled off first so Shift never leaves both front-ends open
                // at once.
                if (NativeMenu.Visible) NativeMenu.TryToggle();
                MenuUI.Toggle();
                return;
            }
            if (NativeMenu.TryToggle()) return;
            MenuUI.Toggle();
        }

        internal static void OpenMenu()
        {
            if (ForceClassic())
            {
                if (NativeMenu.Visible) NativeMenu.TryToggle();
                MenuUI.Open();
                return;
            }
            // Same routing as `ToggleMenu`, but with open-only calls, so the self-tests can call
            // it without risk of closing a menu that is already up.
            if (NativeMenu.TryOpen()) return;
            MenuUI.Open();
        }

        /// <summary>
        /// Any exception from the input query counts as Shift not held, so a failing input call
        /// falls back to normal routing instead of breaking the open.
        /// </summary>
        private static bool ForceClassic()
        {
            try
            { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
            catch { return false; }
        }

        public override void OnInitializeMelon()
        {
            // Logger instance must be set first: everything below logs through Log.
            Log = LoggerInstance;

            // Failure here is only logged; the entries stay null and the hotkey falls back to F9,
            // while the rest of initialisation still runs.
            try
            {
                var cat = MelonPreferences.CreateCategory(PrefCategory, "Mod Menu");
                _languageEntry = cat.CreateEntry(
                    "Language", MenuLanguage.English,
                    "Menu Language",
                    "Menu text language. English keeps mod names as their authors wrote them; Chinese applies the built-in translations.");
                _hotkeyEntry = cat.CreateEntry(
                    "MenuKey", "F9",
                    "Hotkey",
                    "Key that opens this menu. Any KeyCode name, e.g. F9 / Insert / F8.");
                _nativeEntry = cat.CreateEntry(
                    "NativeUI", true,
                    "Native UI",
                    "Draw the menu with the game's own settings screen. Turn it off, or hold Shift while opening, for the old window.");
                // Called after `_languageEntry` exists, because it is handed the entry itself.
                Localization.BindLanguage(_languageEntry);
            }
            catch (Exception e)
            {
                Log.Warning("注册自身配置失败（不影响菜单）: " + e.Message);
            }

            // Must follow entry creation so the saved key is read; if the entry is missing or the
            // text is not a `KeyCode` name, F9 remains.
            ParseHotkey();

            // Flags are checked one by one and their effects add up. Each self-test flag resets
            // the start time to 22 seconds from now, and `RunSelfTest` later runs only one variant
            // in a fixed priority order: reopen, scroll, lang, classic, hover, then the default
            // sequence.
            foreach (var a in Environment.GetCommandLineArgs())
            {
                if (string.Equals(a, "--mm-selftest", StringComparison.OrdinalIgnoreCase))
                {
                    _selfTest = true;
                    _selfTestAt = Time.realtimeSinceStartup + 22f;
                    Log.Msg("自检模式已启用（--mm-selftest）");
                }
                else if (string.Equals(a, "--mm-selftest=mainmenu", StringComparison.OrdinalIgnoreCase))
                {
                    // Captures the main menu only and exits before the menu would open.
                    _selfTest = true; _selfTestShort = true;
                    _selfTestAt = Time.realtimeSinceStartup + 22f;
                    Log.Msg("自检模式已启用（只截主菜单）");
                }
                else if (string.Equals(a, "--mm-selftest=reopen", StringComparison.OrdinalIgnoreCase))
                {
                    _selfTest = true; _selfTestReopen = true;
                    _selfTestAt = Time.realtimeSinceStartup + 22f;
                    Log.Msg("自检模式已启用（开-关-再开，对比两次的背景）");
                }
                else if (string.Equals(a, "--mm-selftest=scroll", StringComparison.OrdinalIgnoreCase))
                {
                    _selfTest = true; _selfTestScroll = true;
                    _selfTestAt = Time.realtimeSinceStartup + 22f;
                    Log.Msg("自检模式已启用（模拟滚轮）");
                }
                else if (string.Equals(a, "--mm-selftest=lang", StringComparison.OrdinalIgnoreCase))
                {
                    _selfTest = true; _selfTestLang = true;
                    _selfTestAt = Time.realtimeSinceStartup + 22f;
                    Log.Msg("自检模式已启用（切菜单语言并应用）");
                }
                else if (string.Equals(a, "--mm-selftest=classic", StringComparison.OrdinalIgnoreCase))
                {
                    _selfTest = true; _selfTestClassic = true;
                    _selfTestAt = Time.realtimeSinceStartup + 22f;
                    Log.Msg("自检模式已启用（经典窗口的中英界面）");
                }
                else if (string.Equals(a, "--mm-selftest=hover", StringComparison.OrdinalIgnoreCase))
                {
                    _selfTest = true; _selfTestHover = true;
                    _selfTestAt = Time.realtimeSinceStartup + 22f;
                    Log.Msg("自检模式已启用（左列悬停提示）");
                }
                else if (a.StartsWith("--mm-lang=", StringComparison.OrdinalIgnoreCase))
                {
                    // Everything after the `=` is kept, trimmed, for `Localization`; it is set
                    // before `DetectLanguage` below so the forced value is in place when the
                    // language is decided.
                    Localization.ForcedLanguage = a.Substring("--mm-lang=".Length).Trim();
                    Log.Msg("自检：强制界面语言 " + Localization.ForcedLanguage);
                }
            }

            // Runs after the argument loop so a `--mm-lang=` value is already set, and before the
            // load message, which reports `Localization.IsChinese`.
            Localization.DetectLanguage();
            Log.Msg("Mimesis Mod Menu v1.7.1 已加载，热键 " + _hotkey +
                    "，菜单语言 " + (Localization.IsChinese ? "中文" : "English"));
            _inventoryAt = Time.realtimeSinceStartup + 6f;

            // Installed last, once the hotkey and language have been settled.
            MainMenuInjector.Install();
        }

        /// <summary>
        /// `Enum.TryParse` with `ignoreCase` true turns "insert" into `KeyCode.Insert`. On failure
        /// both fields keep their old values, so a bad name leaves the previous key working.
        /// </summary>
        private void ParseHotkey()
        {
            var name = _hotkeyEntry != null ? _hotkeyEntry.Value : "F9";
            if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out KeyCode k))
            {
                _hotkey = k;
                // Stores the raw text rather than `k.ToString()` so it compares equal to the entry
                // value. If the text never parses, the check in `OnUpdate` keeps calling this
                // method each frame until it does.
                _hotkeyName = name;
            }
        }

        public override void OnUpdate()
        {
            // Refreshed before `NativeMenu.Tick` so a preference change applies in the same frame.
            if (_nativeEntry != null) NativeUIEnabled = _nativeEntry.Value;
            try { NativeMenu.Tick(); }
            catch (Exception e) { Log?.Warning("原生界面 Tick 异常: " + e.Message); }

            // F9 can be rebound in MelonPreferences; pick it up without a restart.
            if (_hotkeyEntry != null &&
                !string.Equals(_hotkeyEntry.Value, _hotkeyName, StringComparison.Ordinal))
            {
                // Re-parsed only when the entry text differs from the last accepted text, so the
                // hotkey changes without a restart.
                ParseHotkey();
            }

            // `Update` runs before `OnGUI` in a Unity frame. If this opens the menu, `AnyVisible`
            // is already true when `OnGUI` checks, so one press cannot toggle twice.
            if (!AnyVisible)
            {
                // The game can be in a state where OnGUI never fires for it (pause
                // menu, certain scenes), so the hotkey is polled here as well.
                try
                {
                    if (Input.GetKeyDown(_hotkey)) ToggleMenu();
                }
                catch (Exception) { }
            }

            // The menu owns the cursor. Most games capture it for world input,
            // which would leave the menu hard to click.
            if (MenuUI.Visible)
            {
                // Only the classic window is handled here; the cursor is made visible and unlocked
                // every frame it is open, so a game that re-locks it each frame is overridden.
                Cursor.visible = true;
                if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            }

            // Dump the config inventory once, after other mods have finished their
            // own OnInitializeMelon — that is when they are most likely to have
            // created their entries.
            if (!_inventoryLogged && Time.realtimeSinceStartup >= _inventoryAt)
            {
                // Set before the work so an exception from `ConfigModel.Refresh` is logged once
                // rather than every frame.
                _inventoryLogged = true;
                try
                {
                    ConfigModel.Refresh();
                    Log.Msg("配置清单：" + ConfigModel.Categories.Count + " 个分类 / " +
                            ConfigModel.EntryCount + " 项");
                    if (ConfigModel.Categories.Count == 0)
                        Log.Warning("未枚举到任何配置分类，菜单打开后会为空。");
                }
                catch (Exception e) { Log.Warning("枚举配置失败: " + e.Message); }
            }

            // Runs after the normal update work, so self-test steps see the menu state this frame
            // has already updated.
            if (_selfTest) RunSelfTest();
        }

        // Self-test support, gated behind a launch flag so it costs nothing
        // in normal play.
        private void RunSelfTest()
        {
            // Every runner waits on the same `_selfTestAt`, so one check here covers all of them.
            if (Time.realtimeSinceStartup < _selfTestAt) return;

            // The variant flags are checked in order, so when several are given only the first one
            // here runs.
            if (_selfTestReopen) { RunReopenTest(); return; }
            if (_selfTestScroll) { RunScrollTest(); return; }
            if (_selfTestLang) { RunLangTest(); return; }
            if (_selfTestClassic) { RunClassicTest(); return; }
            if (_selfTestHover) { RunHoverTest(); return; }

            // Each case does one action and calls `Next` with a delay, giving the UI time to
            // settle before the next capture. In full mode the stages run 0 to 12, then quit.
            switch (_selfTestStage)
            {
                case 0:  // capture the main menu as MelonLoader handed it over
                    Capture("modmenu_mainmenu.png");
                    // In short mode, stage 13 lands on `default`, so the game quits 2 seconds
                    // after the main-menu capture without opening the menu.
                    Next(_selfTestShort ? 13 : 1, 2.0f);
                    break;
                case 1:  // open the menu
                    OpenMenu();
                    Log?.Msg("自检：菜单已打开，3 秒后截图");
                    Next(2, 3.0f);
                    break;
                case 2:
                    Capture("modmenu_open.png");
                    Next(3, 0.5f);
                    break;
                case 3:  // switch to the next plugin's page
                    // A false result is only logged; stage 4 still captures whatever page is
                    // showing.
                    if (!NativeMenu.SelectIndex(1))
                        Log.Msg("自检：只有一个模组，跳过切换");
                    Next(4, 2.0f);
                    break;
                case 4:
                    Capture("modmenu_tab2.png");
                    Next(5, 0.8f);
                    break;
                case 5:  // deny the discard prompt, then edit and apply
                    NativeMenu.SelfTestDeny();
                    Next(6, 0.25f);
                    break;
                case 6:
                    Capture("modmenu_deny.png");
                    Next(7, 0.6f);
                    break;
                case 7:
                    NativeMenu.SelfTestDirty();
                    Next(8, 0.8f);
                    break;
                case 8:
                    Capture("modmenu_pending.png");
                    Next(9, 0.6f);
                    break;
                case 9:
                    NativeMenu.SelfTestApply();
                    Next(10, 0.8f);
                    break;
                case 10:
                    Capture("modmenu_applied.png");
                    Next(11, 0.6f);
                    break;
                case 11:  // dirty again, then close: expect the confirm prompt
                    // The close is attempted only when the edit succeeded, so the confirm
                    // screenshot is only meaningful if an unsaved change exists.
                    if (NativeMenu.SelfTestDirty()) NativeMenu.SelfTestClose();
                    Next(12, 1.5f);
                    break;
                case 12:
                    Capture("modmenu_confirm.png");
                    Next(13, 1.0f);
                    break;
                // Stage 13 and anything above it land here. `_selfTestAt` is not advanced, so this
                // branch repeats the quit each frame until the process exits.
                default:
                    Log.Msg("自检结束，退出游戏");
                    Application.Quit();
                    _selfTestStage = 14;
                    break;
            }
        }

        // Scrolls the longest page with simulated wheel events and captures
        // the scroll state after each step.
        private void RunScrollTest()
        {
            // Uses the same timing and stage fields as the default sequence; it starts at stage 0
            // once the 22-second delay has passed.
            switch (_selfTestStage)
            {
                case 0:
                    OpenMenu();
                    Next(1, 3.0f);
                    break;
                case 1:
                    NativeMenu.SelfTestSelectLongest();
                    Next(2, 1.2f);
                    break;
                case 2:
                    Log.Msg("自检：滚动前 " + NativeMenu.SelfTestScrollState());
                    Capture("scroll_top.png");
                    Next(3, 1.2f);
                    break;
                case 3:  // ONE notch: nowhere near the bottom, so any lurch is a bug
                    // One step of -3; stage 5 then adds two more, and the resulting state is
                    // captured as the bottom screenshot.
                    NativeMenu.SelfTestWheel(-3f);
                    Next(4, 1.2f);
                    break;
                case 4:
                    Log.Msg("自检：滚轮一次后 " + NativeMenu.SelfTestScrollState());
                    Capture("scroll_after.png");
                    Next(5, 1.2f);
                    break;
                case 5:
                    NativeMenu.SelfTestWheel(-3f);
                    NativeMenu.SelfTestWheel(-3f);
                    Next(6, 1.2f);
                    break;
                case 6:
                    Log.Msg("自检：又滚两次后 " + NativeMenu.SelfTestScrollState());
                    Capture("scroll_bottom.png");
                    Next(7, 1.5f);
                    break;
                default:
                    Log.Msg("自检：滚动测试结束，退出");
                    _selfTestStage = 99;
                    Application.Quit();
                    break;
            }
        }

        // Switches the menu language at runtime and applies it, capturing
        // each step.
        private void RunLangTest()
        {
            switch (_selfTestStage)
            {
                case 0:  // main menu before the menu has ever opened
                    // Sets English and re-runs detection before the first capture, so the
                    // main-menu shot does not depend on a saved Chinese setting.
                    if (_languageEntry != null) _languageEntry.Value = MenuLanguage.English;
                    Localization.DetectLanguage();
                    Capture("lang_mainmenu_en.png");
                    Next(1, 2.0f);
                    break;
                case 1:
                    OpenMenu();
                    Next(2, 3.0f);
                    break;
                case 2:  // select this mod so its own group is visible
                    NativeMenu.SelfTestSelectOwn();
                    Next(3, 1.0f);
                    break;
                case 3:
                    Capture("lang_menu_en.png");
                    Next(4, 0.8f);
                    break;
                case 4:  // pick Chinese, do not apply yet
                    // The same call is used again at stage 8 to move back to English, with
                    // `SelfTestApply` committing each choice.
                    NativeMenu.SelfTestPickLanguage();
                    Next(5, 1.0f);
                    break;
                case 5:
                    Capture("lang_menu_pending.png");
                    Next(6, 0.6f);
                    break;
                case 6:
                    NativeMenu.SelfTestApply();
                    Next(7, 1.5f);
                    break;
                case 7:
                    Capture("lang_menu_zh.png");
                    Next(8, 0.6f);
                    break;
                case 8:  // back to English, through a real selection
                    NativeMenu.SelfTestPickLanguage();
                    NativeMenu.SelfTestApply();
                    Next(9, 1.5f);
                    break;
                case 9:
                    Capture("lang_menu_en2.png");
                    Next(10, 0.6f);
                    break;
                case 10:
                    NativeMenu.SelfTestClose();
                    Next(11, 2.0f);
                    break;
                case 11:  // and the main menu button must follow it again
                    Capture("lang_mainmenu_after.png");
                    Next(12, 1.0f);
                    break;
                default:
                    Log.Msg("自检：语言测试结束，退出");
                    _selfTestStage = 99;
                    Application.Quit();
                    break;
            }
        }

        // Dumps the tab layout and checks that the hover tip opens and
        // closes again.
        private void RunHoverTest()
        {
            // The stage numbers run out of order: 0, 1, 2, 3, 7, 5, and then `Next(8, ...)` falls
            // into `default` and quits. Stages 4 and 6 are never visited.
            switch (_selfTestStage)
            {
                case 0:
                    OpenMenu();
                    Next(1, 3.0f);
                    break;
                case 1:
                    Log.Msg("自检：页签概况 " + NativeMenu.SelfTestTabInfo());
                    Log.Msg("自检：页签 #0 子树" + NativeMenu.SelfTestDump(0));
                    Log.Msg("自检：页签 #1 子树" + NativeMenu.SelfTestDump(1));
                    Capture("hover_before.png");
                    Next(2, 0.8f);
                    break;
                case 2:  // dwell with the cursor on the row so the tip opens
                    NativeMenu.SelfTestHover(1, true);
                    Next(3, 0.8f);
                    break;
                case 3:
                    Capture("hover_on.png");
                    Next(7, 0.6f);
                    break;
                case 7:  // release: the tip must go away instead of sticking
                    NativeMenu.SelfTestHover(1, false);
                    Next(5, 0.6f);
                    break;
                case 5:
                    Capture("hover_off.png");
                    Next(8, 0.6f);
                    break;
                default:
                    Log.Msg("自检：悬停测试结束，退出");
                    _selfTestStage = 99;
                    Application.Quit();
                    break;
            }
        }

        private void RunClassicTest()
        {
            switch (_selfTestStage)
            {
                case 0:
                    // Uses `MenuUI` directly instead of `OpenMenu`, so this test always runs in
                    // the classic window whatever `NativeUIEnabled` says.
                    if (_languageEntry != null) _languageEntry.Value = MenuLanguage.English;
                    Localization.DetectLanguage();
                    MenuUI.Open();
                    Next(1, 2.5f);
                    break;
                case 1:
                    Capture("ui_classic_en.png");
                    Next(2, 0.8f);
                    break;
                case 2:
                    // Writing the entry alone does not redraw the open window;
                    // `SelfTestRelocalize` is called right after so stage 3 captures Chinese text.
                    if (_languageEntry != null) _languageEntry.Value = MenuLanguage.Chinese;
                    MenuUI.SelfTestRelocalize();
                    Next(3, 1.2f);
                    break;
                case 3:
                    Capture("ui_classic_zh.png");
                    Next(4, 0.8f);
                    break;
                case 4:
                    // Back to English, so nothing else in this session sees Chinese.
                    if (_languageEntry != null) _languageEntry.Value = MenuLanguage.English;
                    MenuUI.Close();
                    Log.Msg("自检：经典窗口已关闭，准备退出");
                    Next(5, 1.0f);
                    break;
                default:
                    Application.Quit();
                    _selfTestStage = 99;
                    break;
            }
        }

        // Opens and closes the menu twice to compare what the second open draws.
        private void RunReopenTest()
        {
            // `modmenu_open1.png` and `modmenu_open2.png` are taken with the same 3-second settle
            // after each open, so the two can be compared directly.
            switch (_selfTestStage)
            {
                case 0:
                    Capture("modmenu_mainmenu.png");
                    Next(1, 2.0f);
                    break;
                case 1:
                    OpenMenu();
                    Next(2, 3.0f);
                    break;
                case 2:
                    Capture("modmenu_open1.png");
                    Next(3, 1.0f);
                    break;
                case 3:
                    NativeMenu.SelfTestClose();
                    Next(4, 2.0f);
                    break;
                case 4:
                    Capture("modmenu_closed.png");
                    Next(5, 1.0f);
                    break;
                case 5:
                    OpenMenu();
                    Next(6, 3.0f);
                    break;
                case 6:
                    Capture("modmenu_open2.png");
                    Next(7, 1.5f);
                    break;
                default:
                    Log.Msg("自检：两次打开均已截图，退出");
                    _selfTestStage = 99;
                    Application.Quit();
                    break;
            }
        }

        /// <summary>
        /// Each stage sets the next stage and the wait before it; the wait is measured in unscaled
        /// realtime, so a paused `timeScale` does not stall the tests.
        /// </summary>
        private void Next(int stage, float delay)
        {
            _selfTestStage = stage;
            _selfTestAt = Time.realtimeSinceStartup + delay;
        }

        private void Capture(string fileName)
        {
            try
            {
                // In a built player `Application.dataPath` is the game's data folder, so ".." puts
                // `UserData` next to the executable; `CreateDirectory` does nothing if the folder
                // already exists.
                var dir = Path.Combine(Application.dataPath, "..", "UserData");
                Directory.CreateDirectory(dir);
                var p = Path.Combine(dir, fileName);
                // Unity writes the file at the end of the frame, so the log line below can appear
                // before the file exists. A failure is only logged, and the caller's `Next` still
                // advances.
                ScreenCapture.CaptureScreenshot(p);
                Log.Msg("自检：截图已写入 " + p);
            }
            catch (Exception e) { Log.Warning("自检截图失败: " + e.Message); }
        }

        public override void OnGUI()
        {
            var e = Event.current;
            // `keyboardControl == 0` means no IMGUI control has keyboard focus, so typing the
            // hotkey's letter into a text field does not open the menu.
            if (e != null && e.type == EventType.KeyDown
                && !AnyVisible
                && GUIUtility.keyboardControl == 0
                && e.keyCode == _hotkey)
            {
                ToggleMenu();
                // Consumes the event so later `OnGUI` handlers in the same pass do not also react
                // to the key.
                e.Use();
            }

            try
            {
                MenuUI.Draw();
            }
            catch (Exception ex)
            {
                Log?.Error("绘制菜单异常: " + ex);
                // Hiding the classic window after a draw exception stops the same error from being
                // logged every GUI pass.
                MenuUI.Visible = false;
            }
        }
    }
}
