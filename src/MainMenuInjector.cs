/*
 * Adds a mod-menu entry to the title screen by cloning an existing menu button. Install hooks
 * scene loads once and starts a scan; a scan only runs while the active scene name looks like a
 * main menu. The scan retries on a timer until it finds the main button group, the sibling buttons
 * with the most members that also contain a recognisable start or settings button. Insert copies
 * the settings button, strips the game's scripts from the copy, relabels it, rewires its click to
 * open the mod menu and places it at the start button's position. _label keeps the copy's text so
 * RefreshLabel can update it later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BetterModMenu
{
    /// <summary>
    /// 主菜单按钮注入器。
    /// 克隆主菜单按钮组中的一个按钮作为「模组」入口，插到「开始游戏」按钮所在的位置。
    /// </summary>
    internal static class MainMenuInjector
    {
        /// <summary>
        /// Used both to find an earlier copy, so a repeat scan does not inject twice, and to name
        /// the new one.
        /// </summary>
        private const string CloneName = "ModMenuButton";

        // 「开始游戏」按钮常用关键词（用于兜底定位）
        private static readonly string[] StartWords = { "开始", "開始", "start", "play", "进入", "enter" };
        // 「设置」按钮常用关键词（用于兜底定位）
        private static readonly string[] SettingsWords = { "设置", "設置", "setting", "option", "选项", "選項" };

        /// <summary>
        /// True while a ScanRoutine coroutine is running, so scene loads arriving during a scan do
        /// not start a second one.
        /// </summary>
        private static bool _scanning;
        private static bool _hooked;
        /// <summary>
        /// Points at the text of the most recent copy; stays null until an insert finds a TMP_Text,
        /// and RefreshLabel does nothing until then.
        /// </summary>
        private static TMP_Text _label;

        /// <summary>刷新主菜单按钮文字（用于直接改语言）。</summary>
        internal static void RefreshLabel()
        {
            if (_label == null) return;
            _label.text = Localization.Pick("模组", "Mods");
        }

        internal static void Install()
        {
            // The handler is added once; later calls only start a scan. If subscribing throws,
            // _hooked stays true and no retry happens.
            if (!_hooked)
            {
                _hooked = true;
                try { SceneManager.sceneLoaded += OnSceneLoaded; }
                catch (Exception e) { ModMenuMod.Log?.Warning("监听场景加载失败: " + e.Message); }
            }
            TryStartScan();
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => TryStartScan();

        private static void TryStartScan()
        {
            if (_scanning) return;
            Scene scene = SceneManager.GetActiveScene();
            if (!IsMainMenu(scene)) return;
            MelonCoroutines.Start(ScanRoutine());
        }

        private static bool IsMainMenu(Scene scene)
        {
            string name = (scene.name ?? string.Empty).ToLowerInvariant();
            // The name is lowercased before the test, so a scene named "TitleScreen" or
            // "MainMenu_01" counts as a main menu.
            return name.Contains("mainmenu") || name.Contains("title");
        }

        private static bool TryInjectByScan()
        {
            Button[] buttons = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None);
            if (buttons == null || buttons.Length == 0) return false;

            // 收集所有激活的按钮，按父级分组，取「同父级按钮最多且含有效锚点」的那组
            Transform bestParent = null;
            List<Button> bestGroup = null;
            int bestCount = 0;
            Dictionary<Transform, List<Button>> byParent = new Dictionary<Transform, List<Button>>(8);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button b = buttons[i];
                // Inactive buttons and buttons without a parent are skipped, so hidden panels
                // cannot win the group vote.
                if (b == null || !b.gameObject.activeInHierarchy) continue;
                Transform parent = b.transform.parent;
                if (parent == null) continue;
                List<Button> list;
                if (!byParent.TryGetValue(parent, out list))
                {
                    list = new List<Button>(8);
                    byParent[parent] = list;
                }
                list.Add(b);
            }

            foreach (KeyValuePair<Transform, List<Button>> kv in byParent)
            {
                // Only a strictly larger group can replace the current best, so on a tie the group
                // enumerated first is kept.
                if (kv.Value.Count <= bestCount) continue;
                // 只认含有菜单按钮名或「开始游戏 / 设置」这类字面锚点的按钮组
                bool hasLiteralAnchor = kv.Value.Any(b => b.name.IndexOf("MenuTextButton", StringComparison.OrdinalIgnoreCase) >= 0)
                    || kv.Value.Any(b => Matches(b, StartWords) || Matches(b, SettingsWords));
                if (!hasLiteralAnchor) continue;
                bestCount = kv.Value.Count;
                bestParent = kv.Key;
                bestGroup = kv.Value;
            }

            if (bestParent == null || bestGroup == null) return false;
            // A group that already holds the copy reports success, which stops the retry loop
            // without cloning again.
            if (bestParent.Find(CloneName) != null) { return true; }

            // Sorting by sibling index makes "first match" mean the topmost matching button in the
            // hierarchy.
            bestGroup.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
            Button start = bestGroup.FirstOrDefault(b => Matches(b, StartWords));
            // With no settings label, the last button in sibling order becomes the template.
            Button settings = bestGroup.FirstOrDefault(b => Matches(b, SettingsWords)) ?? bestGroup[bestGroup.Count - 1];
            if (settings == null) return false;

            // 以「设置」按钮为模板、「开始游戏」为锚点注入，其余按钮由父级 LayoutGroup 重排
            Button anchor = start ?? bestGroup[0];
            Insert(settings, anchor);
            ModMenuMod.Log?.Msg("已在主菜单注入「模组」按钮（按钮组: " + bestParent.name + "，模板: " + settings.name + "，锚点: " + (anchor != null ? anchor.name : "无") + "）");
            return true;
        }

        /// <summary>
        /// 克隆模板按钮并插到锚点 (anchor) 所在的同级位置。
        /// </summary>
        private static void Insert(Button template, Button anchor)
        {
            Transform parent = template.transform.parent;
            if (parent == null) return;

            Transform existing = parent.Find(CloneName);
            // An older copy under the same parent is destroyed at once, so the Find call and the
            // new copy never see two objects with this name.
            if (existing != null) UnityEngine.Object.DestroyImmediate(existing.gameObject);

            GameObject clone = UnityEngine.Object.Instantiate(template.gameObject, parent);
            clone.name = CloneName;
            clone.SetActive(false); // 先隐藏，布局摆好后再显示

            // 把克隆体上的游戏自定义组件全部剥掉（保留 UnityEngine 与 TMPro 自带组件），
            // 免得游戏自己的组件继续生效。
            foreach (MonoBehaviour comp in clone.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (comp == null) continue;
                string ns = comp.GetType().Namespace ?? string.Empty;
                // Button, Image and TMP text live under UnityEngine or TMPro namespaces and
                // survive; every other script on the copy or its children is removed.
                if (ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro")) continue;
                UnityEngine.Object.DestroyImmediate(comp);
            }

            // 改文字：先探测语言，再按当前语言显示（中文「模组」，否则 Mods）。
            TMP_Text text = clone.GetComponentInChildren<TMP_Text>(true);
            if (text != null)
            {
                Localization.DetectLanguage();
                _label = text;
                RefreshLabel();
            }

            // 接点击：清掉原有监听，改为打开模组菜单
            Button btn = clone.GetComponent<Button>();
            if (btn != null)
            {
                // A fresh event drops every listener copied from the template, so the copy only
                // opens the mod menu.
                btn.onClick = new Button.ButtonClickedEvent();
                btn.onClick.AddListener(ModMenuMod.OpenMenu);
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // 插位置：放到「锚点」的同级序号上，而不是父级之末
            Transform insertAt = anchor != null ? anchor.transform : template.transform;
            // Taking the anchor's index puts the copy where the anchor was and moves the anchor
            // one place down: an anchor at index 2 ends up at 3 and the copy at 2.
            clone.transform.SetSiblingIndex(insertAt.GetSiblingIndex());

            if (parent.GetComponent<LayoutGroup>() != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(parent as RectTransform);
            }
            else
            {
                // 父级没有布局组件：按锚点的尺寸和位置偏移一个按钮高度摆放克隆体
                RectTransform anchorRt = insertAt.GetComponent<RectTransform>();
                RectTransform rt = clone.GetComponent<RectTransform>();
                if (anchorRt != null && rt != null)
                {
                    rt.sizeDelta = anchorRt.sizeDelta;
                    // The copy is moved up on y by the anchor's height plus 12, so with a
                    // 40-unit-high anchor it sits 52 units above it.
                    rt.anchoredPosition = anchorRt.anchoredPosition + new Vector2(0f, anchorRt.rect.height + 12f);
                }
            }

            clone.SetActive(true);
        }

        private static bool Matches(Button b, string[] words)
        {
            string label = GetLabel(b);
            if (string.IsNullOrEmpty(label)) return false;
            string n = label.ToLowerInvariant();
            // Keywords are lowercase substrings, so "Start Game" matches "start" and "Options"
            // matches "option"; Chinese text is unchanged by lowercasing.
            for (int i = 0; i < words.Length; i++) if (n.Contains(words[i])) return true;
            return false;
        }

        private static string GetLabel(Component c)
        {
            if (c == null) return null;
            TMP_Text tmp = c.GetComponentInChildren<TMP_Text>(true);
            // TextMeshPro text is used first and Unity UI Text second; labels are trimmed, and a
            // button with no text never matches.
            if (tmp != null && !string.IsNullOrEmpty(tmp.text)) return tmp.text.Trim();
            Text uiText = c.GetComponentInChildren<Text>(true);
            return uiText != null && !string.IsNullOrEmpty(uiText.text) ? uiText.text.Trim() : null;
        }

        private static IEnumerator ScanRoutine()
        {
            _scanning = true;
            // 主菜单 UI 通常在场景加载后渐入，每 0.5s 扫描一次，最多尝试 8 次。
            for (int i = 0; i < 8; i++)
            {
                // Real-time waiting keeps the scan running even when time scale is zero; eight
                // tries at half a second each give up after about four seconds.
                yield return new WaitForSecondsRealtime(0.5f);
                // The loop stops early if the active scene is no longer a main menu.
                if (!IsMainMenu(SceneManager.GetActiveScene())) break;
                bool ok = false;
                string err = null;
                try { ok = TryInjectByScan(); }
                catch (Exception e) { err = e.Message; }
                // A failed attempt is logged and the loop goes on to the next try instead of
                // ending the coroutine.
                if (err != null) ModMenuMod.Log?.Warning("扫描注入异常: " + err);
                if (ok) { ModMenuMod.Log?.Msg("主菜单「模组」入口就绪"); break; }
            }
            _scanning = false;
        }
    }
}
