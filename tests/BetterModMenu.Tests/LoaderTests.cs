/*
 * Runs the host process and checks its log: the load lines, the inventory line that appears after
 * a delay, and which menu the hotkey opens. Order is checked by comparing IndexOf positions, and
 * the hotkey test also reads one screen dump. The last test reuses one folder for two runs so that
 * a saved hotkey carries into the next start.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace BetterModMenu.Tests
{
    /// <summary>J1 load, J2 hotkey, J9 inventory: the mod as the host loads and drives it.</summary>
    public class LoaderTests
    {
        [Fact]
        public void J1_LoadsByMelonInfoAndLogsItsLoadLine()
        {
            string dir = Host.NewDir();
            // One second is enough for the load lines and the title-screen button line to appear.
            string output = Host.Run(dir, "wait 1\n");
            Assert.Contains("[MelonLoader] BetterModMenu v1.5.0 by modder_example", output);
            Assert.Contains("[MelonLoader] SampleMod v1.0.0 by example", output);
            Assert.Contains(" v1.7.1 已加载，热键 F9，菜单语言 English", output);
            Assert.Contains("已在主菜单注入「模组」按钮", output);
        }

        [Fact]
        public void J9_LogsTheInventoryAfterAFewSeconds()
        {
            // The inventory line is absent at five seconds and present at seven; with the sample
            // mod the counts are 3 categories and 26 entries, without it 1 and 3, so the sample
            // mod adds 2 categories and 23 entries.
            string early = Host.Run("wait 5\n");
            Assert.DoesNotContain("配置清单", early);
            Assert.Contains("[BetterModMenu] 配置清单：3 个分类 / 26 项", Host.Run("wait 7\n"));
            Assert.Contains("[BetterModMenu] 配置清单：1 个分类 / 3 项", Host.Run(Host.NewDir(sampleMod: false), "wait 7\n"));
        }

        [Fact]
        public void J2_HotkeyOpensNativeFirstAndClassicWithShiftOrNativeUIOff()
        {
            string output = Host.Run("wait 1\nkey F9\nwait 0.2\nclick 180 1008\nwait 0.2\nhold LeftShift\nkey F9\nwait 0.2\n");
            // IndexOf returns -1 when a line is missing, so the checks below require all three
            // lines to be present and in this order.
            int native = output.IndexOf("原生菜单已打开"), closed = output.IndexOf("原生菜单已关闭"), classic = output.IndexOf("菜单已打开：共");
            Assert.True(native > 0 && closed > native && classic > closed, output);

            // With NativeUI off, plain F9 opens the classic window.
            string off = Host.Run(Host.NewDir(cfg: "[BetterModMenu]\nNativeUI = false\n"), "wait 1\nkey F9\nwait 0.2\n");
            Assert.Contains("菜单已打开：共 3 个分类 / 26 项配置", off);
            Assert.DoesNotContain("原生菜单已打开", off);
        }

        [Fact]
        public void Hotkey_NewNameWorksWithoutRestartAndPersists_BadNameKeepsTheOldKey()
        {
            string dir = Host.NewDir(sampleMod: false);
            // Hotkey row of the classic window: its text field, then Save.
            string setKey(string open, string name) => open + "click 1298 440\nkey Backspace\nkey Backspace\nkey Backspace\ntype " + name + "\nclick 1205 925\nkey Escape\nwait 0.1\n";
            // After F8 is saved, F9 no longer opens the native menu (no Apply button appears) and
            // F8 does, without a restart.
            string first = Host.Run(dir, setKey(Host.OpenClassic, "F8") + "key F9\nwait 0.1\nscreen\nkey F8\nwait 0.1\n");
            Assert.DoesNotContain("Apply", Host.Texts(Host.Screens(first)[0]));
            Assert.Contains("原生菜单已打开", first);
            Assert.Contains("MenuKey = \"F8\"", Host.Prefs(dir));

            // The second run starts with F8 from the file; "NotAKey" is saved as typed, but F8
            // still opens the native menu.
            string second = Host.Run(dir, setKey("wait 1\nhold LeftShift\nkey F8\nrelease LeftShift\nwait 0.2\n", "NotAKey") + "key F8\nwait 0.1\n");
            Assert.Contains("已加载，热键 F8，", second);
            Assert.Contains("MenuKey = \"NotAKey\"", Host.Prefs(dir));
            Assert.Contains("原生菜单已打开", second);
        }
    }
}
