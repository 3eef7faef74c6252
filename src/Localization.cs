/*
 * Turns mod category names, entry names and descriptions into the text the settings menu shows, in
 * Chinese or English according to the static IsChinese flag. DetectLanguage recomputes that flag
 * from ForcedLanguage or the bound preference entry. Only when the flag changes does it log a line
 * and call MainMenuInjector.RefreshLabel. The lookup methods read the flag on every call. Chinese
 * lookups try a "category/identifier" table, then an identifier-only table, then a word-by-word
 * translation. English lookups try their own override tables and otherwise avoid showing text that
 * contains CJK characters.
 */
using System; using System.Collections.Generic;
using MelonLoader;

namespace BetterModMenu
{
    // 菜单语言设置项的取值；English 在前，是默认值。
    internal enum MenuLanguage { English, Chinese }

    internal static class Localization
    {
        // true 时，菜单里所有模组的名称、说明、分类标题与条目文本
        // 都替换为中文；false 时保留模组原始的英文。
        internal static bool IsChinese;

        // 语言设置项本身，DetectLanguage 直接读它的当前值。
        internal static MelonPreferences_Entry<MenuLanguage> LanguageEntry;

        // 自检把这里置为 zh/en，让 DetectLanguage 不再读语言设置项。
        internal static string ForcedLanguage;

        // 语言设置项的固定标签 —— 它必须永远是这两个文本，
        // 和菜单的当前语言无关。
        internal const string LanguageEnglishLabel = "English";
        /// <summary>
        /// Kept as constants so OptionText can return the same two labels whatever the current menu
        /// language is.
        /// </summary>
        internal const string LanguageChineseLabel = "中文(部分模组有汉化)";

        /// <summary>
        /// The flag is read when the call is made, so a string that a caller computed earlier does
        /// not change when the language is later switched.
        /// </summary>
        internal static string Pick(string zh, string en) { return IsChinese ? zh : en; }

        /// <summary>
        /// Until this runs, Current treats the language as English unless ForcedLanguage is set, so
        /// binding should come before the first DetectLanguage call.
        /// </summary>
        internal static void BindLanguage(MelonPreferences_Entry<MenuLanguage> entry) { LanguageEntry = entry; }

        /// <summary>
        /// Meant to be called repeatedly. It returns true only on the call that actually flips
        /// IsChinese, and all later calls are no-ops until the setting changes again.
        /// </summary>
        internal static bool DetectLanguage()
        {
            bool zh = Current() == MenuLanguage.Chinese;
            // An early return with no log and no refresh when nothing changed keeps repeated
            // polling cheap and quiet.
            if (zh == IsChinese) return false;
            // The flag is updated before the log and the refresh, so anything those calls read
            // from this class already sees the new language.
            IsChinese = zh;
            // 只在切换时打一行日志。
            ModMenuMod.Log?.Msg("[语言] 菜单语言 = " + (zh ? "中文" : LanguageEnglishLabel) + (ForcedLanguage != null ? "（自检强制）" : string.Empty));
            MainMenuInjector.RefreshLabel();
            return true;
        }

        /// <summary>
        /// ForcedLanguage takes priority over the preference entry. For example, ForcedLanguage
        /// "zh-CN" gives Chinese and "en" gives English, whatever LanguageEntry holds.
        /// </summary>
        private static MenuLanguage Current()
        {
            if (!string.IsNullOrEmpty(ForcedLanguage))
            {
                // The check is a case-insensitive prefix test, so "ZH", "zh_TW" and "zh-Hans" all
                // count as Chinese, and any other non-empty value counts as English.
                return ForcedLanguage.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? MenuLanguage.Chinese : MenuLanguage.English;
            }
            // 语言设置项还没绑定时按 English 算。
            return LanguageEntry == null ? MenuLanguage.English : LanguageEntry.Value;
        }

        // 认定语言设置项的依据是它的标识与所属分组的标识，
        // 与条目的显示名无关 —— 中文菜单里这条的显示名是「菜单语言」。
        internal static bool IsLanguageEntry(ModEntry e)
        {
            // Both comparisons ignore case, and a null entry or null category yields false rather
            // than throwing.
            return e != null
                && e.Category != null
                && string.Equals(e.Category.Identifier, "BetterModMenu", StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.Identifier, "Language", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The raw option name is returned unchanged for every entry except the language entry.
        /// </summary>
        internal static string OptionText(ModEntry e, string name)
        {
            // A null name becomes an empty string so callers can render the result without a null
            // check.
            if (name == null) return string.Empty;
            if (!IsLanguageEntry(e)) return name;
            // The name is compared case-insensitively with the enum member's name. "chinese" maps
            // to the Chinese label, and every other value, including unknown ones, maps to the
            // English label.
            return string.Equals(name, MenuLanguage.Chinese.ToString(), StringComparison.OrdinalIgnoreCase)
                ? LanguageChineseLabel : LanguageEnglishLabel;
        }

        internal static string ValueText(ModEntry e, object value)
        {
            // A null value is shown as a dash. Otherwise the value's ToString goes through
            // OptionText, so a MenuLanguage value shows its fixed label.
            return value == null ? "—" : OptionText(e, value.ToString());
        }

        // ----- 分类 -----
        internal static string CategoryName(string identifier, string fallback)
        {
            // In English mode a category whose title contains CJK characters falls back to its
            // identifier through Plain.
            if (!IsChinese) return Plain(identifier, fallback);
            // Chinese mode looks the category up by identifier only. If there is no table hit, the
            // fallback is returned untouched, even when it is English.
            return (identifier != null && CategoryNames.TryGetValue(identifier, out var v)) ? v : fallback;
        }

        // ----- 条目名称 / 说明 -----
        internal static string EntryName(string category, string identifier, string fallback)
        {
            // The key joins category and identifier with a slash, for example "BetterJump" and
            // "Enabled" give "BetterJump/Enabled". If either part is null there is no key, and the
            // keyed tables are skipped.
            string key = (category != null && identifier != null) ? category + "/" + identifier : null;

            if (!IsChinese)
            {
                // NamesEn can override a mod's own name in English mode. Keys ignore case, so
                // "betterspawn/maxscale" still finds "Max scale".
                if (key != null && NamesEn.TryGetValue(key, out var e)) return e;
                return Plain(identifier, fallback);
            }
            if (key != null && Names.TryGetValue(key, out var v)) return v;
            // The identifier-only fallback lets an entry from a category that is not listed still
            // be translated. For example, any category's "Enabled" entry becomes 启用.
            if (identifier != null && ByIdentifier.TryGetValue(identifier, out v)) return v;
            // This is the last resort. It returns the fallback unchanged unless every one of its
            // words is in the Words table.
            return TranslateWords(fallback);
        }

        // 英文界面下的兜底名：模组自己写了中文时改走标识的拆分，
        // 外国玩家不应该看到另一种陌生文字。
        static string Plain(string identifier, string fallback)
        {
            // A non-empty fallback with no CJK characters is shown as written. A fallback that
            // contains CJK characters is replaced when an identifier exists.
            if (!string.IsNullOrEmpty(fallback) && !HasCjk(fallback)) return fallback;
            // If the identifier is missing, the fallback is returned even though it may contain
            // CJK text, because nothing else is available to show.
            return string.IsNullOrEmpty(identifier) ? fallback : ConfigModel.Prettify(identifier);
        }

        /// <summary>
        /// This follows the same lookup order as EntryName, but without the word-by-word step,
        /// since descriptions are sentences.
        /// </summary>
        internal static string Comment(string category, string identifier, string fallback)
        {
            string key = (category != null && identifier != null) ? category + "/" + identifier : null;

            if (!IsChinese)
            {
                // English overrides from CommentsEn win over the mod's own description.
                if (key != null && CommentsEn.TryGetValue(key, out var e)) return e;
                // 没有英文说明就留空，而不是把模组自己的中文说明原样放出来。
                return HasCjk(fallback) ? string.Empty : (fallback ?? string.Empty);
            }
            // Chinese mode tries the keyed table first, so a category-specific description beats
            // the generic one stored under the same identifier in CommentsById.
            if (key != null && Comments.TryGetValue(key, out var v)) return v;
            if (identifier != null && CommentsById.TryGetValue(identifier, out v)) return v;
            // With no table hit, a description is kept only if it already contains CJK characters,
            // so untranslated English descriptions are hidden in Chinese mode.
            return HasCjk(fallback) ? fallback : string.Empty;
        }

        /// <summary>
        /// This only tests the CJK Unified Ideographs block. Kana, Hangul, extension blocks and
        /// full-width punctuation on their own do not count.
        /// </summary>
        internal static bool HasCjk(string s)
        {
            // Null and empty strings count as having no CJK, which Comment relies on when it is
            // passed a null fallback.
            if (string.IsNullOrEmpty(s)) return false;
            // The method stops at the first matching character, so its cost depends on where that
            // character appears, not on the string's length.
            foreach (var c in s) if (c >= 0x4E00 && c <= 0x9FFF) return true;
            return false;
        }

        /// <summary>
        /// The result is all-or-nothing: a partial translation is never produced, so mixed-language
        /// names cannot appear.
        /// </summary>
        static string TranslateWords(string text)
        {
            // Null or empty input is returned as it is, so EntryName can pass a null fallback
            // through.
            if (string.IsNullOrEmpty(text)) return text;
            // The split uses single spaces only. "Max  Speed" with two spaces yields an empty
            // token that is not in Words, so the original text is returned.
            var parts = text.Split(' ');
            var sb = new System.Text.StringBuilder();
            foreach (var p in parts)
            {
                // A single unknown word abandons the whole translation. For example, "Max Jump
                // Speed" stays in English because "Jump" has no entry.
                if (!Words.TryGetValue(p, out var t)) return text;
                // Tokens are joined without separators, as Chinese text needs. For example, "Max
                // Speed" becomes 最大速度.
                sb.Append(t);
            }
            return sb.ToString();
        }

        // ----- 名词表 -----
        static readonly Dictionary<string, string> CategoryNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "BetterModMenu", "模组菜单" },
            { "BiggerLobby", "大厅扩容" },
            { "Better Joiner", "房间加入优化" },
            { "BetterJoiner", "房间加入优化" },
            { "TooManyPlayers", "人数上限" },
            { "BetterJump", "跳跃手感" },
            { "MimicAPI", "Mimic 前置库" },
            { "EnemyDropLoot", "敌人掉落" },
            { "Enemy Drop Loot", "敌人掉落" },
        };

        /// <summary>
        /// Every table is built with collection-initializer Add calls. A duplicate key, including
        /// one that differs only in case, throws while the class initializes and makes the whole
        /// class unusable.
        /// </summary>
        static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "BetterModMenu/MenuKey", "菜单热键" },
            { "BetterModMenu/NativeUI", "原生界面" },
            { "BetterModMenu/Language", "菜单语言" },

            { "BiggerLobby/Enabled", "启用" },
            { "BiggerLobby/Verbose", "详细日志" },
            { "BiggerLobby/MaxPlayers", "最大玩家数" },
            { "BiggerLobby/DebugPlaceholders", "调试占位玩家" },
            { "BiggerLobby/DebugResultKey", "调试结算热键" },
            { "BiggerLobby/ShowSlotLabel", "显示槽位序号" },
            { "BiggerLobby/ShowSteamId", "显示 SteamID" },
            { "BiggerLobby/MenuColumns", "菜单列数" },
            { "BiggerLobby/MenuScale", "菜单行缩放" },
            { "BiggerLobby/ResultColumns", "结算列数" },
            { "BiggerLobby/ResultScale", "结算缩放" },
            { "BiggerLobby/ResultTopOffset", "结算顶部偏移" },
            { "BiggerLobby/SpectatorColumns", "旁观列表列数" },
            { "BiggerLobby/SpectatorScale", "旁观列表缩放" },
            { "BiggerLobby/SpectatorOffsetX", "旁观列表水平偏移" },
            { "BiggerLobby/SpectatorOffsetY", "旁观列表垂直偏移" },
            { "BiggerLobby/SpectatorFillByColumn", "旁观列表按列填充" },
            { "BiggerLobby/ShowFullSpectatorName", "显示完整旁观者名称" },

            { "TooManyPlayers/Enabled", "启用" },
            { "TooManyPlayers/MaxPlayers", "最大玩家数" },

            { "BetterJump/Enabled", "启用" },
            { "BetterJump/JumpVelocity", "起跳速度" },
            { "BetterJump/ForceUngroundTime", "强制离地时间" },
            { "BetterJump/AirGravityScale", "空中重力倍率" },
            { "BetterJump/DebugLogs", "调试日志" },
            { "BetterJump/LandSettleSeconds", "落地稳定时间" },
            { "BetterJump/ApexBlendSpeed", "顶点过渡速度" },
            { "BetterJump/MaxAirGravitySeconds", "减重力最长时间" },

            { "Better Joiner/Enabled", "启用" },
            { "BetterJoiner/Enabled", "启用" },

            { "EnemyDropLoot/Enabled", "启用" },
            { "EnemyDropLoot/DropChance", "掉落几率" },
            { "EnemyDropLoot/MaxDropsPerKill", "每次击杀判定次数" },
            { "EnemyDropLoot/RemoveFakeItemDrops", "过滤假物品掉落" },
            { "EnemyDropLoot/AllowedItemIds", "仅允许的物品 ID" },
            { "EnemyDropLoot/BlockedItemIds", "排除的物品 ID" },
        };

        /// <summary>
        /// These English names are used only when IsChinese is false. Their keys do not have to
        /// match those in Names, because each table serves one language.
        /// </summary>
        static readonly Dictionary<string, string> NamesEn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "BetterModMenu/MenuKey", "Hotkey" },
            { "BetterModMenu/NativeUI", "Native UI" },
            { "BetterModMenu/Language", "Menu Language" },

            { "BetterCheckpoint/Enabled", "Enabled" },
            { "BetterCheckpoint/FullRestore", "Full restore" },
            { "BetterCheckpoint/StagePenalty", "Stages lost on wipe" },
            { "BetterCheckpoint/KeepCycle", "Keep cycle" },
            { "BetterCheckpoint/VerboseLog", "Verbose log" },
            { "BetterSpawn/Enabled", "Enabled" },
            { "BetterSpawn/CooldownEnabled", "Spawn cooldown" },
            { "BetterSpawn/CooldownH1", "Difficulty 1 cooldown" },
            { "BetterSpawn/CooldownH2", "Difficulty 2 cooldown" },
            { "BetterSpawn/CooldownH3", "Difficulty 3 cooldown" },
            { "BetterSpawn/CooldownH4", "Difficulty 4 cooldown" },
            { "BetterSpawn/CooldownH5", "Difficulty 5 cooldown" },
            { "BetterSpawn/ScaleEnabled", "Player scaling" },
            { "BetterSpawn/BasePlayers", "Base players" },
            { "BetterSpawn/ExtraPerPlayer", "Extra per player" },
            { "BetterSpawn/MaxScale", "Max scale" },
            { "BetterSpawn/ScaleDelay", "Scale delay (s)" },
            { "BetterSpawn/VerboseLog", "Verbose log" },
        };

        /// <summary>
        /// Keyed Chinese descriptions. Each key needs both category and identifier to be non-null,
        /// otherwise Comment skips this table.
        /// </summary>
        static readonly Dictionary<string, string> Comments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "BetterModMenu/MenuKey", "打开或关闭模组菜单的按键，填 KeyCode 名称，如 F9、F8、Insert。" },
            { "BetterModMenu/NativeUI", "用游戏自带的设置面板渲染菜单。关掉它，或打开菜单时按住 Shift，就回到独立窗口。" },
            { "BetterModMenu/Language", "菜单语言。English 保留模组原始名称；中文套用内置汉化（部分模组有汉化）。" },

            { "BiggerLobby/Enabled", "启用大厅扩容；关闭后不应用任何补丁。" },
            { "BiggerLobby/Verbose", "向 MelonLoader 控制台输出额外诊断信息。" },
            { "BiggerLobby/MaxPlayers", "房间人数上限（2–32）。界面最多显示 16 人，超出部分只保留数据。" },
            { "BiggerLobby/DebugPlaceholders", "用假玩家填满所有界面槽位，方便单人检查对齐与缩放。" },
            { "BiggerLobby/DebugResultKey", "打开 16 人结算界面的调试热键，仅在开启占位玩家时有效。" },
            { "BiggerLobby/ShowSlotLabel", "在每行右上角显示槽位序号，可选显示 SteamID。" },
            { "BiggerLobby/ShowSteamId", "在槽位序号下方显示该玩家的 SteamID。" },
            { "BiggerLobby/MenuColumns", "游戏内菜单玩家列表的列数（1–4），默认 2 列 × 8 行。" },
            { "BiggerLobby/MenuScale", "菜单玩家列表的行缩放，0 表示自适应列表区域。" },
            { "BiggerLobby/ResultColumns", "结算界面列数（1–8），默认 8 列 × 2 行容纳 16 人。" },
            { "BiggerLobby/ResultScale", "结算界面列的缩放，0 表示自适应区域。" },
            { "BiggerLobby/ResultTopOffset", "结算网格顶部微调（像素），正数下移、负数上移。" },
            { "BiggerLobby/SpectatorColumns", "旁观玩家列表的列数（1–8），默认 2 列 × 8 行。" },
            { "BiggerLobby/SpectatorScale", "旁观列表缩放，0 表示自适应。" },
            { "BiggerLobby/SpectatorOffsetX", "旁观列表整体的水平偏移（像素）。" },
            { "BiggerLobby/SpectatorOffsetY", "旁观列表整体的垂直偏移（像素，正数下移）。" },
            { "BiggerLobby/SpectatorFillByColumn", "开启时先填满左列（1–8）再填右列；关闭则逐行填充。" },
            { "BiggerLobby/ShowFullSpectatorName", "在旁观视角中央完整显示被旁观者名称，长名字不再截断。" },

            { "TooManyPlayers/Enabled", "启用更大的人数上限；关闭时保持原版 4 人。" },
            { "TooManyPlayers/MaxPlayers", "单局最大玩家数，默认 8，范围 4–250。" },

            { "BetterJump/Enabled", "启用跳跃手感调整；关闭时不修改任何跳跃行为。" },
            { "BetterJump/JumpVelocity", "起跳初速度（单位/秒），数值越大跳得越高。" },
            { "BetterJump/ForceUngroundTime", "起跳后强制离地的时间（秒），避免立刻又被判定为落地。" },
            { "BetterJump/AirGravityScale", "上升段的重力倍率，越小越飘；接近顶点会平滑恢复常规重力。" },
            { "BetterJump/DebugLogs", "输出跳跃相关的调试日志。" },
            { "BetterJump/LandSettleSeconds", "再次触发强化跳跃前需要的持续着地时间（秒）。" },
            { "BetterJump/ApexBlendSpeed", "接近顶点时恢复常规重力的速度阈值。" },
            { "BetterJump/MaxAirGravitySeconds", "减重力效果的最长持续时间（秒）。" },

            { "Better Joiner/Enabled", "启用改进后的房间加入界面。" },
            { "BetterJoiner/Enabled", "启用改进后的房间加入界面。" },

            { "EnemyDropLoot/Enabled", "敌人掉落的总开关，关掉后不产生任何额外掉落。默认开启。" },
            { "EnemyDropLoot/DropChance", "每次判定掉落成功的概率（0–1）：0 表示完全不掉，1 表示每次都掉。默认 0.1。" },
            { "EnemyDropLoot/MaxDropsPerKill", "每击杀一个敌人最多判定几次掉落。默认 1。" },
            { "EnemyDropLoot/RemoveFakeItemDrops", "敌人死亡时不再掉出假物品，真实物品、原版奖励和额外掉落都保留。主机设置，默认关闭。" },
            { "EnemyDropLoot/AllowedItemIds", "只让这些物品 ID 掉出，英文逗号分隔，留空表示当前地图的全部物品都允许；被排除的 ID 优先。最多 128 个，主机设置。" },
            { "EnemyDropLoot/BlockedItemIds", "这些物品 ID 不会出现在额外掉落里，英文逗号分隔，留空表示不排除任何物品。最多 128 个，主机设置。" },
        };

        /// <summary>
        /// Keyed English descriptions. Any entry not found here shows its own description, or
        /// nothing if that description contains CJK characters.
        /// </summary>
        static readonly Dictionary<string, string> CommentsEn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "BetterModMenu/MenuKey", "Key that opens this menu, e.g. F9 or Insert." },
            { "BetterModMenu/NativeUI", "Use the game's own settings screen. Off = old window." },
            { "BetterModMenu/Language", "Menu language. English lists mods as authored." },

            { "BetterCheckpoint/Enabled", "Off = vanilla: a wipe sends you to stage 1." },
            { "BetterCheckpoint/FullRestore", "Saves the whole run at departure." },
            { "BetterCheckpoint/StagePenalty", "Stages back after a wipe. 0 = stay here." },
            { "BetterCheckpoint/KeepCycle", "With Full restore off: keep that day's tier." },
            { "BetterCheckpoint/VerboseLog", "Log stage changes to the console." },
            { "BetterSpawn/Enabled", "Off leaves the game completely vanilla." },
            { "BetterSpawn/CooldownEnabled", "After a kill, wait before the next spawn." },
            { "BetterSpawn/CooldownH1", "Min seconds between spawns. 0 = no delay." },
            { "BetterSpawn/CooldownH2", "Min seconds between spawns. 0 = no delay." },
            { "BetterSpawn/CooldownH3", "Min seconds between spawns. 0 = no delay." },
            { "BetterSpawn/CooldownH4", "Min seconds between spawns. 0 = no delay." },
            { "BetterSpawn/CooldownH5", "Min seconds between spawns. 0 = no delay." },
            { "BetterSpawn/ScaleEnabled", "Scale the mimic count with squad size." },
            { "BetterSpawn/BasePlayers", "Squad size where the multiplier is 1.0." },
            { "BetterSpawn/ExtraPerPlayer", "Added per extra player. 0.25 = +25%." },
            { "BetterSpawn/MaxScale", "Upper bound for the multiplier." },
            { "BetterSpawn/ScaleDelay", "Wait this long before counting players." },
            { "BetterSpawn/VerboseLog", "Log every cooldown and scaling result." },
        };

        // 按条目标识回退。
        static readonly Dictionary<string, string> ByIdentifier = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Enabled", "启用" },
            { "Verbose", "详细日志" },
            { "DebugPlaceholders", "调试占位玩家" },
            { "DebugResultKey", "调试结算热键" },
            { "ShowSlotLabel", "显示槽位序号" },
            { "ShowSteamId", "显示 SteamID" },
            { "MenuColumns", "菜单列数" },
            { "MenuScale", "菜单行缩放" },
            { "ResultColumns", "结算列数" },
            { "ResultScale", "结算缩放" },
            { "ResultTopOffset", "结算顶部偏移" },
            { "SpectatorColumns", "旁观列表列数" },
            { "SpectatorScale", "旁观列表缩放" },
            { "SpectatorOffsetX", "旁观列表水平偏移" },
            { "SpectatorOffsetY", "旁观列表垂直偏移" },
            { "SpectatorFillByColumn", "旁观列表按列填充" },
            { "ShowFullSpectatorName", "显示完整旁观者名称" },
            { "MenuKey", "菜单热键" },
            { "MaxPlayers", "最大玩家数" },
            { "JumpVelocity", "起跳速度" },
            { "ForceUngroundTime", "强制离地时间" },
            { "AirGravityScale", "空中重力倍率" },
            { "DebugLogs", "调试日志" },
            { "LandSettleSeconds", "落地稳定时间" },
            { "ApexBlendSpeed", "顶点过渡速度" },
            { "MaxAirGravitySeconds", "减重力最长时间" },
            { "DropChance", "掉落几率" },
            { "MaxDropsPerKill", "每次击杀判定次数" },
            { "RemoveFakeItemDrops", "过滤假物品掉落" },
            { "AllowedItemIds", "仅允许的物品 ID" },
            { "BlockedItemIds", "排除的物品 ID" },
        };

        // 按条目标识回退的中文说明。
        static readonly Dictionary<string, string> CommentsById = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Enabled", "启用或关闭该功能；关闭时不应用任何补丁。" },
            { "Verbose", "向 MelonLoader 控制台输出额外诊断信息。" },
            { "DebugPlaceholders", "用假玩家填满所有界面槽位，方便单人检查对齐与缩放。" },
            { "DebugResultKey", "打开 16 人结算界面的调试热键，仅在开启占位玩家时有效。" },
            { "ShowSlotLabel", "在每行右上角显示槽位序号，可选显示 SteamID。" },
            { "ShowSteamId", "在槽位序号下方显示该玩家的 SteamID。" },
            { "MenuColumns", "游戏内菜单玩家列表的列数（1–4），默认 2 列 × 8 行。" },
            { "MenuScale", "菜单玩家列表的行缩放，0 表示自适应列表区域。" },
            { "ResultColumns", "结算界面列数（1–8），默认 8 列 × 2 行容纳 16 人。" },
            { "ResultScale", "结算界面列的缩放，0 表示自适应区域。" },
            { "ResultTopOffset", "结算网格顶部微调（像素），正数下移、负数上移。" },
            { "SpectatorColumns", "旁观玩家列表的列数（1–8），默认 2 列 × 8 行。" },
            { "SpectatorScale", "旁观列表缩放，0 表示自适应。" },
            { "SpectatorOffsetX", "旁观列表整体的水平偏移（像素）。" },
            { "SpectatorOffsetY", "旁观列表整体的垂直偏移（像素，正数下移）。" },
            { "SpectatorFillByColumn", "开启时先填满左列（1–8）再填右列；关闭则逐行填充。" },
            { "ShowFullSpectatorName", "在旁观视角中央完整显示被旁观者名称，长名字不再截断。" },
            { "MenuKey", "打开或关闭模组菜单的按键，填 KeyCode 名称，如 F9、F8、Insert。" },
            { "MaxPlayers", "房间人数上限，超过原版 4 人时生效。" },
            { "JumpVelocity", "起跳初速度（单位/秒），数值越大跳得越高。" },
            { "ForceUngroundTime", "起跳后强制离地的时间（秒），避免立刻又被判定为落地。" },
            { "AirGravityScale", "上升段的重力倍率，越小越飘；接近顶点会平滑恢复常规重力。" },
            { "DebugLogs", "输出调试日志。" },
            { "LandSettleSeconds", "再次触发强化跳跃前需要的持续着地时间（秒）。" },
            { "ApexBlendSpeed", "接近顶点时恢复常规重力的速度阈值。" },
            { "MaxAirGravitySeconds", "减重力效果的最长持续时间（秒）。" },
            { "DropChance", "每次判定掉落成功的概率（0–1）：0 表示完全不掉，1 表示每次都掉。" },
            { "MaxDropsPerKill", "每击杀一个敌人最多判定几次掉落。" },
            { "RemoveFakeItemDrops", "敌人死亡时不再掉出假物品，真实物品和额外掉落保留。主机设置。" },
            { "AllowedItemIds", "只让这些物品 ID 掉出，英文逗号分隔，留空表示全部允许。主机设置。" },
            { "BlockedItemIds", "这些物品 ID 不会出现在额外掉落里，英文逗号分隔，留空表示不排除。主机设置。" },
        };

        /// <summary>
        /// Per-word dictionary for TranslateWords. Matching ignores case, so "max" and "MAX" both
        /// map to the same word, and any word not listed makes the whole name stay untranslated.
        /// </summary>
        static readonly Dictionary<string, string> Words = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Enabled", "启用" }, { "Enable", "启用" }, { "Disabled", "禁用" },
            { "Max", "最大" }, { "Min", "最小" }, { "Players", "玩家数" }, { "Player", "玩家" },
            { "Count", "数量" }, { "Speed", "速度" }, { "Scale", "缩放" }, { "Size", "大小" },
            { "Time", "时间" }, { "Seconds", "秒" }, { "Debug", "调试" }, { "Show", "显示" },
            { "Hide", "隐藏" }, { "Offset", "偏移" }, { "Color", "颜色" }, { "Volume", "音量" },
            { "Key", "按键" }, { "Mode", "模式" }, { "Sound", "音效" }, { "Music", "音乐" },
            { "Distance", "距离" }, { "Height", "高度" }, { "Width", "宽度" }, { "Alpha", "透明度" },
            { "Opacity", "不透明度" }, { "Delay", "延迟" }, { "Duration", "持续时间" },
            { "Cooldown", "冷却" }, { "Damage", "伤害" }, { "Health", "生命" }, { "Item", "物品" },
            { "Slot", "槽位" }, { "List", "列表" }, { "Button", "按钮" }, { "Menu", "菜单" },
            { "Language", "语言" }, { "Value", "数值" }, { "Amount", "数量" }, { "Rate", "频率" },
            { "Visible", "可见" }, { "Range", "范围" }, { "Limit", "上限" }, { "Type", "类型" },
        };
    }
}
