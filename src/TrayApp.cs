/*
 * Runs a tray icon, its menu and a timer that reads the foreground window through a probe and
 * shows remarks in one reused bubble. Each tick reads a snapshot, turns it into a situation, shows
 * any queued notice first, then lets Brain decide whether to speak. Every message goes through
 * Show, which places the bubble, tells Brain it spoke and can append to a log. Menu actions change
 * settings, copy tone and pace into Brain, and save. Brain's clock is scaled stopwatch time, while
 * the quiet hour uses wall-clock time.
 */
using System.Drawing;
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;


namespace TaldeVan
{
    // 알림 영역의 아이콘과 메뉴, 그리고 앞 창을 주기적으로 읽어 말풍선을 띄우는 시계다.
    // 말풍선은 BubbleWindow 하나를 재사용한다.
    sealed class TrayApp : ApplicationContext
    {
        readonly Settings settings;
        readonly Options options;
        readonly NotifyIcon tray = new NotifyIcon();
        readonly ContextMenuStrip menu = new ContextMenuStrip();
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        readonly Stopwatch watch = Stopwatch.StartNew();
        readonly IProbe probe;
        readonly BubbleWindow bubble;
        readonly Brain brain;
        readonly Queue<string> notices = new Queue<string>();      // 자리와 상관없이 먼저 낼 말(환영·시작)
        readonly string exe = Application.ExecutablePath;

        /// <summary>
        /// place keeps the last non-null situation, so a transient read does not erase it for
        /// SayNow.
        /// </summary>
        Situation sit, place;          // 지금 / 마지막으로 알아본 자리
        Snapshot snap = new Snapshot();
        /// <summary>
        /// MinValue means not quiet; it is compared against DateTime.Now, not the scaled clock.
        /// </summary>
        DateTime quietUntil = DateTime.MinValue;
        /// <summary>
        /// This handle comes from GetHicon and is freed in Dispose, because Icon.FromHandle does
        /// not take ownership of it.
        /// </summary>
        IntPtr iconHandle;
        bool saidOnce;
        ToolStripMenuItem politeItem, casualItem, rareItem, normalItem, oftenItem, quietItem, autostartItem;
        readonly ToolStripMenuItem[] cornerItems = new ToolStripMenuItem[4];

        // Brain 쪽 시각(TimeScale 로 곱해진 초).
        double Now => watch.Elapsed.TotalSeconds * options.TimeScale;

        public TrayApp(Settings settings, Options options)
        {
            this.settings = settings;
            this.options = options;

            // With a fake file, snapshots come from FileProbe instead of the live window.
            probe = options.FakeFile != null ? (IProbe)new FileProbe(options.FakeFile) : new LiveProbe();

            bubble = new BubbleWindow(options.Instance);
            brain = new Brain(LineBook.Builtin(), new Random());
            brain.Tone = settings.Tone;
            brain.Pace = settings.Pace;

            BuildMenu();

            // 작은 아이콘 크기에 맞춰 따로 그린다.
            Bitmap full = BubblePainter.RenderIcon(Math.Max(16, SystemInformation.SmallIconSize.Width));
            // GetHicon makes its own handle, so the bitmap can be disposed right away.
            try { iconHandle = full.GetHicon(); } finally { full.Dispose(); }

            tray.Icon = Icon.FromHandle(iconHandle);
            tray.Text = "훈수 두는 말풍선";
            tray.ContextMenuStrip = menu;
            tray.MouseClick += (s, e) => { if (e.Button == MouseButtons.Left) SayNow(); };
            tray.Visible = true;

            // SayText replaces every greeting. On first run, hello and hint are queued and
            // Welcomed is saved at once. Later runs queue start. A null line is queued but skipped
            // by Show.
            if (options.SayText != null)
                notices.Enqueue(options.SayText);
            else if (!settings.Welcomed)
            {
                notices.Enqueue(Line("hello", null));
                notices.Enqueue(Line("hint", null));
                settings.Welcomed = true;
                settings.Save();
            }
            else
                notices.Enqueue(Line("start", null));

            // The interval is 15000 ms divided by TimeScale, clamped to 15–1000 ms. For example,
            // TimeScale 1 gives 1000 ms, 60 gives 250 ms, and 2000 gives 15 ms.
            timer.Interval = (int)Math.Max(15, Math.Min(1000, 15000.0 / options.TimeScale));
            timer.Tick += (s, e) => Tick();
            timer.Start();
        }

        string Line(string key, string count)
        {
            Remark r = brain.Say(key, count);
            return r != null ? r.Text : null;
        }

        void Tick()
        {
            snap = probe.Read();

            // && binds tighter than ||. ExitAfter is measured in real, unscaled stopwatch seconds.
            if (snap.Exit || options.ExitAfter > 0 && watch.Elapsed.TotalSeconds >= options.ExitAfter)
            { ExitThread(); return; }

            // A transient read gives no situation, but place keeps the previous one.
            sit = snap.Transient ? null : Classifier.Classify(snap.Proc, snap.Class, snap.Title, snap.AppLabel);
            if (sit != null) place = sit;
            // In SayText mode the app exits once the one bubble has been shown and has closed.
            if (options.SayText != null && saidOnce && !bubble.IsShowing) { ExitThread(); return; }

            bool silent = sit != null && sit.Silent;
            // Speaking needs no open bubble, no fullscreen window, and the quiet hour to be over.
            // A silent situation also holds back notices.
            bool canSpeak = !bubble.IsShowing && !snap.Fullscreen && DateTime.Now >= quietUntil;
            if (notices.Count > 0 && canSpeak && !silent)
            {
                Show(notices.Dequeue());
                // A shown notice blocks Brain for this tick. Brain is also refused while notices
                // remain, yet it is still ticked every time.
                canSpeak = false;
            }

            Remark said = brain.Tick(Now, DateTime.Now, sit, snap.Hwnd, snap.Title, snap.Idle, canSpeak && notices.Count == 0);
            if (said != null) Show(said.Text);
        }

        void Show(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            // A zero-width work area means the probe gave none, so the primary screen is used.
            Rectangle work = snap.Work.Width > 0 ? snap.Work : Screen.PrimaryScreen.WorkingArea;
            bubble.ShowRemark(text, work, snap.Scale, settings.Corner, AppsUseLightTheme());
            // Brain is told the scaled time of this remark.
            brain.NoteSpoke(Now);
            saidOnce = true;
            if (options.LogFile != null)
            {
                // Writes UTF-8 without a BOM. IO and access errors are ignored so logging cannot
                // stop a remark.
                try { File.AppendAllText(options.LogFile, text + "\r\n", new UTF8Encoding(false)); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Runs on a left click or from the menu. It does not check the quiet hour, fullscreen or
        /// an open bubble here, and it talks about place, the last known situation.
        /// </summary>
        void SayNow()
        {
            snap = probe.Read();
            Situation now = snap.Transient ? null : Classifier.Classify(snap.Proc, snap.Class, snap.Title, snap.AppLabel);
            if (now != null) place = now;
            Remark said = brain.Now(Now, place);
            if (said != null) Show(said.Text);
        }

        // 앱 테마가 밝은지(값이 없거나 읽지 못하면 밝은 쪽).
        static bool AppsUseLightTheme()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize"))
                {
                    object value = key == null ? null : key.GetValue("AppsUseLightTheme");
                    // Only a stored int 0 means dark. A missing or non-int value counts as light.
                    return !(value is int) || (int)value != 0;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// A null click adds no handler, as for the title and submenu parents.
        /// </summary>
        ToolStripMenuItem Item(ToolStripItemCollection into, string text, EventHandler click)
        {
            var item = new ToolStripMenuItem(text);
            if (click != null) item.Click += click;
            into.Add(item);
            return item;
        }

        void BuildMenu()
        {
            ToolStripMenuItem title = Item(menu.Items, "훈수 두는 말풍선", null);
            title.Enabled = false;
            Item(menu.Items, "지금 한마디", (s, e) => SayNow());
            menu.Items.Add(new ToolStripSeparator());

            ToolStripMenuItem tone = Item(menu.Items, "말투", null);
            politeItem = Item(tone.DropDownItems, "존댓말", (s, e) => SetTone(Tone.Polite));
            casualItem = Item(tone.DropDownItems, "반말", (s, e) => SetTone(Tone.Casual));

            ToolStripMenuItem pace = Item(menu.Items, "훈수 빈도", null);
            rareItem = Item(pace.DropDownItems, "가끔", (s, e) => SetPace(Pace.Rare));
            normalItem = Item(pace.DropDownItems, "보통", (s, e) => SetPace(Pace.Normal));
            oftenItem = Item(pace.DropDownItems, "자주", (s, e) => SetPace(Pace.Often));

            ToolStripMenuItem corner = Item(menu.Items, "말풍선 위치", null);
            string[] cornerNames = { "오른쪽 아래", "왼쪽 아래", "오른쪽 위", "왼쪽 위" };
            // The index is cast to Corner, so cornerNames must follow the enum order. Copying it
            // into c gives each lambda its own value instead of the shared loop variable.
            for (int i = 0; i < cornerItems.Length; i++)
            {
                Corner c = (Corner)i;
                cornerItems[i] = Item(corner.DropDownItems, cornerNames[i], (s, e) => SetCorner(c));
            }

            quietItem = Item(menu.Items, "1시간 조용히", (s, e) => ToggleQuiet());
            menu.Items.Add(new ToolStripSeparator());
            autostartItem = Item(menu.Items, "Windows 시작할 때 켜기", (s, e) => ToggleAutostart());
            menu.Items.Add(new ToolStripSeparator());
            Item(menu.Items, "끝내기", (s, e) => ExitThread());

            // Check marks are rebuilt on every open, so the quiet end time and the autostart state
            // stay current.
            menu.Opening += (s, e) => RefreshMenu();
            RefreshMenu();
        }

        void RefreshMenu()
        {
            politeItem.Checked = settings.Tone == Tone.Polite;
            casualItem.Checked = settings.Tone == Tone.Casual;
            rareItem.Checked = settings.Pace == Pace.Rare;
            normalItem.Checked = settings.Pace == Pace.Normal;
            oftenItem.Checked = settings.Pace == Pace.Often;
            for (int i = 0; i < cornerItems.Length; i++)
                cornerItems[i].Checked = (int)settings.Corner == i;
            bool quiet = DateTime.Now < quietUntil;
            quietItem.Checked = quiet;
            quietItem.Text = quiet ? "조용히 하는 중 (" + quietUntil.ToString("HH:mm") + "까지)" : "1시간 조용히";
            autostartItem.Checked = Autostart.IsEnabled(exe);
        }

        /// <summary>
        /// The confirmation line is drawn after Brain switches, so it is spoken in the new tone.
        /// </summary>
        void SetTone(Tone t)
        {
            settings.Tone = t;
            brain.Tone = t;
            settings.Save();
            Show(Line("tone", null));
        }

        /// <summary>
        /// Unlike tone and corner, a pace change shows no confirmation.
        /// </summary>
        void SetPace(Pace p)
        {
            settings.Pace = p;
            brain.Pace = p;
            settings.Save();
        }

        /// <summary>
        /// The confirmation bubble uses the new corner, since Show reads settings.Corner.
        /// </summary>
        void SetCorner(Corner c)
        {
            settings.Corner = c;
            settings.Save();
            Show(Line("moved", null));
        }

        /// <summary>
        /// Toggles the quiet hour. Show ignores quietUntil, so both confirmations appear.
        /// </summary>
        void ToggleQuiet()
        {
            if (DateTime.Now < quietUntil)
            {
                quietUntil = DateTime.MinValue;
                Show(Line("unquiet", null));
                return;
            }
            quietUntil = DateTime.Now.AddHours(1);
            Show(Line("quiet", null));
        }

        void ToggleAutostart()
        {
            // Flips the current registered state for this executable, then lets
            // AutostartDefault.Settle update settings.
            Autostart.Set(exe, !Autostart.IsEnabled(exe));
            AutostartDefault.Settle(settings);
        }

        /// <summary>
        /// The timer stops first so no Tick runs during shutdown, and the tray icon is hidden so it
        /// does not linger.
        /// </summary>
        protected override void ExitThreadCore()
        {
            timer.Stop();
            tray.Visible = false;
            bubble.HideNow();
            base.ExitThreadCore();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
                tray.Dispose();
                menu.Dispose();
                bubble.Dispose();
                // Resetting the handle to Zero keeps a second Dispose from destroying it again.
                if (iconHandle != IntPtr.Zero)
                {
                    Native.DestroyIcon(iconHandle);
                    iconHandle = IntPtr.Zero;
                }
            }
            base.Dispose(disposing);
        }
    }
}
