using System;
using System.Windows.Forms;

namespace TaldeVan {
    static class Program {
        [STAThread]
        static int Main(string[] args) {
            Options options;
            try { options = Options.Parse(args); }
            catch (ArgumentException e) {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Options.Usage);
                return 2;
            }

            Settings settings = Settings.Load(options.SettingsPath ?? Settings.DefaultPath);
            string exe = Application.ExecutablePath;
            AutostartDefault.Apply(settings, AutostartDefault.RealApp(options),
                                   AutostartDefault.InTemp(exe, AutostartDefault.TempDirs()),
                                   Autostart.HasValue, () => Autostart.Set(exe, true));
            Application.Run(new TrayApp(settings, options));
            return 0;
        }
    }
}
