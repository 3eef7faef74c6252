/*
 * Gives the mod menu its shared IMGUI look: fixed colour constants, one dynamic OS font, a set of
 * text and button styles, and helpers that draw filled rectangles, outlines and shadowed labels.
 * Ensure builds the font and every style on its first call, so the style fields stay null until it
 * has run. Warmup depends on the Font that Ensure sets. Rect draws the 1×1 White texture tinted
 * through GUI.color, and RectOutline and the callers' backgrounds are built from it. BuildInfo
 * only holds constant strings.
 */
using MelonLoader;
using UnityEngine;

namespace BetterModMenu
{
    /// <summary>
    /// IMGUI 主题：深灰调色板、动态 OS 字体、文本 / 按钮样式，以及纯色块 / 描边 / 阴影文字的绘制辅助。
    /// </summary>
    internal static class Theme
    {
        // ---------------- 调色板（深灰） ----------------

        internal static readonly Color WindowBg   = new Color32(17,  18,  22,  246); // #111216 · 主面板底
        internal static readonly Color HeaderBg   = new Color32(23,  25,  30,  255); // #17191e · 顶部条
        internal static readonly Color SidebarBg  = new Color32(20,  22,  27,  255); // #14161b · 左侧 Tab
        internal static readonly Color PanelBg    = new Color32(25,  27,  33,  255); // #191b21 · 内容区
        internal static readonly Color RowBg      = new Color32(29,  32,  39,  255); // #1d2027 · 列表行底
        internal static readonly Color RowHover   = new Color32(36,  40,  49,  255); // #242831 · 鼠标悬停
        internal static readonly Color Line       = new Color32(45,  49,  59,  255); // #2d313b · 描边 / 分割线

        internal static readonly Color Text       = new Color32(228, 232, 240, 255); // 主文本
        internal static readonly Color TextDim    = new Color32(140, 148, 162, 255); // 次文本
        internal static readonly Color DescText   = new Color32(158, 167, 182, 255); // 描述（比 TextDim 亮一档，提升可读性）
        internal static readonly Color TextFaint  = new Color32(96,  103, 116, 255); // 弱，禁用态 / 副标题

        internal static readonly Color Accent     = new Color32(92,  208, 190, 255); // #5cd0be · 青绿强调
        internal static readonly Color AccentDark = new Color32(38,  92,  86,  255); // 深青绿
        internal static readonly Color Warn       = new Color32(230, 176, 86,  255); // #e6b056 · 本地改动（橙）
        internal static readonly Color Danger     = new Color32(222, 102, 102, 255); // #de6666 · 危险（红）

        internal static readonly Color TrackBg    = new Color32(44,  48,  58,  255); // 滑动条轨道（比 WindowBg 亮一档）
        /// <summary>
        /// Its 0.55 alpha is the same as the shadow tint LabelShadow uses.
        /// </summary>
        internal static readonly Color Dim        = new Color(0f, 0f, 0f, 0.55f);    // 全屏遮罩

        // ---------------- 字体 ----------------

        internal static Font Font;

        /// <summary>
        /// These are exactly the font sizes passed to Make in Ensure (11, 12, 13, 14, 15, 18), so
        /// Warmup fills the glyph textures for every size a style can draw.
        /// </summary>
        private static readonly int[] Sizes = { 11, 12, 13, 14, 15, 18 };

        /// <summary>动态字体里没有的字缺字方块。构建用字体是动态 OS 字体，得自己喂字符集。</summary>
        internal static void Warmup(string text)
        {
            // This does nothing for empty text or before Ensure has set Font.
            if (string.IsNullOrEmpty(text) || Font == null) return;
            foreach (int s in Sizes)
            {
                // If a request throws, the loop stops and the remaining sizes are not requested.
                try { Font.RequestCharactersInTexture(text, s, FontStyle.Normal); }
                catch { break; }
            }
        }

        // ---------------- 样式 ----------------

        internal static GUIStyle Title;          // 标题
        internal static GUIStyle Subtitle;       // 分区小标题（弱色）
        internal static GUIStyle SectionLabel;   // 分区号标签（次弱色，字号升到 13）
        internal static GUIStyle NameStyle;      // 行首名称
        internal static GUIStyle DescStyle;      // 行副标题（描述，次文本）
        internal static GUIStyle BadgeStyle;     // 靠右状态徽标（小号）
        internal static GUIStyle SideNameOn;     // 左标签名（开启）
        internal static GUIStyle SideNameOff;    // 左标签名（关闭）
        internal static GUIStyle SideSubFaint;   // 左标签副标题（关闭态）
        internal static GUIStyle SideSubDirty;   // 左标签副标题（有改动）
        internal static GUIStyle AccentText;     // 强调色文本（青绿）
        internal static GUIStyle BodyCenter;     // 居中正文
        internal static GUIStyle Field;          // 输入框文字 · 左对齐
        internal static GUIStyle FieldRight;     // 输入框文字 · 右对齐
        internal static GUIStyle Window;         // IMGUI Window 外壳（无背景，自绘）
        internal static GUIStyle BtnPrimary;     // 主按钮（主文本）
        internal static GUIStyle BtnPrimaryDim;  // 辅助主按钮
        internal static GUIStyle BtnDanger;      // 危险按钮（白字）
        internal static GUIStyle BtnDangerDim;   // 辅助危险按钮
        internal static GUIStyle BtnGhost;       // 幽灵按钮（次文本）
        internal static GUIStyle BtnGhostHover;  // 幽灵按钮悬停（主文本）
        internal static GUIStyle BtnLink;        // 文本按钮（次文本）
        internal static GUIStyle BtnLinkHover;   // 文本按钮悬停（青绿文字）
        internal static GUIStyle BtnClose;       // 关闭 ×（次文本）
        internal static GUIStyle BtnCloseHover;  // 关闭 × 悬停（白）
        internal static GUIStyle ArrowBtn;       // 箭头按钮

        // ---------------- 纯色块（1×1 纯白贴图，靠 color 着色） ----------------

        private static Texture2D _white;
        internal static Texture2D White
        {
            get
            {
                // This is created on first use and again whenever Unity reports the texture as
                // destroyed, since a destroyed object compares equal to null.
                if (_white == null)
                {
                    _white = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    _white.SetPixel(0, 0, Color.white);
                    _white.Apply();
                    // HideAndDontSave keeps the texture across scene loads and out of the
                    // hierarchy.
                    _white.hideFlags = HideFlags.HideAndDontSave;
                }
                return _white;
            }
        }

        private static bool _ready;

        /// <summary>只建一次字体和全部样式。</summary>
        internal static void Ensure()
        {
            if (_ready) return;
            // The flag is set before any work, so only the first call builds anything and later
            // calls return immediately.
            _ready = true;

            // 字体：按顺序查微软雅黑 UI → 普通雅黑 → 思源 / Noto → Segoe / Arial，都没有才回退到 GUI 默认字体
            Font = LoadFont(15);
            // If no OS font could be created, the current skin font is used. If that is also
            // missing, Font stays null.
            if (Font == null && GUI.skin != null) Font = GUI.skin.font;

            Title        = Make( 18, Text,     FontStyle.Bold,   TextAnchor.MiddleLeft);
            Subtitle     = Make( 12, TextDim,  FontStyle.Normal, TextAnchor.MiddleLeft);
            SectionLabel = Make( 13, TextDim,  FontStyle.Bold,   TextAnchor.MiddleLeft);
            NameStyle    = Make( 15, Text,     FontStyle.Normal, TextAnchor.MiddleLeft);
            DescStyle    = Make( 13, DescText, FontStyle.Normal, TextAnchor.MiddleLeft);
            BadgeStyle   = Make( 11, TextFaint, FontStyle.Normal, TextAnchor.MiddleRight);
            SideNameOn   = Make( 15, Text,     FontStyle.Normal, TextAnchor.MiddleLeft);
            SideNameOff  = Make( 15, TextDim,  FontStyle.Normal, TextAnchor.MiddleLeft);
            SideSubFaint = Make( 12, TextFaint, FontStyle.Normal, TextAnchor.MiddleLeft);
            SideSubDirty = Make( 12, Warn,     FontStyle.Normal, TextAnchor.MiddleLeft);
            AccentText   = Make( 12, Accent,   FontStyle.Bold,   TextAnchor.MiddleLeft);
            BodyCenter   = Make( 15, Text,     FontStyle.Normal, TextAnchor.MiddleCenter);
            Field        = Make( 14, Text,     FontStyle.Normal, TextAnchor.MiddleLeft);
            // This sets 9 px of padding left and right and 5 px top and bottom.
            Field.padding = new RectOffset(9, 9, 5, 5);
            // This is copied after the padding is set, so FieldRight inherits the same padding and
            // differs only in alignment.
            FieldRight   = new GUIStyle(Field) { alignment = TextAnchor.MiddleRight };

            // IMGUI Window 外壳：背景 / 描边自绘，这里不挂贴图
            Window = Base();
            Window.normal.background = null;
            Window.hover.background = null;
            Window.active.background = null;

            // Tint copies, so the styles derived from BtnPrimary do not share its state.
            BtnPrimary    = Make(14, Text, FontStyle.Normal, TextAnchor.MiddleCenter);
            // The primary and danger variants differ only in text colour. Because these styles
            // have no background texture, callers must draw any fill behind them.
            BtnPrimaryDim = Tint(BtnPrimary, TextFaint);
            BtnDanger     = Tint(BtnPrimary, Color.white);   // 白字
            BtnDangerDim  = Tint(BtnPrimary, TextFaint);
            BtnGhost      = Make(14, TextDim, FontStyle.Normal, TextAnchor.MiddleCenter);
            BtnGhostHover = Tint(BtnGhost, Text);
            BtnLink       = Make(13, TextDim,   FontStyle.Normal, TextAnchor.MiddleCenter);
            BtnLinkHover  = Tint(BtnLink, Accent);
            BtnClose      = Make(15, TextDim, FontStyle.Normal, TextAnchor.MiddleCenter);
            BtnCloseHover = Tint(BtnClose, Color.white);
            ArrowBtn      = Make(12, Text, FontStyle.Normal, TextAnchor.MiddleCenter);
        }

        // ---------------- 内部 ----------------

        private static GUIStyle Make(int size, Color color, FontStyle style = FontStyle.Normal, TextAnchor anchor = TextAnchor.MiddleLeft)
        {
            var s = Base();
            // Font may be null here. A GUIStyle with no font falls back to the skin's default
            // font.
            s.font = Font;
            s.fontSize = size;
            s.fontStyle = style;
            s.alignment = anchor;
            // The same colour is used for all three states, so hovering or pressing never changes
            // the text. Hover looks come from the separate *Hover styles the caller picks.
            s.normal.textColor = color;
            s.hover.textColor = color;
            s.active.textColor = color;
            return s;
        }

        private static GUIStyle Tint(GUIStyle src, Color color)
        {
            // The GUIStyle copy constructor gives a separate style, so recolouring it leaves src
            // unchanged.
            var s = new GUIStyle(src);
            s.normal.textColor = color;
            s.hover.textColor = color;
            s.active.textColor = color;
            return s;
        }

        private static GUIStyle Base()
        {
            return new GUIStyle
            {
                richText = true,
                wordWrap = false,
                clipping = TextClipping.Clip
            };
        }

        private static Font LoadFont(int size)
        {
            // 按字体族名依次回退，整组失败时再单独试第一个
            string[] names = { "Microsoft YaHei UI", "Microsoft YaHei", "Noto Sans CJK SC", "Source Han Sans SC", "Segoe UI", "Arial" };
            // The array form lets the OS choose the first installed family from the list.
            try
            {
                var f = Font.CreateDynamicFontFromOSFont(names, size);
                if (f != null) return f;
            }
            catch { }
            // If the array call returns null or throws, only the first name is tried. If that also
            // fails, the method returns null.
            try { return Font.CreateDynamicFontFromOSFont(names[0], size); } catch { }
            return null;
        }

        internal static void Rect(Rect r, Color c)
        {
            // GUI.color multiplies the white texture, so the fill comes out exactly c. The
            // previous colour is restored so later IMGUI calls are not tinted.
            var prev = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, White);
            GUI.color = prev;
        }

        internal static void RectOutline(Rect r, Color c, float t = 1f)
        {
            // This draws four strips inside r that overlap at the corners. For r = (10, 20, 100,
            // 40) and t = 1, the bottom strip is at y = 59 and the right strip at x = 109.
            Rect(new Rect(r.x, r.y, r.width, t), c);
            Rect(new Rect(r.x, r.yMax - t, r.width, t), c);
            Rect(new Rect(r.x, r.y, t, r.height), c);
            Rect(new Rect(r.xMax - t, r.y, t, r.height), c);
        }

        internal static void LabelShadow(Rect r, string text, GUIStyle style)
        {
            var prev = GUI.color;
            // GUI.color multiplies the style's text colour, so this copy comes out black at 55% of
            // the text's alpha.
            GUI.color = new Color(0f, 0f, 0f, 0.55f);
            // The shadow is drawn first, 1 px right and down, so the normal label drawn next sits
            // on top of it.
            GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), text, style);
            GUI.color = prev;
            GUI.Label(r, text, style);
        }
    }

    /// <summary>
    /// 构建信息常量
    /// </summary>
    internal static class BuildInfo
    {
        /// <summary>
        /// These are const fields, so their values are compiled into every place that uses them.
        /// </summary>
        internal const string Version = "1.5.0";
        internal const string Name = "BetterModMenu";
        internal const string Author = "modder_example";
    }
}
