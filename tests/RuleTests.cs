using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace TaldeVan.Tests {
    // The rules the jobs rest on, one group a part.
    public class RuleTests : IDisposable {
        readonly string dir = Path.Combine(Path.GetTempPath(), "taldevan-" + Guid.NewGuid().ToString("N"));

        public RuleTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void OptionsReadEachSwitchAndRefuseBadValues() {
            Options o = Options.Parse(new[] { "--fake", "f", "--say", "hi", "--log", "l", "--time-scale", "2.5",
                                              "--exit-after", "7", "--instance", "two", "--settings", "s" });
            Assert.Equal(new object[] { "f", "hi", "l", 2.5, 7.0, "two", "s", false },
                         new object[] { o.FakeFile, o.SayText, o.LogFile, o.TimeScale, o.ExitAfter, o.Instance, o.SettingsPath, o.Plain });
            Options plain = Options.Parse(new[] { "--instance", "two" });
            Assert.True(plain.Plain);
            Assert.Equal(1.0, plain.TimeScale);
            foreach (string[] bad in new[] { new[] { "--bogus", "1" }, new[] { "--log" }, new[] { "--time-scale", "0" },
                                             new[] { "--time-scale", "x" }, new[] { "--exit-after", "soon" } })
                Assert.Throws<ArgumentException>(() => Options.Parse(bad));
        }

        [Fact]
        public void SettingsKeepTheirValuesAndAGarbledFileGivesDefaults() {
            string path = Path.Combine(dir, "sub", "settings.ini");
            Settings s = Settings.Load(path);
            Assert.True(s.Fresh);
            Assert.False(File.Exists(path));
            s.Tone = Tone.Casual; s.Pace = Pace.Rare; s.Corner = Corner.TopRight; s.Welcomed = true;
            s.AutostartState = AutostartMark.Pending;
            Assert.True(s.Save());
            Settings back = Settings.Load(path);
            Assert.Equal(new object[] { Tone.Casual, Pace.Rare, Corner.TopRight, true, AutostartMark.Pending, false },
                         new object[] { back.Tone, back.Pace, back.Corner, back.Welcomed, back.AutostartState, back.Fresh });

            File.WriteAllText(path, "tone=Shouting\npace=\ncorner=9\nwelcomed=maybe\nautostart=yes\n");
            Settings bad = Settings.Load(path);
            Assert.Equal(new object[] { Tone.Polite, Pace.Normal, Corner.BottomRight, false, AutostartMark.None },
                         new object[] { bad.Tone, bad.Pace, bad.Corner, bad.Welcomed, bad.AutostartState });
            Assert.False(new Settings { FilePath = dir }.Save());
        }

        [Fact]
        public void AutostartSwitchesOnOnceAndATempCopyLeavesItPending() {
            string path = Path.Combine(dir, "settings.ini");
            int enabled = 0;
            Func<bool> enable = () => { enabled++; return true; };
            Assert.True(AutostartDefault.Apply(Settings.Load(path), true, false, () => false, enable));
            Assert.Equal(AutostartMark.Done, Settings.Load(path).AutostartState);
            Assert.False(AutostartDefault.Apply(Settings.Load(path), true, false, () => false, enable));
            Assert.Equal(1, enabled);

            Assert.True(AutostartDefault.InTemp(Path.Combine(dir, "TaldeVan.exe"), AutostartDefault.TempDirs()));
            Assert.False(AutostartDefault.InTemp(dir + "2" + Path.DirectorySeparatorChar + "TaldeVan.exe", new[] { dir }));
            string temp = Path.Combine(dir, "temp.ini");
            Assert.False(AutostartDefault.Apply(Settings.Load(temp), true, true, () => false, enable));
            Assert.Equal(AutostartMark.Pending, Settings.Load(temp).AutostartState);
            Assert.Equal(1, enabled);
        }

        [Fact]
        public void ClassifyRecognisesRealisticWindows() {
            Func<string, string, string, string, string> key = (p, c, t, a) => Classifier.Classify(p, c, t, a).Key;
            Situation excel = Classifier.Classify("EXCEL.EXE", "XLMAIN", "매출.xlsx - Excel", "Microsoft Excel");
            Assert.Equal(new[] { "excel", "office", "엑셀" }, new[] { excel.Key, excel.Pool, excel.App });
            Assert.Equal("coupang", key("chrome.exe", "Chrome_WidgetWin_1", "로켓배송 | 쿠팡 - Google Chrome", null));
            Assert.Equal("shopping", key("msedge.exe", "Chrome_WidgetWin_1", "네이버 쇼핑 - Microsoft Edge", null));
            Assert.Equal("web", key("msedge.exe", "Chrome_WidgetWin_1", "쇼핑 목록 정리 - Microsoft Edge", null));
            Assert.Equal("calculator", key("ApplicationFrameHost.exe", "ApplicationFrameWindow", "계산기", null));
            Assert.True(Classifier.Classify("chrome.exe", "Chrome_WidgetWin_1", "새 탭 - 시크릿 - Google Chrome", null).Silent);
            Assert.True(Classifier.Classify("whale.exe", "Chrome_WidgetWin_1", "KB국민은행 - Whale", null).Silent);
            Assert.Equal("desktop", key("explorer.exe", "Progman", "Program Manager", null));
            Assert.Equal("explorer", key("explorer.exe", "CabinetWClass", "문서", null));
            Situation other = Classifier.Classify("notepad.exe", "Notepad", "메모 - 메모장", "메모장");
            Assert.Equal(new[] { "other:notepad", "*", "메모장" }, new[] { other.Key, other.Pool, other.App });
        }

        [Fact]
        public void FileProbeReadsTheFileAndAMissingOneIsTransient() {
            string path = Path.Combine(dir, "front.txt");
            File.WriteAllText(path, "proc=code\nclass=Chrome_WidgetWin_1\ntitle=a.cs - VS Code\napp=Visual Studio Code\n" +
                                    "hwnd=77\nidle=12.5\nfullscreen=1\nexit=0\nwork=0,0,1920,1040\nscale=1.5\n");
            Snapshot s = new FileProbe(path).Read();
            Assert.Equal(new object[] { "code", "Chrome_WidgetWin_1", "a.cs - VS Code", "Visual Studio Code", 77L, 12.5, true, false, false, new Rectangle(0, 0, 1920, 1040), 1.5f },
                         new object[] { s.Proc, s.Class, s.Title, s.AppLabel, s.Hwnd, s.Idle, s.Fullscreen, s.Transient, s.Exit, s.Work, s.Scale });
            Assert.True(new FileProbe(Path.Combine(dir, "none.txt")).Read().Transient);
        }

        [Fact]
        public void WordingCountsTimeChoosesParticlesAndFindsWords() {
            Assert.Equal(new[] { "1분", "59분", "2시간", "2시간 5분" },
                         new[] { 30.0, 3599, 7200, 7500 }.Select(Wording.Duration));
            Assert.Equal("엑셀을 켰다, 유튜브를 본다, 서울로 간다, 집으로 간다, 3이 크다 (참고/메모) (말)",
                         Wording.ApplyJosa("엑셀(을/를) 켰다, 유튜브(을/를) 본다, 서울(으로/로) 간다, 집(로/으로) 간다, 3(가/이) 크다 (참고/메모) (말)"));
            Assert.Equal(12, Wording.FindWord("notepad note", "note"));
            Assert.Equal(-1, Wording.FindWord("notepad", "note"));
            Assert.Equal(4, Wording.FindWord("장바구니담기", "장바구니"));
        }

        [Fact]
        public void EveryKeyHasLinesThatDifferByTone() {
            LineBook book = LineBook.Builtin();
            var keys = TitleWords.Ids().Select(id => "word:" + id)
                .Concat(Categories.All.Where(c => !c.Silent).Select(c => c.Pool).Concat(new[] { "*" })
                        .SelectMany(p => new[] { "enter:" + p, "stay:" + p }))
                .Concat(new[] { "long:*", "late:*", "again:*", "time:morning", "time:lunch", "time:snack", "time:friday",
                                "time:evening", "time:midnight", "time:dawn", "back", "switch", "none",
                                "hello", "hint", "start", "tone", "moved", "quiet", "unquiet" });
            foreach (string k in keys) {
                Assert.True(book.Has(k), k);
                Assert.All(book.Get(k), l => Assert.NotEqual(l.Polite, l.Casual));
            }
        }

        static readonly DateTime Tuesday = new DateTime(2026, 12, 15, 10, 30, 0);
        static readonly Situation Excel = new Situation { Key = "excel", Pool = "office", App = "엑셀" };

        static Brain NewBrain() { return new Brain(LineBook.Builtin(), new Random(7)); }

        [Fact]
        public void BrainRemarksOnArrivalAfterSettlingThenOnTheHalfHour() {
            Brain b = NewBrain();
            Assert.Null(b.Tick(0, Tuesday, Excel, 1, "매출.xlsx", 0, true));
            Assert.Null(b.Tick(Brain.EnterSettle - 0.5, Tuesday, Excel, 1, "매출.xlsx", 0, true));
            Remark enter = b.Tick(Brain.EnterSettle, Tuesday, Excel, 1, "매출.xlsx", 0, true);
            Assert.Equal("enter", enter.Kind);
            Assert.Contains("엑셀", enter.Text);
            for (int t = 10; t < 1800; t += 10)
                Assert.Null(b.Tick(t, Tuesday, Excel, 1, "매출.xlsx", 0, true));
            Remark stay = b.Tick(1800, Tuesday, Excel, 1, "매출.xlsx", 0, true);
            Assert.Equal("stay", stay.Kind);
            Assert.Contains("30분", stay.Text);
        }

        [Fact]
        public void BrainRemarksOnARunOfEightSwitches() {
            foreach (int switches in new[] { 7, 8 }) {
                Brain b = NewBrain();
                for (int i = 0; i <= switches; i++)
                    b.Tick(i * 5, Tuesday, Excel, 1 + i, "매출.xlsx", 0, false);
                Remark r = b.Tick(50, Tuesday, Excel, 1 + switches, "매출.xlsx", 0, true);
                Assert.Equal(switches == 8 ? "switch" : "enter", r.Kind);
            }
        }

        [Fact]
        public void BrainWelcomesBackOutsideTheHardGap() {
            Brain b = NewBrain();
            b.Tick(0, Tuesday, Excel, 1, "매출.xlsx", 0, false);
            b.Tick(10, Tuesday, Excel, 1, "매출.xlsx", Brain.AwayAfter + 100, false);
            b.NoteSpoke(15);
            Assert.Null(b.Tick(20, Tuesday, Excel, 1, "매출.xlsx", 0, true));
            Assert.Equal("back", b.Tick(15 + Brain.HardGap, Tuesday, Excel, 1, "매출.xlsx", 0, true).Kind);
        }

        [Fact]
        public void BubbleShowsInTheChosenCornerOfTheWorkArea() {
            Rectangle work = new Rectangle(100, 50, 800, 600);
            using (BubbleWindow bubble = new BubbleWindow("test")) {
                bubble.ShowRemark("안녕하세요!", work, 1f, Corner.TopLeft, true);
                Assert.True(bubble.IsShowing);
                Assert.Equal(new Point(112, 62), bubble.Location);
                bubble.ShowRemark("안녕하세요!", work, 1f, Corner.BottomRight, false);
                Assert.Equal(new Point(888, 638), new Point(bubble.Right, bubble.Bottom));
                bubble.HideNow();
                Assert.False(bubble.IsShowing);
            }
        }
    }
}
