using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace TaldeVan {
    // The window in front as a file describes it (--fake), read afresh on every call, so a
    // script can change it while the program runs.
    public sealed class FileProbe : IProbe {
        readonly string path;

        public FileProbe(string path) { this.path = path; }

        public Snapshot Read() {
            Snapshot s = new Snapshot();
            string[] lines;
            try { lines = File.ReadAllLines(path, Encoding.UTF8); }
            catch (Exception) { s.Transient = true; return s; }
            CultureInfo inv = CultureInfo.InvariantCulture;
            foreach (string line in lines) {
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string value = line.Substring(eq + 1).Trim();
                switch (line.Substring(0, eq).Trim()) {
                    case "proc": s.Proc = value; break;
                    case "class": s.Class = value; break;
                    case "title": s.Title = value; break;
                    case "app": s.AppLabel = value; break;
                    case "hwnd": long.TryParse(value, NumberStyles.Integer, inv, out s.Hwnd); break;
                    case "idle": double.TryParse(value, NumberStyles.Float, inv, out s.Idle); break;
                    case "fullscreen": s.Fullscreen = value == "1"; break;
                    case "transient": s.Transient = value == "1"; break;
                    case "exit": s.Exit = value == "1"; break;
                    case "scale":
                        float scale;
                        if (float.TryParse(value, NumberStyles.Float, inv, out scale) && scale > 0) s.Scale = scale;
                        break;
                    case "work":
                        string[] p = value.Split(',');
                        int x, y, w, h;
                        if (p.Length == 4 && int.TryParse(p[0], out x) && int.TryParse(p[1], out y)
                            && int.TryParse(p[2], out w) && int.TryParse(p[3], out h))
                            s.Work = new Rectangle(x, y, w, h);
                        break;
                }
            }
            return s;
        }
    }
}
