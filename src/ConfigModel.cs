/*
 * Builds the menu's snapshot of add-on preferences by reading MelonPreferences purely through
 * reflection, and writes values back the same way. Refresh fills the shared Categories list and
 * EntryCount. It prefers the category collection and falls back to a flat entry list grouped by
 * each entry's Category; both paths sort entries with CompareEntries and then prune ChangeSet so
 * staged edits for vanished entries are dropped. Every entry passes through BuildEntry, which
 * fixes its value type, baseline and default and registers it with ChangeSet. UI edits go through
 * SetStaged, and only ChangeSet.Apply later calls SetValue and Save. All member access funnels
 * through GetInst, SetInst and Resolve, which share one per-Type member cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MelonLoader;

namespace BetterModMenu
{
    // Reads the configuration for the UI through reflection only.
    //
    // MelonPreferences internals moved between MelonLoader releases (the member backing
    // MelonPreferences.Categories, the field on MelonPreferences_Entry that holds the
    // boxed value, ...). So everything here is resolved by runtime reflection and every
    // step degrades softly: a missing member just yields fewer entries, never a crash.
    internal static class ConfigModel
    {
        /// <summary>
        /// Both public and non-public members are included because the preference members looked up
        /// here may not be public.
        /// </summary>
        private const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags AnyInst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Cleared and refilled in place by every Refresh, so this single list instance is what the
        /// UI and ChangeSet.Apply read.
        /// </summary>
        internal static readonly List<ModCategory> Categories = new List<ModCategory>();
        /// <summary>
        /// Total entries across Categories; ChangeSet.Apply uses it as the starting capacity of its
        /// lookup table.
        /// </summary>
        internal static int EntryCount { get; private set; }

        // Per-Type cache of the member each logical field name resolved to, so that member
        // resolution happens once per Type rather than per field per frame.
        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> MemberCache =
            new Dictionary<Type, Dictionary<string, MemberInfo>>(64);

        /// <summary>
        /// The language is detected before any name is localized, and the list and count are reset
        /// before either path refills them. Once the category collection is found the flat path
        /// never runs, even if every category turns out hidden or empty.
        /// </summary>
        internal static void Refresh()
        {
            Localization.DetectLanguage();
            Categories.Clear();
            EntryCount = 0;

            IEnumerable catList = FindMemberList("Categories", "MelonPreferences_Category");
            if (catList != null)
            {
                foreach (object rawCat in catList)
                {
                    if (rawCat == null) continue;
                    // A hidden category is dropped together with all of its entries.
                    if (ToBool(GetInst(rawCat, "IsHidden"))) continue;

                    // A category without a string identifier is keyed as "?". Without a display
                    // name it uses the prettified identifier before localization, e.g. "my_mod"
                    // becomes "my mod".
                    string catId = ToStr(GetInst(rawCat, "Identifier")) ?? "?";
                    string catName = ToStr(GetInst(rawCat, "DisplayName"));
                    ModCategory cat = new ModCategory
                    {
                        Raw = rawCat,
                        Identifier = catId,
                        DisplayName = Localization.CategoryName(catId, string.IsNullOrEmpty(catName) ? Prettify(catId) : catName)
                    };

                    // Entries that are null, hidden or have no readable value come back null from
                    // BuildEntry and are skipped.
                    IEnumerable entryList = GetInst(rawCat, "Entries") as IEnumerable;
                    if (entryList != null)
                        foreach (object rawEntry in entryList)
                        {
                            ModEntry e = BuildEntry(rawEntry, cat);
                            if (e != null) cat.Entries.Add(e);
                        }

                    // Categories left empty, including those whose entries were all hidden or
                    // valueless, never reach the list or the count.
                    if (cat.Entries.Count == 0) continue;
                    // Primary switches pinned, then by kind (switch -> numeric/range -> text),
                    // alphabetized within each group (shared ordering, see CompareEntries).
                    cat.Entries.Sort(CompareEntries);
                    Categories.Add(cat);
                    EntryCount += cat.Entries.Count;
                }

                // Alphabetical order for categories, independent of registration order.
                Categories.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCultureIgnoreCase));
                // The surviving Raw objects are the keep-set, so staged edits and baselines for
                // entries that disappeared are discarded here, with ChangeSet.Version bumped if
                // any staged edit went.
                ChangeSet.Prune(Categories.SelectMany(c => c.Entries).Select(e => e.Raw));
                return;
            }

            // Grouping via Categories was unavailable: flat list, synthesize groups per Category.
            IEnumerable flat = FindMemberList("Entries", "MelonPreferences_Entry");
            if (flat != null)
            {
                BuildFromFlatEntries(flat);
                return;
            }

            // Neither collection was located, so the menu stays empty and only a warning is
            // logged.
            ModMenuMod.Log?.Warning("未能定位 MelonPreferences 的配置集合，菜单将为空。");
        }

        // Primary on/off entries are pinned to the top of each category, then sorted by kind:
        // switch(s) -> numeric/range -> text, alphabetized within each group.
        private static int CompareEntries(ModEntry a, ModEntry b)
        {
            // Example: Enabled, Volume (float), Title (string) and Alpha (bool) rank 0, 1, 2 and
            // 1, giving the order Enabled, Alpha, Volume, Title.
            int ra = RankOf(a), rb = RankOf(b);
            if (ra != rb) return ra.CompareTo(rb);
            return string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        private static int RankOf(ModEntry e)
        {
            // Primary switch identifiers rank first whatever their value type.
            if (IsPrimarySwitch(e.Identifier)) return 0;
            Type t = e.ValueType;
            // Bools, numerics and enums all share rank 1 and are therefore mixed alphabetically.
            // Everything else, such as strings, ranks 2.
            if (t == typeof(bool) || ChangeSet.IsNumericType(t) || t.IsEnum) return 1;
            return 2;
        }

        private static bool IsPrimarySwitch(string id)
        {
            // Whole-identifier, case-insensitive match only, so "EnabledFeatureX" is not pinned.
            return string.Equals(id, "Enabled", StringComparison.OrdinalIgnoreCase)
                || string.Equals(id, "Enable", StringComparison.OrdinalIgnoreCase)
                || string.Equals(id, "Active", StringComparison.OrdinalIgnoreCase)
                || string.Equals(id, "IsEnabled", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates a ModCategory the first time an identifier is seen. Entries without a category
        /// object, or whose category has no string identifier, share a synthetic "General" group
        /// whose Raw is null; Save's per-category fallback skips that group because it finds no
        /// method.
        /// </summary>
        private static void BuildFromFlatEntries(IEnumerable flat)
        {
            // Case-insensitive keys, so "Audio" and "audio" fold into whichever group was created
            // first.
            Dictionary<string, ModCategory> byId = new Dictionary<string, ModCategory>(StringComparer.OrdinalIgnoreCase);
            foreach (object rawEntry in flat)
            {
                if (rawEntry == null) continue;
                object catObj = GetInst(rawEntry, "Category");
                string catId = catObj != null ? ToStr(GetInst(catObj, "Identifier")) : "General";
                if (catId == null) catId = "General";

                ModCategory cat;
                if (!byId.TryGetValue(catId, out cat))
                {
                    // The display name is the category's DisplayName when that is a string,
                    // otherwise the prettified identifier, and it then goes through localization.
                    cat = new ModCategory
                    {
                        Raw = catObj,
                        Identifier = catId,
                        DisplayName = Localization.CategoryName(catId,
                            catObj != null ? ToStr(GetInst(catObj, "DisplayName")) ?? Prettify(catId) : Prettify(catId))
                    };
                    byId[catId] = cat;
                    Categories.Add(cat);
                }

                ModEntry e = BuildEntry(rawEntry, cat);
                if (e != null) cat.Entries.Add(e);
            }

            // Groups whose entries were all hidden or valueless are dropped, as in the category path.
            Categories.RemoveAll(c => c.Entries.Count == 0);
            Categories.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCultureIgnoreCase));
            foreach (ModCategory cat in Categories)
                cat.Entries.Sort(CompareEntries);
            // Counted once after all groups are filled, since entries arrive in no particular
            // category order.
            EntryCount = Categories.Sum(c => c.Entries.Count);
            ChangeSet.Prune(Categories.SelectMany(c => c.Entries).Select(e => e.Raw));
        }

        /// <summary>
        /// Returns null for null or hidden entries and for entries whose current value reads as
        /// null, so those never appear in the menu.
        /// </summary>
        private static ModEntry BuildEntry(object raw, ModCategory cat)
        {
            if (raw == null) return null;
            if (ToBool(GetInst(raw, "IsHidden"))) return null;

            string id = ToStr(GetInst(raw, "Identifier")) ?? "?";
            string name = ToStr(GetInst(raw, "DisplayName"));

            // Entry<T>.BoxedValue is object-typed, so the generic argument is the
            // authoritative static type when present.
            Type type = raw.GetType();
            Type valueType = typeof(object);
            // Example: an Entry<float> yields float directly. A non-generic type or one with
            // several type arguments falls back to the runtime type of the current value.
            if (type.IsGenericType)
            {
                Type[] ga = type.GetGenericArguments();
                if (ga.Length == 1) valueType = ga[0];
            }
            if (valueType == typeof(object))
            {
                object boxed = GetInst(raw, "BoxedValue") ?? GetInst(raw, "Value");
                if (boxed != null) valueType = boxed.GetType();
            }

            ModEntry e = new ModEntry
            {
                Raw = raw,
                Category = cat,
                Identifier = id,
                Name = Localization.EntryName(cat.Identifier, id, string.IsNullOrEmpty(name) ? Prettify(id) : name),
                Comment = Localization.Comment(cat.Identifier, id, ToStr(GetInst(raw, "Comment"))),
                ValueType = valueType
            };
            // The baseline is the live value at discovery; ChangeSet.Set compares staged values
            // against it to decide whether an edit is pending.
            e.BaselineValue = GetValue(e);
            // MelonPreferences keeps the registration-time value here; Reset restores
            // that value, falling back to the discovered one.
            object defaultValue = GetInst(raw, "DefaultValue");
            e.DefaultValue = defaultValue ?? e.BaselineValue;
            if (e.BaselineValue == null) return null;

            // Registration stores the baseline under the Raw instance, the key ChangeSet uses for
            // this entry everywhere.
            ChangeSet.Register(e);
            return e;
        }

        /// <summary>
        /// Reads BoxedValue first and falls back to Value. A member that is absent or throws on
        /// read yields null rather than an exception.
        /// </summary>
        internal static object GetValue(ModEntry e)
        {
            object v = GetInst(e.Raw, "BoxedValue");
            return v ?? GetInst(e.Raw, "Value");
        }

        // Stages a value for later Save; the mod's in-memory value is not touched
        // until ChangeSet.Apply writes the staged set back, so applying a config
        // has one well-defined moment.
        internal static void SetStaged(ModEntry e, object value)
        {
            if (e == null) return;
            // The value passes through the entry's validator before staging, so the staged value
            // is the one that would be written. Any exception from staging is logged and the edit
            // is not kept.
            try { ChangeSet.Set(e, Validate(e, value)); }
            catch (Exception ex) { ModMenuMod.Log?.Warning("暂存配置失败 " + e.Category.Identifier + "/" + e.Identifier + ": " + ex.Message); }
        }

        // Returns false on failure (unknown member layout, write failure).
        internal static bool SetValue(ModEntry e, object value)
        {
            try
            {
                // Validation runs again before writing. Validate returns the input unchanged when
                // there is no validator or it fails.
                value = Validate(e, value);
                // BoxedValue is tried before Value. SetInst coerces to each member's declared type
                // and returns false for a missing, read-only or rejecting member, so the next name
                // is tried.
                if (SetInst(e.Raw, "BoxedValue", value)) return true;
                if (SetInst(e.Raw, "Value", value)) return true;
            }
            catch (Exception ex) { ModMenuMod.Log?.Warning("写入配置失败 " + e.Category.Identifier + "/" + e.Identifier + ": " + ex.Message); }
            return false;
        }

        /// <summary>
        /// Looks for a Validator object on the entry and invokes its EnsureValid with the value. A
        /// missing validator or method, a null result or any exception leaves the value as given.
        /// </summary>
        private static object Validate(ModEntry e, object value)
        {
            try
            {
                object validator = GetInst(e.Raw, "Validator");
                if (validator == null) return value;

                MethodInfo m = validator.GetType().GetMethod("EnsureValid", AnyInst);
                if (m == null) return value;

                return m.Invoke(validator, new object[] { value }) ?? value;
            }
            catch
            {
                return value;
            }
        }

        // Static MelonPreferences.Save() is tried first as the bulk path; if it is not
        // available, each category's own Save() is called instead.
        internal static bool Save()
        {
            try
            {
                MethodInfo m = typeof(MelonPreferences).GetMethod("Save", AnyStatic, null, Type.EmptyTypes, null);
                // Success is reported as soon as the static method has been invoked. If it throws,
                // the warning is logged and the per-category path still runs.
                if (m != null) { m.Invoke(null, null); return true; }
            }
            catch (Exception ex) { ModMenuMod.Log?.Warning("保存配置失败: " + ex.Message); }

            try
            {
                // Categories with a null Raw or no parameterless Save are skipped silently. A
                // category whose Save throws ends the loop, and the method returns false.
                foreach (ModCategory c in Categories)
                {
                    MethodInfo m = c.Raw?.GetType().GetMethod("Save", AnyInst, null, Type.EmptyTypes, null);
                    if (m != null) m.Invoke(c.Raw, null);
                }
                return true;
            }
            catch { }
            return false;
        }

        // Locates a collection member on the MelonPreferences type.
        //
        // Try the well-known name first, then fall back to scanning every static member for
        // one whose item type matches the family ("Categories" holds
        // MelonPreferences_Category items, "Entries" holds MelonPreferences_Entry items) --
        // which survives a rename as long as the *types* kept their names.
        private static IEnumerable FindMemberList(string preferredName, string itemTypeHint)
        {
            // A preferred member that exists but reads as null or is not enumerable falls through
            // to the scan.
            if (GetStatic(typeof(MelonPreferences), preferredName) is IEnumerable direct) return direct;

            Type t = typeof(MelonPreferences);
            var memberValues = new List<KeyValuePair<string, object>>();
            // Every enumerable static field and property is read up front, so their names can be
            // listed in the warning if none matches. Members that throw on read are left out.
            foreach (FieldInfo f in t.GetFields(AnyStatic))
            {
                if (!typeof(IEnumerable).IsAssignableFrom(f.FieldType)) continue;
                try { memberValues.Add(new KeyValuePair<string, object>(f.Name, f.GetValue(null))); }
                catch { }
            }
            foreach (PropertyInfo p in t.GetProperties(AnyStatic))
            {
                if (!typeof(IEnumerable).IsAssignableFrom(p.PropertyType) || !p.CanRead) continue;
                try { memberValues.Add(new KeyValuePair<string, object>(p.Name, p.GetValue(null, null))); }
                catch { }
            }

            foreach (KeyValuePair<string, object> kv in memberValues)
            {
                if (!(kv.Value is IEnumerable list)) continue;
                string itemTypeName = FirstItemTypeName(list);
                // An ordinal substring test on the element's type name, so a generic type whose
                // Name carries a backtick arity suffix still matches. An empty collection gives ""
                // and never matches, and the first match wins, fields before properties.
                if (itemTypeName.IndexOf(itemTypeHint, StringComparison.Ordinal) >= 0) return list;
            }

            string seen = string.Join(", ", memberValues.ConvertAll(k => k.Key).ToArray());
            ModMenuMod.Log?.Warning("MelonPreferences 上未找到 " + preferredName + "，候选集合成员: " + seen);
            return null;
        }

        // Name of the first non-null element's type, or "" if the collection is empty/unreadable.
        private static string FirstItemTypeName(IEnumerable en)
        {
            try
            {
                // Enumeration stops at the first non-null item, so only that element's type
                // decides the match.
                foreach (object item in en)
                    if (item != null) return item.GetType().Name;
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// A static property is preferred over a field of the same name. A property that reads null
        /// is returned as null without trying the field, while one that throws falls through to the
        /// field.
        /// </summary>
        private static object GetStatic(Type t, string name)
        {
            PropertyInfo p = t.GetProperty(name, AnyStatic);
            if (p != null) { try { return p.GetValue(null, null); } catch { } }
            FieldInfo f = t.GetField(name, AnyStatic);
            if (f != null) { try { return f.GetValue(null); } catch { } }
            return null;
        }

        // Resolves a named field/property on an instance, caching the member per runtime
        // Type so repeated reads skip the member lookup. A missing member or a failed
        // read yields null.
        internal static object GetInst(object o, string name)
        {
            if (o == null) return null;
            MemberInfo mi = Resolve(o.GetType(), name);
            if (mi == null) return null;

            try
            {
                if (mi is FieldInfo fi) return fi.GetValue(o);
                // Resolve stores only fields and readable properties, so anything that is not a
                // field is a PropertyInfo here.
                return ((PropertyInfo)mi).GetValue(o, null);
            }
            catch { return null; }
        }

        /// <summary>
        /// Writes through the member Resolve picked, coercing the value to its declared type. It
        /// returns false for a null target, an unknown name, a read-only property or any exception
        /// from coercion or the setter, so callers can try another member.
        /// </summary>
        private static bool SetInst(object o, string name, object value)
        {
            if (o == null) return false;
            MemberInfo mi = Resolve(o.GetType(), name);
            if (mi == null) return false;

            try
            {
                if (mi is FieldInfo fi) { fi.SetValue(o, Coerce(value, fi.FieldType)); return true; }
                PropertyInfo pi = (PropertyInfo)mi;
                if (!pi.CanWrite) return false;
                pi.SetValue(o, Coerce(value, pi.PropertyType), null);
                return true;
            }
            catch { return false; }
        }

        private static MemberInfo Resolve(Type t, string name)
        {
            // Keyed by runtime Type, so each closed generic entry type gets its own table, and
            // names are matched case-sensitively.
            if (!MemberCache.TryGetValue(t, out var members))
            {
                members = new Dictionary<string, MemberInfo>(16, StringComparer.Ordinal);
                // Properties are collected before fields so that a property wins over
                // a same-named field when both exist.
                foreach (PropertyInfo p in t.GetProperties(AnyInst))
                    if (p.CanRead && !members.ContainsKey(p.Name)) members[p.Name] = p;
                foreach (FieldInfo f in t.GetFields(AnyInst))
                    if (!members.ContainsKey(f.Name)) members[f.Name] = f;
                MemberCache[t] = members;
            }
            // The whole table is built once per Type, so unknown names return null on later calls
            // without rescanning.
            return members.TryGetValue(name, out MemberInfo mi) ? mi : null;
        }

        /// <summary>
        /// Returns the value unchanged when it already fits. Enums accept a case-insensitive name
        /// or any number convertible to a long, and other targets go through invariant-culture
        /// Convert.ChangeType. Example: double 3.0 targeting int becomes 3, and "high" targeting an
        /// enum with a member High parses to it. Failures throw and are caught by SetInst.
        /// </summary>
        internal static object Coerce(object value, Type target)
        {
            if (value == null) return null;
            if (target.IsInstanceOfType(value)) return value;
            if (target.IsEnum)
            {
                if (value is string s) return Enum.Parse(target, s, true);
                return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Anything but a boxed true, including null, counts as false, so a missing IsHidden member
        /// means visible.
        /// </summary>
        private static bool ToBool(object o) { return o is bool b && b; }
        /// <summary>
        /// Non-string values become null rather than being formatted.
        /// </summary>
        private static string ToStr(object o) { return o as string; }

        // MelonLoader uses raw identifiers as the default DisplayName, e.g. "EnableMod".
        internal static string Prettify(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            string s = raw.Replace('_', ' ');
            // Example: "EnableMod_v2" becomes "Enable Mod v2", and the next pattern turns
            // "HTTPServer" into "HTTP Server".
            s = System.Text.RegularExpressions.Regex.Replace(s, "([a-z0-9])([A-Z])", "$1 $2");
            s = System.Text.RegularExpressions.Regex.Replace(s, "([A-Z])([A-Z][a-z])", "$1 $2");
            // Collapses whitespace runs left by doubled underscores, e.g. "a__b" becomes "a b",
            // and trims both ends.
            s = System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim();
            return s;
        }
    }
}
