using System;
using System.Globalization;

namespace TaldeVan {
    // The command line. Every switch takes one value; a refused one throws ArgumentException.
    public sealed class Options {
        public const string Usage =
            "usage: TaldeVan [--fake FILE] [--say TEXT] [--log FILE] [--time-scale N] " +
            "[--exit-after SECONDS] [--instance NAME] [--settings FILE]";

        public string FakeFile, SayText, LogFile, SettingsPath;
        public double TimeScale = 1;
        // Real seconds until the program ends by itself; 0 never.
        public double ExitAfter;
        public string Instance = "main";
        // No scripted-run switch was given.
        public bool Plain = true;

        public static Options Parse(string[] args) {
            Options o = new Options();
            for (int i = 0; i < args.Length; i++) {
                string name = args[i];
                if (i + 1 >= args.Length) throw new ArgumentException("missing value for " + name);
                string value = args[++i];
                switch (name) {
                    case "--fake": o.FakeFile = value; o.Plain = false; break;
                    case "--say": o.SayText = value; o.Plain = false; break;
                    case "--log": o.LogFile = value; o.Plain = false; break;
                    case "--time-scale":
                        o.TimeScale = Number(name, value);
                        if (!(o.TimeScale > 0)) throw new ArgumentException("--time-scale must be positive");
                        o.Plain = false;
                        break;
                    case "--exit-after": o.ExitAfter = Number(name, value); o.Plain = false; break;
                    case "--instance": o.Instance = value; break;
                    case "--settings": o.SettingsPath = value; break;
                    default: throw new ArgumentException("unknown switch " + name);
                }
            }
            return o;
        }

        static double Number(string name, string value) {
            double d;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || double.IsNaN(d))
                throw new ArgumentException(name + " takes a number, not " + value);
            return d;
        }
    }
}
