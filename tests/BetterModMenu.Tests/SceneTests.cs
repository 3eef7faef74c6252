/*
 * Builds small UI hierarchies inside scene-load callbacks, then drives the menu code by moving the
 * real-time clock and frame count by hand and pumping MelonCoroutines, so the checks run without
 * waiting. The first test loads two scenes in turn and checks where the Mods button lands and what
 * it copies. The second checks that opening the menu ends in MenuUI when NativeMenu cannot be
 * used. Checks read child names in order, so the inserted button's position matters.
 */
using System;
using System.Linq;
using System.Reflection;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace BetterModMenu.Tests
{
    /// <summary>MainMenuInjector's choices and NativeMenu's fall-back, on scenes built here with the
    /// engine stand-in.</summary>
    public class SceneTests
    {
        /// <summary>
        /// The button object is named prefix plus label, while its TextMeshProUGUI child holds the
        /// bare label, so name and text can be checked separately.
        /// </summary>
        private static Transform Group(string name, string buttonPrefix, params string[] labels)
        {
            var g = new GameObject(name, typeof(RectTransform)).transform;
            foreach (string label in labels)
            {
                var b = new GameObject(buttonPrefix + label, typeof(RectTransform), typeof(Image), typeof(Button));
                b.transform.SetParent(g, false);
                var t = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
                t.transform.SetParent(b.transform, false);
                t.GetComponent<TMP_Text>().text = label;
            }
            return g;
        }

        // The scan waits half a second between tries.
        private static void Settle()
        {
            // Each pass moves the clock past the wait before pumping coroutines, which gives the
            // scan up to three chances to run.
            for (int i = 0; i < 3; i++) { Time.realtimeSinceStartup += 0.6f; MelonCoroutines.Process(); }
        }

        private static string[] Names(Transform t) => Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name).ToArray();

        [Fact]
        public void MainMenuInjector_PicksTheAnchoredGroupTheSettingsTemplateAndTheStartSlot()
        {
            Transform menu = null, bar = null;
            SceneManager.LoadScene("MainMenu", () =>
            {
                // A five-button toolbar also sits in the scene and must stay without the copy.
                bar = Group("Toolbar", "Btn_", "One", "Two", "Three", "Four", "Five");
                menu = Group("Menu", "Btn_", "Continue", "Play Game", "Options", "Credits");
                // Gear and the relay sit on Options, the settings button, so the clone shows which
                // parts of its template carry over: Gear is kept, the relay is not.
                new GameObject("Gear", typeof(RectTransform)).transform.SetParent(menu.GetChild(2), false);
                menu.GetChild(2).gameObject.AddComponent<UIElementSfxRelay>();
            });
            MainMenuInjector.Install();
            Settle();
            // The copy lands just before Play Game, the start slot.
            Assert.Equal(new[] { "Btn_Continue", "ModMenuButton", "Btn_Play Game", "Btn_Options", "Btn_Credits" }, Names(menu));
            Transform clone = menu.GetChild(1);
            Assert.Equal("Mods", clone.GetComponentInChildren<TMP_Text>().text);
            Assert.NotNull(clone.Find("Gear"));
            Assert.Null(clone.GetComponent<UIElementSfxRelay>());
            Assert.DoesNotContain("ModMenuButton", Names(bar));

            // No start label: the first button is the slot; no settings label: the last is the template.
            // The scene load starts a scan; a second scan adds no second copy.
            SceneManager.LoadScene("TitleScreen", () =>
            {
                menu = Group("Buttons", "MenuTextButton_", "Alpha", "Beta", "Gamma");
                new GameObject("Gear", typeof(RectTransform)).transform.SetParent(menu.GetChild(2), false);
            });
            Settle();
            MainMenuInjector.Install();
            Settle();
            // Only one copy exists after both scans, and it sits first, before Alpha.
            Assert.Equal(new[] { "ModMenuButton", "MenuTextButton_Alpha", "MenuTextButton_Beta", "MenuTextButton_Gamma" }, Names(menu));
            Assert.NotNull(menu.GetChild(0).Find("Gear"));
        }

        [Fact]
        public void NativeMenu_FallsBackToTheClassicWindowWhenThePanelCannotBeBuilt()
        {
            // A settings prefab without its pages: the deferred setup throws.
            SceneManager.LoadScene("Level", () =>
            {
                var ui = new GameObject("UIManager").AddComponent<UIManager>();
                ui.canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
                ui.prefab_GameSettings = new GameObject("UIPrefab_Setting", typeof(RectTransform), typeof(UIPrefab_Setting));
                ui.prefab_GameSettings.SetActive(false);
            });
            ModMenuMod.OpenMenu();
            Assert.True(NativeMenu.Visible);
            // Two frames on, Tick runs the deferred setup, which throws; the panel hides, the
            // classic window opens and Available turns false.
            Time.frameCount += 2;
            NativeMenu.Tick();
            Assert.False(NativeMenu.Visible);
            Assert.True(MenuUI.Visible);
            Assert.False(NativeMenu.Available);
            MenuUI.Close();

            // No UI manager at all: the open goes straight to the classic window.
            typeof(NativeMenu).GetField("_failed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // With _failed cleared and an empty scene, there is no UIManager to build the panel
            // from.
            SceneManager.LoadScene("Level", () => { });
            ModMenuMod.OpenMenu();
            Assert.False(NativeMenu.Visible);
            Assert.True(MenuUI.Visible);
            MenuUI.Close();
        }
    }
}
