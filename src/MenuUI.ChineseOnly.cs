/*
 * Draws a scaled, draggable in-game configuration window with Unity's immediate-mode GUI: a
 * category sidebar, a scrolling list of per-entry editors, and a footer with save, revert and
 * close. Open prepares the session by refreshing ConfigModel, restoring the last category,
 * clearing text buffers and caches, and freeing the cursor. Draw, called from OnGUI, then handles
 * Escape and lays out header, sidebar, content and footer inside one GUI.Window. Controls never
 * write entries directly: they read ChangeSet.Current and stage edits through ChangeSet.Set, and
 * only the footer's save button calls ChangeSet.Apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BetterModMenu
{
    /// <summary>
    /// 即时模式风格的菜单界面。与游戏自带菜单保持一致的暗色 + 绿色。
    /// 布局：左侧分类列表 | 右侧配置项｜底部显示「还原 / 保存」。
    /// </summary>
    internal static class MenuUI
    {
        /// <summary>
        /// Window size in virtual pixels, the coordinate space set by the scale matrix in Draw, not
        /// in screen pixels.
        /// </summary>
        internal const float W = 1120f;
        internal const float H = 700f;

        private const float HeaderH = 62f;
        private const float FooterH = 58f;
        private const float SidebarW = 252f;
        /// <summary>
        /// Step between entry rows; DrawRow paints each row 54 tall, so 6 pixels remain as a gap,
        /// and both content lists derive their height and visible range from this step.
        /// </summary>
        private const float RowH = 60f;
        private const float SectionH = 28f;

        /// <summary>
        /// Kept across opens, so a dragged position survives closing; _initialized lets Draw center
        /// the window only on its first call.
        /// </summary>
        private static Rect _window = new Rect(0, 0, W, H);
        private static bool _initialized;
        private static Vector2 _sideScroll;
        private static Vector2 _contentScroll;
        private static string _search = string.Empty;
        private static ModCategory _selected;
        /// <summary>
        /// Set when a close is requested while changes are staged; the footer then shows the
        /// discard and back buttons instead of save and revert.
        /// </summary>
        private static bool _confirmClose;
        private static string _status = string.Empty;
        /// <summary>
        /// Unscaled-time deadline for _status; the footer only honours it when nothing is staged.
        /// </summary>
        private static float _statusUntil;

        /// <summary>
        /// Gates Draw entirely; only Open and Close change it.
        /// </summary>
        internal static bool Visible;

        // 打开菜单的那一次点击若在同一帧被菜单响应，可能直接落到菜单的按钮上。
        // 所以菜单从「下一帧」起才接收鼠标，普通框体（textfield 等）不受影响。
        private static int _lastToggleFrame = -1;
        /// <summary>最近一次打开菜单的帧号。</summary>
        private static int _openFrame = -10;
        /// <summary>
        /// True on the frame the menu opened and on the frame after, e.g. opened on frame 100
        /// blocks frames 100 and 101; only Clickable and the slider's MouseDown check it.
        /// </summary>
        private static bool InputBlocked => Time.frameCount <= _openFrame + 1;

        /// <summary>打开 / 关闭菜单。</summary>
        internal static void Toggle()
        {
            // OnGUI 每帧可能被调多次（每个渲染通道一次）。不去重的话，
            // 按下的同一帧打开、立刻又关闭，表现为「闪一下就没了」。
            if (Time.frameCount == _lastToggleFrame) return;
            // Recording the frame before switching makes every later call in the same frame return
            // at the check above.
            _lastToggleFrame = Time.frameCount;

            if (Visible) Close();
            else Open();
        }

        internal static void Open()
        {
            // Matched by Identifier rather than by reference, so the selection carries over
            // whenever a category with the same identifier exists after Refresh.
            var prevId = _selected?.Identifier;
            ConfigModel.Refresh();
            // 优先恢复上次打开的分类，否则选第一个。
            _selected = ConfigModel.Categories.FirstOrDefault(c => c.Identifier == prevId)
                        ?? ConfigModel.Categories.FirstOrDefault();
            _contentScroll = Vector2.zero;
            _sideScroll = Vector2.zero;
            _search = string.Empty;
            _confirmClose = false;
            _status = string.Empty;
            // Dropping buffers means text typed but not committed in an earlier session never
            // reappears.
            _buffers.Clear();
            // A null hit list forces DrawSearchResults to rebuild, and a null subtitle makes
            // DrawHeader recount entries after the refresh above.
            _searchHits = null;
            _headerSub = null;
            // 打开后再预热：那一刻画面已经出来了，掉帧也看不出来。
            _warmupPending = true;
            Visible = true;
            // Feeds InputBlocked, so the click or key that opened the menu cannot land on a
            // control.
            _openFrame = Time.frameCount;

            // Saved so Close can put the cursor back exactly as the game had it.
            _prevCursorVisible = Cursor.visible;
            _prevLockState = Cursor.lockState;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            ModMenuMod.Log?.Msg($"菜单已打开：共 {ConfigModel.Categories.Count} 个分类 / {ConfigModel.EntryCount} 项配置");
        }

        internal static void Close()
        {
            // Close leaves ChangeSet untouched; staged changes stay until Revert or Apply is
            // called.
            Visible = false;
            _confirmClose = false;
            _buffers.Clear();
            Cursor.visible = _prevCursorVisible;
            Cursor.lockState = _prevLockState;
        }

        private static bool _prevCursorVisible;
        private static CursorLockMode _prevLockState;

        // ===== 总绘制 =====
        internal static void Draw()
        {
            if (!Visible) return;
            Theme.Ensure();
            // Everything below reads Event.current, so nothing is drawn on a call without an
            // event.
            if (Event.current == null) return;
            // Runs once, on the first Draw after Open, when the window is already on screen.
            if (_warmupPending)
            {
                _warmupPending = false;
                WarmupFonts();
            }

            // Handled before the window is laid out, so a used Escape event never reaches the
            // window's controls.
            HandleKeys();

            // Fits a 1440x900 design to the screen: at 1920x1080 the ratios are 1.333 and 1.2, the
            // smaller gives 1.2, so the virtual view is 1600x900; the clamp keeps the scale within
            // 0.75 to 2.
            float scale = Mathf.Clamp(Mathf.Min(Screen.width / 1440f, Screen.height / 900f), 0.75f, 2f);
            float vw = Screen.width / scale;
            float vh = Screen.height / scale;
            if (!_initialized)
            {
                // Centers the window once, e.g. at (240, 100) in the 1600x900 view above.
                _window = new Rect((vw - W) * 0.5f, (vh - H) * 0.5f, W, H);
                _initialized = true;
            }
            // 始终把窗口夹在当前可视区域内，
            // 避免窗口跑出屏幕外、再也点不到。
            _window.x = Mathf.Clamp(_window.x, 0f, Mathf.Max(0f, vw - W));
            // When the view is smaller than the window, Max(0, …) pins the window to the top-left
            // corner instead of producing an inverted clamp range.
            _window.y = Mathf.Clamp(_window.y, 0f, Mathf.Max(0f, vh - H));

            // 统一缩放：GUI.matrix 会把 OnGUI 的**输入坐标**一起变换，
            // 所以事件像素坐标和绘制坐标都在同一个虚拟空间里，无需换算。
            Matrix4x4 prev = GUI.matrix;
            // Scales drawing and mouse input together, so every rect in this class is in virtual
            // pixels.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));

            // 遮罩
            Theme.Rect(new Rect(0, 0, vw, vh), Theme.Dim);

            // GUI.Window calls DrawWindow with window-local coordinates and returns the rect,
            // which carries any drag made this frame.
            _window = GUI.Window(0x4d4d4d, _window, DrawWindow, GUIContent.none, Theme.Window);

            // Restores the matrix so later OnGUI code draws unscaled.
            GUI.matrix = prev;
        }

        private static void HandleKeys()
        {
            var e = Event.current;
            if (e == null) return;
            // keyboardControl is 0 only when no control holds keyboard focus, so Escape pressed
            // while editing a text field does not close the menu.
            if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == 0
                && e.keyCode == KeyCode.Escape)
            {
                // With staged changes the first Escape only arms the confirmation; a second press,
                // or any press with nothing staged, closes.
                if (ChangeSet.Count > 0 && !_confirmClose)
                {
                    _confirmClose = true;
                }
                else
                {
                    Close();
                }
                e.Use();
            }
        }

        // ===== 窗口 =====
        private static void DrawWindow(int id)
        {
            // Drawn first so header, sidebar, content and footer paint over it.
            Theme.Rect(new Rect(0, 0, W, H), Theme.WindowBg);
            Theme.RectOutline(new Rect(0, 0, W, H), Theme.Line, 1f);

            DrawHeader();
            DrawSidebar();
            DrawContent();
            DrawFooter();

            // 仅用顶栏作为拖拽区；拖动和松开也交给 DragWindow，窗口才会移动并释放。
            var drag = new Rect(0, 0, W, HeaderH);
            // On MouseDown the drag handle is only installed for presses inside the header, so
            // clicks elsewhere reach their controls; other event types always pass so a started
            // drag keeps moving and is released. The handle is 800 wide, leaving the search box at
            // x 824 and the close button outside it.
            if (Event.current.type != EventType.MouseDown || drag.Contains(Event.current.mousePosition))
                GUI.DragWindow(new Rect(0, 0, W - 320f, HeaderH));
        }

        // ===== 顶栏 =====
        private static void DrawHeader()
        {
            Theme.Rect(new Rect(0, 0, W, HeaderH), Theme.HeaderBg);
            Theme.Rect(new Rect(0, HeaderH - 1f, W, 1f), Theme.Line);

            // 绿色竖条
            Theme.Rect(new Rect(0, 12f, 3f, HeaderH - 24f), Theme.Accent);

            Theme.LabelShadow(new Rect(22, 11, 520, 26), "模组菜单", Theme.Title);
            // Built once per Open because Open clears _headerSub; the entry count therefore stays
            // fixed while the menu is open.
            GUI.Label(new Rect(23, HeaderH - 26f, 560, 18),
                _headerSub ??= $"MIMESIS · 运行时配置 · 共 {ConfigModel.EntryCount} 项",
                Theme.Subtitle);

            // 搜索框
            var searchRect = new Rect(824f, 17f, 218f, SectionH);
            Theme.Rect(searchRect, Theme.PanelBg);
            // Placeholder is drawn before the text field and only while the query is empty.
            if (string.IsNullOrEmpty(_search))
                GUI.Label(new Rect(searchRect.x + 10f, searchRect.y + 5f, searchRect.width - 16f, 20f),
                    "搜索配置项…", Theme.Subtitle);
            GUI.SetNextControlName("mm_search");
            // The query is capped at 64 characters.
            var ns = GUI.TextField(searchRect, _search, 64, Theme.Field);
            if (ns != _search)
            {
                _search = ns;
                // A new query changes the result list, so the old scroll offset is dropped.
                _contentScroll = Vector2.zero;
            }

            // 关闭按钮
            if (CloseButton(new Rect(W - 52f, 17f, SectionH, SectionH)))
            {
                // Same two-step close as Escape: the first click arms the confirmation when
                // changes are staged.
                if (ChangeSet.Count > 0 && !_confirmClose) _confirmClose = true;
                else Close();
            }
        }

        // ===== 左侧分类列表 =====
        private static void DrawSidebar()
        {
            float top = HeaderH;
            float bottom = H - FooterH;
            Theme.Rect(new Rect(0, top, SidebarW, bottom - top), Theme.SidebarBg);
            Theme.Rect(new Rect(SidebarW - 1f, top, 1f, bottom - top), Theme.Line);

            GUI.Label(new Rect(18f, top + 12f, 200f, 18f), "分类", Theme.SectionLabel);

            float listTop = top + 36f;
            float listH = bottom - listTop - 12f;
            var view = new Rect(6f, listTop, SidebarW - 12f, listH);

            var cats = ConfigModel.Categories;
            if (cats.Count == 0)
            {
                GUI.Label(new Rect(18f, listTop + 6f, SidebarW - 42f, 40f),
                    "未发现任何 MelonPreferences 分类。", Theme.Subtitle);
                return;
            }

            // Rows step by 52 and are 46 tall, leaving a 6-pixel gap; 8 pixels of padding surround
            // the list.
            float rowsH = cats.Count * 52f + 8f;
            var content = new Rect(0, 0, view.width - 17f, rowsH);
            _sideScroll = GUI.BeginScrollView(view, _sideScroll, content, false, false);

            float y = 4f;
            foreach (var c in cats)
            {
                var r = new Rect(0, y, content.width, 46f);
                // Inside BeginScrollView mouse positions are in scroll-content coordinates, the
                // same space as r.
                bool hover = r.Contains(Event.current.mousePosition);
                bool selected = c == _selected;

                if (selected) Theme.Rect(r, Theme.RowBg);
                else if (hover) Theme.Rect(r, Theme.RowHover);

                if (selected)
                    Theme.Rect(new Rect(0, y, 3f, 46f), Theme.Accent);

                // 名称缩短只与列表宽度有关，宽度不变就不重算。
                if (c.NameWidth != content.width)
                {
                    c.NameWidth = content.width;
                    // A fixed 17-character cap: a 20-character name shows its first 16 characters
                    // plus the ellipsis.
                    c.NameShort = Ellipsis(c.DisplayName, 17);
                }

                GUI.Label(new Rect(14f, y + 7f, content.width - RowH, 20f),
                    c.NameShort ?? c.DisplayName,
                    selected ? Theme.SideNameOn : Theme.SideNameOff);
                // The pending count is read every frame for the style choice, while the sub text
                // is rebuilt only when ChangeSet.Version moves.
                var dirty = c.PendingCount;
                // 待保存数只与 ChangeSet 版本有关，不要每帧拼接字符串
                if (c.SubVersion != ChangeSet.Version)
                {
                    c.SubVersion = ChangeSet.Version;
                    c.SubText = dirty > 0
                        ? $"{c.Entries.Count} 项 · {dirty} 项待保存"
                        : $"{c.Entries.Count} 项";
                }
                GUI.Label(new Rect(14f, y + 26f, content.width - 24f, 16f),
                    c.SubText ?? string.Empty,
                    dirty > 0 ? Theme.SideSubDirty : Theme.SideSubFaint);

                // An invisible button over the whole row, drawn after the labels; choosing a
                // category clears the search so the content pane shows that category.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    _selected = c;
                    _contentScroll = Vector2.zero;
                    _search = string.Empty;
                }

                y += 52f;
            }

            GUI.EndScrollView();
        }

        // ===== 右侧配置项 =====
        private static void DrawContent()
        {
            float x = SidebarW + 20f;
            float top = HeaderH + 16f;
            float w = W - x - 22f;
            // Content pane spans from 20 right of the sidebar to 22 from the window's right edge,
            // below the header and above the footer.
            float h = H - FooterH - top - 14f;

            bool searching = !string.IsNullOrEmpty(_search);

            string title = searching ? "搜索结果" : _selected != null ? _selected.DisplayName : "未选择分类";
            GUI.Label(new Rect(x, top, w - 240f, 26f), title, Theme.Title);

            // The category reset link is hidden during search, when no single category is shown.
            if (!searching && _selected != null &&
                LinkButton(new Rect(x + w - 118f, top + 2f, 118f, 24f), "恢复本类默认"))
            {
                // ResetCategory stages defaults through ChangeSet; nothing is written until save.
                ChangeSet.ResetCategory(_selected);
                SetStatus($"已将 {_selected.DisplayName} 重置为默认值（待保存）");
            }

            float listTop = top + 38f;
            float listH = h - 38f;
            var view = new Rect(x, listTop, w, listH);

            if (searching)
            {
                DrawSearchResults(view);
            }
            else
            {
                DrawCategoryEntries(view);
            }
        }

        // 只把**可见行**铺成控件，避免每帧绘制全部配置项。
        private static void DrawCategoryEntries(Rect view)
        {
            // A null selection is treated as an empty category.
            int n = _selected != null ? _selected.Entries.Count : 0;
            if (n == 0)
            {
                GUI.Label(new Rect(view.x, view.y + 8f, view.width, 24f), "该分类没有可显示的配置项。", Theme.Subtitle);
                return;
            }

            // Full scroll height for all n rows, even though only the visible ones are drawn.
            float contentH = n * RowH + 10f;
            var content = new Rect(0, 0, view.width - 19f, contentH);
            _contentScroll = GUI.BeginScrollView(view, _contentScroll, content, false, false);

            var list = _selected.Entries;
            float scrollY = _contentScroll.y;
            float viewBottom = scrollY + view.height;
            // Visible range padded by one row on each side; e.g. scroll 600 and view 420 give
            // first = floor(598/60) - 1 = 8 and last = ceil(1018/60) + 1 = 18, clamped to the last
            // index.
            int first = Mathf.Max(0, Mathf.FloorToInt((scrollY - 2f) / RowH) - 1);
            int last = Mathf.Min(list.Count - 1, Mathf.CeilToInt((viewBottom - 2f) / RowH) + 1);
            for (int i = first; i <= last; i++)
                DrawRow(content.width, 2f + i * RowH, list[i]);

            GUI.EndScrollView();
        }

        // ===== 全量搜索结果 =====
        // 按分类分组显示，每组前加分类标题。
        private static void DrawSearchResults(Rect view)
        {
            // Rebuilt only when the query differs ordinally from the cached one or the cache was
            // cleared by Open.
            if (_searchHits == null || !string.Equals(_cachedSearch, _search, StringComparison.Ordinal))
            {
                _cachedSearch = _search;
                var found = new List<ModEntry>();
                foreach (var c in ConfigModel.Categories)
                    foreach (var e in c.Entries)
                        if (e.Name.IndexOf(_search, StringComparison.OrdinalIgnoreCase) >= 0
                            || e.Identifier.IndexOf(_search, StringComparison.OrdinalIgnoreCase) >= 0
                            || c.DisplayName.IndexOf(_search, StringComparison.OrdinalIgnoreCase) >= 0)
                            found.Add(e);
                _searchHits = found;
            }

            var hits = _searchHits;
            if (hits.Count == 0)
            {
                GUI.Label(new Rect(view.x, view.y + 8f, view.width, 24f),
                    $"没有匹配「{_search}」的配置项。", Theme.Subtitle);
                return;
            }

            // 内容高度：分类标题 + 各行
            float contentH = 10f;
            // The height pass must insert a section header exactly where the drawing loop below
            // does, or the scroll area and the drawn rows disagree.
            string curCat = null;
            foreach (var e in hits)
            {
                // A header is added whenever the category changes between consecutive hits; hits
                // are collected category by category, so each category gets one header.
                if (curCat != e.Category.Identifier) { contentH += SectionH; curCat = e.Category.Identifier; }
                contentH += RowH;
            }

            var content = new Rect(0, 0, view.width - 19f, contentH);
            _contentScroll = GUI.BeginScrollView(view, _contentScroll, content, false, false);

            float y = 2f;
            curCat = null;
            foreach (var e in hits)
            {
                if (curCat != e.Category.Identifier)
                {
                    curCat = e.Category.Identifier;
                    GUI.Label(new Rect(6f, y + 6f, content.width - 20f, 18f), e.Category.DisplayName, Theme.SectionLabel);
                    Theme.Rect(new Rect(6f, y + 24f, content.width - 20f, 1f), Theme.Line);
                    y += SectionH;
                }
                // Every hit is drawn here, unlike DrawCategoryEntries, which limits drawing to
                // visible rows.
                DrawRow(content.width, y, e);
                y += RowH;
            }

            GUI.EndScrollView();
        }

        /// <summary>
        /// Rough character budget for a width: 300 pixels at size 15 gives floor(300 / 14.25) = 21,
        /// kept between 6 and 120.
        /// </summary>
        private static int FitChars(float widthPx, float fontSize)
        {
            return Mathf.Clamp(Mathf.FloorToInt(widthPx / (fontSize * 0.95f)), 6, 120);
        }

        /// <summary>
        /// Caches the formatted number on the entry and reformats only when the value or the format
        /// string changes.
        /// </summary>
        private static string NumText(ModEntry e, double v, string fmt)
        {
            if (e.NumText == null || e.NumTextValue != v || e.NumFmt != fmt)
            {
                e.NumTextValue = v;
                e.NumFmt = fmt;
                // Invariant culture keeps the decimal point as '.', matching the invariant
                // TryParse in DrawControl.
                e.NumText = v.ToString(fmt, CultureInfo.InvariantCulture);
            }
            return e.NumText;
        }

        private static void DrawRow(float width, float y, ModEntry entry)
        {
            var r = new Rect(0, y, width, 54f);
            bool hover = r.Contains(Event.current.mousePosition);
            // Staged entries get a warning-coloured strip along the row's left edge.
            bool dirty = ChangeSet.IsDirty(entry);

            Theme.Rect(r, hover ? Theme.RowHover : Theme.RowBg);
            if (dirty)
                Theme.Rect(new Rect(0, r.y, 2f, r.height), Theme.Warn);

            // 左侧：名称 + 说明。
            // 按可用宽度缩短，宽度不变就不重算。
            float leftW = Mathf.Round(width * 0.47f);
            float nameW = leftW - 26f;
            // Name and comment are shortened together, both keyed on the name width.
            if (entry.NameWidth != nameW)
            {
                entry.NameWidth = nameW;
                entry.NameShort = Ellipsis(entry.Name, FitChars(nameW, 15f));
                entry.DescWidth = nameW;
                entry.DescShort = Ellipsis(entry.Comment, FitChars(nameW, 13f));
            }
            GUI.Label(new Rect(14f, r.y + 7f, nameW, 20f),
                entry.NameShort ?? entry.Name, Theme.NameStyle);
            if (!string.IsNullOrEmpty(entry.DescShort))
                GUI.Label(new Rect(14f, r.y + 29f, nameW, 17f),
                    entry.DescShort, Theme.DescStyle);

            // 类型徽标
            GUI.Label(new Rect(leftW - 82f, r.y + 8f, 76f, 16f), entry.TypeLabel, Theme.BadgeStyle);

            // 右侧控件
            float rb = 22f;
            // The editor area runs from just past the left column to 66 pixels short of the row
            // end, leaving room for the reset button.
            var ctrlRect = new Rect(leftW + 10f, r.y + 15f, width - leftW - rb - 44f, SectionH);

            // 重置按钮
            var ic = new Rect(width - 32f, r.y + 17f, rb, rb);
            // Reset goes through Clickable, so it ignores clicks on the opening frames; the icon
            // label is drawn over the invisible button.
            if (Clickable(ic))
            {
                ChangeSet.ResetEntry(entry);
                SetStatus($"已重置：{entry.Name}");
            }
            GUI.Label(ic, "↺", Theme.Subtitle);

            // Drawn last so the editor's control sits on top of the row background.
            DrawControl(ctrlRect, entry);
        }

        private static void DrawControl(Rect r, ModEntry entry)
        {
            Type t = entry.ValueType;
            // Editors dispatch on the declared ValueType and show the staged value when one
            // exists.
            object cur = ChangeSet.Current(entry);

            if (t == typeof(bool))
            {
                // A value that is not a bool is shown as off.
                bool v = cur is bool b ? b : false;
                // The toggle returns true on a click, and the opposite of the shown value is
                // staged.
                if (Toggle(new Rect(r.x, r.y + 2f, 100f, 24f), v)) ChangeSet.Set(entry, !v);
                return;
            }

            if (t == typeof(string))
            {
                string cur2 = cur as string ?? string.Empty;
                var nv = TextField(r, cur2, entry, 0);
                // Staged only when the returned text actually differs from the current string.
                if (!ReferenceEquals(nv, cur2) && nv != cur2) ChangeSet.Set(entry, nv);
                return;
            }

            if (t.IsEnum)
            {
                var names = Enum.GetNames(t);
                if (names.Length == 0) return;
                string curName = Convert.ToString(cur, CultureInfo.InvariantCulture);
                int idx = Array.IndexOf(names, curName);
                // An unknown name displays the first option, but nothing is staged until an arrow
                // is clicked.
                if (idx < 0) idx = 0;
                int nidx = Cycler(r, names, idx);
                // The chosen name is parsed back into the enum type before staging.
                if (nidx != idx) ChangeSet.Set(entry, Enum.Parse(t, names[nidx]));
                return;
            }

            // Integer types are handled before the general numeric branch, which would otherwise
            // treat them as floats.
            if (ChangeSet.IsNumeric(cur) && IsIntegral(t))
            {
                double v = Convert.ToDouble(cur, CultureInfo.InvariantCulture);
                NumericRange(v, out double min, out double max);
                // Rounding makes the integer slider ends whole numbers; e.g. 0.5 gives 0..1 and
                // stays so.
                min = Math.Round(min); max = Math.Round(max);
                double result = v;
                if (Slider(new Rect(r.x, r.y + 2f, r.width - 92f, 24f), v, min, max, true, ref result))
                    ChangeSet.Set(entry, ConfigModel.Coerce(Math.Round(result), t));
                var s = NumberField(new Rect(r.x + r.width - 84f, r.y, 84f, 26f), NumText(entry, v, "0"), entry, 1);
                // Text is committed on every keystroke that parses and differs from the current
                // value by more than 0.000001, after clamping to the slider range.
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double n)
                    && Math.Abs(n - v) > 0.000001)
                {
                    double nv = Clamp(n, min, max);
                    ChangeSet.Set(entry, ConfigModel.Coerce(Math.Round(nv), t));
                }
                return;
            }

            if (ChangeSet.IsNumeric(cur))
            {
                double v = Convert.ToDouble(cur, CultureInfo.InvariantCulture);
                NumericRange(v, out double min, out double max);
                double result = v;
                // Non-integer values pass through float before Coerce, so the staged value has
                // float precision.
                if (Slider(new Rect(r.x, r.y + 2f, r.width - 92f, 24f), v, min, max, false, ref result))
                    ChangeSet.Set(entry, ConfigModel.Coerce((float)result, t));
                // Only text that differs from what is shown counts as typed, so showing a value
                // with more than three decimals stages no rounding.
                string shown = NumText(entry, v, "0.###");
                var s = NumberField(new Rect(r.x + r.width - 84f, r.y, 84f, 26f), shown, entry, 1);
                if (s != shown && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double n)
                    && Math.Abs(n - v) > 0.000001)
                {
                    // Typed values are clamped to the slider range, e.g. current 5 gives 0..15, so
                    // typing 40 stages 15.
                    double nv = Clamp(n, min, max);
                    ChangeSet.Set(entry, ConfigModel.Coerce((float)nv, t));
                }
                return;
            }

            if (t == typeof(Color) || t == typeof(Color32))
            {
                // Color32 is converted to Color so both types share one hex and swatch path.
                Color col = t == typeof(Color32) ? (Color)(Color32)cur : (Color)cur;
                // Each channel is scaled to 0..255 and written as two hex digits in R, G, B, A
                // order.
                string hex = "#" + Mathf.RoundToInt(col.r * 255f).ToString("X2") +
                             Mathf.RoundToInt(col.g * 255f).ToString("X2") +
                             Mathf.RoundToInt(col.b * 255f).ToString("X2") +
                             Mathf.RoundToInt(col.a * 255f).ToString("X2");
                var swatch = new Rect(r.x, r.y + 3f, 26f, 22f);
                Theme.Rect(swatch, col);
                Theme.RectOutline(swatch, Theme.Line, 1f);
                var s = TextField(new Rect(r.x + 34f, r.y, 120f, 26f), hex, entry, 2);
                // The leading '#' is optional when typing; the parsed colour is converted back to
                // Color32 when the entry uses it.
                if (s != hex && ColorUtility.TryParseHtmlString(s.StartsWith("#") ? s : "#" + s, out var nc))
                {
                    if (t == typeof(Color32)) ChangeSet.Set(entry, (Color32)nc);
                    else ChangeSet.Set(entry, nc);
                }
                return;
            }

            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion))
            {
                // Vector4 and Quaternion both take four cells.
                int comps = t == typeof(Vector2) ? 2 : t == typeof(Vector3) ? 3 : 4;
                float[] vals = new float[comps];
                if (cur is Vector2 v2) { vals[0] = v2.x; vals[1] = v2.y; }
                else if (cur is Vector3 v3) { vals[0] = v3.x; vals[1] = v3.y; vals[2] = v3.z; }
                else if (cur is Vector4 v4) { vals[0] = v4.x; vals[1] = v4.y; vals[2] = v4.z; vals[3] = v4.w; }
                else if (cur is Quaternion q) { vals[0] = q.x; vals[1] = q.y; vals[2] = q.z; vals[3] = q.w; }

                // Cells share the width with 6-pixel gaps, e.g. 300 wide with 4 cells gives (300 -
                // 18) / 4 = 70.5 each.
                float cellW = (r.width - (comps - 1) * 6f) / comps;
                bool changed = false;
                for (int i = 0; i < comps; i++)
                {
                    var cell = new Rect(r.x + i * (cellW + 6f), r.y, cellW, 26f);
                    string shown = vals[i].ToString("0.###", CultureInfo.InvariantCulture);
                    // Slots 10 and up give each component its own focus name and text buffer.
                    var s = NumberField(cell, shown, entry, 10 + i);
                    if (s != shown && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float nv)
                        && Mathf.Abs(nv - vals[i]) > 0.00001f)
                    {
                        vals[i] = nv;
                        changed = true;
                    }
                }
                // All cells are read first, so one Set stages a single rebuilt value even if
                // several cells changed.
                if (changed)
                {
                    if (t == typeof(Vector2)) ChangeSet.Set(entry, new Vector2(vals[0], vals[1]));
                    else if (t == typeof(Vector3)) ChangeSet.Set(entry, new Vector3(vals[0], vals[1], vals[2]));
                    else if (t == typeof(Vector4)) ChangeSet.Set(entry, new Vector4(vals[0], vals[1], vals[2], vals[3]));
                    else ChangeSet.Set(entry, new Quaternion(vals[0], vals[1], vals[2], vals[3]));
                }
                return;
            }

            // 未知类型：只读显示
            GUI.Label(new Rect(r.x, r.y + 4f, r.width, 20f), $"暂不支持此类型（{t.Name}）", Theme.Subtitle);
        }

        // ===== 底栏 =====
        private static void DrawFooter()
        {
            float top = H - FooterH;
            Theme.Rect(new Rect(0, top, W, FooterH), Theme.HeaderBg);
            Theme.Rect(new Rect(0, top, W, 1f), Theme.Line);

            int dirty = ChangeSet.Count;
            // With staged changes a non-empty status message wins over the unsaved count
            // regardless of its deadline; with nothing staged the message shows only until
            // _statusUntil.
            string text = dirty > 0
                ? (string.IsNullOrEmpty(_status) ? $"有 {dirty} 项修改未保存" : _status)
                : (Time.unscaledTime < _statusUntil && !string.IsNullOrEmpty(_status)
                    ? _status
                    : "所有修改已保存");

            var stext = dirty > 0 ? Theme.SideSubDirty : Theme.DescStyle;
            GUI.Label(new Rect(22f, top + 20f, 520f, 20f), (dirty > 0 ? "● " : "○ ") + text, stext);

            // Confirmation mode replaces the normal buttons for the rest of the footer.
            if (_confirmClose)
            {
                GUI.Label(new Rect(650f, top + 20f, 180f, 20f), "未保存的修改将丢失", Theme.Subtitle);
                // Discarding reverts staged changes before closing.
                if (PrimaryButton(new Rect(852f, top + 13f, 118f, 32f), "放弃并关闭", false, true))
                {
                    ChangeSet.Revert();
                    Close();
                }
                if (GhostButton(new Rect(978f, top + 13f, 64f, 32f), "返回"))
                    _confirmClose = false;
                return;
            }

            // 「还原 + 保存」（游戏自带菜单风格）
            if (PrimaryButton(new Rect(W - 404f, top + 13f, 96f, 32f), "保存",
                enabled: ChangeSet.Count > 0, danger: false))
            {
                // Apply reports how many entries were written and how many failed.
                ChangeSet.Apply(out int ok, out int failed);
                SetStatus(failed == 0 ? $"已保存 {ok} 项到 MelonPreferences" : $"已保存 {ok} 项，{failed} 项失败");
                // Overrides the 4-second deadline SetStatus just set, keeping the save result
                // visible for 6 seconds.
                _statusUntil = Time.unscaledTime + 6f;
            }

            if (GhostButton(new Rect(W - 300f, top + 13f, 96f, 32f), "还原"))
            {
                ChangeSet.Revert();
                SetStatus("已放弃本次修改");
                _statusUntil = Time.unscaledTime + 4f;
            }

            if (GhostButton(new Rect(W - 196f, top + 13f, 96f, 32f), "关闭"))
            {
                // The footer close arms the confirmation whenever anything is staged.
                if (ChangeSet.Count > 0) _confirmClose = true;
                else Close();
            }
        }

        // ===== 控件 =====
        private static bool Toggle(Rect r, bool value)
        {
            // Clickable covers the whole rect and returns true on a click, which is what this
            // method returns; the knob sits at the right end when on.
            bool hover = Clickable(r);
            var track = new Rect(r.x, r.y + 2f, 48f, 24f);
            Theme.Rect(track, value ? Theme.AccentDark : Theme.TrackBg);
            Theme.RectOutline(track, value ? Theme.Accent : Theme.Line, 1f);
            float k = 18f;
            Theme.Rect(new Rect(value ? track.xMax - k - 3f : track.x + 3f, track.y + 3f, k, k),
                value ? Theme.Accent : Theme.TextFaint);
            GUI.Label(new Rect(track.xMax + 8f, r.y + 2f, 40f, 24f),
                value ? "开" : "关",
                value ? Theme.AccentText : Theme.SideSubFaint);
            return hover;
        }

        // Range of the slider being dragged, taken when it was pressed.
        private static double _dragMin, _dragMax;

        private static bool Slider(Rect r, double value, double min, double max, bool integer, ref double result)
        {
            // Control IDs depend on call order, so sliders must be drawn in the same order on
            // every event for a captured drag to find its own ID.
            int id = GUIUtility.GetControlID(FocusType.Passive);
            // A captured drag keeps the range the slider had when pressed, since the callers
            // derive the range from the value the drag changes.
            if (GUIUtility.hotControl == id) { min = _dragMin; max = _dragMax; }
            var e = Event.current;
            bool drag = false;

            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (!InputBlocked && r.Contains(e.mousePosition))
                    {
                        GUIUtility.hotControl = id;
                        // Captures the range so later drag events keep it even as the value they
                        // stage changes it.
                        _dragMin = min; _dragMax = max;
                        result = FromX(r, e.mousePosition.x, min, max, integer);
                        drag = true;
                        // Using the event stops other controls under the same press from reacting.
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id)
                    {
                        result = FromX(r, e.mousePosition.x, min, max, integer);
                        drag = true;
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        // Releasing hotControl ends the drag and lets the next frame take a fresh
                        // range from the new value.
                        GUIUtility.hotControl = 0;
                        e.Use();
                    }
                    break;
            }

            // Knob position shows the dragged result during a drag, otherwise the passed value;
            // Max(1e-9, …) avoids dividing by zero for an empty range.
            float t = Mathf.Clamp01((float)(((drag ? result : value) - min) / Math.Max(1e-9, max - min)));
            Theme.Rect(new Rect(r.x, r.y + r.height * 0.5f - 2f, r.width, 4f), Theme.TrackBg);
            Theme.Rect(new Rect(r.x, r.y + r.height * 0.5f - 2f, r.width * t, 4f), Theme.Accent);
            Theme.Rect(new Rect(r.x + r.width * t - 5f, r.y + r.height * 0.5f - 5f, 10f, 10f), Theme.Text);
            return drag;
        }

        private static double FromX(Rect r, float mouseX, double min, double max, bool integer)
        {
            // Maps the mouse to 0..1 across the track, e.g. 30 percent along 0..100 gives 30;
            // integer mode rounds, and Max(1, …) guards a zero-width rect.
            float t = Mathf.Clamp01((mouseX - r.x) / Math.Max(1f, r.width));
            double v = min + t * (max - min);
            if (integer) v = Math.Round(v);
            return v;
        }

        private static int Cycler(Rect r, string[] options, int index)
        {
            float half = 24f;
            var r1 = new Rect(r.x, r.y, half, 26f);
            // The middle label fits between the two 24-pixel arrows with 4-pixel gaps and is
            // capped at 340 overall.
            var r2 = new Rect(r.x + half + 4f, r.y, Mathf.Min(r.width, 340f) - half * 2f - 8f, 26f);
            var r3 = new Rect(r2.xMax + 4f, r.y, half, 26f);
            // Arrows wrap around, e.g. with 3 options going back from index 0 gives (0 - 1 + 3) %
            // 3 = 2.
            if (Clickable(r1)) index = (index - 1 + options.Length) % options.Length;
            if (Clickable(r3)) index = (index + 1) % options.Length;
            Theme.Rect(r1, Theme.PanelBg); Theme.RectOutline(r1, Theme.Line, 1f); GUI.Label(r1, "◀", Theme.ArrowBtn);
            Theme.Rect(r3, Theme.PanelBg); Theme.RectOutline(r3, Theme.Line, 1f); GUI.Label(r3, "▶", Theme.ArrowBtn);
            Theme.Rect(r2, Theme.PanelBg); Theme.RectOutline(r2, Theme.Line, 1f);
            GUI.Label(r2, Ellipsis(options.Length > 0 ? options[index] : "-", 30), Theme.BodyCenter);
            return index;
        }

        /// <summary>
        /// 有焦点时显示临时缓冲，失焦时回显为原始值。
        /// **关键：绝不把显示串回写进缓冲**——否则 "0.25" 会经 "0.2" 回显
        /// 再取显示值 "0.2" → 变成永久截断。
        /// </summary>
        private static string TextField(Rect r, string value, ModEntry entry, int slot)
        {
            string key = KeyFor(entry, slot);
            Theme.Rect(r, Theme.PanelBg);
            Theme.RectOutline(r, GUI.GetNameOfFocusedControl() == key ? Theme.Accent : Theme.Line, 1f);
            bool focused = GUI.GetNameOfFocusedControl() == key;
            // An unfocused field drops its buffer, so the next focus starts from the current
            // value.
            if (!focused) _buffers.Remove(key);
            if (!_buffers.TryGetValue(key, out var buf)) buf = value ?? string.Empty;
            GUI.SetNextControlName(key);
            // Unfocused fields always show the passed value; input is capped at 200 characters.
            var ns = GUI.TextField(r, focused ? buf : (value ?? string.Empty), 200, Theme.Field);
            if (focused) { _buffers[key] = ns; return ns; }
            return ns;
        }

        // 数值/向量共用：同时处理 Enter 提交
        private static string NumberField(Rect r, string display, ModEntry entry, int slot)
        {
            string key = KeyFor(entry, slot);
            Theme.Rect(r, Theme.PanelBg);
            Theme.RectOutline(r, GUI.GetNameOfFocusedControl() == key ? Theme.Accent : Theme.Line, 1f);
            bool focused = GUI.GetNameOfFocusedControl() == key;
            if (!focused) _buffers.Remove(key);
            // While focused the field keeps what was typed; the display string is used only when
            // no buffer exists.
            if (!_buffers.TryGetValue(key, out var buf)) buf = display;
            // Unfocused numbers use the right-aligned style and switch to the normal field style
            // while editing.
            var style = focused ? Theme.Field : Theme.FieldRight;
            GUI.SetNextControlName(key);
            var ns = GUI.TextField(r, focused ? buf : display, 32, style);
            if (focused) _buffers[key] = ns;
            // Enter drops the buffer and the focus and uses the event; the typed text is still
            // returned so the caller commits it on this event.
            if (focused && Event.current.type == EventType.KeyDown &&
                (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter))
            {
                _buffers.Remove(key);
                GUI.FocusControl(null);
                Event.current.Use();
            }
            return ns;
        }

        private static string KeyFor(ModEntry entry, int slot)
        {
            // Unique per category, entry and slot: slot 0 strings, 1 numbers, 2 colours, 10 and up
            // vector components.
            return "mm_" + entry.Category.Identifier + "_" + entry.Identifier + "_" + slot;
        }

        private static bool Clickable(Rect r)
        {
            // Returns false during the opening frames, so no button drawn through here fires then.
            if (InputBlocked) return false;
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        private static bool PrimaryButton(Rect r, string text, bool enabled, bool danger)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            var bg = !enabled ? Theme.PanelBg : danger ? Theme.Danger : (hover ? Theme.Accent : Theme.AccentDark);
            Theme.Rect(r, bg);
            Theme.RectOutline(r, enabled ? (danger ? Theme.Danger : Theme.Accent) : Theme.Line, 1f);
            var st = !enabled ? (danger ? Theme.BtnDangerDim : Theme.BtnPrimaryDim)
                              : (danger ? Theme.BtnDanger : Theme.BtnPrimary);
            bool clicked = GUI.Button(r, text, st);
            // The non-short-circuit & means GUI.Button runs even when disabled; a click on a
            // disabled button returns false.
            return enabled & clicked;
        }

        private static bool GhostButton(Rect r, string text)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            Theme.Rect(r, hover ? Theme.RowHover : Theme.PanelBg);
            Theme.RectOutline(r, hover ? Theme.TextDim : Theme.Line, 1f);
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

        // ===== 辅助 =====
        private static void SetStatus(string s)
        {
            _status = s;
            // Every status message lasts 4 seconds unless the caller sets a later deadline.
            _statusUntil = Time.unscaledTime + 4f;
        }

        private static string Ellipsis(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // Keeps max - 1 characters plus the ellipsis, e.g. max 17 on a 20-character string
            // keeps 16; null or empty gives an empty string.
            return s.Length > max ? s.Substring(0, max - 1) + "…" : s;
        }

        private static bool IsIntegral(Type t)
        {
            // Only the eight built-in integer types count; others fall through to the float path.
            return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
                || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);
        }

        /// <summary>由当前数值推滑块范围，而不是一律 0~10。</summary>
        internal static void NumericRange(double v, out double min, out double max)
        {
            // The slider span follows the current magnitude: 0 gives 0..100, 0.5 gives 0..1, 5
            // gives 0..15 (the value sits at one third), 250 gives 0..500, -5 gives -15..0 and -0.5
            // gives -1..0.
            // Positive ranges always start at 0.
            double a = Math.Abs(v);
            bool neg = v < 0;
            double lo, hi;
            // Another case: 150 is above 100, so the span is 0..300, while 100 itself gives 0..300
            // through the times-three rule.
            if (a < 1e-9)        { lo = 0;  hi = 100; }
            else if (a < 1)      { lo = 0;  hi = 1; }
            else if (a <= 100)   { lo = 0;  hi = Math.Ceiling(a * 3); }
            else                 { lo = 0;  hi = Math.Ceiling(a * 2); }
            min = neg ? -hi : lo;
            // Negative values mirror the positive range and always end at 0.
            max = neg ? 0 : hi;
        }

        /// <summary>
        /// Used for typed numbers so they never leave the slider range.
        /// </summary>
        private static double Clamp(double v, double min, double max) => v < min ? min : (v > max ? max : v);

        /// <summary>
        /// Text buffers keyed by KeyFor; an entry survives only while its field holds focus, and
        /// Open and Close clear them all.
        /// </summary>
        private static readonly Dictionary<string, string> _buffers = new Dictionary<string, string>();
        // 搜索结果缓存：搜索词不变时直接复用
        private static List<ModEntry> _searchHits;
        /// <summary>
        /// The query the cached hits were built from, compared ordinally.
        /// </summary>
        private static string _cachedSearch;

        /// <summary>在菜单打开后把会用到的汉字和 FontSize 先烘进图集。</summary>
        private static void WarmupFonts()
        {
            // Collects the fixed interface characters plus every category name, entry name,
            // comment and type label, then hands the whole string to Theme.Warmup.
            var all = new System.Text.StringBuilder(4096);
            all.Append("模组菜单分类运行时配置共项搜索配置项…所有修改已保存有项修改未保存●○")
               .Append("保存还原关闭放弃并关闭返回未保存的修改将丢失已保存项到失败已放弃本次修改已重置")
               .Append("大厅扩容房间加入优化人数上限跳跃手感前置库该分类没有可显示的配置项没有匹配的配置项")
               .Append("开关整数数值文本选项开关键重置本类默认恢复本类默认搜索结果为暂不支持此类型")
               .Append("↺◀▶✕●○（）、，。：；·「」—…%#0123456789.-+ ")
               .Append("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz");
            var cats = ConfigModel.Categories;
            for (int i = 0; i < cats.Count; i++)
            {
                all.Append(cats[i].DisplayName);
                var list = cats[i].Entries;
                for (int j = 0; j < list.Count; j++)
                {
                    all.Append(list[j].Name);
                    all.Append(list[j].Comment);
                    all.Append(list[j].TypeLabel);
                }
            }
            Theme.Warmup(all.ToString());
        }

        /// <summary>
        /// Set by Open and cleared by the first Draw after it, so warmup runs once per open.
        /// </summary>
        private static bool _warmupPending;
        private static string _headerSub; // 「共 N 项」缓存
    }
}
