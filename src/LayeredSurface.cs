/*
 * Keeps an off-screen 32-bit surface whose pixels GDI+ and GDI share, and pushes it to a layered
 * window with per-pixel alpha. Ensure builds a memory DC and a top-down DIB section and wraps the
 * DIB's bits in a premultiplied ARGB Bitmap. Drawing through Graphics therefore writes straight
 * into the memory that Present hands to UpdateLayeredWindow. Ensure must run before Graphics is
 * used or Present can succeed, and Dispose frees the GDI handles.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace TaldeVan {
  internal sealed class LayeredSurface : IDisposable {
    IntPtr memDc = IntPtr.Zero, dib = IntPtr.Zero, oldBitmap = IntPtr.Zero;
    Bitmap bitmap; Graphics graphics; Size size;

    public Graphics Graphics { get { return graphics; } }
    public Bitmap Bitmap { get { return bitmap; } }

    public void Ensure(Size wanted) {
      if (wanted.Width <= 0 || wanted.Height <= 0) throw new ArgumentException("empty surface");
      // An existing surface of the same size is reused; any other size rebuilds everything.
      if (graphics != null && wanted == size) return;
      Release();
      memDc = Native.CreateCompatibleDC(IntPtr.Zero);
      Native.BITMAPINFOHEADER bi = new Native.BITMAPINFOHEADER();
      bi.biSize = Marshal.SizeOf(typeof(Native.BITMAPINFOHEADER));
      // A negative height makes the DIB top-down, matching the Bitmap's row order with a stride of
      // width times four.
      bi.biWidth = wanted.Width; bi.biHeight = -wanted.Height;
      bi.biPlanes = 1; bi.biBitCount = 32;
      IntPtr bits;
      dib = Native.CreateDIBSection(memDc, ref bi, 0, out bits, IntPtr.Zero, 0);
      if (dib == IntPtr.Zero || bits == IntPtr.Zero) { Release(); throw new OutOfMemoryException("CreateDIBSection failed"); }
      oldBitmap = Native.SelectObject(memDc, dib);
      // The Bitmap draws into the DIB's memory without owning it, so it must be disposed before
      // the DIB is deleted.
      bitmap = new Bitmap(wanted.Width, wanted.Height, wanted.Width * 4, PixelFormat.Format32bppPArgb, bits);
      graphics = Graphics.FromImage(bitmap);
      size = wanted;
    }

    public bool Present(IntPtr hwnd, Point location, byte opacity) {
      if (graphics == null) return false;
      // Forces pending GDI+ drawing into the bits before GDI reads them.
      graphics.Flush(FlushIntention.Sync);
      Native.POINT pos = new Native.POINT { X = location.X, Y = location.Y };
      Native.POINT zero = new Native.POINT { X = 0, Y = 0 };
      Native.SIZE sz = new Native.SIZE { cx = size.Width, cy = size.Height };
      // Opacity scales the whole window on top of each pixel's own alpha.
      Native.BLENDFUNCTION bf = new Native.BLENDFUNCTION {
        BlendOp = 0, BlendFlags = 0, SourceConstantAlpha = opacity, AlphaFormat = Native.AC_SRC_ALPHA };
      return Native.UpdateLayeredWindow(hwnd, IntPtr.Zero, ref pos, ref sz, memDc, ref zero,
                                        0, ref bf, Native.ULW_ALPHA);
    }

    void Release() {
      if (graphics != null) { graphics.Dispose(); graphics = null; }
      if (bitmap != null) { bitmap.Dispose(); bitmap = null; }
      // The original bitmap is selected back first because GDI does not delete an object still
      // selected into a DC.
      if (memDc != IntPtr.Zero && oldBitmap != IntPtr.Zero) Native.SelectObject(memDc, oldBitmap);
      if (dib != IntPtr.Zero) { Native.DeleteObject(dib); dib = IntPtr.Zero; }
      if (memDc != IntPtr.Zero) { Native.DeleteDC(memDc); memDc = IntPtr.Zero; }
      oldBitmap = IntPtr.Zero; size = Size.Empty;
    }

    public void Dispose() { Release(); }
  }
}
