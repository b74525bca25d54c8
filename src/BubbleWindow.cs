using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace TaldeVan {
  // The bubble: a layered, topmost window that never takes focus. It fades in, stays long
  // enough to read, fades out and hides. One window is reused for every remark.
  internal sealed class BubbleWindow : Form {
    const int WS_EX_LAYERED = 0x00080000, WS_EX_TOOLWINDOW = 0x00000080, WS_EX_NOACTIVATE = 0x08000000;
    const int FadeInMs = 200, FadeOutMs = 400, EdgeMargin = 12;

    readonly LayeredSurface surface = new LayeredSurface();
    readonly Timer fade = new Timer();
    readonly Stopwatch shown = new Stopwatch();
    int holdMs;
    bool showing;

    public BubbleWindow(string instance) {
      Text = "TaldeVan bubble (" + instance + ")";
      FormBorderStyle = FormBorderStyle.None;
      ShowInTaskbar = false;
      TopMost = true;
      StartPosition = FormStartPosition.Manual;
      fade.Interval = 30;
      fade.Tick += (s, e) => Step();
    }

    protected override bool ShowWithoutActivation { get { return true; } }

    protected override CreateParams CreateParams {
      get {
        CreateParams cp = base.CreateParams;
        cp.ExStyle |= WS_EX_LAYERED | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
        return cp;
      }
    }

    public bool IsShowing { get { return showing; } }

    public void ShowRemark(string text, Rectangle work, float scale, Corner corner, bool light) {
      Size size = BubblePainter.Measure(text, scale);
      surface.Ensure(size);
      surface.Graphics.Clear(Color.Transparent);
      BubblePainter.Paint(surface.Graphics, text, size, scale, light);

      int margin = (int)(EdgeMargin * scale);
      bool left = corner == Corner.BottomLeft || corner == Corner.TopLeft;
      bool top = corner == Corner.TopRight || corner == Corner.TopLeft;
      Bounds = new Rectangle(left ? work.Left + margin : work.Right - margin - size.Width,
                             top ? work.Top + margin : work.Bottom - margin - size.Height,
                             size.Width, size.Height);
      if (!Visible) Show();
      // Longer text stays longer.
      holdMs = Math.Min(8000, 2500 + 60 * text.Length);
      showing = true;
      shown.Restart();
      surface.Present(Handle, Location, 0);
      fade.Start();
    }

    void Step() {
      long t = shown.ElapsedMilliseconds;
      if (t >= FadeInMs + holdMs + FadeOutMs) { HideNow(); return; }
      double opacity = t < FadeInMs ? (double)t / FadeInMs
                     : t < FadeInMs + holdMs ? 1
                     : 1 - (double)(t - FadeInMs - holdMs) / FadeOutMs;
      surface.Present(Handle, Location, (byte)(255 * opacity));
    }

    public void HideNow() {
      fade.Stop();
      showing = false;
      if (Visible) Hide();
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        fade.Dispose();
        surface.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
