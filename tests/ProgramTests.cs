using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldeVan.Tests {
    // The jobs as the start and TrayApp join them, under Xvfb with the stand-ins of stubs/.
    public class ProgramTests : IDisposable {
        readonly string dir = Path.Combine(Path.GetTempPath(), "taldevan-" + Guid.NewGuid().ToString("N"));
        readonly string fake, log, settingsPath;
        static readonly LineBook Book = LineBook.Builtin();

        public ProgramTests() {
            Directory.CreateDirectory(dir);
            fake = Path.Combine(dir, "front.txt");
            log = Path.Combine(dir, "log.txt");
            settingsPath = Path.Combine(dir, "settings.ini");
            Front("proc=notepad\nclass=Notepad\ntitle=메모 - 메모장\napp=메모장\nhwnd=1");
        }

        public void Dispose() { Directory.Delete(dir, true); }

        void Front(string text) { File.WriteAllText(fake, text, Encoding.UTF8); }
        string[] Logged() { return File.Exists(log) ? File.ReadAllLines(log, Encoding.UTF8) : new string[0]; }

        int Start(out string stderr, params string[] args) {
            string exe = typeof(TrayApp).Assembly.Location;
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) {
                UseShellExecute = false, RedirectStandardError = true
            };
            using (Process p = Process.Start(info)) {
                stderr = p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return p.ExitCode;
            }
        }

        [Fact]
        public void StartGreetsOnTheFirstRunAndRecordsIt() {
            string err;
            Assert.Equal(0, Start(out err, "--settings", settingsPath, "--fake", fake, "--log", log, "--exit-after", "3"));
            Assert.Equal(Book.Get("hello")[0].Polite, Logged()[0]);
            Assert.True(Settings.Load(settingsPath).Welcomed);
        }

        [Fact]
        public void StartRefusesABadSwitchWithUsage() {
            string err;
            Assert.Equal(2, Start(out err, "--time-scale", "0"));
            Assert.Contains("usage:", err);
        }

        TrayApp App(double exitAfter) {
            Settings s = Settings.Load(settingsPath);
            s.Welcomed = true;
            Options o = Options.Parse(new[] { "--fake", fake, "--log", log, "--time-scale", "60",
                                               "--exit-after", exitAfter.ToString(), "--settings", settingsPath });
            return new TrayApp(s, o);
        }

        static T Field<T>(TrayApp app, string name) {
            return (T)typeof(TrayApp).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
        }

        static ToolStripMenuItem Item(TrayApp app, string text) {
            return Field<ContextMenuStrip>(app, "menu").Items.OfType<ToolStripMenuItem>()
                .SelectMany(i => new[] { i }.Concat(i.DropDownItems.OfType<ToolStripMenuItem>()))
                .First(i => i.Text == text);
        }

        [Fact]
        public void MenuSpeaksAndSetsToneAndPaceAndCorner() {
            using (TrayApp app = App(0)) {
                Item(app, "지금 한마디").PerformClick();
                Assert.Single(Logged());

                Item(app, "반말").PerformClick();
                Assert.Equal(Book.Get("tone")[0].Casual, Logged().Last());
                Item(app, "자주").PerformClick();
                Item(app, "왼쪽 위").PerformClick();
                Assert.Equal(Book.Get("moved")[0].Casual, Logged().Last());
            }
            Settings saved = Settings.Load(settingsPath);
            Assert.Equal(Tone.Casual, saved.Tone);
            Assert.Equal(Pace.Often, saved.Pace);
            Assert.Equal(Corner.TopLeft, saved.Corner);
        }

        [Fact]
        public void QuietHourShowsItsEndAndEndsOnASecondClick() {
            using (TrayApp app = App(0)) {
                ToolStripMenuItem quiet = Item(app, "1시간 조용히");
                quiet.PerformClick();
                Assert.Equal(Book.Get("quiet")[0].Polite, Logged().Last());
                ContextMenuStrip menu = Field<ContextMenuStrip>(app, "menu");
                menu.Show(0, 0);
                menu.Close();
                Assert.Matches(@"\(\d\d:\d\d까지\)$", quiet.Text);
                quiet.PerformClick();
                Assert.Equal(Book.Get("unquiet")[0].Polite, Logged().Last());
            }
        }

        [Fact]
        public void AutostartItemSwitchesTheRunValueAndSettlesTheMark() {
            string exe = Application.ExecutablePath;
            using (TrayApp app = App(0)) {
                bool before = Autostart.IsEnabled(exe);
                Item(app, "Windows 시작할 때 켜기").PerformClick();
                Assert.NotEqual(before, Autostart.IsEnabled(exe));
                Assert.Equal(AutostartMark.Done, Settings.Load(settingsPath).AutostartState);
                Item(app, "Windows 시작할 때 켜기").PerformClick();
                Assert.Equal(before, Autostart.IsEnabled(exe));
            }
        }

        [Fact]
        public void ExitEndsTheMessageLoop() {
            using (TrayApp app = App(20))
            using (var click = new Timer { Interval = 200 }) {
                click.Tick += (s, e) => { click.Stop(); Item(app, "끝내기").PerformClick(); };
                click.Start();
                Stopwatch watch = Stopwatch.StartNew();
                Application.Run(app);
                Assert.True(watch.Elapsed.TotalSeconds < 10);
            }
        }

        [Fact]
        public void ArrivingAtAnAppIsRemarkedOn() {
            using (TrayApp app = App(40))
            using (var script = new Timer { Interval = 100 }) {
                bool switched = false;
                script.Tick += (s, e) => {
                    if (!switched && Logged().Length >= 1 && !Field<BubbleWindow>(app, "bubble").IsShowing) {
                        Front("proc=EXCEL.EXE\nclass=XLMAIN\ntitle=매출.xlsx - Excel\nhwnd=2");
                        switched = true;
                    } else if (switched && Logged().Any(l => l.Contains("엑셀"))) {
                        Front("exit=1");
                    }
                };
                script.Start();
                Application.Run(app);
            }
            Assert.Contains(Logged(), l => l.Contains("엑셀"));
        }
    }
}
