/*
 * Tracks staged edits keyed by the raw preference object, alongside the value each entry was
 * discovered or last written with. Set, ResetEntry and Revert change only the staged map and bump
 * Version, which ModCategory uses to refresh its pending counts. Apply is the single point that
 * writes staged values through ConfigModel.SetValue and persists them with ConfigModel.Save.
 * Prune, called from ConfigModel.Refresh, keeps both maps limited to entries in the latest
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BetterModMenu
{
    // Staged edits. UI changes never touch the mods' in-memory values or write a file
    // until the user chooses Save; "Revert" discards them.
    internal static class ChangeSet
    {
        /// <summary>
        /// Only ever incremented, so readers compare it for inequality with a remembered value.
        /// </summary>
        internal static int Version { get; private set; }

        // Current value of every entry last discovered (or last written) through us.
        private static readonly Dictionary<object, object> Baseline = new Dictionary<object, object>();
        // Reference equality on the Entry<T> instance is the key here.
        private static readonly Dictionary<object, object> Pending = new Dictionary<object, object>();

        /// <summary>
        /// A later registration of the same Raw overwrites the stored baseline, so a Refresh picks
        /// up values changed outside the menu.
        /// </summary>
        internal static void Register(ModEntry e)
        {
            if (e == null || e.Raw == null) return;
            Baseline[e.Raw] = e.BaselineValue;
        }

        // Forgets every reference that is no longer reachable from the current snapshot.
        // Called once per ConfigModel.Refresh so these maps do not keep stale entries.
        internal static void Prune(IEnumerable<object> alive)
        {
            if (alive == null) return;
            HashSet<object> keep = new HashSet<object>(alive);
            bool changed = false;

            foreach (object key in Pending.Keys.ToArray())
            {
                if (keep.Contains(key)) continue;
                Pending.Remove(key);
                changed = true;
            }

            foreach (object key in Baseline.Keys.ToArray())
                if (!keep.Contains(key)) Baseline.Remove(key);

            // Baseline removals alone do not bump Version, since only the staged set affects
            // pending counts.
            if (changed) Version++;
        }

        // Value the UI should display for an entry: the staged value if there is one.
        internal static object Current(ModEntry e)
        {
            // The lookup uses the Raw reference, so a rebuilt ModEntry wrapping the same
            // preference object still sees its staged value. Without one, the live value is read.
            if (e != null && e.Raw != null && Pending.TryGetValue(e.Raw, out object v)) return v;
            return ConfigModel.GetValue(e);
        }

        internal static void Set(ModEntry e, object value)
        {
            if (e == null || e.Raw == null) return;

            // Setting a value back to its stored baseline cancels the staged edit rather
            // than leaving a no-op entry that makes the panel think there are changes.
            if (SameValue(e.BaselineValue, value))
            {
                // Example: with baseline 5, staging 7 and then 5 removes the pending 7 and bumps
                // Version, leaving the entry clean.
                if (Pending.Remove(e.Raw)) Version++;
                return;
            }

            // Idempotent re-assert: dragging a number or flipping the same toggle repeatedly
            // must not bump Version every frame.
            if (Pending.TryGetValue(e.Raw, out object prev) && SameValue(prev, value)) return;

            // Reached only for a value that differs from both the baseline and the currently
            // staged one.
            Pending[e.Raw] = value;
            Version++;
        }

        /// <summary>
        /// Going through Set means a default equal to the baseline clears any staged edit instead
        /// of staging a no-op.
        /// </summary>
        internal static void ResetEntry(ModEntry e)
        {
            if (e == null || e.Raw == null) return;
            // The registered value is MelonPreferences' DefaultValue; falling back to
            // the discovered value is only for entry implementations that do not expose one.
            Set(e, e.DefaultValue);
        }

        /// <summary>
        /// Each entry is reset on its own, so afterwards only entries whose default differs from
        /// their baseline stay staged.
        /// </summary>
        internal static void ResetCategory(ModCategory c)
        {
            if (c == null) return;
            foreach (ModEntry e in c.Entries) ResetEntry(e);
        }

        internal static bool IsDirty(ModEntry e) { return e != null && e.Raw != null && Pending.ContainsKey(e.Raw); }
        internal static int Count { get { return Pending.Count; } }

        /// <summary>
        /// Only the staged map is cleared; baselines and live values are untouched, and Version
        /// moves only if something was staged.
        /// </summary>
        internal static void Revert()
        {
            if (Pending.Count == 0) return;
            Pending.Clear();
            Version++;
        }

        // Writes every staged edit back, then persists via ConfigModel.Save once.
        // Succeeded entries move into Baseline; the staged set is cleared afterwards.
        internal static bool Apply(out int applied, out int failed)
        {
            applied = 0;
            failed = 0;
            if (Pending.Count == 0) return true;

            // Index discovered entries by the same key ChangeSet uses; pending edits
            // for entries that no longer exist (category hidden, mod unloaded) count
            // as failed rather than silently vanishing from the count.
            Dictionary<object, ModEntry> byRaw = new Dictionary<object, ModEntry>(ConfigModel.EntryCount);
            foreach (ModCategory c in ConfigModel.Categories)
                for (int i = 0; i < c.Entries.Count; i++)
                {
                    ModEntry e = c.Entries[i];
                    if (e.Raw != null) byRaw[e.Raw] = e;
                }

            // Iterates a copied array of the pairs, and the staged map is cleared afterwards
            // whatever the outcome.
            foreach (KeyValuePair<object, object> kv in Pending.ToArray())
            {
                if (!byRaw.TryGetValue(kv.Key, out ModEntry e)) { failed++; continue; }
                // SetValue validates and coerces before writing. On success both the entry's own
                // baseline and the Baseline map take the staged value, so the entry reads as
                // clean.
                if (ConfigModel.SetValue(e, kv.Value))
                {
                    e.BaselineValue = kv.Value;
                    Baseline[kv.Key] = kv.Value;
                    applied++;
                }
                else failed++;
            }

            // Failed edits are discarded too rather than kept staged; the failed count and return
            // value are the only record of them.
            Pending.Clear();
            Version++;
            // Persisting happens once for the whole batch and only if at least one write
            // succeeded, and its result is not part of the return value. Example: three staged
            // edits, one for a vanished entry, give applied 2, failed 1 and a false return.
            if (applied > 0) ConfigModel.Save();
            return failed == 0;
        }

        /// <summary>
        /// Checks in order: both null, same type and Equals, numeric difference under 1e-9 after
        /// conversion to double, enums by integer value, and finally ordinal ToString equality.
        /// Example: float 0.5f and double 0.5 match through the numeric branch, while int 1 and
        /// string "1" match through the string fallback.
        /// </summary>
        internal static bool SameValue(object a, object b)
        {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;
            if (a.GetType() == b.GetType() && a.Equals(b)) return true;
            // Numeric widening (double slider value vs float baseline, ...).
            if (IsNumeric(a) && IsNumeric(b))
                return Math.Abs(Convert.ToDouble(a, CultureInfo.InvariantCulture) - Convert.ToDouble(b, CultureInfo.InvariantCulture)) < 1e-9;
            if (a.GetType().IsEnum && b.GetType().IsEnum)
                return Convert.ToInt64(a, CultureInfo.InvariantCulture) == Convert.ToInt64(b, CultureInfo.InvariantCulture);
            return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }

        internal static bool IsNumeric(object o)
        {
            return o is byte || o is sbyte || o is short || o is ushort || o is int || o is uint || o is long || o is ulong || o is float || o is double || o is decimal;
        }
        /// <summary>
        /// The Type counterpart of IsNumeric, used by ConfigModel.RankOf; nullable numerics and
        /// enums are not included.
        /// </summary>
        internal static bool IsNumericType(Type t)
        {
            return t == typeof(byte) || t == typeof(sbyte) || t == typeof(short) || t == typeof(ushort) ||
                   t == typeof(int) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong) ||
                   t == typeof(float) || t == typeof(double) || t == typeof(decimal);
        }
    }
}
