/*
 * Turns a foreground window's process name, window class and title into a Situation, or null when
 * the window should be ignored. Classify cleans the inputs, drops shell and system windows through
 * IsTransient, and returns a silent situation when the title holds any PrivateWords entry.
 * Otherwise it tries explorer, the process table in Categories, the page title for browsers, a
 * whole-title match and finally a per-app fallback, stopping at the first hit. TitleWords
 * separately maps a title to the id of the first word group it mentions. Everything is static and
 * read-only, so calls need no order.
 */
using System;

namespace TaldeVan {
  public static class Classifier {
    /// <summary>
    /// Upper bound on the fallback app label length, ellipsis included; Shorten enforces it.
    /// </summary>
    public const int MaxAppName = 24;

    static readonly string[] TransientClasses = new string[] {
      "Shell_TrayWnd", "Shell_SecondaryTrayWnd", "XamlExplorerHostIslandWindow",
      "MultitaskingViewFrame", "TaskListThumbnailWnd", "NotifyIconOverflowWindow",
      "TopLevelWindowForOverflowXamlIsland", "ForegroundStaging", "#32768",
      "Windows.UI.Core.CoreWindow", "tooltips_class32", "LockScreenBackstopFrame",
      "TaskSwitcherWnd", "Xaml_WindowedPopupClass", "SysShadow", "DV2ControlHost",
      "ControlCenterWindow",
    };
    /// <summary>
    /// Cleaned process names whose windows IsTransient always drops, checked before the window
    /// class.
    /// </summary>
    static readonly string[] TransientProcs = new string[] {
      "startmenuexperiencehost", "searchhost", "searchapp", "searchui", "shellexperiencehost",
      "shellhost", "lockapp", "logonui", "textinputhost", "screenclippinghost", "consent",
      "credentialuibroker", "dwm", "taldevan", "pickerhost", "openwith",
    };

    /// <summary>
    /// A hit on any of these words anywhere in the title makes Classify return the silent situation
    /// before any category is looked at.
    /// </summary>
    static readonly string[] PrivateWords = new string[] {
      "InPrivate", "Incognito", "시크릿", "사생활 보호", "Private Browsing",
      "개인 정보 보호 브라우징", "은행", "뱅킹", "Banking", "공동인증", "금융인증",
      "간편인증", "본인인증", "인증서", "OTP"
    };
    /// <summary>
    /// Pairs of a cleaned process name and the browser name that ends its window titles;
    /// StripBrowser cuts the title at that name.
    /// </summary>
    static readonly string[,] BrowserTails = new string[,] {
      { "chrome", "Google Chrome" }, { "msedge", "Microsoft Edge" }, { "whale", "Whale" },
      { "firefox", "Mozilla Firefox" }, { "brave", "Brave" }, { "opera", "Opera" },
      { "vivaldi", "Vivaldi" }, { "iexplore", "Internet Explorer" }, { "arc", "Arc" }
    };
    /// <summary>
    /// Site words listed here count in BestSite only when FindWord's result equals the trimmed page
    /// length.
    /// </summary>
    static readonly string[] TailOnlySites = new string[] { "쇼핑" };

    public static string CleanProc(string proc) {
      // Example: " Notepad.EXE " becomes "notepad"; null or empty input gives an empty string,
      // never null.
      if (string.IsNullOrEmpty(proc)) return ""; string p = proc.Trim().ToLowerInvariant();
      return p.EndsWith(".exe", StringComparison.Ordinal) ? p.Substring(0, p.Length - 4) : p;
    }
    public static string CleanTitle(string title) {
      if (string.IsNullOrEmpty(title)) return "";
      // Removes zero-width and direction marks and turns no-break spaces into plain spaces, so
      // word searches and equality checks see ordinary text.
      return title.Replace("\u200B", "").Replace("\u200E", "").Replace("\u200F", "")
                  .Replace('\u00A0', ' ').Trim();
    }
    public static bool IsBrowser(string proc) { return Array.IndexOf(Categories.Browsers, proc) >= 0; }

    /// <summary>
    /// Expects proc already cleaned and title non-null, as Classify supplies. For explorer only
    /// folder and desktop windows survive; any other window with an empty title is transient.
    /// </summary>
    public static bool IsTransient(string proc, string cls, string title) {
      if (Array.IndexOf(TransientProcs, proc) >= 0) return true;
      if (Array.IndexOf(TransientClasses, cls ?? "") >= 0) return true;
      if (proc == "explorer") return !IsFolderWindow(cls) && !IsDesktop(cls);
      return title.Length == 0;
    }
    static bool IsFolderWindow(string cls) { return cls == "CabinetWClass" || cls == "ExploreWClass"; }
    static bool IsDesktop(string cls) { return cls == "Progman" || cls == "WorkerW"; }

    public static string StripBrowser(string proc, string title) {
      for (int b = 0; b < BrowserTails.GetLength(0); b++)
        if (BrowserTails[b, 0] == proc) {
          // The last occurrence is used, so a page title that itself mentions the browser name
          // keeps that text. Example: "Inbox - Google Chrome" for chrome gives "Inbox" once
          // trailing spaces, dashes and bars are trimmed.
          int i = title.LastIndexOf(BrowserTails[b, 1], StringComparison.OrdinalIgnoreCase);
          return i < 0 ? title : title.Substring(0, i).TrimEnd(' ', '-', '—', '–', '|');
        }
      return title;
    }
    static Situation From(Category c) {
      // Every silent category maps to the shared key "silent".
      string key = c.Silent ? "silent" : c.Id;
      return new Situation { Key = key, Pool = c.Pool, App = c.Name, Passive = c.Passive, Silent = c.Silent };
    }
    static Situation SilentOne() { return new Situation { Key = "silent", Pool = "silent", App = "", Silent = true }; }
    /// <summary>
    /// Scans every site of every category and keeps the category whose match lies furthest into the
    /// page; ties keep the earlier category, and null means no site matched.
    /// </summary>
    static Category BestSite(string page) {
      Category best = null; int at = -1; int end = page.TrimEnd().Length;
      foreach (Category c in Categories.All)
        foreach (string s in c.Sites) {
          int found = Wording.FindWord(page, s);
          if (found != end && Array.IndexOf(TailOnlySites, s) >= 0) continue;
          if (found > at) { at = found; best = c; }
        }
      return best;
    }
    static Category ByWholeTitle(string title) {
      // Returns the first category with a title that equals the whole window title or ends it
      // after "- ", ignoring case.
      foreach (Category c in Categories.All)
        foreach (string t in c.Titles)
          if (string.Equals(title, t, StringComparison.OrdinalIgnoreCase) ||
              title.EndsWith("- " + t, StringComparison.OrdinalIgnoreCase)) return c;
      return null;
    }
    static string Shorten(string s) {
      s = (s ?? "").Trim();
      // Example: a 30-character label becomes its first 23 characters, trailing spaces dropped,
      // plus an ellipsis, so the result is at most 24 characters.
      return s.Length <= MaxAppName ? s : s.Substring(0, MaxAppName - 1).TrimEnd() + "…";
    }

    public static Situation Classify(string rawProc, string cls, string rawTitle, string appLabel) {
      string proc = CleanProc(rawProc);
      string title = CleanTitle(rawTitle);
      cls = cls ?? "";
      // Transient windows yield null so callers ignore them entirely.
      if (IsTransient(proc, cls, title)) return null;

      foreach (string bad in PrivateWords)
        if (Wording.FindWord(title, bad) >= 0) return SilentOne();

      // Explorer is handled before the process table so that desktop and folder windows map to
      // their own category ids.
      if (proc == "explorer") return From(Categories.ById(IsDesktop(cls) ? "desktop" : "explorer"));

      Category byProc = Categories.ByProc(proc);
      if (byProc != null) return From(byProc);

      if (IsBrowser(proc)) {
        // Browser titles are reduced to the page part before site matching; with no site match the
        // generic web category is used.
        string page = StripBrowser(proc, title);
        Category site = BestSite(page);
        return From(site ?? Categories.ById("web"));
      }

      Category byTitle = ByWholeTitle(title);
      if (byTitle != null) return From(byTitle);

      string label = appLabel;
      // applicationframehost hosts other apps, so its label is the text after the last " - " in
      // the title, or the whole title; other processes with no appLabel fall back to the process
      // name.
      if (proc == "applicationframehost" || string.IsNullOrEmpty(label)) {
        int dash = title.LastIndexOf(" - ", StringComparison.Ordinal);
        label = proc == "applicationframehost" ? (dash >= 0 ? title.Substring(dash + 3) : title) : proc;
      }
      label = Shorten(label);
      if (label.Length == 0) return null;
      // Example: applicationframehost with title "Doc - Calculator" gives App "Calculator" and Key
      // "other:calculator"; other processes key on proc, so one app keeps one key whatever its
      // label.
      return new Situation { Key = "other:" + (proc == "applicationframehost" ? label.ToLowerInvariant() : proc),
                             Pool = "*", App = label };
    }
  }

  public static class TitleWords {
    /// <summary>
    /// Each group's first entry is its id and is not itself searched; the remaining entries are the
    /// words that select it.
    /// </summary>
    static readonly string[][] Groups = new string[][] {
      new string[] { "hang", "응답 없음", "Not Responding" },
      new string[] { "final", "최종", "final", "파이널" },
      new string[] { "copy", "복사본", "사본", "Copy of" },
      new string[] { "untitled", "제목 없음", "제목없음", "Untitled", "무제", "새 문서",
                     "문서1", "Document1", "통합 문서1", "Book1", "프레젠테이션1", "Presentation1" },
      new string[] { "temp", "asdf", "ㅁㄴㅇㄹ", "qwer", "tmp", "temp", "임시" },
      new string[] { "error", "오류", "에러", "Error", "404" },
      new string[] { "login", "로그인", "Sign in", "Log in", "Login" },
      new string[] { "pay", "결제", "주문서", "Checkout" },
      new string[] { "cart", "장바구니", "Cart" },
    };
    public static string Find(string title) {
      title = Classifier.CleanTitle(title); if (title.Length == 0) return null;
      // Groups are tried in order, so a title matching several groups gets the earliest group's
      // id.
      foreach (string[] g in Groups)
        for (int a = 1; a < g.Length; a++)
          if (Wording.FindWord(title, g[a]) >= 0) return g[0];
      return null;
    }
    public static System.Collections.Generic.IEnumerable<string> Ids() {
      foreach (string[] g in Groups) yield return g[0];
    }
  }
}
