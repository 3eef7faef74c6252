/*
 * Drives the native menu, the title-screen Mods button and the self-test mode through the host
 * process. F9 without Shift opens the native menu, and its screen dumps are read for tabs at x 318
 * and row values at x 1794. The tests step through staging, Apply, Reset, the close prompt and
 * scrolling, and compare the screens against the preferences file to see what was really written.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace BetterModMenu.Tests
{
    /// <summary>J7, J8, the native half of J6 and J10: the menu built from the game's settings
    /// panel, the title-screen button and the self-test harness.</summary>
    public class NativeMenuTests
    {
        [Fact]
        public void J7_NativeMenuTabsRowsApplyResetBackAndScroll()
        {
            string dir = Host.NewDir();
            // Dumps in order: open; three rows changed on the Sample Tweaks tab; the text row;
            // Apply; Reset; close with edits pending; a dismissed prompt; close and confirm; then
            // the Sample Waves tab before and after a wheel scroll.
            string output = Host.Run(dir, "wait 1\nkey F9\nwait 0.2\nscreen\n"
                + "click 318 255\nwait 0.1\nclick 1335 180\nclick 1335 414\nclick 1335 336\nwait 0.1\nscreen\n"
                + "click 1335 492\nwait 0.1\nscreen\n"
                + "click 1808 951\nwait 0.1\nscreen\n"
                + "click 1618 951\nwait 0.1\nscreen\n"
                + "click 180 1008\nwait 0.1\nscreen\n"
                + "click 1133 640\nwait 0.1\nscreen\n"
                + "click 180 1008\nwait 0.1\nclick 787 640\nwait 0.1\nscreen\n"
                + "key F9\nwait 0.2\nclick 318 357\nwait 0.1\nscreen\nwheel 1248 500 -3\nwait 0.1\nscreen\n");
            var s = Host.Screens(output);
            // The tabs list the same three categories, in the same order, as the classic window.
            Assert.Equal(new[] { "318 153 Mod Menu", "318 255 Sample Tweaks", "318 357 Sample Waves" }, s[0].Where(l => l.StartsWith("318 ")));
            Assert.Contains("1248 118 Mod Menu    3 settings", s[0]);
            Assert.Contains("1248 118 Sample Tweaks    7 settings", s[1]);
            Assert.Contains("1794 180 Off", s[1]);
            Assert.Contains("1794 414 0.34", s[1]);
            Assert.Contains("1794 336 Hard", s[1]);
            Assert.Contains("3 pending", Host.Texts(s[1]));
            // Clicking the text row only shows a message pointing to the config file, and the
            // value stays Hello.
            Assert.Contains("Edit this one in the config file", Host.Texts(s[2]));
            Assert.Contains("1794 492 Hello", s[2]);
            Assert.Contains("Applied 3 change(s)", Host.Texts(s[3]));
            Assert.Contains("Enabled = false", Host.Prefs(dir));
            Assert.Contains("Mode = \"Hard\"", Host.Prefs(dir));
            // Reset stages the defaults and writes nothing until Apply.
            Assert.Contains("Defaults restored — press Apply", Host.Texts(s[4]));
            Assert.Contains("1794 180 On", s[4]);
            Assert.Contains("Closing will discard 3 pending change(s).", Host.Texts(s[5]));
            // The click at 1133 640 dismisses the prompt and keeps the staged On value.
            Assert.DoesNotContain("Cancel", Host.Texts(s[6]));
            Assert.Contains("1794 180 On", s[6]);
            Assert.Contains("160 472 Mods", s[7]);
            Assert.DoesNotContain("Apply", Host.Texts(s[7]));
            Assert.Contains("[BetterModMenu] 原生菜单已关闭\n", output);
            // Closing through the prompt discards the staged reset, so the file still holds the
            // applied false.
            Assert.Contains("Enabled = false", Host.Prefs(dir));
            Assert.Contains("876 180 Wave01", s[8]);
            // Scrolling the wheel by -3 moves Wave01 out of view and brings Wave02 up to the top
            // row.
            Assert.DoesNotContain("Wave01", Host.Texts(s[9]));
            Assert.Contains("876 153 Wave02", s[9]);
        }

        [Fact]
        public void J8_ModsButtonStandsWhereStartWasAndOpensTheMenu()
        {
            string output = Host.Run("wait 1\nscreen\nclick 160 472\nwait 0.2\nscreen\n");
            var s = Host.Screens(output);
            // Mods takes Start's old place at y 472, and the other buttons shift down 80 pixels
            // each.
            Assert.Equal(new[] { "160 472 Mods", "160 552 Start", "160 632 Settings", "160 712 Quit" }, s[0].Where(l => l.StartsWith("160 ")));
            Assert.Contains("模板: MenuTextButton_Settings，锚点: MenuTextButton_Start", output);
            Assert.Contains("原生菜单已打开", output);
            Assert.Contains("Apply", Host.Texts(s[1]));
        }

        [Fact]
        public void J6_NativeMenuAndTitleButtonFollowTheLanguage()
        {
            // On the Mod Menu tab, the click at 1335 180 changes the language row; Apply then
            // switches the menu to Chinese, and closing shows the title button in Chinese too.
            string output = Host.Run("wait 1\nkey F9\nwait 0.2\nclick 1335 180\nwait 0.1\nscreen\nclick 1808 951\nwait 0.1\nscreen\nclick 180 1008\nwait 0.1\nscreen\n");
            var s = Host.Screens(output);
            Assert.Contains("1794 180 中文(部分模组有汉化)", s[0]);
            var zh = Host.Texts(s[1]);
            Assert.Contains("模组菜单", zh);
            Assert.Contains("应用", zh);
            Assert.Contains("重置", zh);
            Assert.Contains("模组菜单    3 项", zh);
            Assert.Contains("160 472 模组", s[2]);
        }

        [Fact]
        public void J10_SelfTestRunsToItsEndWritesItsCapturesAndQuits()
        {
            string dir = Host.NewDir();
            // The self-test drives itself; the output must end with the host's quit line.
            string output = Host.Run(dir, "wait 90\nscreen\n", "--mm-selftest");
            Assert.Contains("[BetterModMenu] 自检结束，退出游戏", output);
            Assert.EndsWith("[Host] Application.Quit: the game has closed\n", output);
            foreach (string name in new[] { "mainmenu", "open", "tab2", "deny", "pending", "applied", "confirm" })
            {
                byte[] png = File.ReadAllBytes(Path.Combine(dir, "UserData", "modmenu_" + name + ".png"));
                // Each of the seven captures must begin with the first four bytes of the PNG
                // signature.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            }
        }
    }
}
