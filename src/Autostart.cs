using System;
using System.IO;
using Microsoft.Win32;

namespace TaldeVan {
    // Start-with-Windows switch, backed by the per-user Run key.
    // Failure anywhere reads as "could not check", so a locked registry or a
    // policy that blocks writes never blocks startup.
    public static class Autostart {
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// The value name is shared by Set, HasValue and IsEnabled, so renaming it leaves any value
        /// written under the old name in place.
        /// </summary>
        const string ValueName = "TaldeVan";

        // Whether any value currently holds the name. A registry that cannot be
        // read counts as having one, so nothing is written over it on a guess.
        public static bool HasValue() {
            try {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey)) {
                    // A missing Run key reads as no value.
                    return key != null && key.GetValue(ValueName) != null;
                }
            } catch (Exception) {
                return true;
            }
        }

        public static bool IsEnabled(string exePath) {
            try {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey)) {
                    object value = key == null ? null : key.GetValue(ValueName);
                    // Set wraps the path in quotes, so they are stripped before comparing. Case is
                    // ignored, so "C:\App\x.exe" matches a stored "\"c:\app\X.EXE\"".
                    return value != null && string.Equals(value.ToString().Trim('"'),
                                                          exePath,
                                                          StringComparison.OrdinalIgnoreCase);
                }
            } catch (Exception) {
                // Unlike HasValue, an unreadable registry reads as off here.
                return false;
            }
        }

        // Returns false if the registry could not be written.
        public static bool Set(string exePath, bool on) {
            try {
                // CreateSubKey opens the key for writing and creates it if absent. The readers use
                // OpenSubKey, which is read-only.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey)) {
                    // The quotes keep a path with spaces as one command. DeleteValue with false
                    // does not throw when the value is absent, so switching off twice still
                    // returns true.
                    if (on) key.SetValue(ValueName, "\"" + exePath + "\"");
                    else key.DeleteValue(ValueName, false);
                }
                return true;
            } catch (Exception) { return false; }
        }
    }

    // The stored form of the first-run mark. Any other text - or none - reads as None.
    public static class AutostartMarks {
        public static string Key(AutostartMark m) {
            switch (m) {
                case AutostartMark.Done: return "done";
                case AutostartMark.Pending: return "pending";
                default: return "";
            }
        }

        /// <summary>
        /// A null or unknown string falls to default, so it reads as None.
        /// </summary>
        public static AutostartMark Parse(string value) {
            switch (value) {
                case "done": return AutostartMark.Done;
                case "pending": return AutostartMark.Pending;
                default: return AutostartMark.None;
            }
        }
    }

    // The first-run decision for the start-with-Windows switch, kept pure so it
    // can be tested without the registry or the file system.
    public static class AutostartDefault {
        // Only the plain main instance with its default settings file decides.
        public static bool RealApp(Options o) {
            return o != null && o.Plain && o.Instance == "main"
                && o.SettingsPath == null;
        }

        public static bool FirstRun(bool realApp, bool fresh, AutostartMark mark) {
            // Pending carries over from a run that deferred. Otherwise a first run needs both
            // fresh settings and no mark at all.
            return realApp && (mark == AutostartMark.Pending || (fresh && mark == AutostartMark.None));
        }

        // Turns the switch ON only on a first run, only when the mark could be
        // saved, and never over a value that is already there.
        public static bool ShouldEnable(bool firstRun, bool markSaved, bool runValueExists) {
            return firstRun && markSaved && !runValueExists;
        }

        // Whether this copy is running out of one of the given temp folders.
        public static bool InTemp(string exe, string[] tempDirs) {
            if (string.IsNullOrEmpty(exe) || tempDirs == null) return false;
            foreach (string dir in tempDirs) {
                if (string.IsNullOrEmpty(dir)) continue;
                try {
                    // The trailing separator keeps "C:\Temp2\a.exe" from matching "C:\Temp". The
                    // length check skips a bare drive root like "C:\", which would match
                    // everything on that drive.
                    string root = Path.GetFullPath(dir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                    if (root.Length > 3 && Path.GetFullPath(exe).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        return true;
                } catch (Exception) { }
            }
            return false;
        }

        public static string[] TempDirs() {
            try {
                // Entries may repeat or be null. InTemp skips null and empty ones.
                return new[] {
                    Path.GetTempPath(),
                    Environment.GetEnvironmentVariable("TEMP"),
                    Environment.GetEnvironmentVariable("TMP"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp")
                };
            } catch (Exception) { return new string[0]; }
        }

        // Reconciles the switch at startup. Returns true if it was switched on.
        public static bool Apply(Settings s, bool realApp, bool fromTemp,
                                 Func<bool> runValueExists, Func<bool> enable) {
            if (s == null) return false;

            // Fresh requires the settings file to be absent on disk too, not just the flag.
            bool fresh = s.Fresh && !File.Exists(s.FilePath);
            if (!FirstRun(realApp, fresh, s.AutostartState)) return false;

            if (fromTemp) {
                // A copy running from a temp folder does not claim the switch;
                // it leaves the decision pending for the next run.
                if (s.AutostartState != AutostartMark.Pending) {
                    s.AutostartState = AutostartMark.Pending;
                    // The save result is not checked. If it fails, the next run sees no Pending
                    // mark and decides again only if still fresh.
                    s.Save();
                }
                return false;
            }

            // The mark is saved before the switch is touched. If it cannot be saved, the switch
            // stays off, so a run that cannot remember cannot enable again and again.
            s.AutostartState = AutostartMark.Done;
            bool remembered = s.Save();
            // && short-circuits, so enable() runs only after the checks pass, and runValueExists()
            // runs only on a real first run.
            return ShouldEnable(true, remembered, runValueExists()) && enable();
        }

        // Marks the first-run decision as made.
        public static void Settle(Settings s) {
            // Already Done means nothing to save, so repeated calls write at most once.
            if (s == null || s.AutostartState == AutostartMark.Done) return;
            s.AutostartState = AutostartMark.Done;
            s.Save();
        }
    }
}
