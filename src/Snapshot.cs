using System.Drawing;

namespace TaldeVan {
    // One reading of the window in front.
    public sealed class Snapshot {
        public string Proc, Class, Title, AppLabel;
        public long Hwnd;
        // Seconds since the last input.
        public double Idle;
        public bool Fullscreen, Transient, Exit;
        // The work area of the window's screen; empty when unknown.
        public Rectangle Work;
        public float Scale = 1;
    }
}
