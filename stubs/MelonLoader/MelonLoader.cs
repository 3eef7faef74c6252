// Stand-in for MelonLoader, the loader that hosts the mod inside the game. Not MelonLoader's code:
// the members the mod and the host call, written from those calls. Preferences live in
// UserData/MelonPreferences.cfg in the current directory as plain TOML-like text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace MelonLoader
{
    /// <summary>Names a mod's type, name, version and author; the loader finds mods by it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type; Name = name; Version = version; Author = author;
        }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; set; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        /// <summary>One line a message on stdout, prefixed with the mod's name.</summary>
        public class Instance
        {
            private readonly string _name;
            public Instance(string name) { _name = name; }
            /// <summary>
            /// Writes bare lines to standard output only, while MelonLoader's logger also stamps
            /// each line with the time and copies it to its log file.
            /// </summary>
            public void Msg(string txt) => Console.WriteLine("[" + _name + "] " + txt);
            public void Warning(string txt) => Console.WriteLine("[" + _name + "] [Warning] " + txt);
            public void Error(string txt) => Console.WriteLine("[" + _name + "] [Error] " + txt);
        }
    }

    /// <summary>Coroutines stepped once a frame by the host: null waits a frame, a
    /// CustomYieldInstruction waits while it says so.</summary>
    public static class MelonCoroutines
    {
        private static readonly List<IEnumerator> Running = new List<IEnumerator>();

        public static object Start(IEnumerator routine)
        {
            if (routine.MoveNext()) Running.Add(routine);
            return routine;
        }

        /// <summary>
        /// Here any yielded value other than null or a CustomYieldInstruction, such as
        /// WaitForSeconds or a nested IEnumerator, holds its routine for one frame only. Unity's
        /// coroutines instead wait out the time or run the nested routine first.
        /// </summary>
        public static void Process()
        {
            foreach (var r in Running.ToArray())
            {
                if (r.Current is CustomYieldInstruction y && y.keepWaiting) continue;
                if (!r.MoveNext()) Running.Remove(r);
            }
        }
    }

    public abstract class ValueValidator
    {
        /// <summary>The value to store for the one given.</summary>
        public abstract object EnsureValid(object value);
    }

    public class MelonPreferences_Category
    {
        public string Identifier { get; internal set; }
        public string DisplayName { get; internal set; }
        public bool IsHidden { get; set; }
        public List<MelonPreferences_Entry> Entries { get; } = new List<MelonPreferences_Entry>();

        /// <summary>A new entry starts from the saved value in the preferences file, when there is one.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null, bool is_hidden = false)
        {
            var e = new MelonPreferences_Entry<T>
            {
                Identifier = identifier, DisplayName = display_name ?? identifier, Comment = description,
                IsHidden = is_hidden, Category = this, DefaultValue = default_value, Value = default_value,
            };
            if (MelonPreferences.Saved(Identifier, identifier, out string raw) && MelonPreferences.TryParse(raw, typeof(T), out object v))
                e.Value = (T)v;
            Entries.Add(e);
            return e;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Comment { get; internal set; }
        public bool IsHidden { get; set; }
        public MelonPreferences_Category Category { get; internal set; }
        /// <summary>
        /// Kept but never applied here: neither loading a saved value nor setting Value calls
        /// EnsureValid, while MelonLoader passes an entry's values through its validator.
        /// </summary>
        public ValueValidator Validator { get; set; }
        public abstract object BoxedValue { get; set; }
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        public T DefaultValue { get; set; }

        /// <summary>Takes only a value of the entry's own type.</summary>
        public override object BoxedValue
        {
            get => Value;
            set => Value = value is T t ? t : throw new InvalidCastException("Entry " + Identifier + " holds " + typeof(T).Name);
        }
    }

    public static class MelonPreferences
    {
        public static readonly List<MelonPreferences_Category> Categories = new List<MelonPreferences_Category>();
        private static Dictionary<string, Dictionary<string, string>> _file;

        private static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "UserData", "MelonPreferences.cfg");

        /// <summary>Raw values of the file, read once: [Identifier] sections of Identifier = value lines.</summary>
        private static Dictionary<string, Dictionary<string, string>> File
        {
            get
            {
                if (_file != null) return _file;
                _file = new Dictionary<string, Dictionary<string, string>>();
                Dictionary<string, string> cur = null;
                if (System.IO.File.Exists(FilePath))
                    foreach (string line in System.IO.File.ReadAllLines(FilePath).Select(l => l.Trim()))
                    {
                        // Only [section] headers and single-line key = value pairs are read. TOML
                        // arrays, inline tables, multi-line strings and trailing comments are not
                        // understood here, though MelonLoader's TOML reader handles them.
                        if (line.StartsWith("[") && line.EndsWith("]")) _file[line.Substring(1, line.Length - 2)] = cur = new Dictionary<string, string>();
                        else if (cur != null && line.Contains('=')) cur[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                    }
                return _file;
            }
        }

        internal static bool Saved(string category, string entry, out string raw)
        {
            raw = null;
            return File.TryGetValue(category, out var c) && c.TryGetValue(entry, out raw);
        }

        public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null)
        {
            var c = Categories.FirstOrDefault(x => x.Identifier == identifier);
            if (c != null) return c;
            c = new MelonPreferences_Category { Identifier = identifier, DisplayName = display_name ?? identifier };
            Categories.Add(c);
            return c;
        }

        /// <summary>Writes every category and entry to UserData/MelonPreferences.cfg, keeping the
        /// file's values of categories that no loaded mod created.</summary>
        public static void Save()
        {
            foreach (var c in Categories)
            {
                if (!File.TryGetValue(c.Identifier, out var sec)) File[c.Identifier] = sec = new Dictionary<string, string>();
                foreach (var e in c.Entries) sec[e.Identifier] = Format(e.BoxedValue);
            }
            var sb = new StringBuilder();
            foreach (var sec in File)
            {
                sb.Append('[').Append(sec.Key).Append("]\n");
                foreach (var kv in sec.Value) sb.Append(kv.Key).Append(" = ").Append(kv.Value).Append('\n');
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            System.IO.File.WriteAllText(FilePath, sb.ToString());
        }

        private static string Format(object v)
        {
            if (v is bool b) return b ? "true" : "false";
            if (v is IFormattable f && !(v is Enum)) return f.ToString(null, CultureInfo.InvariantCulture);
            return "\"" + Convert.ToString(v, CultureInfo.InvariantCulture).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>Bool, numbers, strings and enums are read back; other types keep their default.</summary>
        internal static bool TryParse(string raw, Type t, out object value)
        {
            value = null;
            string s = raw.Length >= 2 && raw[0] == '"' && raw[raw.Length - 1] == '"'
                ? raw.Substring(1, raw.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\") : raw;
            try
            {
                if (t == typeof(string)) value = s;
                else if (t == typeof(bool)) value = bool.Parse(s);
                else if (t.IsEnum) value = Enum.Parse(t, s, true);
                else if (t.IsPrimitive || t == typeof(decimal)) value = Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            }
            catch (Exception) { value = null; }
            return value != null;
        }
    }
}
