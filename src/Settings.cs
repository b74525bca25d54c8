using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TaldeVan {
    // What is remembered between runs, as key=value lines in a UTF-8 file.
    public sealed class Settings {
        public Tone Tone = Tone.Polite;
        public Pace Pace = Pace.Normal;
        public Corner Corner = Corner.BottomRight;
        public bool Welcomed;
        public AutostartMark AutostartState = AutostartMark.None;
        public string FilePath;
        // The file did not exist when loaded.
        public bool Fresh;

        public static string DefaultPath {
            get {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    "TaldeVan", "settings.ini");
            }
        }

        // Never creates the file. A missing key or an unreadable value keeps its default.
        public static Settings Load(string path) {
            Settings s = new Settings { FilePath = path, Fresh = !File.Exists(path) };
            Dictionary<string, string> values = new Dictionary<string, string>();
            try {
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8)) {
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            } catch (Exception) { return s; }

            string v;
            s.Tone = Named(values, "tone", s.Tone);
            s.Pace = Named(values, "pace", s.Pace);
            s.Corner = Named(values, "corner", s.Corner);
            if (values.TryGetValue("welcomed", out v)) bool.TryParse(v, out s.Welcomed);
            if (values.TryGetValue("autostart", out v)) s.AutostartState = AutostartMarks.Parse(v);
            return s;
        }

        // An enum value by its name; anything else keeps the default.
        static T Named<T>(Dictionary<string, string> values, string key, T fallback) where T : struct {
            string v;
            T parsed;
            return values.TryGetValue(key, out v) && Enum.TryParse(v, out parsed) && Enum.IsDefined(typeof(T), parsed)
                ? parsed : fallback;
        }

        // Returns false, without throwing, when the file can't be written.
        public bool Save() {
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllText(FilePath,
                    "tone=" + Tone + "\n" +
                    "pace=" + Pace + "\n" +
                    "corner=" + Corner + "\n" +
                    "welcomed=" + Welcomed + "\n" +
                    "autostart=" + AutostartMarks.Key(AutostartState) + "\n",
                    new UTF8Encoding(false));
                return true;
            } catch (Exception) { return false; }
        }
    }
}
