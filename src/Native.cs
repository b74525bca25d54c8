/*
 * Declares the user32 and gdi32 functions, structs and constants used to read the foreground
 * window, measure idle time and draw layered windows. Struct fields follow the Win32 layouts in
 * order, so they marshal as the native structures.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TaldeVan {
  internal static class Native {
    /// <summary>
    /// Marks the source pixels as carrying per-pixel alpha in BLENDFUNCTION.
    /// </summary>
    public const byte AC_SRC_ALPHA = 0x01;
    /// <summary>
    /// Tells UpdateLayeredWindow to blend using the supplied BLENDFUNCTION.
    /// </summary>
    public const int ULW_ALPHA = 0x00000002;

    public struct POINT { public int X, Y; }
    public struct SIZE { public int cx, cy; }

    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER {
      /// <summary>
      /// A negative biHeight means a top-down bitmap; biCompression left at zero means uncompressed
      /// RGB.
      /// </summary>
      public int biSize, biWidth, biHeight;
      public short biPlanes, biBitCount;
      public int biCompression, biSizeImage, biXPelsPerMeter, biYPelsPerMeter, biClrUsed, biClrImportant;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct BLENDFUNCTION { public byte BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat; }
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int Left, Top, Right, Bottom; }
    /// <summary>
    /// cbSize must be set to the struct size before calling GetLastInputInfo; dwTime receives the
    /// tick count of the last input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LASTINPUTINFO { public int cbSize; public uint dwTime; }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool UpdateLayeredWindow(IntPtr hWnd, IntPtr hdcDst, ref POINT pos, ref SIZE size,
      IntPtr src, ref POINT srcPos, int key, ref BLENDFUNCTION blend, int flags);

    [DllImport("user32.dll")] public static extern bool DestroyIcon(IntPtr icon);
    [DllImport("user32.dll")] public static extern IntPtr GetForegroundWindow();
    /// <summary>
    /// Copies at most max characters into the caller's StringBuilder and returns the number copied.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int max);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetClassName(IntPtr hWnd, StringBuilder name, int max);
    [DllImport("user32.dll")] public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint pid);
    [DllImport("user32.dll")] public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
    [DllImport("user32.dll")] public static extern bool GetLastInputInfo(ref LASTINPUTINFO info);
    [DllImport("user32.dll")] public static extern uint GetDpiForWindow(IntPtr hWnd);

    [DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleDC(IntPtr dc);
    /// <summary>
    /// A usage of 0 means RGB colour values; bits receives the pixel memory, which the DIB owns.
    /// </summary>
    [DllImport("gdi32.dll")] public static extern IntPtr CreateDIBSection(IntPtr dc, ref BITMAPINFOHEADER bmi, uint usage, out IntPtr bits, IntPtr section, uint offset);
    [DllImport("gdi32.dll")] public static extern IntPtr SelectObject(IntPtr dc, IntPtr obj);
    [DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr obj);
    [DllImport("gdi32.dll")] public static extern bool DeleteDC(IntPtr dc);
  }
}
