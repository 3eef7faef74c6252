/*
 * Tests ChangeSet, ConfigModel and Localization in process, against preferences built through the
 * MelonPreferences API. These classes keep static state, so the constructor gives every test a new
 * temp folder as current directory, clears all categories, reverts staged edits and resets the
 * language. Dispose does the same cleanup and refreshes ConfigModel so that it holds no
 * categories. Find refreshes ConfigModel before each lookup, so entries created just before are
 * visible to it. Saves land in UserData under the current directory, which is why the tests read
 * the file from _dir.
 */
using System;
using System.IO;
using System.Linq;
using MelonLoader;
using Xunit;

namespace BetterModMenu.Tests
{
    /// <summary>Rules that the menus rest on: ChangeSet, ConfigModel and Localization, in process,
    /// on preferences made through the MelonLoader stand-in.</summary>
    public class ModelTests : IDisposable
    {
        /// <summary>
        /// High has the underlying value 1, which the numeric coercion case relies on.
        /// </summary>
        public enum Level { Low, High }

        private sealed class Clamp10 : ValueValidator
        {
            /// <summary>
            /// Caps any value at 10 after converting it to int, so 50 becomes 10.
            /// </summary>
            public override object EnsureValid(object value) => Math.Min(10, Convert.ToInt32(value));
        }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bmm-model-" + Guid.NewGuid().ToString("N"));

        public ModelTests()
        {
            Directory.CreateDirectory(_dir);
            Directory.SetCurrentDirectory(_dir);
            MelonPreferences.Categories.Clear();
            ChangeSet.Revert();
            Localization.IsChinese = false;
        }

        public void Dispose()
        {
            MelonPreferences.Categories.Clear();
            ChangeSet.Revert();
            ConfigModel.Refresh();
            Localization.IsChinese = false;
        }

        /// <summary>
        /// Rebuilds the model and returns the entry; First throws if the category or entry is
        /// missing.
        /// </summary>
        private static ModEntry Find(string category, string id)
        {
            ConfigModel.Refresh();
            return ConfigModel.Categories.First(c => c.Identifier == category).Entries.First(e => e.Identifier == id);
        }

        [Fact]
        public void ChangeSet_StagingBackToTheBaselineCancelsTheEdit()
        {
            var raw = MelonPreferences.CreateCategory("CsBase").CreateEntry("Count", 5);
            ModEntry e = Find("CsBase", "Count");
            int v0 = ChangeSet.Version;
            // 7 differs from the baseline 5, so the entry is dirty and its category shows 1
            // pending.
            ChangeSet.Set(e, 7);
            Assert.True(ChangeSet.IsDirty(e));
            Assert.Equal(1, e.Category.PendingCount);
            // 5.0 is a double yet counts as the baseline 5, so the edit is cancelled; both Set
            // calls bump Version, giving v0 + 2, and the preference itself stays 5.
            ChangeSet.Set(e, 5.0);
            Assert.False(ChangeSet.IsDirty(e));
            Assert.Equal(0, e.Category.PendingCount);
            Assert.Equal(v0 + 2, ChangeSet.Version);
            Assert.Equal(5, raw.Value);
            // An entry without a preference object reads as no value, as the other members take it.
            Assert.Null(ChangeSet.Current(new ModEntry()));
        }

        [Fact]
        public void ChangeSet_ApplyCountsAVanishedEntryAsFailedAndRevertDropsEdits()
        {
            var cat = MelonPreferences.CreateCategory("CsApply");
            var a = cat.CreateEntry("A", 1);
            var b = cat.CreateEntry("B", 2);
            ModEntry ea = Find("CsApply", "A"), eb = Find("CsApply", "B");
            ChangeSet.Set(ea, 10);
            ChangeSet.Set(eb, 20);
            // B is removed from its category before Apply, so Apply cannot find it.
            eb.Category.Entries.Remove(eb);
            // Apply returns false when any edit fails: A is written as 10, B keeps 2, and the
            // staged list is emptied anyway.
            Assert.False(ChangeSet.Apply(out int applied, out int failed));
            Assert.Equal((1, 1), (applied, failed));
            Assert.Equal((10, 2), (a.Value, b.Value));
            Assert.Equal(0, ChangeSet.Count);
            Assert.Contains("A = 10", File.ReadAllText(Path.Combine(_dir, "UserData", "MelonPreferences.cfg")));

            ChangeSet.Set(Find("CsApply", "A"), 11);
            // Revert drops the staged 11 and leaves the applied 10 in place.
            ChangeSet.Revert();
            Assert.Equal(0, ChangeSet.Count);
            Assert.Equal(10, a.Value);
        }

        [Fact]
        public void ConfigModel_SkipsHiddenAndSortsCategoriesAndEntries()
        {
            // HiddenCat is hidden, and EmptyCat holds only a hidden entry, so neither is listed.
            var zeta = MelonPreferences.CreateCategory("ZetaCat", "Zeta");
            zeta.CreateEntry("Count", 1);
            var hidden = MelonPreferences.CreateCategory("HiddenCat", "Hidden");
            hidden.CreateEntry("Count", 1);
            hidden.IsHidden = true;
            MelonPreferences.CreateCategory("EmptyCat").CreateEntry("Secret", 1, is_hidden: true);
            var alpha = MelonPreferences.CreateCategory("AlphaCat", "Alpha");
            alpha.CreateEntry("Title", "t");
            alpha.CreateEntry("Volume", 0.5f);
            alpha.CreateEntry("Alpha", false);
            alpha.CreateEntry("Secret", 3, is_hidden: true);
            alpha.CreateEntry("Enabled", true);
            alpha.CreateEntry("Mode", Level.Low);

            ConfigModel.Refresh();
            // Categories are sorted by display name.
            Assert.Equal(new[] { "Alpha", "Zeta" }, ConfigModel.Categories.Select(c => c.DisplayName));
            // Enabled comes first even ahead of the other bool; after it come the bool, the enum,
            // the float and the string, and the hidden Secret is left out.
            Assert.Equal(new[] { "Enabled", "Alpha", "Mode", "Volume", "Title" }, ConfigModel.Categories[0].Entries.Select(e => e.Identifier));
            // Six entries: five from Alpha plus one from Zeta.
            Assert.Equal(6, ConfigModel.EntryCount);
        }

        [Fact]
        public void ConfigModel_CoercesValuesAndStagesWhatTheValidatorReturns()
        {
            // Coerce turns 3.0 into an int, matches the enum name "high" regardless of case, maps
            // the number 1 to High, and narrows a double to a float.
            Assert.Equal(3, ConfigModel.Coerce(3.0, typeof(int)));
            Assert.Equal(Level.High, ConfigModel.Coerce("high", typeof(Level)));
            Assert.Equal(Level.High, ConfigModel.Coerce(1L, typeof(Level)));
            Assert.Equal(2.5f, ConfigModel.Coerce(2.5, typeof(float)));

            var limit = MelonPreferences.CreateCategory("Valid").CreateEntry("Limit", 4);
            limit.Validator = new Clamp10();
            ModEntry e = Find("Valid", "Limit");
            // The validator runs on staging, so 50 is staged as 10 and Apply writes 10 to the file
            // under its section.
            ConfigModel.SetStaged(e, 50);
            Assert.Equal(10, ChangeSet.Current(e));
            Assert.True(ChangeSet.Apply(out _, out _));
            Assert.Equal(10, limit.Value);
            Assert.Contains("[Valid]\nLimit = 10\n", File.ReadAllText(Path.Combine(_dir, "UserData", "MelonPreferences.cfg")));
        }

        [Fact]
        public void Localization_ChineseTriesKeyedThenIdentifierThenWords()
        {
            Localization.IsChinese = true;
            // An unknown category keeps its display name.
            Assert.Equal("模组菜单", Localization.CategoryName("BetterModMenu", "Mod Menu"));
            Assert.Equal("Other", Localization.CategoryName("OtherMod", "Other"));
            // Entry names are looked up by category plus identifier, then by identifier alone,
            // then by the English words; "Max Jump Speed" matches none of these, so it stays as it
            // is.
            Assert.Equal("菜单热键", Localization.EntryName("BetterModMenu", "MenuKey", "Hotkey"));
            Assert.Equal("最大玩家数", Localization.EntryName("OtherMod", "MaxPlayers", "Max Players"));
            Assert.Equal("最大速度", Localization.EntryName("OtherMod", "TopSpeed", "Max Speed"));
            Assert.Equal("Max Jump Speed", Localization.EntryName("OtherMod", "JumpSpeed", "Max Jump Speed"));
            Assert.Equal("单局最大玩家数，默认 8，范围 4–250。", Localization.Comment("TooManyPlayers", "MaxPlayers", "x"));
            Assert.Equal("房间人数上限，超过原版 4 人时生效。", Localization.Comment("OtherMod", "MaxPlayers", "x"));
            // In Chinese, a comment with no translation gives an empty string.
            Assert.Equal(string.Empty, Localization.Comment("OtherMod", "Other", "English only"));
        }

        [Fact]
        public void Localization_EnglishKeepsCjkTextOut()
        {
            // In English, CJK display text is replaced: the identifier's underscore becomes a
            // space, MaxSpeed is split at its capital, and BetterSpawn/MaxScale gives "Max scale"
            // rather than the split form, so a keyed name is checked first.
            Assert.Equal("my mod", Localization.CategoryName("my_mod", "我的模组"));
            Assert.Equal("Max Speed", Localization.EntryName("OtherMod", "MaxSpeed", "最大速度"));
            Assert.Equal("Max scale", Localization.EntryName("BetterSpawn", "MaxScale", "倍率上限"));
            Assert.Equal("Hotkey", Localization.EntryName("BetterModMenu", "MenuKey", "热键"));
            // A comment written in CJK is dropped; an English one is kept.
            Assert.Equal(string.Empty, Localization.Comment("OtherMod", "X", "中文说明"));
            Assert.Equal("Plain words", Localization.Comment("OtherMod", "X", "Plain words"));

            var language = MelonPreferences.CreateCategory("BetterModMenu").CreateEntry("Language", MenuLanguage.English);
            ModEntry e = Find("BetterModMenu", "Language");
            // ValueText shows the Chinese language value as the shared label constant.
            Assert.Equal(Localization.LanguageChineseLabel, Localization.ValueText(e, MenuLanguage.Chinese));
            // Once bound, DetectLanguage follows the entry's value; unbinding with null keeps
            // later tests from following this entry.
            Localization.BindLanguage(language);
            language.Value = MenuLanguage.Chinese;
            Assert.True(Localization.DetectLanguage());
            Assert.True(Localization.IsChinese);
            Localization.BindLanguage(null);
        }
    }
}
