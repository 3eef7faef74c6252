/*
 * Draws a draggable settings window with Unity IMGUI and sends every edit through ChangeSet, where
 * it stays pending until Save applies it or Revert drops it. Draw runs on each OnGUI pass. It
 * handles Escape, scales the canvas from a 1440×900 base, clamps the window onto the canvas and
 * calls DrawWindow, which paints the header, sidebar, content and footer in that order. The
 * content pane shows either the selected category's rows, with only the visible ones drawn, or
 * search hits grouped by category. DrawControl picks an editor that fits each value type. All
 * state is static, Open must run before Draw, and text being typed into a focused field lives in
 * buffers keyed by category, entry and slot.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Globalization;
using UnityEngine;

namespace BetterModMenu
{
    /// <summary>
    /// 菜单 UI 绘制与交互。
    /// 使用 IMGUI（OnGUI）构建，按画布坐标布局（按屏幕分辨率缩放后），可拖动。
    /// </summary>
    internal static class MenuUI
    {
        /// <summary>
        /// Canvas-space window size. All layout inside DrawWindow uses these unscaled units, and
        /// Draw multiplies them by the screen scale through GUI.matrix.
        /// </summary>
        internal const float W = 1120f, H = 700f;
        /// <summary>
        /// Height of the header band, which is also the only area that starts a window drag.
        /// </summary>
        private const float HeaderH = 62f;
        /// <summary>
        /// Footer height; the body area therefore ends at H - FooterH = 642.
        /// </summary>
        private const float FooterH = 58f;
        /// <summary>
        /// Sidebar width; the content column starts at SidebarW + 20 = 272.
        /// </summary>
        private const float SidebarW = 252f;
        /// <summary>
        /// Vertical pitch of one entry row. The painted row is 54 tall, which leaves a 6 px gap,
        /// and the visible-row math in DrawCategoryEntries depends on this pitch.
        /// </summary>
        private const float RowH = 60f;
        /// <summary>
        /// Reused as the search box height, the close button size, the control height and the
        /// height of a category header in search results.
        /// </summary>
        private const float SectionH = 28f;

        /// <summary>
        /// Window position in canvas units. GUI.Window returns it moved after a drag, and Draw
        /// clamps it again on every pass.
        /// </summary>
        private static Rect _window = new Rect(0f, 0f, W, H);
        private static Vector2 _sideScroll;
        private static Vector2 _contentScroll;
        /// <summary>
        /// Category shown in the content pane. After each ConfigModel.Refresh it is found again by
        /// Identifier.
        /// </summary>
        private static ModCategory _selected;
        /// <summary>
        /// A non-empty value switches the content pane from the selected category to search
        /// results.
        /// </summary>
        private static string _search = string.Empty;
        /// <summary>
        /// Set when a close is requested while changes are pending. The footer then shows only
        /// Discard &amp; close and Back, and a second Escape or close-button press closes.
        /// </summary>
        private static bool _confirmClose;
        /// <summary>
        /// Status line text. While changes are pending it is shown with no time limit; otherwise it
        /// is shown only until _statusUntil.
        /// </summary>
        private static string _status = string.Empty;
        /// <summary>
        /// Expiry time in Time.unscaledTime, so the status still runs out while the game is paused
        /// or time-scaled.
        /// </summary>
        private static float _statusUntil;

        internal static bool Visible;
        private static bool _initialized;
        /// <summary>
        /// Frame of the last Toggle, so a hotkey seen twice in one frame opens or closes the menu
        /// only once.
        /// </summary>
        private static int _lastToggleFrame = -1;
        /// <summary>
        /// Text of focused fields while the user types, keyed by KeyFor. A key is dropped as soon
        /// as its field loses focus, so the field shows the model value again.
        /// </summary>
        private static readonly Dictionary<string, string> _buffers = new Dictionary<string, string>();
        /// <summary>
        /// Cursor state saved by Open and put back by Close.
        /// </summary>
        private static bool _prevCursorVisible;
        private static CursorLockMode _prevLockState;
        // Open 时触发的那次滚轮会把布局值推过一轮；这一轮内的鼠标事件统一视为无输入。
        private static int _openFrame = -10;
        /// <summary>
        /// Set by Open so that the first Draw fills the glyph atlas before any text is drawn.
        /// </summary>
        private static bool _warmupPending;
        // 搜索候选 + 缓存文本（避免每帧重算产生 GC）
        private static string _cachedSearch;
        /// <summary>
        /// Search hits for _cachedSearch. A null value forces a rebuild on the next search draw.
        /// </summary>
        private static List<ModEntry> _searchHits;
        /// <summary>
        /// Cached header subtitle. It is cleared on Open and after a language change so the entry
        /// count and language stay current.
        /// </summary>
        private static string _headerSub;

        /// <summary>
        /// Returns the Chinese or English text for the current menu language.
        /// </summary>
        private static string L(string zh, string en) { return Localization.Pick(zh, en); }

        /// <summary>打开或恢复菜单后，这一轮内（含 OnGUI 重放）的滚轮/点击事件都视为无效。</summary>
        private static bool InputBlocked { get { return Time.frameCount <= _openFrame + 1; } }

        // ---------- Lifecycle ----------

        internal static void Toggle()
        {
            if (Time.frameCount == _lastToggleFrame) return; // 防止同一帧处理多个 KeyDown
            // Records this frame before acting, so a later call in the same frame returns early.
            _lastToggleFrame = Time.frameCount;
            if (Visible) Close();
            else Open();
        }

        internal static void Open()
        {
            string prevId = _selected != null ? _selected.Identifier : null; // 游戏内重新打开：保留上次浏览位置
            // Refresh rebuilds the category list, so the old selection is looked up again by
            // Identifier. It falls back to the first category, or to null when there are none.
            ConfigModel.Refresh();
            _selected = ConfigModel.Categories.FirstOrDefault(c => c.Identifier == prevId) ?? ConfigModel.Categories.FirstOrDefault();
            _contentScroll = Vector2.zero;
            _sideScroll = Vector2.zero;
            _search = string.Empty;
            _confirmClose = false;
            _status = string.Empty;
            // Clearing the buffers and the search cache makes every field and result list rebuild
            // from the refreshed model.
            _buffers.Clear();
            _searchHits = null;
            _headerSub = null;
            _warmupPending = true;
            Visible = true;
            // Marks the opening frame for InputBlocked, so the input that opened the menu can't
            // also hit a control.
            _openFrame = Time.frameCount;

            // Saves the cursor state before forcing a free, visible cursor. Toggle alternates Open
            // and Close, which keeps these saved values from being overwritten by the forced ones.
            _prevCursorVisible = Cursor.visible;
            _prevLockState = Cursor.lockState;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            ModMenuMod.Log?.Msg("菜单已打开：共 " + ConfigModel.Categories.Count + " 个分类 / " + ConfigModel.EntryCount + " 项配置");
        }

        internal static void Close()
        {
            // Pending ChangeSet edits are left as they are. Only the Discard & close path reverts
            // them before calling this.
            Visible = false;
            _confirmClose = false;
            _buffers.Clear();
            Cursor.visible = _prevCursorVisible;
            Cursor.lockState = _prevLockState;
        }

        internal static void Draw()
        {
            if (!Visible) return;
            Theme.Ensure();
            if (Event.current == null) return;
            // Runs once per Open, on the first pass that has an event, before any label is drawn.
            if (_warmupPending) { _warmupPending = false; WarmupFonts(); }

            // Keys are handled before layout, so Escape is consumed before any control sees it.
            HandleKeys();

            float s = Mathf.Clamp(Mathf.Min(Screen.width / 1440f, Screen.height / 900f), 0.75f, 2f); // 以 1440×900 为基准的界面缩放
            // Canvas size in unscaled units. At 1920×1080, s = min(1.333, 1.2) = 1.2, which gives
            // a 1600×900 canvas. At 1280×720, s = 0.8, which also gives 1600×900.
            float vw = Screen.width / s, vh = Screen.height / s; // 画布尺寸
            if (!_initialized)
            {
                // Centers the window only on the first Draw; later opens keep the dragged
                // position.
                _window = new Rect((vw - W) * 0.5f, (vh - H) * 0.5f, W, H);
                _initialized = true;
            }
            // Keeps the window on the canvas after drags or resolution changes. If the canvas is
            // smaller than the window, Max(0, …) pins it to the top-left.
            _window.x = Mathf.Clamp(_window.x, 0f, Mathf.Max(0f, vw - W));
            _window.y = Mathf.Clamp(_window.y, 0f, Mathf.Max(0f, vh - H));

            Matrix4x4 oldMatrix = GUI.matrix;
            // Scales all IMGUI drawing and mouse coordinates by s. The previous matrix is restored
            // right after the window is drawn.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1f));
            // Dims the whole canvas behind the window.
            Theme.Rect(new Rect(0f, 0f, vw, vh), Theme.Dim);
            // The window id has to be the same on every pass for IMGUI to track the window and its
            // drag.
            _window = GUI.Window(5066061, _window, DrawWindow, GUIContent.none, Theme.Window);
            GUI.matrix = oldMatrix;
        }

        private static void HandleKeys()
        {
            Event e = Event.current;
            if (e == null) return;
            if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == 0) // 文本框获得焦点时不响应
            {
                if (e.keyCode == KeyCode.Escape)
                {
                    // The first Escape with pending changes only asks for confirmation. A second
                    // Escape, or any Escape with nothing pending, closes without reverting.
                    if (ChangeSet.Count > 0 && !_confirmClose) _confirmClose = true;
                    else Close();
                    e.Use();
                }
            }
        }

        // ---------- Window ----------

        private static void DrawWindow(int id)
        {
            Theme.Rect(new Rect(0f, 0f, W, H), Theme.WindowBg);
            Theme.RectOutline(new Rect(0f, 0f, W, H), Theme.Line);
            DrawHeader();
            DrawSidebar();
            DrawContent();
            DrawFooter();
            // A drag starts only from a mouse-down inside the header band; every other event goes
            // to DragWindow too, which moves the window on a drag and lets go on the release. The
            // check runs after all controls are drawn, so the search field and close button take
            // their own clicks first.
            if (Event.current.type != EventType.MouseDown || new Rect(0f, 0f, W, HeaderH).Contains(Event.current.mousePosition))
                GUI.DragWindow(new Rect(0f, 0f, 800f, HeaderH));
        }

        private static void DrawHeader()
        {
            Theme.Rect(new Rect(0f, 0f, W, HeaderH), Theme.HeaderBg);
            Theme.Rect(new Rect(0f, HeaderH - 1f, W, 1f), Theme.Line);
            Theme.Rect(new Rect(0f, 12f, 3f, 38f), Theme.Accent); // 强调色竖条
            Theme.LabelShadow(new Rect(22f, 11f, 520f, 26f), L("模组菜单", "Mod Menu"), Theme.Title);
            Rect subRect = new Rect(23f, 36f, 560f, 18f);
            string sub = _headerSub;
            // The subtitle, including the entry count, is built once and cached until Open or a
            // language rebuild clears it.
            if (sub == null) { sub = L("MIMESIS · 运行时配置 · 共 " + ConfigModel.EntryCount + " 项", "MIMESIS · runtime config · " + ConfigModel.EntryCount + " settings"); _headerSub = sub; }
            GUI.Label(subRect, sub, Theme.Subtitle);

            Rect searchRect = new Rect(824f, 17f, 218f, SectionH);
            Theme.Rect(searchRect, Theme.PanelBg);
            // The placeholder is drawn under the text field and shows only while the search text
            // is empty.
            if (string.IsNullOrEmpty(_search))
                GUI.Label(new Rect(searchRect.x + 10f, searchRect.y + 5f, searchRect.width - 16f, 20f), L("搜索配置项…", "Search settings…"), Theme.Subtitle);
            // Naming the control lets it take keyboard focus. While it has focus, HandleKeys
            // ignores Escape.
            GUI.SetNextControlName("mm_search");
            string newSearch = GUI.TextField(searchRect, _search, 64, Theme.Field);
            // Any change to the search text scrolls the results back to the top.
            if (newSearch != _search) { _search = newSearch; _contentScroll = Vector2.zero; }

            Rect closeRect = new Rect(1068f, 17f, SectionH, SectionH);
            // The same two-step close as Escape: with pending changes the first press asks for
            // confirmation and the second closes.
            if (CloseButton(closeRect)) { if (ChangeSet.Count > 0 && !_confirmClose) _confirmClose = true; else Close(); }
        }

        private static void DrawSidebar()
        {
            const float bodyTop = HeaderH;
            const float bodyBottom = H - FooterH;
            Theme.Rect(new Rect(0f, bodyTop, SidebarW, bodyBottom - bodyTop), Theme.SidebarBg);
            Theme.Rect(new Rect(SidebarW - 1f, bodyTop, 1f, bodyBottom - bodyTop), Theme.Line);
            GUI.Label(new Rect(18f, bodyTop + 12f, 200f, 18f), L("分类", "Categories"), Theme.SectionLabel);

            float viewY = bodyTop + 36f;
            // Scroll view height: 642 - 98 - 12 = 532 canvas units.
            float viewH = bodyBottom - viewY - 12f;
            Rect view = new Rect(6f, viewY, SidebarW - 12f, viewH);
            if (ConfigModel.Categories.Count == 0)
            {
                GUI.Label(new Rect(18f, viewY + 6f, 210f, 40f), L("未发现任何 MelonPreferences 分类。", "No MelonPreferences categories found."), Theme.Subtitle);
                return;
            }

            const float sideRow = 46f, sideRowPitch = 52f;
            // Each category takes a 52 px pitch for a 46 px row, plus 8 px of padding. For
            // example, 10 categories give 528 px of content, which scrolls only when taller than
            // the view.
            float contentH = ConfigModel.Categories.Count * sideRowPitch + 8f;
            // The 17 px taken off the width leaves room for the vertical scrollbar.
            Rect content = new Rect(0f, 0f, view.width - 17f, contentH);
            _sideScroll = GUI.BeginScrollView(view, _sideScroll, content, false, false);

            float y = 4f;
            foreach (ModCategory cat in ConfigModel.Categories)
            {
                Rect row = new Rect(0f, y, content.width, sideRow);
                // Inside the scroll view the mouse position is in content coordinates, so it can
                // be tested against the row rects directly.
                bool hover = row.Contains(Event.current.mousePosition);
                bool selected = cat == _selected;
                if (selected) Theme.Rect(row, Theme.RowBg);
                else if (hover) Theme.Rect(row, Theme.RowHover);
                if (selected) Theme.Rect(new Rect(0f, y, 3f, sideRow), Theme.Accent);

                // The short name is recomputed only when the column width changes. Names longer
                // than 17 characters become their first 16 characters plus an ellipsis.
                if (cat.NameWidth != content.width) { cat.NameWidth = content.width; cat.NameShort = Ellipsis(cat.DisplayName, 17); }
                GUI.Label(new Rect(14f, y + 7f, content.width - 60f, 20f), cat.NameShort ?? cat.DisplayName, selected ? Theme.SideNameOn : Theme.SideNameOff);
                int dirty = cat.PendingCount;
                // The subtitle is rebuilt only when ChangeSet.Version differs from the cached
                // version, so pending counts update after each change without formatting strings
                // every frame.
                if (cat.SubVersion != ChangeSet.Version) { cat.SubVersion = ChangeSet.Version; cat.SubText = dirty > 0 ? L(cat.Entries.Count + " 项 · " + dirty + " 项待保存", cat.Entries.Count + " settings · " + dirty + " pending") : L(cat.Entries.Count + " 项", cat.Entries.Count + " settings"); }
                GUI.Label(new Rect(14f, y + 26f, content.width - 24f, 16f), cat.SubText ?? string.Empty, dirty > 0 ? Theme.SideSubDirty : Theme.SideSubFaint);

                // An invisible button covers the whole row and is drawn after the labels. Picking
                // a category also clears the search so that category's entries show.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none))
                { _selected = cat; _contentScroll = Vector2.zero; _search = string.Empty; }
                y += sideRowPitch;
            }
            GUI.EndScrollView();
        }

        private static void DrawContent()
        {
            float left = SidebarW + 20f;
            const float headerY = HeaderH + 16f;
            const float footerTop = H - FooterH;
            // Content column width: 1120 - 272 - 22 = 826. viewH is then 642 - 78 - 14 = 550.
            float width = W - left - 22f;
            float viewH = footerTop - headerY - 14f;
            bool searching = !string.IsNullOrEmpty(_search);

            string heading = searching ? L("搜索结果", "Search results") : (_selected != null ? _selected.DisplayName : L("未选择分类", "No category selected"));
            GUI.Label(new Rect(left, headerY, width - 240f, 26f), heading, Theme.Title);
            if (!searching && _selected != null)
            {
                // Restore defaults appears only when browsing a category, not in search results.
                // The reset stays pending until Save.
                if (LinkButton(new Rect(left + width - 118f, headerY + 2f, 118f, 24f), L("恢复本类默认", "Restore defaults")))
                { ChangeSet.ResetCategory(_selected); SetStatus(L("已将 " + _selected.DisplayName + " 重置为默认值（待保存）", "Defaults restored for " + _selected.DisplayName + " (pending)")); }
            }

            float viewY = headerY + 38f;
            // 38 units are taken off for the heading, leaving a 512-unit scroll view.
            float visibleH = viewH - 38f;
            Rect view = new Rect(left, viewY, width, visibleH);
            if (searching) DrawSearchResults(view);
            else DrawCategoryEntries(view);
        }

        private static void DrawCategoryEntries(Rect view)
        {
            if (_selected == null || _selected.Entries.Count == 0)
            {
                GUI.Label(new Rect(view.x, view.y + 8f, view.width, 24f), L("该分类没有可显示的配置项。", "This category has nothing to show."), Theme.Subtitle);
                return;
            }
            // The full list height is declared even though only visible rows are drawn, so the
            // scrollbar covers every entry.
            float contentH = _selected.Entries.Count * RowH + 10f;
            // The 19 px taken off the width leaves room for the scrollbar. With the 826-unit view
            // the rows are 807 wide.
            Rect content = new Rect(0f, 0f, view.width - 19f, contentH);
            _contentScroll = GUI.BeginScrollView(view, _contentScroll, content, false, false);
            // 虚拟化：只布局/绘制可见范围内的行（几十个配置项全量重绘会明显掉帧）
            List<ModEntry> entries = _selected.Entries;
            float scrollY = _contentScroll.y;
            float viewBottom = scrollY + view.height;
            // Draws only the visible rows plus one extra row above and below. With scrollY 300 and
            // a 512-unit view: firstRow = floor(298/60) - 1 = 3 and lastRow = ceil(810/60) + 1 =
            // 15, capped at the last entry.
            int firstRow = Mathf.Max(0, Mathf.FloorToInt((scrollY - 2f) / RowH) - 1);
            int lastRow = Mathf.Min(entries.Count - 1, Mathf.CeilToInt((viewBottom - 2f) / RowH) + 1);
            // Each row is placed at 2 + i × 60, exactly where a full layout would put it, so the
            // scroll extent and positions agree.
            for (int i = firstRow; i <= lastRow; i++)
                DrawRow(content.width, 2f + i * RowH, entries[i]);
            GUI.EndScrollView();
        }

        private static void DrawSearchResults(Rect view)
        {
            // The hit list is rebuilt only when the search text differs by ordinal comparison, or
            // when Open or a language rebuild has cleared the cache.
            if (_searchHits == null || !string.Equals(_cachedSearch, _search, StringComparison.Ordinal))
            {
                _cachedSearch = _search;
                List<ModEntry> hits = new List<ModEntry>();
                // Case-insensitive substring match on the entry name, the entry identifier or the
                // category display name. A match on a category name returns all of that category's
                // entries.
                foreach (ModCategory cat in ConfigModel.Categories)
                    foreach (ModEntry e in cat.Entries)
                        if (e.Name.IndexOf(_search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            e.Identifier.IndexOf(_search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            cat.DisplayName.IndexOf(_search, StringComparison.OrdinalIgnoreCase) >= 0)
                            hits.Add(e);
                _searchHits = hits;
            }
            List<ModEntry> results = _searchHits;

            // With no hits, a message quoting the search text replaces the list.
            if (results.Count == 0)
            {
                GUI.Label(new Rect(view.x, view.y + 8f, view.width, 24f), L("没有匹配「" + _search + "」的配置项。", "No settings match \"" + _search + "\"."), Theme.Subtitle);
                return;
            }
            // 先算总高度，再画
            float totalH = 10f;
            string lastCat = null;
            // The total height is summed first because BeginScrollView needs the content size
            // before any row is drawn. Hits arrive grouped by category, so each group adds one
            // header. For example, 3 hits in 2 categories give 10 + 2×28 + 3×60 = 246.
            foreach (ModEntry e in results) { if (lastCat != e.Category.Identifier) { totalH += SectionH; lastCat = e.Category.Identifier; } totalH += RowH; }
            Rect content = new Rect(0f, 0f, view.width - 19f, totalH);
            _contentScroll = GUI.BeginScrollView(view, _contentScroll, content, false, false);
            float y = 2f;
            lastCat = null;
            foreach (ModEntry e in results)
            {
                // Draws a header and divider line whenever the category changes, following the
                // same grouping used for the height sum.
                if (lastCat != e.Category.Identifier)
                {
                    lastCat = e.Category.Identifier;
                    GUI.Label(new Rect(6f, y + 6f, content.width - 20f, 18f), e.Category.DisplayName, Theme.SectionLabel);
                    Theme.Rect(new Rect(6f, y + SectionH - 4f, content.width - 20f, 1f), Theme.Line);
                    y += SectionH;
                }
                // Unlike the category view, every hit is laid out, each one 60 units below the
                // previous.
                DrawRow(content.width, y, e);
                y += RowH;
            }
            GUI.EndScrollView();
        }

        /// <summary>按列宽粗估可显示的汉字/字母数。</summary>
        private static int FitChars(float widthPx, float fontSize)
        {
            // For example, a 353 px column at font size 15 fits floor(353/9) = 39 characters in
            // English and floor(353/14.25) = 24 in Chinese.
            float per = Localization.IsChinese ? fontSize * 0.95f : fontSize * 0.6f; // CJK 字形更宽
            // The result is kept between 6 and 160 characters, whatever the width.
            return Mathf.Clamp(Mathf.FloorToInt(widthPx / per), 6, 160);
        }

        /// <summary>数值格式化结果的缓存（避免每帧重复格式化）。</summary>
        private static string NumText(ModEntry e, double v, string fmt)
        {
            // Formats again only when the value or the format string has changed; otherwise it
            // returns the text cached on the entry.
            if (e.NumText == null || e.NumTextValue != v || e.NumFmt != fmt)
            {
                e.NumTextValue = v; e.NumFmt = fmt;
                e.NumText = v.ToString(fmt, CultureInfo.InvariantCulture);
            }
            return e.NumText;
        }

        private static void DrawRow(float width, float y, ModEntry entry)
        {
            Rect row = new Rect(0f, y, width, 54f);
            bool hover = row.Contains(Event.current.mousePosition);
            // Entries with a pending change get a warning-colored strip along their left edge.
            bool dirty = ChangeSet.IsDirty(entry);
            Theme.Rect(row, hover ? Theme.RowHover : Theme.RowBg);
            if (dirty) Theme.Rect(new Rect(0f, row.y, 2f, row.height), Theme.Warn);

            // 分界比例取整，确保标题行与控件对齐
            float splitV = Mathf.Round(width * 0.47f);
            // 名称/描述按列宽估算可显示的字符数并裁剪
            float colW = splitV - 26f;
            // The shortened name and description are recomputed only when the column width
            // changes. A 807-wide row gives splitV = round(379.29) = 379 and colW = 353.
            if (entry.NameWidth != colW)
            {
                entry.NameWidth = colW;
                entry.NameShort = Ellipsis(entry.Name, FitChars(colW, 15f));
                entry.DescWidth = colW;
                entry.DescShort = Ellipsis(entry.Comment, FitChars(colW, 13f));
            }
            GUI.Label(new Rect(14f, row.y + 7f, colW, 20f), entry.NameShort ?? entry.Name, Theme.NameStyle);
            if (!string.IsNullOrEmpty(entry.DescShort))
                GUI.Label(new Rect(14f, row.y + 29f, colW, 17f), entry.DescShort, Theme.DescStyle);
            // 类型徽章贴着分界线左侧
            GUI.Label(new Rect(splitV - 82f, row.y + 8f, 76f, 16f), entry.TypeLabel, Theme.BadgeStyle);

            // 右侧控件区：与左栏相同的比例分界（splitV）
            const float resetSize = 22f, resetGap = 10f;
            // For a 807-wide row the control starts at 389 and is 807 - 379 - 22 - 44 = 362 wide,
            // leaving room for the reset glyph at the right.
            Rect ctrlRect = new Rect(splitV + resetGap, row.y + 15f, width - splitV - resetSize - 44f, SectionH);
            // 单项重置
            Rect resetRect = new Rect(width - 32f, row.y + 17f, resetSize, resetSize);
            // The hit test runs before the glyph is drawn. The reset goes through ChangeSet, so it
            // stays pending until Save.
            if (Clickable(resetRect)) { ChangeSet.ResetEntry(entry); SetStatus(L("已重置：" + entry.Name, "Reset: " + entry.Name)); }
            GUI.Label(resetRect, "↺", Theme.Subtitle);

            DrawControl(ctrlRect, entry);
        }

        /// <summary>数值项滑块的自动范围。</summary>
        internal static void NumericRange(double v, out double min, out double max)
        {
            // Examples: 0 gives 0..100, 0.5 gives 0..1, 5 gives 0..15 and 250 gives 0..500. The
            // range comes from the current value, so it is recomputed on every pass, though a drag
            // keeps the range it began with; after dragging 5 up to 15, the next range is 0..45.
            double a = Math.Abs(v);
            bool neg = v < 0d;
            double hi, lo;
            if (a < 1e-9) { lo = 0; hi = 100; }            // 零值：有一个合理默认上界
            else if (a < 1.0) { lo = 0; hi = 1; }           // 小数 → 0..1 / -1..0
            else if (a <= 100d) { lo = 0; hi = Math.Ceiling(a * 3d); } // 小整数 → 0..3×
            else { lo = 0; hi = Math.Ceiling(a * 2d); }     // 大数 → 0..2×
            // Negative values mirror the range below zero. For example, -5 gives -15..0 and -0.5
            // gives -1..0.
            min = neg ? -hi : lo; max = neg ? 0 : hi;
        }

        // ---------- Controls ----------

        private static void DrawControl(Rect r, ModEntry entry)
        {
            Type type = entry.ValueType;
            // Each editor below reads through ChangeSet.Current and writes only through
            // ChangeSet.Set.
            object value = ChangeSet.Current(entry);

            if (type == typeof(bool))
            {
                // A value that isn't a bool is shown as off.
                bool b = value is bool && (bool)value;
                // Toggle only reports the click; the flipped value is written here.
                if (Toggle(new Rect(r.x, r.y + 2f, 100f, 24f), b)) ChangeSet.Set(entry, !b);
                return;
            }

            if (type == typeof(string))
            {
                string cur = value as string ?? string.Empty;
                string edited = TextField(r, cur, entry, 0);
                // Records a change only when the text actually differs from the current value.
                if (!ReferenceEquals(edited, cur) && edited != cur) ChangeSet.Set(entry, edited);
                return;
            }

            if (type.IsEnum)
            {
                string[] names = Enum.GetNames(type);
                if (names.Length == 0) return;
                string[] localized = new string[names.Length];
                // Display names may be localized, but the index and Enum.Parse always use the raw
                // member names.
                for (int i = 0; i < names.Length; i++) localized[i] = Localization.OptionText(entry, names[i]);
                string curName = Convert.ToString(value, CultureInfo.InvariantCulture);
                int idx = Array.IndexOf(names, curName);
                // A current value that matches no member name is shown as the first option.
                if (idx < 0) idx = 0;
                int next = Cycler(r, localized, idx);
                // Writes only when the cycler moved, parsing the raw name back into the enum type.
                if (next != idx) ChangeSet.Set(entry, Enum.Parse(type, names[next]));
                return;
            }

            if (ChangeSet.IsNumeric(value) && IsIntegral(type))
            {
                double v = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                NumericRange(v, out double min, out double max);
                // Integer types round the range ends and every result. For example, an int of 5
                // has a range of 0..15; typing 40 stores 15, and dragging to 7.5 stores 8.
                min = Math.Round(min); max = Math.Round(max);
                double sv = v;
                if (Slider(new Rect(r.x, r.y + 2f, r.width - 92f, 24f), v, min, max, true, ref sv))
                    ChangeSet.Set(entry, ConfigModel.Coerce(Math.Round(sv), type));
                // Slot 1 gives the number box its own buffer key. A parsed value that differs by
                // more than 1e-6 is clamped to the slider range, rounded and coerced to the entry
                // type.
                if (double.TryParse(NumberField(new Rect(r.x + r.width - 84f, r.y, 84f, 26f), NumText(entry, v, "0"), entry, 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) && Math.Abs(parsed - v) > 1e-6)
                    ChangeSet.Set(entry, ConfigModel.Coerce(Math.Round(Clamp(parsed, min, max)), type));
                return;
            }

            if (ChangeSet.IsNumeric(value))
            {
                double v = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                NumericRange(v, out double min, out double max);
                double sv = v;
                if (Slider(new Rect(r.x, r.y + 2f, r.width - 92f, 24f), v, min, max, false, ref sv))
                    ChangeSet.Set(entry, ConfigModel.Coerce((float)sv, type));
                // The "0.###" format shows up to three decimals, so 0.12345 appears as 0.123.
                // Only text that differs from what is shown counts as typed, so showing a rounded
                // value stages nothing. Typed values are clamped to the slider range.
                string shown = NumText(entry, v, "0.###");
                string typed = NumberField(new Rect(r.x + r.width - 84f, r.y, 84f, 26f), shown, entry, 1);
                if (typed != shown && double.TryParse(typed, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) && Math.Abs(parsed - v) > 1e-6)
                    ChangeSet.Set(entry, ConfigModel.Coerce((float)Clamp(parsed, min, max), type));
                return;
            }

            if (type == typeof(Color) || type == typeof(Color32))
            {
                // Color32 is widened to Color so both types share one hex path.
                Color c = type == typeof(Color32) ? (Color)(Color32)value : (Color)value;
                // Builds #RRGGBBAA from the rounded channels. For example, Color(1, 0.5, 0, 1)
                // becomes #FF8000FF, because 0.5 × 255 = 127.5 rounds to 128.
                string hex = "#" + Mathf.RoundToInt(c.r * 255f).ToString("X2") + Mathf.RoundToInt(c.g * 255f).ToString("X2") +
                             Mathf.RoundToInt(c.b * 255f).ToString("X2") + Mathf.RoundToInt(c.a * 255f).ToString("X2");
                Theme.Rect(new Rect(r.x, r.y + 3f, 26f, 22f), c);
                Theme.RectOutline(new Rect(r.x, r.y + 3f, 26f, 22f), Theme.Line);
                string txt = TextField(new Rect(r.x + 34f, r.y, 120f, 26f), hex, entry, 2);
                // Accepts the text with or without a leading '#'. Text that doesn't parse leaves
                // the value unchanged. Slot 2 keeps its buffer apart from the other editors.
                if (txt != hex && ColorUtility.TryParseHtmlString(txt.StartsWith("#") ? txt : "#" + txt, out Color parsed))
                    ChangeSet.Set(entry, type == typeof(Color32) ? (object)(Color32)parsed : parsed);
                return;
            }

            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion))
            {
                // Vector2 has 2 components, Vector3 has 3, and Vector4 and Quaternion have 4.
                int n = type == typeof(Vector2) ? 2 : (type == typeof(Vector3) ? 3 : 4);
                float[] comps = new float[n];
                if (value is Vector2 v2) { comps[0] = v2.x; comps[1] = v2.y; }
                else if (value is Vector3 v3) { comps[0] = v3.x; comps[1] = v3.y; comps[2] = v3.z; }
                else if (value is Vector4 v4) { comps[0] = v4.x; comps[1] = v4.y; comps[2] = v4.z; comps[3] = v4.w; }
                else if (value is Quaternion q) { comps[0] = q.x; comps[1] = q.y; comps[2] = q.z; comps[3] = q.w; }
                // Splits the width among the fields with 6 px gaps. For example, a 362-wide area
                // with 3 fields gives (362 - 12) / 3 ≈ 116.7 each.
                float fieldW = (r.width - (n - 1) * 6f) / n;
                bool changed = false;
                for (int i = 0; i < n; i++)
                {
                    // Slots 10 + i give each component its own buffer. A component counts as
                    // changed only when its text differs from the shown one and its value by more
                    // than 1e-5.
                    string shown = comps[i].ToString("0.###", CultureInfo.InvariantCulture);
                    string typed = NumberField(new Rect(r.x + i * (fieldW + 6f), r.y, fieldW, 26f), shown, entry, 10 + i);
                    if (typed != shown && float.TryParse(typed, NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed) && Math.Abs(parsed - comps[i]) > 1e-5f)
                    { comps[i] = parsed; changed = true; }
                }
                // Builds one new value from all components and writes it once, so a single Set
                // covers every edited field.
                if (changed)
                {
                    if (type == typeof(Vector2)) ChangeSet.Set(entry, new Vector2(comps[0], comps[1]));
                    else if (type == typeof(Vector3)) ChangeSet.Set(entry, new Vector3(comps[0], comps[1], comps[2]));
                    else if (type == typeof(Vector4)) ChangeSet.Set(entry, new Vector4(comps[0], comps[1], comps[2], comps[3]));
                    else ChangeSet.Set(entry, new Quaternion(comps[0], comps[1], comps[2], comps[3]));
                }
                return;
            }

            // Any other type gets a label naming the type and no editor.
            GUI.Label(new Rect(r.x, r.y + 4f, r.width, 20f), L("暂不支持此类型（" + type.Name + "）", "Unsupported type (" + type.Name + ")"), Theme.Subtitle);
        }

        // ---------- Footer ----------

        private static void DrawFooter()
        {
            const float footerTop = H - FooterH;
            Theme.Rect(new Rect(0f, footerTop, W, FooterH), Theme.HeaderBg);
            Theme.Rect(new Rect(0f, footerTop, W, 1f), Theme.Line);

            int dirty = ChangeSet.Count;
            // With changes pending, a custom status takes priority over the count. With none
            // pending, the status shows until it expires, then the saved message replaces it.
            string statusText = dirty > 0
                ? (string.IsNullOrEmpty(_status) ? L("有 " + dirty + " 项修改未保存", dirty + " unsaved change(s)") : _status)
                : (Time.unscaledTime < _statusUntil && !string.IsNullOrEmpty(_status) ? _status : L("所有修改已保存", "All changes saved"));
            // 状态指示：● 有待保存的修改 / ○ 已保存
            const float statusY = footerTop + 20f;
            GUIStyle statusStyle = dirty > 0 ? Theme.SideSubDirty : Theme.DescStyle;
            GUI.Label(new Rect(22f, statusY, 520f, 20f), (dirty > 0 ? "● " : "○ ") + statusText, statusStyle);

            // Confirm mode replaces the normal buttons, and the early return keeps Save, Revert
            // and Close from drawing.
            if (_confirmClose)
            {
                GUI.Label(new Rect(W - 470f, statusY, 180f, 20f), L("未保存的修改将丢失", "Unsaved changes will be lost"), Theme.Subtitle);
                // Discard reverts all pending changes before closing.
                if (PrimaryButton(new Rect(W - 268f, footerTop + 13f, 118f, 32f), L("放弃并关闭", "Discard & close"), true, true))
                { ChangeSet.Revert(); Close(); }
                if (GhostButton(new Rect(W - 142f, footerTop + 13f, 64f, 32f), L("返回", "Back"))) _confirmClose = false;
                return;
            }

            // Save is drawn dim and ignores clicks when nothing is pending.
            if (PrimaryButton(new Rect(W - 404f, footerTop + 13f, 96f, 32f), L("保存", "Save"), ChangeSet.Count > 0))
            {
                // Apply reports how many entries were written and how many failed. Both counts go
                // into the status line.
                ChangeSet.Apply(out int ok, out int fail);
                // 点「保存」即生效：有项修改了「显示语言」→ 直接切换菜单语言并重建
                if (Localization.DetectLanguage()) RebuildAfterLanguage();
                SetStatus(fail == 0 ? L("已保存 " + ok + " 项到 MelonPreferences", "Saved " + ok + " setting(s) to MelonPreferences") : L("已保存 " + ok + " 项，" + fail + " 项失败", "Saved " + ok + ", " + fail + " failed"));
                // Overrides SetStatus's 4-second expiry so the save result stays up for 6 seconds.
                _statusUntil = Time.unscaledTime + 6f;
            }
            if (GhostButton(new Rect(W - 300f, footerTop + 13f, 96f, 32f), L("还原", "Revert")))
            { ChangeSet.Revert(); SetStatus(L("已放弃本次修改", "Changes discarded")); _statusUntil = Time.unscaledTime + 4f; }
            if (GhostButton(new Rect(W - 196f, footerTop + 13f, 96f, 32f), L("关闭", "Close")))
            {
                // The footer Close asks for confirmation whenever changes are pending; the confirm
                // panel then offers only discard or back.
                if (ChangeSet.Count > 0) _confirmClose = true; else Close();
            }
        }

        /// <summary>自测用：重新检测语言，语言变化时重建界面。</summary>
        internal static void SelfTestRelocalize() { if (Localization.DetectLanguage()) RebuildAfterLanguage(); }

        /// <summary>菜单语言切换后，用新语言重建界面（搜索缓存 + 分类列表 + 选中状态）。</summary>
        private static void RebuildAfterLanguage()
        {
            // Refresh builds new category objects with text in the new language, so the selection
            // is found again by Identifier.
            string keep = _selected != null ? _selected.Identifier : null;
            ConfigModel.Refresh(); // 重扫配置，文本按新语言重建
            _selected = ConfigModel.Categories.FirstOrDefault(c => c.Identifier == keep) ?? ConfigModel.Categories.FirstOrDefault();
            // Clears every cached string so search hits and the header subtitle are built again in
            // the new language.
            _searchHits = null; _cachedSearch = null; _headerSub = null;
        }

        // ---------- Primitive controls ----------

        private static bool Toggle(Rect r, bool value)
        {
            // The click is tested over the whole rect before drawing. The caller flips the value.
            bool clicked = Clickable(r);
            Rect track = new Rect(r.x, r.y + 2f, 48f, 24f);
            Theme.Rect(track, value ? Theme.AccentDark : Theme.TrackBg);
            Theme.RectOutline(track, value ? Theme.Accent : Theme.Line);
            const float knob = 18f;
            // The knob sits at the right end of the track when on and at the left end when off, 3
            // px from the edge.
            Theme.Rect(new Rect(value ? track.xMax - knob - 3f : track.x + 3f, track.y + 3f, knob, knob), value ? Theme.Accent : Theme.TextFaint);
            GUI.Label(new Rect(track.xMax + 8f, r.y + 2f, 40f, 24f), value ? L("开", "On") : L("关", "Off"), value ? Theme.AccentText : Theme.SideSubFaint);
            return clicked;
        }

        // Range of the slider being dragged, taken when it was pressed.
        private static double _dragMin, _dragMax;

        private static bool Slider(Rect r, double value, double min, double max, bool integer, ref double result)
        {
            const float thumb = 10f;
            // The control id lets GetTypeForControl route mouse events to this slider and allows
            // hotControl to capture a drag.
            int id = GUIUtility.GetControlID(FocusType.Passive);
            // A captured drag keeps the range the slider had when pressed, since the callers
            // derive the range from the value the drag changes.
            if (GUIUtility.hotControl == id) { min = _dragMin; max = _dragMax; }
            Event e = Event.current;
            bool changed = false;
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    // A mouse-down inside the track jumps the value to the click point and
                    // captures the mouse.
                    if (!InputBlocked && r.Contains(e.mousePosition)) { GUIUtility.hotControl = id; _dragMin = min; _dragMax = max; result = FromX(r, e.mousePosition.x, min, max, integer); changed = true; e.Use(); }
                    break;
                case EventType.MouseDrag:
                    // While captured, drags keep updating the value even when the pointer leaves
                    // the track.
                    if (GUIUtility.hotControl == id) { result = FromX(r, e.mousePosition.x, min, max, integer); changed = true; e.Use(); }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
                    break;
            }
            // Shows the new value on the pass where it changed, and the passed-in value otherwise.
            double shown = changed ? result : value;
            // Math.Max keeps the division finite when min equals max.
            float frac = Mathf.Clamp01((float)((shown - min) / Math.Max(1e-9, max - min)));
            Theme.Rect(new Rect(r.x, r.y + r.height * 0.5f - 2f, r.width, 4f), Theme.TrackBg);
            Theme.Rect(new Rect(r.x, r.y + r.height * 0.5f - 2f, r.width * frac, 4f), Theme.Accent);
            Theme.Rect(new Rect(r.x + r.width * frac - thumb * 0.5f, r.y + r.height * 0.5f - thumb * 0.5f, thumb, thumb), Theme.Text);
            return changed;
        }

        private static double FromX(Rect r, float mouseX, double min, double max, bool integer)
        {
            // For example, with the track at x 389 and 270 wide, a mouse at 524 gives frac 0.5. On
            // a 0..15 integer slider that is 7.5, which rounds to 8.
            float frac = Mathf.Clamp01((mouseX - r.x) / Math.Max(1f, r.width));
            double v = min + frac * (max - min);
            if (integer) v = Math.Round(v);
            return v;
        }

        private static int Cycler(Rect r, string[] options, int index)
        {
            const float arrow = 24f;
            // The cycler is capped at 340 units wide. At that width the middle field is 340 - 48 -
            // 8 = 284 units.
            float mid = Mathf.Min(r.width, 340f);
            Rect b1 = new Rect(r.x, r.y, arrow, 26f);
            Rect field = new Rect(r.x + arrow + 4f, r.y, mid - arrow * 2f - 8f, 26f);
            Rect b2 = new Rect(field.xMax + 4f, r.y, arrow, 26f);
            // Wraps at both ends. With 3 options, left from index 0 goes to 2 and right from index
            // 2 goes to 0.
            if (Clickable(b1)) index = (index - 1 + options.Length) % options.Length;
            if (Clickable(b2)) index = (index + 1) % options.Length;
            Theme.Rect(b1, Theme.PanelBg); Theme.RectOutline(b1, Theme.Line); GUI.Label(b1, "◀", Theme.ArrowBtn);
            Theme.Rect(b2, Theme.PanelBg); Theme.RectOutline(b2, Theme.Line); GUI.Label(b2, "▶", Theme.ArrowBtn);
            Theme.Rect(field, Theme.PanelBg); Theme.RectOutline(field, Theme.Line);
            // Option text is cut to 30 characters. An empty list shows "-".
            GUI.Label(field, Ellipsis(options.Length > 0 ? options[index] : "-", 30), Theme.BodyCenter);
            return index;
        }

        private static string TextField(Rect r, string value, ModEntry entry, int slot)
        {
            string key = KeyFor(entry, slot);
            Theme.Rect(r, Theme.PanelBg);
            Theme.RectOutline(r, GUI.GetNameOfFocusedControl() == key ? Theme.Accent : Theme.Line);
            // Without focus the buffer is dropped, so the field shows the current value passed in.
            bool focused = GUI.GetNameOfFocusedControl() == key;
            if (!focused) _buffers.Remove(key);
            if (!_buffers.TryGetValue(key, out string buffer)) buffer = value ?? string.Empty;
            GUI.SetNextControlName(key);
            // While focused, the field edits the buffered text, so typing isn't replaced by the
            // model value between passes. Input is limited to 200 characters.
            string edited = GUI.TextField(r, focused ? buffer : (value ?? string.Empty), 200, Theme.Field);
            if (focused) _buffers[key] = edited;
            return edited;
        }

        /// <summary>数值输入框：未聚焦时右对齐显示，聚焦时左对齐编辑；按 Enter 结束编辑。</summary>
        private static string NumberField(Rect r, string display, ModEntry entry, int slot)
        {
            string key = KeyFor(entry, slot);
            Theme.Rect(r, Theme.PanelBg);
            Theme.RectOutline(r, GUI.GetNameOfFocusedControl() == key ? Theme.Accent : Theme.Line);
            bool focused = GUI.GetNameOfFocusedControl() == key;
            if (!focused) _buffers.Remove(key);
            // The buffer starts from the formatted display text the first time the field has
            // focus.
            if (!_buffers.TryGetValue(key, out string buffer)) buffer = display;
            // 两态各用专用风格：未聚焦右对齐（与滑块数值对齐），聚焦左对齐（文本编辑）
            GUIStyle fieldStyle = focused ? Theme.Field : Theme.FieldRight;
            GUI.SetNextControlName(key);
            // Input is limited to 32 characters.
            string edited = GUI.TextField(r, focused ? buffer : display, 32, fieldStyle);
            if (focused) _buffers[key] = edited;
            // Enter 提交：保留缓冲文本供本轮解析，下一轮清除并显示右对齐值
            if (focused && Event.current.type == EventType.KeyDown && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter))
            { _buffers.Remove(key); GUI.FocusControl(null); Event.current.Use(); }
            // Returns the edited text whether or not it parses. Callers use TryParse, so
            // half-typed input such as "-" changes nothing.
            return edited;
        }

        /// <summary>
        /// Slots keep each entry's editors apart: 0 for text, 1 for the number box, 2 for color,
        /// and 10 to 13 for vector components.
        /// </summary>
        private static string KeyFor(ModEntry entry, int slot) { return "mm_" + entry.Category.Identifier + "_" + entry.Identifier + "_" + slot; }

        private static bool Clickable(Rect r)
        {
            // Returns false during InputBlocked frames, so rows, toggles and cyclers ignore the
            // input that opened the menu.
            if (InputBlocked) return false;
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        private static bool PrimaryButton(Rect r, string text, bool enabled, bool danger = false)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            // A disabled button gets the panel fill. Danger buttons stay red, and other buttons
            // brighten on hover.
            Color fill = !enabled ? Theme.PanelBg : (danger ? Theme.Danger : (hover ? Theme.Accent : Theme.AccentDark));
            Theme.Rect(r, fill);
            Theme.RectOutline(r, enabled ? (danger ? Theme.Danger : Theme.Accent) : Theme.Line);
            bool clicked = GUI.Button(r, text, enabled ? (danger ? Theme.BtnDanger : Theme.BtnPrimary) : (danger ? Theme.BtnDangerDim : Theme.BtnPrimaryDim));
            // A disabled button is still drawn as a button, but its click is discarded.
            return enabled && clicked;
        }

        private static bool GhostButton(Rect r, string text)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            Theme.Rect(r, hover ? Theme.RowHover : Theme.PanelBg);
            Theme.RectOutline(r, hover ? Theme.TextDim : Theme.Line);
            return GUI.Button(r, text, hover ? Theme.BtnGhostHover : Theme.BtnGhost);
        }

        private static bool LinkButton(Rect r, string text)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            return GUI.Button(r, text, hover ? Theme.BtnLinkHover : Theme.BtnLink);
        }

        private static bool CloseButton(Rect r)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            Theme.Rect(r, hover ? Theme.Danger : Theme.PanelBg);
            return GUI.Button(r, "✕", hover ? Theme.BtnCloseHover : Theme.BtnClose);
        }

        /// <summary>绘制前预热字形图集，避免首次显示时缺字。</summary>
        private static void WarmupFonts()
        {
            // Collects every character the menu may draw into one string for Theme.Warmup.
            StringBuilder sb = new StringBuilder(4096);
            // 菜单文案 + 全部可能出现的符号，绘制前全部置入图集
            sb.Append("模组菜单分类运行时配置共项搜索配置项…所有修改已保存有项修改未保存●○")
              .Append("保存还原关闭放弃并关闭返回未保存的修改将丢失已保存项到失败已放弃本次修改已重置")
              .Append("大厅扩容房间加入优化人数上限跳跃手感前置库该分类没有可显示的配置项没有匹配的配置项")
              .Append("开关整数数值文本选项开关键重置本类默认恢复本类默认搜索结果为暂不支持此类型")
              .Append("中文部分模组有汉化英语语言菜单")
              .Append("↺◀▶✕●○（）、，。：；·「」—…&%#\"'0123456789.-+ ")
              .Append("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz");
            // Adds all category names and every entry's name, comment and type label, so
            // mod-supplied text is in the atlas too.
            List<ModCategory> cats = ConfigModel.Categories;
            for (int ci = 0; ci < cats.Count; ci++)
            {
                sb.Append(cats[ci].DisplayName);
                List<ModEntry> es = cats[ci].Entries;
                for (int ei = 0; ei < es.Count; ei++)
                    sb.Append(es[ei].Name).Append(es[ei].Comment).Append(es[ei].TypeLabel);
            }
            Theme.Warmup(sb.ToString());
        }

        /// <summary>
        /// Status messages set here expire after 4 seconds unless the caller extends _statusUntil.
        /// </summary>
        private static void SetStatus(string s) { _status = s; _statusUntil = Time.unscaledTime + 4f; }

        /// <summary>按字符数截断（超出部分以「…」提示）。</summary>
        private static string Ellipsis(string s, int max)
        {
            // Null or empty text gives an empty string.
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // For example, "ABCDEFGHIJ" with max 5 becomes "ABCD…", which keeps the result at max
            // characters.
            if (s.Length > max) return s.Substring(0, max - 1) + "…";
            return s;
        }

        private static bool IsIntegral(Type t)
        {
            // These types choose the rounded slider path in DrawControl; all other numeric types
            // use the float path.
            return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) ||
                   t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);
        }

        /// <summary>
        /// Clamps a typed number into the slider range before it is coerced.
        /// </summary>
        private static double Clamp(double v, double min, double max) { return v < min ? min : (v > max ? max : v); }
    }
}
