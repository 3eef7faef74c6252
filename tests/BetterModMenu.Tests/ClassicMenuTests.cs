/*
 * Drives the classic window of the example host with scripted input, then checks the screen dumps
 * that Host.Screens splits out of its output. Each test builds one script from Host.OpenClassic
 * plus clicks, keys, typed text, drags and waits, and runs it in a fresh game folder. Dumps are
 * read by index, in the order of the "screen" commands in that script. Whole "x y text" lines are
 * matched where position matters, and only the text (through Host.Texts) where it does not.
 * Host.Prefs reads the preferences file, which tells staged edits apart from saved ones.
 */
using System.Globalization;
using System.Linq;
using Xunit;

namespace BetterModMenu.Tests
{
    /// <summary>J3 to J5 and the classic half of J6: the IMGUI window, driven by clicks and keys.
    /// Points are screen pixels of the window at its first, centred place.</summary>
    public class ClassicMenuTests
    {
        /// <summary>
        /// Selects the Sample Tweaks category, as the header in the next dump shows, so the row
        /// clicks that follow land on its rows.
        /// </summary>
        private const string SampleTweaks = "click 410 325\nwait 0.1\n";

        [Fact]
        public void J3_BrowseCategoriesRowsAndSearch()
        {
            // Four dumps: the first view, Sample Tweaks open, the query "wave1", and then "zzz"
            // after five Backspaces have erased the five characters of "wave1".
            string output = Host.Run(Host.OpenClassic + "screen\n" + SampleTweaks + "screen\nclick 1410 158\ntype wave1\nwait 0.1\nscreen\n"
                + "key Backspace\nkey Backspace\nkey Backspace\nkey Backspace\nkey Backspace\ntype zzz\nwait 0.1\nscreen\n");
            var s = Host.Screens(output);
            // Lines at x 410 hold category names and lines at x 431 hold their counts, so the
            // names and counts interleave in list order; Split(' ', 3)[2] keeps text that contains
            // spaces whole.
            Assert.Equal(new[] { "Mod Menu", "3 settings", "Sample Tweaks", "7 settings", "Sample Waves", "16 settings" },
                s[0].Where(l => l.StartsWith("410 ") || l.StartsWith("431 ")).Select(l => l.Split(' ', 3)[2]));
            Assert.Contains("843 282 Menu Language", s[0]);
            Assert.Contains("966 229 Sample Tweaks", s[1]);
            Assert.Contains("843 354 MaxPlayers", s[1]);
            Assert.Contains("843 379 Players allowed in a room.", s[1]);
            Assert.Contains("1016 353 int", s[1]);
            Assert.Contains("1465 367 8", s[1]);
            // "wave1" matches Wave16 but not Wave09, so the search matches substrings regardless
            // of case; "Sample Waves" must come after the heading, which groups hits under their
            // category.
            var hits = Host.Texts(s[2]);
            Assert.Contains("Search results", hits);
            Assert.Contains("Sample Waves", hits.SkipWhile(t => t != "Search results").Skip(1));
            Assert.Contains("Wave16", hits);
            Assert.DoesNotContain("Wave09", hits);
            // A query with no hits shows a message that repeats the query in quotes.
            Assert.Contains("No settings match \"zzz\".", Host.Texts(s[3]));
        }

        [Fact]
        public void J4_EditsAreStagedRoundedClampedAndNeverWrittenBeforeSave()
        {
            string dir = Host.NewDir();
            // Staging script: it toggles and picks rows, types -5 and then 12.6 into the number
            // field, drags the slider, appends "!" to a text field, types a bad colour and then a
            // good one, toggles Enabled again, and finally drags on the number row; there are five
            // dumps in all.
            string output = Host.Run(dir, Host.OpenClassic + SampleTweaks
                + "click 1120 297\nclick 1475 439\n"
                + "click 1465 367\nkey Backspace\ntype -5\nkey Return\nwait 0.1\nscreen\n"
                + "click 1465 367\nkey Backspace\ntype 12.6\nkey Return\n"
                + "drag 1150 511 1250 511\nclick 1298 584\ntype !\nclick 1151 655\nkey Backspace\ntype 5\nkey Return\n"
                + "click 1194 727\ntype zz\nclick 700 880\nwait 0.1\nscreen\n"
                + "click 1194 727\n" + string.Concat(Enumerable.Repeat("key Backspace\n", 9)) + "type 00FF00\nclick 700 880\nwait 0.1\nscreen\n"
                + "click 1558 295\nwait 0.1\nscreen\n"
                + "drag 1300 368 1300 368\nwait 0.1\nscreen\n");
            var s = Host.Screens(output);
            // -5 is held to the field's lower bound of 0.
            Assert.Contains("1465 367 0", s[0]);
            Assert.Contains("1172 299 Off", s[1]);
            Assert.Contains("1285 439 Hard", s[1]);
            // 12.6 is rounded to the nearest whole number, 13.
            Assert.Contains("1465 367 13", s[1]);
            // The invariant culture makes the parse read a '.' decimal point on any machine; the
            // test only requires that the drag moved the value off 0.5.
            float volume = float.Parse(s[1].First(l => l.StartsWith("1465 511 ")).Substring(9), CultureInfo.InvariantCulture);
            Assert.NotEqual(0.5f, volume);
            Assert.Contains("1298 584 Hello!", s[1]);
            Assert.Contains("1151 655 5", s[1]);
            // "zz" is not a colour, so leaving the field keeps #FF8000FF and stages nothing.
            Assert.Contains("1194 727 #FF8000FF", s[1]);
            // Six edits are counted here (Enabled, Mode, MaxPlayers, Volume, the text and the 655
            // field) because the bad colour added none; the footer shows the same count.
            Assert.Contains("431 346 7 settings · 6 pending", s[1]);
            Assert.Contains("626 926 ● 6 unsaved change(s)", s[1]);
            // After nine Backspaces and "00FF00", the value is shown with an FF alpha appended,
            // and pending rises to 7.
            Assert.Contains("1194 727 #00FF00FF", s[2]);
            Assert.Contains("431 346 7 settings · 7 pending", s[2]);
            // Once the click at 1558 295 brings Enabled back to On, pending falls to 6, so
            // returning a value to its baseline drops that edit.
            Assert.Contains("1172 299 On", s[3]);
            Assert.Contains("431 346 7 settings · 6 pending", s[3]);
            // A drag keeps the range it was pressed with: 2/3 of 0..39 from 13, not of a range
            // that grows with each value it sets.
            Assert.Contains("1465 367 26", s[4]);
            // No Save was clicked, so Host.Prefs must find no file or an empty one.
            Assert.Equal(string.Empty, Host.Prefs(dir));
        }

        [Fact]
        public void J5_SaveRevertConfirmCloseAndDragTheWindow()
        {
            // The saved values differ from the defaults in three keys, which is the count later
            // staged and saved.
            string dir = Host.NewDir(cfg: "[SampleTweaks]\nEnabled = false\nMaxPlayers = 12\nVolume = 0.33644846\n");
            // Dumps in order: the loaded values; a category reset; a discard; the reset again
            // followed by Save; a new edit with a close attempt; Escape; two window drags; a
            // close; and a reopen with Shift+F9.
            string output = Host.Run(dir, Host.OpenClassic + SampleTweaks + "screen\n"
                + "click 1535 230\nwait 0.1\nscreen\n"
                + "click 1330 925\nwait 0.1\nscreen\n"
                + "click 1535 230\nclick 1205 925\nwait 0.1\nscreen\n"
                + "click 1475 439\nclick 1454 925\nwait 0.1\nscreen\n"
                + "click 1500 925\nkey Escape\nwait 0.1\nscreen\n"
                + "drag 700 150 600 100\nwait 0.1\nscreen\n"
                + "drag 600 100 0 0\nwait 0.1\nscreen\n"
                + "click 1093 805\nwait 0.1\nscreen\n"
                + "hold LeftShift\nkey F9\nrelease LeftShift\nwait 0.2\nscreen\n");
            var s = Host.Screens(output);
            Assert.Contains("1172 299 Off", s[0]);
            Assert.Contains("1465 367 12", s[0]);
            Assert.Contains("1465 511 0.336", s[0]);
            // Assert.Contains on an array compares whole lines, so this line has no " · N pending"
            // suffix.
            Assert.Contains("431 346 7 settings", s[0]);
            Assert.Contains("431 346 7 settings · 3 pending", s[1]);
            Assert.Contains("1465 367 8", s[1]);
            Assert.Contains("1172 299 Off", s[2]);
            Assert.Contains("626 926 ○ Changes discarded", s[2]);
            // The three staged defaults are written to the file on Save.
            Assert.Contains("626 926 ○ Saved 3 setting(s) to MelonPreferences", s[3]);
            Assert.Contains("Enabled = true", Host.Prefs(dir));
            Assert.Contains("MaxPlayers = 8", Host.Prefs(dir));
            // DoesNotContain compares whole texts, so it rules out a button labelled exactly
            // "Save" in both the close prompt and its Escape dump.
            foreach (int i in new[] { 4, 5 })
            {
                Assert.Contains("Unsaved changes will be lost", Host.Texts(s[i]));
                Assert.DoesNotContain("Save", Host.Texts(s[i]));
            }
            Assert.Contains("1486 107 ✕", s[6]);
            // The pointer moved by -600,-100 but the close button only by -188,-70, so the window
            // stops short of where the pointer asked.
            Assert.Contains("1298 37 ✕", s[7]);
            Assert.DoesNotContain("✕", Host.Texts(s[8]));
            // After reopening, Mode reads Normal, matching the file, so the edit that was staged
            // before closing was dropped.
            Assert.Contains("997 319 Normal", s[9]);
            Assert.Contains("Mode = \"Normal\"", Host.Prefs(dir));
        }

        [Fact]
        public void J6_ClassicWindowFollowsTheLanguage()
        {
            // Changing and saving the language row redraws the same window with Chinese labels.
            string output = Host.Run(Host.OpenClassic + "click 1475 295\nclick 1205 925\nwait 0.1\nscreen\n");
            var zh = Host.Texts(Host.Screens(output)[0]);
            Assert.Contains("分类", zh);
            Assert.Contains("保存", zh);
            Assert.Contains("模组菜单", zh);
            Assert.Contains("菜单语言", zh);
            Assert.Contains("模组", zh);

            // The --mm-lang=zh argument sets Chinese from the start; the raw output is searched
            // because the language row's label and value appear there together.
            string forced = Host.Run(Host.NewDir(), Host.OpenClassic + "screen\n", "--mm-lang=zh");
            Assert.Contains("菜单语言 中文", forced);
            Assert.Contains("分类", Host.Texts(Host.Screens(forced)[0]));
        }
    }
}
