using System;

namespace TaldeVan {
    // One kind of thing in front. Procs are cleaned process names, Sites are words in a browser
    // title, Titles are whole window titles.
    public sealed class Category {
        public string Id;
        public string Name;
        public string Pool;
        public string[] Procs = new string[0];
        public string[] Sites = new string[0];
        public string[] Titles = new string[0];
        public bool Passive;
        public bool Silent;
    }

    public static class Categories {
        public static readonly string[] Browsers = new string[] {
            "chrome", "msedge", "whale", "firefox", "brave", "opera", "vivaldi", "iexplore", "arc"
        };

        public static readonly Category[] All = new Category[] {
            new Category { Id = "desktop", Name = "바탕 화면", Pool = "desktop" },
            new Category { Id = "explorer", Name = "파일 탐색기", Pool = "explorer" },
            new Category { Id = "web", Name = "인터넷", Pool = "web" },
            new Category { Id = "excel", Name = "엑셀", Pool = "office", Procs = new[] { "excel" } },
            new Category { Id = "word", Name = "워드", Pool = "office", Procs = new[] { "winword" } },
            new Category { Id = "hwp", Name = "한글", Pool = "office", Procs = new[] { "hwp" } },
            new Category { Id = "powerpoint", Name = "파워포인트", Pool = "office", Procs = new[] { "powerpnt" } },
            new Category { Id = "vscode", Name = "VS Code", Pool = "code", Procs = new[] { "code" } },
            new Category { Id = "kakaotalk", Name = "카카오톡", Pool = "social", Procs = new[] { "kakaotalk" } },
            new Category { Id = "steam", Name = "스팀", Pool = "game", Procs = new[] { "steam", "steamwebhelper" } },
            new Category { Id = "youtube", Name = "유튜브", Pool = "video", Passive = true, Sites = new[] { "YouTube", "유튜브" } },
            new Category { Id = "netflix", Name = "넷플릭스", Pool = "video", Passive = true, Sites = new[] { "Netflix", "넷플릭스" } },
            new Category { Id = "coupang", Name = "쿠팡", Pool = "shopping", Sites = new[] { "쿠팡", "Coupang" } },
            new Category { Id = "shopping", Name = "쇼핑몰", Pool = "shopping", Sites = new[] { "쇼핑" } },
            new Category { Id = "instagram", Name = "인스타그램", Pool = "social", Sites = new[] { "Instagram" } },
            new Category { Id = "calculator", Name = "계산기", Pool = "utility", Titles = new[] { "계산기", "Calculator" } },
            new Category { Id = "settings", Name = "설정", Pool = "utility", Titles = new[] { "설정", "Settings" } },
            new Category { Id = "meeting", Name = "화상 회의", Pool = "silent", Silent = true, Procs = new[] { "zoom", "ms-teams" } },
        };

        public static Category ById(string id) {
            foreach (Category c in All) if (c.Id == id) return c;
            return null;
        }

        public static Category ByProc(string proc) {
            foreach (Category c in All) if (Array.IndexOf(c.Procs, proc) >= 0) return c;
            return null;
        }
    }
}
