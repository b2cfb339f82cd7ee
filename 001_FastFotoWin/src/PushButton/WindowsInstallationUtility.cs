/*
 * For each PushButtonProgram value, looks in the registry's uninstall entries for a display name
 * containing the name ConfigManager gives, and keeps the executable paths found. The lookup and
 * launch methods only read the stored dictionary, so they reflect the last
 * DoCheckProgramsInstallation call. That call sets isProgramsChanged and calls
 * _onInstallationsUpdated when the found programs or their paths differ from the previous check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.PushButtonCore;
using Microsoft.Win32;

namespace FastFotoWin.PushButton
{
    /// <summary>
    /// Finds the programs that the scanner's button can launch among the installed programs in
    /// the registry, by their names, and launches them.
    /// </summary>
    public class WindowsInstallationUtility : InstallationUtility
    {
        /// <summary>
        /// Both uninstall lists are searched in this order, so a match under the first key wins
        /// over one under the second.
        /// </summary>
        private static readonly string[] _uninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        /// <summary>
        /// Starts empty, so the first check counts any found program as a change.
        /// </summary>
        private Dictionary<PushButtonProgram, string> _installedPrograms = new Dictionary<PushButtonProgram, string>();

        protected override void DoCheckProgramsInstallation()
        {
            var installed = Enum.GetValues(typeof(PushButtonProgram)).Cast<PushButtonProgram>()
                .Select(program => new { program, path = FindExecutable(ConfigManager.GetNameForPushButtonProgram(program)) })
                .Where(it => it.path != null)
                .ToDictionary(it => it.program, it => it.path);

            // Both sides are ordered by key so dictionary order doesn't matter. A changed path for
            // the same program also counts as a change.
            isProgramsChanged = !installed.OrderBy(it => it.Key).SequenceEqual(_installedPrograms.OrderBy(it => it.Key));
            _installedPrograms = installed;
            if (isProgramsChanged)
                _onInstallationsUpdated();
        }

        protected override bool DoIsProgramInstalled(PushButtonProgram program, out string path)
        {
            return _installedPrograms.TryGetValue(program, out path);
        }

        protected override bool DoIsProgramInstalled(PushButtonProgram program)
        {
            return _installedPrograms.ContainsKey(program);
        }

        protected override void DoLaunchProgram(PushButtonProgram program)
        {
            string path;
            // Launches only a program found by the last check; otherwise only a warning is logged.
            if (DoIsProgramInstalled(program, out path))
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            else
                Log.Warn("push_button", "Cannot launch {0}: it is not installed", program);
        }

        /// <summary>
        /// The program's executable from the icon of the first installed program whose name holds
        /// the given one, e.g. "C:\Program Files\X\X.exe,0" gives "C:\Program Files\X\X.exe".
        /// </summary>
        private static string FindExecutable(string programName)
        {
            // Returns null when no entry matches or none points to an existing file. Uninstall
            // keys that don't exist are skipped.
            foreach (var keyName in _uninstallKeys)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (key == null)
                        continue;
                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        using (var subKey = key.OpenSubKey(subKeyName))
                        {
                            var displayName = subKey?.GetValue("DisplayName") as string;
                            var displayIcon = subKey?.GetValue("DisplayIcon") as string;
                            // The match is a case-insensitive substring test; for example, the
                            // name "Photo" also matches an entry "Photo Editor Pro".
                            if (displayName == null || displayIcon == null || displayName.IndexOf(programName, StringComparison.OrdinalIgnoreCase) < 0)
                                continue;
                            // Keeps the part before the first comma without surrounding quotes;
                            // for example, "C:\A\b.exe",0 in quotes gives C:\A\b.exe.
                            var path = displayIcon.Split(',')[0].Trim('"');
                            // An entry whose file is missing is passed over, and the search goes
                            // on.
                            if (File.Exists(path))
                                return path;
                        }
                    }
                }
            }
            return null;
        }
    }
}
