/*
 * Holds the per-category and per-entry records that ConfigModel builds and the menu draws, plus
 * caches the drawing code fills so rows are not recomputed every frame. Raw points at the
 * underlying preference object and is the identity ChangeSet keys on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BetterModMenu
{
    /// <summary>
    /// Raw is null for the synthetic group built from a flat entry list.
    /// </summary>
    internal sealed class ModCategory
    {
        internal object Raw;
        internal string Identifier;
        internal string DisplayName;
        internal readonly List<ModEntry> Entries = new List<ModEntry>();

        // Cached staged-change count, recomputed only when ChangeSet.Version moves.
        internal int PendingVersion = -1;
        internal int PendingCached;
        internal int PendingCount
        {
            get
            {
                // Starting at -1 forces a count on first read. After that, entries are rescanned
                // only when ChangeSet.Version differs, e.g. after Set, Revert, Apply or a Prune
                // that dropped a staged edit.
                if (PendingVersion != ChangeSet.Version)
                {
                    int n = 0;
                    for (int i = 0; i < Entries.Count; i++)
                        if (ChangeSet.IsDirty(Entries[i])) n++;
                    PendingCached = n;
                    PendingVersion = ChangeSet.Version;
                }

                return PendingCached;
            }
        }

        // Measured label width for the category list row, cached per category.
        internal float NameWidth = -1f;
        // Pre-rendered short name and statistics line, cached per category so the list
        // does not rebuild them every frame; SubVersion tracks when they were built.
        internal string NameShort;
        internal string SubText;
        internal int SubVersion = -1;

        /// <summary>
        /// An empty or null term matches everything. Otherwise a case-insensitive substring hit in
        /// the category's display name or identifier, or in any entry's name or identifier, is
        /// enough, so "vol" keeps a category holding a "Volume" entry.
        /// </summary>
        internal bool Matches(string term)
        {
            if (string.IsNullOrEmpty(term)) return true;
            if (DisplayName.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (Identifier.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return Entries.Any(e => e.Name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0
                                    || e.Identifier.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }

    /// <summary>
    /// BaselineValue is the value last discovered or written by ChangeSet.Apply and decides
    /// dirtiness; DefaultValue is what a reset stages.
    /// </summary>
    internal sealed class ModEntry
    {
        internal object Raw;
        internal ModCategory Category;
        internal string Identifier;
        internal string Name;
        internal string Comment;
        internal Type ValueType;
        internal object BaselineValue;
        internal object DefaultValue;

        // Pre-rendered short name and description for the entry row.
        internal string NameShort;
        internal string DescShort;

        /// <summary>
        /// Only a few exact types get friendly labels. Other numerics such as uint or decimal, and
        /// any other type, show the CLR type name, e.g. UInt32.
        /// </summary>
        internal string TypeLabel
        {
            get
            {
                Type t = ValueType;
                bool zh = Localization.IsChinese;
                if (t == typeof(bool)) return zh ? "开关" : "switch";
                if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)) return zh ? "整数" : "int";
                if (t == typeof(float) || t == typeof(double)) return zh ? "数值" : "number";
                if (t == typeof(string)) return zh ? "文本" : "text";
                if (t.IsEnum) return zh ? "选项" : "choice";
                return t.Name;
            }
        }

        // Width measurement caches, keyed on the entry because rows are re-laid out every frame.
        internal float NameWidth = -1f;
        internal float DescWidth = -1f;

        // Number box state: the format, the text being edited and its cached numeric parse.
        internal string NumFmt;
        internal string NumText;
        internal double NumTextValue = double.NaN;
    }
}
