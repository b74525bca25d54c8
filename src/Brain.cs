/*
 * Brain turns a stream of ticks into at most one Remark per tick. Each tick carries a seconds
 * counter, the wall clock, the current Situation, a window handle, a title and idle seconds. Tick
 * first updates the shared bookkeeping: elapsed time, away and present state, the current app key,
 * visit counts for the day, window switches, title changes and time spent per app. It then tries
 * the rules in a fixed priority: welcome back, time slot, stay milestone, title word, switch run,
 * then arrival. Any spoken remark sets lastSpoke, which gates later remarks through HardGap and
 * Gap(Pace); Now answers explicit requests outside that order.
 */
using System;
using System.Collections.Generic;

namespace TaldeVan {
    // What the creature said, and why.
    public sealed class Remark {
        /// <summary>
        /// Holds the kind passed to Make, or the line-book key passed to Say, such as "back",
        /// "time:lunch", "word:…", "switch" or "none".
        /// </summary>
        public string Kind;
        public string Text;
    }

    // Decides when the creature says something and what it says. Time flows through
    // as a number, so every rule here can be tested directly.
    public sealed class Brain {
        // How long after leaving an app a return still counts as the same visit,
        // and how long a stay may go unseen before it starts over.
        public const double Grace = 300;
        // Idle time up to which a stay keeps counting.
        public const double IdleLimit = 300;
        // A passive app accepts a longer idle stretch.
        public const double PassiveIdleLimit = 7200;
        // Idle or lost for this long means away.
        public const double AwayAfter = 600;
        // How recent the last input must be to count as present, and how long a
        // return from away stays valid for a welcome back.
        public const double PresentWithin = 60;
        public const double BackValid = 60;
        /// <summary>
        /// Seconds an app must stay in front before its arrival counts as a visit and before an
        /// arrival remark may fire.
        /// </summary>
        public const double EnterSettle = 3;
        /// <summary>
        /// An arrival still unspoken this long after switching in is dropped.
        /// </summary>
        public const double EnterExpire = 120;
        /// <summary>
        /// Per app key, the minimum time between two arrival remarks.
        /// </summary>
        public const double EnterCooldown = 1200;
        public const double WordSettle = 2;
        public const double WordCooldown = 1800;
        /// <summary>
        /// A switch run needs this many handle changes inside SwitchWindow seconds, and then waits
        /// SwitchCooldown before another.
        /// </summary>
        public const int SwitchCount = 8;
        public const double SwitchWindow = 60;
        public const double SwitchCooldown = 600;
        // Minimum time between two remarks.
        public const double HardGap = 20;
        /// <summary>
        /// LateChance tries a late line at late hours, and GenericChance swaps an app's own line
        /// for a generic one.
        /// </summary>
        public const double LateChance = 0.6;
        public const double GenericChance = 0.25;
        /// <summary>
        /// AgainChance applies from the AgainFrom-th visit of the day.
        /// </summary>
        public const int AgainFrom = 3;
        public const double AgainChance = 0.35;
        /// <summary>
        /// LongFrom is 3 hours; milestones at or past it try a "long" line with LongChance.
        /// </summary>
        public const double LongFrom = 10800;
        public const double LongChance = 0.6;

        public LineBook Book;
        public Tone Tone;
        public Pace Pace = Pace.Normal;
        /// <summary>
        /// A null rng falls back to a new Random, so tests can pass a seeded one.
        /// </summary>
        private readonly Random rng;

        public Brain(LineBook book, Random rng) {
            Book = book;
            this.rng = rng ?? new Random();
        }

        // --- rules, in pure form so they can be tested directly -----------------

        public static double Gap(Pace p) {
            // Seconds since the last remark that the lower rules (word, switch, arrival) require;
            // back, time slot and milestones only wait HardGap.
            switch (p) {
                case Pace.Often: return 45;
                case Pace.Rare: return 600;
                default: return 180;
            }
        }

        // The first milestone is half an hour, then every full hour.
        public static double Milestone(int i) { return i <= 0 ? WordCooldown : 3600.0 * i; }

        /// <summary>
        /// True from 23:00 through 04:59.
        /// </summary>
        public static bool IsLate(DateTime clock) { return clock.Hour >= 23 || clock.Hour < 5; }

        /// <summary>
        /// Only the first quarter hour has a slot: 12:10 on a Sunday gives "lunch", while 9:05 on a
        /// Saturday and 12:20 on any day give null.
        /// </summary>
        public static string TimeSlot(DateTime clock) {
            if (clock.Minute >= 15) return null;
            bool weekend = clock.DayOfWeek == DayOfWeek.Saturday || clock.DayOfWeek == DayOfWeek.Sunday;
            switch (clock.Hour) {
                case 9: return weekend ? null : "morning";
                case 12: return "lunch";
                case 15: return "snack";
                case 17: return clock.DayOfWeek == DayOfWeek.Friday ? "friday" : null;
                case 18: return weekend ? null : "evening";
                case 0: return "midnight";
                case 2: return "dawn";
                default: return null;
            }
        }

        /// <summary>
        /// Null or unseen keys give 0.
        /// </summary>
        public double ActiveSeconds(string key) {
            Stay s;
            return key != null && stays.TryGetValue(key, out s) ? s.Active : 0;
        }

        /// <summary>
        /// Lets a caller record a remark made outside Tick, so the gaps count from it.
        /// </summary>
        public void NoteSpoke(double now) { lastSpoke = now; }

        /// <summary>
        /// Counts arrivals that settled today, reset when the day changes.
        /// </summary>
        public int Visits(string key) {
            int n;
            return key != null && visits.TryGetValue(key, out n) ? n : 0;
        }

        /// <summary>
        /// Creates the stay on first use, so callers never get null.
        /// </summary>
        private Stay StayOf(string key) {
            Stay s;
            if (!stays.TryGetValue(key, out s)) { s = new Stay(); stays.Add(key, s); }
            return s;
        }

        private string PickTemplate(string kind, Situation sit) {
            string k = kind + ":" + sit.Pool;
            string generic = kind + ":*";
            bool own = Book.Has(k), fallback = Book.Has(generic);
            if (!own) return fallback ? Book.Pick(generic, Tone, rng, recent) : null;
            // Apart from arriving, an app with its own lines still sometimes gets a
            // generic one.
            if (kind != "enter" && fallback && k != generic && rng.NextDouble() < GenericChance)
                return Book.Pick(generic, Tone, rng, recent);
            return Book.Pick(k, Tone, rng, recent);
        }

        /// <summary>
        /// Null for a missing template or empty filled text, so callers can chain fallbacks with
        /// null checks; a null Situation fills an empty app name.
        /// </summary>
        private Remark Make(string kind, string template, Situation sit, string time, string count) {
            if (template == null) return null;
            Remark r = new Remark();
            r.Kind = kind;
            r.Text = Wording.Fill(template, sit == null ? "" : sit.App, time, count);
            return r.Text.Length == 0 ? null : r;
        }

        /// <summary>
        /// Picks straight from the key, with no per-app pool.
        /// </summary>
        public Remark Say(string key, string count) {
            return Make(key, Book.Pick(key, Tone, rng, recent), null, null, count);
        }

        // --- the step ------------------------------------------------------------

        private double last = double.NaN;
        /// <summary>
        /// Per app key: active seconds and the next milestone index.
        /// </summary>
        private readonly Dictionary<string, Stay> stays = new Dictionary<string, Stay>();
        private string curKey;
        private double curSince;
        /// <summary>
        /// Set on switching to a non-silent app and cleared once the arrival is tried or expires.
        /// </summary>
        private bool enterPending;
        private readonly Dictionary<string, double> enterAt = new Dictionary<string, double>();
        private readonly Dictionary<string, double> wordAt = new Dictionary<string, double>();
        /// <summary>
        /// Times of window-handle changes, trimmed to the last SwitchWindow seconds each tick.
        /// </summary>
        private readonly Queue<double> switches = new Queue<double>();
        private double lastSpoke = double.NegativeInfinity;
        private double lastSwitchSpoke = double.NegativeInfinity;
        // Lines used lately, so variants rotate.
        private readonly List<string> recent = new List<string>();
        // Visit counts and leave times, reset at the start of each day.
        private readonly Dictionary<string, int> visits = new Dictionary<string, int>();
        private readonly Dictionary<string, double> leftAt = new Dictionary<string, double>();
        private string visitDay;
        private double backUntil = double.NegativeInfinity;
        /// <summary>
        /// Starts true so no arrival is counted before the first app switch.
        /// </summary>
        private bool arrivalCounted = true;
        /// <summary>
        /// True only when the current stay was counted as a new visit, which gates "again" lines.
        /// </summary>
        private bool arrivalRaised;
        private long lastHwnd;
        private string lastTitle;
        private double titleSince;
        private bool wordChecked = true;
        private bool started = false;
        private bool away = false;
        private string lastSlot;

        public Remark Tick(double now, DateTime clock, Situation sit, long hwnd, string title,
                           double idle, bool canSpeak) {
            // The first tick has no previous time and counts as zero elapsed.
            double rawDt = double.IsNaN(last) ? 0 : now - last;
            last = now;
            // A gap past the cap is not counted as time spent.
            bool broken = rawDt > 30 || rawDt < 0;
            double dt = broken ? 0 : rawDt;
            // A tick gap past AwayAfter also means away; coming back needs idle under 10 s and
            // opens the BackValid window.
            if (idle >= AwayAfter || rawDt > AwayAfter) away = true;
            if (away && idle < 10) { away = false; backUntil = now + BackValid; }
            bool present = idle < PresentWithin;

            // On the first tick a slot already running is stored as spoken.
            if (!started) {
                started = true;
                // A time slot already running at the first look is not announced.
                if (TimeSlot(clock) != null)
                    lastSlot = clock.ToString("yyyyMMdd") + TimeSlot(clock);
            }

            if (sit != null) {
                double leftTime;
                // Leaving records the leave time only for an arrival that counted. A return within
                // Grace is the same visit: leaving at 1000 and returning at 1200 adds no new
                // count.
                if (sit.Key != curKey) {
                    if (curKey != null && arrivalCounted) leftAt[curKey] = now;
                    curKey = sit.Key; curSince = now; enterPending = !sit.Silent;
                    arrivalRaised = false;
                    arrivalCounted = sit.Silent || (leftAt.TryGetValue(sit.Key, out leftTime) && now - leftTime <= Grace);
                }
                string day = clock.ToString("yyyyMMdd");
                // A new day clears counts, so the current app is counted again after settling
                // unless it is silent.
                if (day != visitDay) { visitDay = day; visits.Clear(); leftAt.Clear(); arrivalCounted = sit.Silent; }
                if (!arrivalCounted && now - curSince >= EnterSettle) {
                    arrivalCounted = true;
                    arrivalRaised = true;
                    visits[sit.Key] = Visits(sit.Key) + 1;
                }
                // The first non-zero handle is not a switch, since lastHwnd starts at 0.
                if (hwnd != lastHwnd) {
                    if (lastHwnd != 0) switches.Enqueue(now);
                    lastHwnd = hwnd;
                }
                // A title change restarts the WordSettle wait and rearms the word check.
                if (title != lastTitle) { lastTitle = title; titleSince = now; wordChecked = false; }
                if (!sit.Silent) {
                    Stay here = StayOf(sit.Key);
                    // A stay not seen for a while starts over.
                    if (!double.IsNaN(here.LastSeen) && now - here.LastSeen > Grace) {
                        here.Active = 0; here.Next = 0;
                    }
                    // A normal app stops counting after 300 s idle; a passive one keeps counting
                    // up to 2 hours idle.
                    bool counting = idle < IdleLimit || (sit.Passive && idle < PassiveIdleLimit);
                    if (counting) {
                        here.Active += dt; here.LastSeen = now;
                    }
                }
            }
            while (switches.Count > 0 && now - switches.Peek() > SwitchWindow) switches.Dequeue();

            // Bookkeeping above runs even when nothing may be said.
            if (sit == null || sit.Silent || !canSpeak) return null;
            if (now - lastSpoke < HardGap) return null;

            // Welcome back after being away.
            if (now < backUntil) {
                // Cleared before picking, so the welcome back is tried only once per return.
                backUntil = double.NegativeInfinity;
                Remark back = Say("back", null);
                if (back != null) return Spoke(back, now);
            }

            // Each time slot is announced once per day.
            string slot = TimeSlot(clock);
            // A slot is consumed even when no line exists for it, but only once presence lets it
            // be checked.
            if (slot != null && present) {
                string k = clock.ToString("yyyyMMdd") + slot;
                if (k != lastSlot) {
                    lastSlot = k;
                    Remark clk = Say("time:" + slot, null);
                    if (clk != null) return Spoke(clk, now);
                }
            }

            // Milestones for staying.
            Stay stay = StayOf(sit.Key);
            // Milestone(0)=1800, 1=3600, 2=7200. With Next at 0 and Active at 4000, next reaches 2
            // and got is Milestone(1)=3600, so skipped milestones yield one remark for the highest
            // passed.
            int next = stay.Next;
            while (stay.Active >= Milestone(next)) next++;
            // Without presence on a non-passive app, Next stays put and the milestone fires later.
            if (next > stay.Next && (present || sit.Passive)) {
                stay.Next = next;
                double got = Milestone(next - 1);
                string stayKind = "stay";
                string s = null;
                if (got >= LongFrom && rng.NextDouble() < LongChance) {
                    s = PickTemplate("long", sit);
                    if (s != null) stayKind = "long";
                }
                if (s == null) s = PickTemplate("stay", sit);
                Remark m = Make(stayKind, s, sit, Wording.Duration(got), null);
                if (m != null) return Spoke(m, now);
            }

            // Lower rules need recent input and the Pace gap.
            if (!present) return null;

            if (now - lastSpoke < Gap(Pace)) return null;

            // A word in the window title, once it has settled.
            if (!wordChecked && now - titleSince >= WordSettle) {
                // Set before any lookup, so each title is checked once even when its word is on
                // cooldown.
                wordChecked = true;
                string word = TitleWords.Find(title);
                if (word != null) {
                    double at;
                    if (!wordAt.TryGetValue(word, out at) || now - at >= WordCooldown) {
                        Remark w = Say("word:" + word, null);
                        if (w != null) { wordAt[word] = now; return Spoke(w, now); }
                    }
                }
            }

            // A run of window switching.
            if (switches.Count >= SwitchCount && now - lastSwitchSpoke >= SwitchCooldown) {
                // The queue and cooldown reset even if no switch line exists.
                int count = switches.Count;
                switches.Clear(); lastSwitchSpoke = now;
                Remark ch = Say("switch", count.ToString());
                if (ch != null) return Spoke(ch, now);
            }

            // Arriving at an app, once it has been kept long enough.
            if (enterPending) {
                // An arrival is only tried between EnterSettle and EnterExpire seconds after
                // switching, and only on ticks the rules above let through.
                if (now - curSince > EnterExpire) { enterPending = false; }
                else if (now - curSince >= EnterSettle) {
                    // Cleared before the cooldown check, so each arrival gets a single attempt.
                    enterPending = false;
                    double at;
                    if (!enterAt.TryGetValue(sit.Key, out at) || now - at >= EnterCooldown) {
                        Remark arrival = null;
                        int visitsToday = Visits(sit.Key);
                        // A late line is tried first, then "again" for a counted third or later
                        // visit, then a plain "enter".
                        if (IsLate(clock) && rng.NextDouble() < LateChance)
                            arrival = Make("late", PickTemplate("late", sit), sit, null, null);
                        if (arrival == null && arrivalRaised && visitsToday >= AgainFrom && rng.NextDouble() < AgainChance)
                            arrival = Make("again", PickTemplate("again", sit), sit, null, visitsToday.ToString());
                        if (arrival == null)
                            arrival = Make("enter", PickTemplate("enter", sit), sit, null, null);
                        // The cooldown starts only when something was actually said.
                        if (arrival != null) { enterAt[sit.Key] = now; return Spoke(arrival, now); }
                    }
                }
            }
            return null;
        }

        private Remark Spoke(Remark r, double now) { lastSpoke = now; return r; }

        // An explicit request always answers, unless there is nothing to say.
        public Remark Now(double now, Situation sit) {
            // Ignores all gaps: with 90 active seconds a stay line is tried 60% of the time, then
            // enter, then stay, then the "none" key.
            Remark r = null;
            if (sit != null && !sit.Silent) {
                double secs = ActiveSeconds(sit.Key);
                if (secs >= 60 && rng.NextDouble() < LongChance) r = Make("stay", PickTemplate("stay", sit), sit, Wording.Duration(secs), null);
                if (r == null) r = Make("enter", PickTemplate("enter", sit), sit, null, null);
                if (r == null) r = Make("stay", PickTemplate("stay", sit), sit, Wording.Duration(secs), null);
            }
            if (r == null) r = Say("none", null);
            // Null only when even "none" has no line.
            if (r != null) lastSpoke = now;
            return r;
        }

        /// <summary>
        /// Next is the index of the next milestone; LastSeen stays NaN until time is first counted,
        /// so the Grace reset skips fresh stays.
        /// </summary>
        private sealed class Stay {
            public double Active;
            public int Next;
            public double LastSeen = double.NaN;
        }
    }
}
