/*
 * Stores spoken lines in pools keyed by string, each line with a polite and a casual wording, and
 * picks one while avoiding repeats. Builtin fills a book from BuiltinLines. Pick draws at random
 * from lines missing from a caller-owned recent list and updates that list, which the caller keeps
 * between calls.
 */
using System;
using System.Collections.Generic;

namespace TaldeVan {
  public struct Line {
    public string Polite;
    public string Casual;
    public string In(Tone t) { return t == Tone.Casual ? Casual : Polite; }
  }

  public sealed class LineBook {
    public const int RecentSize = 30;
    public static LineBook Builtin() {
      LineBook b = new LineBook();
      BuiltinLines.AddWork(b);
      BuiltinLines.AddPlay(b);
      BuiltinLines.AddTools(b);
      BuiltinLines.AddMoments(b);
      BuiltinLines.AddMore(b);
      return b;
    }
    readonly Dictionary<string, List<Line>> pools =
      new Dictionary<string, List<Line>>(StringComparer.Ordinal);

    public void Add(string key, string polite, string casual) {
      if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(polite)) return;
      List<Line> list;
      if (!pools.TryGetValue(key, out list)) { list = new List<Line>(); pools.Add(key, list); }
      Line l;
      l.Polite = polite;
      // A missing casual wording falls back to the polite one, so In never returns null for an
      // added line.
      l.Casual = string.IsNullOrEmpty(casual) ? polite : casual;
      list.Add(l);
    }
    public IList<Line> Get(string key) {
      List<Line> list;
      // Null or unknown keys give an empty array, so callers can count without null checks.
      return key != null && pools.TryGetValue(key, out list) ? (IList<Line>)list : new Line[0];
    }
    public bool Has(string key) { return Get(key).Count > 0; }

    public IEnumerable<string> Keys { get { return pools.Keys; } }
    public int Count { get { int n = 0; foreach (List<Line> l in pools.Values) n += l.Count; return n; } }

    public string Pick(string key, Tone tone, Random rng, List<string> recent) {
      IList<Line> all = Get(key);
      if (all.Count == 0) return null;
      List<Line> fresh = new List<Line>();
      // Recent entries are matched by polite text, so lines sharing that text count as one.
      foreach (Line l in all) if (recent == null || !recent.Contains(l.Polite)) fresh.Add(l);
      Line chosen;
      if (fresh.Count > 0) {
        chosen = fresh[rng.Next(fresh.Count)];
      } else {
        // Reached only when recent is non-null and holds every line; the line with the smallest
        // index in recent, the one used longest ago, is chosen.
        chosen = all[0]; int oldest = int.MaxValue;
        foreach (Line l in all) {
          int i = recent.IndexOf(l.Polite);
          if (i < oldest) { oldest = i; chosen = l; }
        }
      }
      if (recent != null) {
        // Moving the choice to the end keeps recent ordered oldest first, and the loop trims it to
        // RecentSize.
        recent.Remove(chosen.Polite); recent.Add(chosen.Polite);
        while (recent.Count > RecentSize) recent.RemoveAt(0);
      }
      return chosen.In(tone);
    }
  }
}
