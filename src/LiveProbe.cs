using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace TaldeVan {
  // The real window in front, read through user32.
  internal sealed class LiveProbe : IProbe {
    public Snapshot Read() {
      Snapshot s = new Snapshot();
      Native.LASTINPUTINFO input = new Native.LASTINPUTINFO();
      input.cbSize = Marshal.SizeOf(typeof(Native.LASTINPUTINFO));
      // Tick counts wrap, so the difference is taken unsigned.
      if (Native.GetLastInputInfo(ref input)) s.Idle = unchecked((uint)Environment.TickCount - input.dwTime) / 1000.0;

      IntPtr hwnd = Native.GetForegroundWindow();
      if (hwnd == IntPtr.Zero) { s.Transient = true; return s; }
      s.Hwnd = hwnd.ToInt64();

      StringBuilder text = new StringBuilder(512);
      Native.GetWindowText(hwnd, text, text.Capacity);
      s.Title = text.ToString();
      StringBuilder cls = new StringBuilder(256);
      Native.GetClassName(hwnd, cls, cls.Capacity);
      s.Class = cls.ToString();

      uint pid;
      Native.GetWindowThreadProcessId(hwnd, out pid);
      try {
        using (Process p = Process.GetProcessById((int)pid)) {
          s.Proc = p.ProcessName;
          // Another user's or an elevated process hides its module; Classifier then names it by Proc.
          try { s.AppLabel = p.MainModule.FileVersionInfo.FileDescription; } catch (Exception) { }
        }
      } catch (ArgumentException) { s.Transient = true; return s; }

      Screen screen = Screen.FromHandle(hwnd);
      s.Work = screen.WorkingArea;
      Native.RECT r;
      if (Native.GetWindowRect(hwnd, out r))
        s.Fullscreen = Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom).Contains(screen.Bounds);
      // GetDpiForWindow came with Windows 10 1607; before it the scale stays 1.
      try { uint dpi = Native.GetDpiForWindow(hwnd); if (dpi > 0) s.Scale = dpi / 96f; }
      catch (EntryPointNotFoundException) { }
      return s;
    }
  }
}
