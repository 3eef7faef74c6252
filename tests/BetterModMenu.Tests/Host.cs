/*
 * Starts the built example host with dotnet in a throwaway game folder, feeds it a whole input
 * script on standard input and returns everything it printed. Built assemblies are located by
 * walking up from the test binaries to the solution file and reusing the test build's
 * configuration folder name. Screens and Texts parse the "--- screen ---" dumps into "x y text"
 * lines, and Prefs reads the preferences file back. Tests run one at a time because of the
 * assembly attribute, which matters because ModelTests changes the process-wide current directory
 * and shared static state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterModMenu.Tests
{
    /// <summary>Runs the host (example/) as a process in a fresh folder, as the README's start command does.</summary>
    internal static class Host
    {
        private static readonly string Root = FindRoot(AppContext.BaseDirectory);
        /// <summary>
        /// The test binaries sit in bin/&lt;configuration&gt;/net10.0, so the parent folder's name
        /// is the configuration, and the host is run from the same configuration.
        /// </summary>
        private static readonly string Config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        /// <summary>
        /// Recurses one folder upward per step until BetterModMenu.sln is found; the trailing '/'
        /// is trimmed so each step climbs a full folder.
        /// </summary>
        private static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "BetterModMenu.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        private static string Built(string project, string dll) => Path.Combine(Root, project, "bin", Config, "net10.0", dll);

        /// <summary>A game folder, with the sample mod in Mods/ and a preferences file when asked.</summary>
        public static string NewDir(bool sampleMod = true, string cfg = null)
        {
            // A GUID in "N" form makes every folder unique; nothing here deletes it afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "bmm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "UserData"));
            if (sampleMod)
            {
                Directory.CreateDirectory(Path.Combine(dir, "Mods"));
                File.Copy(Built("example/SampleMod", "SampleMod.dll"), Path.Combine(dir, "Mods", "SampleMod.dll"));
            }
            // The cfg text is written verbatim, so tests can seed saved values before the host
            // starts.
            if (cfg != null) File.WriteAllText(Path.Combine(dir, "UserData", "MelonPreferences.cfg"), cfg);
            return dir;
        }

        public static string Run(string dir, string input, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = dir, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8,
            };
            psi.ArgumentList.Add(Built("example", "example.dll"));
            foreach (string a in args) psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            // Reading starts before any input is written, so a full output pipe cannot stall the
            // host while the test is still writing.
            var output = p.StandardOutput.ReadToEndAsync();
            // Removing "\r" keeps every script command split on '\n'; an IOException means the
            // host stopped reading input early, which is ignored here.
            try { p.StandardInput.Write(input.Replace("\r", "")); p.StandardInput.Close(); }
            catch (IOException) { }
            // Fails the test if the host is still running after two minutes.
            Assert.True(p.WaitForExit(120000), "the host did not stop");
            return output.Result;
        }

        public static string Run(string input, params string[] args) => Run(NewDir(), input, args);

        /// <summary>The lines of the screen dumps, in order: "x y text".</summary>
        public static string[][] Screens(string output) =>
            output.Split("--- screen ---\n").Skip(1)
                .Select(part => part.Split('\n').TakeWhile(l => Regex.IsMatch(l, @"^-?\d+ -?\d+ ")).ToArray()).ToArray();

        /// <summary>
        /// Texts keeps the third field with its spaces intact; the lines that Screens keeps always
        /// have two spaces, so the index exists.
        /// </summary>
        public static string[] Texts(string[] screen) => screen.Select(l => l.Split(' ', 3)[2]).ToArray();

        public static string Prefs(string dir)
        {
            string f = Path.Combine(dir, "UserData", "MelonPreferences.cfg");
            return File.Exists(f) ? File.ReadAllText(f) : string.Empty;
        }

        /// <summary>Opens the classic window (Shift held) once the title screen is up.</summary>
        public const string OpenClassic = "wait 1\nhold LeftShift\nkey F9\nrelease LeftShift\nwait 0.2\n";
    }
}
