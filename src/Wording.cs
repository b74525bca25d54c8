using System;
using System.Text;

namespace TaldeVan
{
    // 사용자에게 보이는 짧은 말로 바꾸는 일.
    // 60분이 넘으면 시간 단위로 올려 말한다.
    public static class Wording
    {
        // seconds 를 초 단위로 받지만, 사용자에게는 분/시간 수로만 보인다.
        public static string Duration(double seconds)
        {
            // 음수를 "-0분"으로 내보내지 않도록 0으로 접는다.
            if (double.IsNaN(seconds) || seconds < 0) seconds = 0;

            // 표시는 내림으로 센다.
            // 아직 1분이 안 됐다면 "0분" 대신 "1분"으로 둔다.
            // 나누기의 작은 오차로 한 분이 모자라게 세지 않도록 아주 작은 값을 더한다.
            double minute = Math.Floor(seconds / 60 + 1e-9);
            // Under a minute still reads as one minute, so a remark never says zero minutes, e.g.
            // 30 s gives "1분".
            if (minute < 1) minute = 1;

            if (minute < 60)
                return minute + "분";

            // From 60 minutes on, the count is split into hours and minutes: 7500 s is 125
            // minutes, which gives "2시간 5분"; 7200 s gives "2시간".
            long mi = (long)minute;
            long h = mi / 60;
            long m = mi % 60;
            if (m == 0) return h + "시간";
            return h + "시간 " + m + "분";
        }

        // ---- 한글 조사 ((을/를), (은/는), (이/가)) ---------------------------
        //
        // 대사 안에서 받침 유무에 따라 갈리는 조사를 `(을/를)`처럼 써 두면,
        // 그 바로 앞 글자에 받침이 있는지 보고 한쪽을 남긴다.
        // 괄호 안이 한글 음절로 된 짧은 두 말마디일 때만 조사로 보고, 본문 괄호는 건드리지 않는다.
        //
        // 앞 글자에 받침이 있는지:
        //   한글 완성자      → (코드 - AC00) % 28 == 0 이면 받침 없음
        //   숫자 0–9        → "013678"에 있으면 받침 있음
        //   그 밖            → "lmnLMN"에 있으면 받침 있음(엘 · 엠 · 엔)
        public static bool HasFinal(char c)
        {
            // This is the full range of composed Hangul syllables. Each vowel group has 28 slots,
            // and slot 0 means no final, so '가' (U+AC00) has none.
            if (c >= '\uAC00' && c <= '\uD7A3')
                return (c - 0xAC00) % 28 != 0;
            if (c >= '0' && c <= '9') return "013678".IndexOf(c) >= 0;
            return "lmnLMN".IndexOf(c) >= 0;
        }

        // 받침이 ㄹ일 때만 (으로/로)의 '로'를 고른다.
        public static bool FinalIsRieul(char c)
        {
            if (c >= '\uAC00' && c <= '\uD7A3')
                return (c - 0xAC00) % 28 == 8;           // ㄹ 받침은 28칸 중 여덟째다
            if (c >= '0' && c <= '9') return "178".IndexOf(c) >= 0;
            return c == 'l' || c == 'L';
        }

        // 받침 있는 말 뒤에 붙는 쪽의 조사(이·은·을·과·으로·아)로 시작하는지.
        private static bool StartsLikeFinalForm(string s) =>
            s.Length > 0 && "이은을과으아".IndexOf(s[0]) >= 0;

        /// <summary>
        /// Only 1 to 5 Hangul syllables count as a particle. Spaces, Latin letters or longer text
        /// keep the parentheses as written.
        /// </summary>
        private static bool IsParticle(string s)
        {
            if (s.Length == 0 || s.Length > 5) return false;      // 안쪽 괄호가 긴 글은 본문으로 둔다
            foreach (char x in s)
                if (x < '\uAC00' || x > '\uD7A3') return false;    // 한글 음절만 센다(공백도 본문 쪽)
            return true;
        }

        // 출력 끝의 글자(닫는 부호 뒤)를 찾는다.
        private static char LastLetter(StringBuilder sb)
        {
            // Closing quotes and brackets are skipped, so a name written as "메모장" still decides
            // the particle. Any other punctuation or a space returns '\0', and the marker is then
            // left untouched.
            for (int i = sb.Length - 1; i >= 0; i--)
            {
                char ch = sb[i];
                if ("'\"’”」』)]".IndexOf(ch) >= 0) continue;
                return char.IsLetterOrDigit(ch) ? ch : '\0';
            }
            return '\0';
        }

        public static string ApplyJosa(string text)
        {
            // Null, empty or parenthesis-free text is returned as the same instance.
            if (string.IsNullOrEmpty(text) || text.IndexOf('(') < 0) return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length;)
            {
                char ch = text[i];
                int close = ch == '(' ? text.IndexOf(')', i + 1) : -1;
                if (close > i)
                {
                    string inside = text.Substring(i + 1, close - i - 1);
                    int slash = inside.IndexOf('/');
                    // There must be exactly one slash, and not at the start, so "(a/b/c)" or
                    // "(/를)" stays text.
                    if (slash > 0 && slash == inside.LastIndexOf('/'))
                    {
                        string finalForm = inside.Substring(0, slash);
                        string plainForm = inside.Substring(slash + 1);
                        char prev = LastLetter(sb);
                        if (prev != '\0' && IsParticle(finalForm) && IsParticle(plainForm))
                        {
                            // 받침 있는 쪽의 조사가 뒤에 적혀 있으면 앞으로 돌린다.
                            if (StartsLikeFinalForm(plainForm) && !StartsLikeFinalForm(finalForm))
                            {
                                // After this swap, `finalForm` is the after-final form whenever
                                // exactly one side starts like one. If both or neither do, the
                                // written order is kept.
                                string swap = finalForm; finalForm = plainForm; plainForm = swap;
                            }
                            // (으로/로)는 앞 말의 받침이 ㄹ이면 '로'를 쓴다.
                            bool hasFinal = HasFinal(prev);
                            // This relies on the swap above, so `finalForm` here is the form that
                            // follows a final.
                            if (hasFinal && finalForm[0] == '\uC73C' && FinalIsRieul(prev)) hasFinal = false;
                            sb.Append(hasFinal ? finalForm : plainForm);
                            i = close + 1;
                            continue;
                        }
                    }
                }
                // A '(' that did not form a marker is copied alone. Its contents are then scanned
                // again, so a marker nested inside ordinary parentheses is still resolved.
                sb.Append(ch);
                i++;
            }
            return sb.ToString();
        }

        // {앱}·{시간}·{횟수}를 채우고 조사를 고른다.
        public static string Fill(string template, string app, string time, string count)
        {
            if (template == null) return "";
            string s = template
                .Replace("{앱}", app ?? "")
                .Replace("{시간}", time ?? "")
                .Replace("{횟수}", count ?? "");
            // Particles are chosen after filling, so they follow the inserted app name. Trim drops
            // spaces left at the ends by empty values.
            return ApplyJosa(s).Trim();
        }

        // text 안에서 word를 찾아, 마지막으로 맞은 곳의 끝 위치를 돌려준다(없으면 -1).
        // 아스키 글자로 된 끝은 단어 경계에서만 맞는 것으로 친다.
        public static int FindWord(string text, string word)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(word)) return -1;
            int best = -1;
            int from = 0;
            while (from <= text.Length - word.Length)
            {
                // Matching ignores case. Moving on by one character lets overlapping hits count,
                // and the last valid one wins. For example, "note" in "notepad note" gives 12.
                int at = text.IndexOf(word, from, StringComparison.OrdinalIgnoreCase);
                if (at < 0) break;
                int end = at + word.Length;
                // The boundary test applies only on a side where the word itself ends in an ASCII
                // letter or digit, so Hangul words match inside longer text.
                bool leftOk = !IsAsciiWord(word[0]) || at == 0 || !IsAsciiWord(text[at - 1]);
                bool rightOk = !IsAsciiWord(word[word.Length - 1]) || end == text.Length || !IsAsciiWord(text[end]);
                if (leftOk && rightOk) best = end;
                from = at + 1;
            }
            return best;
        }

        private static bool IsAsciiWord(char c) =>
            (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');
    }
}
