/*
 * Turns an Office picture whose handle is a DIB section into a 32-bit ARGB System.Drawing.Bitmap.
 * Both converters first ask GDI for the DIBSECTION behind the handle to get its size and a pointer
 * to its pixel bits, which they read as 4-byte blue, green, red, alpha quads.
 * ConvertWithAlphaBlend fixes fully transparent pixels in place and lets GDI AlphaBlend draw the
 * bitmap, while ConvertPixelByPixel copies each visible pixel with SetPixel and flips the rows
 * itself.
 */
using System;

namespace AddinExpress.AddIns.xlSmartToolbar {

  internal class IPictureDispConverter {

    #region Interop Code

    public const byte AC_SRC_OVER = 0x00;
    public const byte AC_SRC_ALPHA = 0x01;
    /// <summary>
    /// Field order and sizes mirror the native BITMAP so GetObject can fill it; bmBits points at
    /// the pixel memory.
    /// </summary>
    public struct BITMAP {
      public Int32 bmType;
      public Int32 bmWidth;
      public Int32 bmHeight;
      public Int32 bmWidthBytes;
      public Int16 bmPlanes;
      public Int16 bmBitsPixel;
      public IntPtr bmBits;
    }

    public struct BITMAPINFOHEADER {
      public Int32 biSize;
      public Int32 biWidth;
      public Int32 biHeight;
      public Int16 biPlanes;
      public Int16 biBitCount;
      public Int32 biCompression;
      public Int32 biSizeImage;
      public Int32 biXPelsPerMeter;
      public Int32 biYPelsPerMeter;
      public Int32 biClrUsed;
      public Int32 biClrImportant;
    }

    /// <summary>
    /// Native DIBSECTION layout; its marshaled size is what tells GetObject to write both the
    /// BITMAP part and the header part.
    /// </summary>
    public struct DIBSECTION {
      public BITMAP dsBm;
      public BITMAPINFOHEADER dsBmih;
      public Int32 dsBitField1;
      public Int32 dsBitField2;
      public Int32 dsBitField3;
      public IntPtr dshSection;
      public Int32 dsOffset;
    }

    /// <summary>
    /// Matches the in-memory byte order of a 32-bit pixel; here rgbReserved holds the alpha value.
    /// </summary>
    public struct RGBQUAD {
      public byte rgbBlue;
      public byte rgbGreen;
      public byte rgbRed;
      public byte rgbReserved;
    }

    /// <summary>
    /// With AC_SRC_ALPHA and SourceConstantAlpha 0xFF, AlphaBlend weighs each pixel by its own
    /// alpha only.
    /// </summary>
    public struct BLENDFUNCTION {
      public byte BlendOp;
      public byte BlendFlags;
      public byte SourceConstantAlpha;
      public byte AlphaFormat;

      public BLENDFUNCTION(byte op, byte flags, byte alpha, byte format) {
        BlendOp = op;
        BlendFlags = flags;
        SourceConstantAlpha = alpha;
        AlphaFormat = format;
      }
    };

    /// <summary>
    /// AlphaBlend()
    /// Win32 API Function that alpha-transparently blends a bitmap
    /// </summary>
    [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "GdiAlphaBlend")]
    public static extern bool AlphaBlend(
        IntPtr hdcDest,
        int nXOriginDest,
        int nYOriginDest,
        int nWidthDest,
        int nHeightDest,
        IntPtr hdcSrc,
        int nXOriginSrc,
        int nYOriginSrc,
        int nWidthSrc,
        int nHeightSrc,
        BLENDFUNCTION blendFunction
    );

    /// <summary>
    /// CreateCompatibleDC()
    /// Win32 API Function to copy a device context
    /// </summary>
    [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, PreserveSig = true, SetLastError = true)]
    public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

    /// <summary>
    /// DeleteDC()
    /// Win32 API Function to delete a device context
    /// </summary>
    [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, PreserveSig = true, SetLastError = true)]
    public static extern bool DeleteDC(IntPtr hdc);

    /// <summary>
    /// SelectObject()
    /// Win32 API Function to select an object into a device
    /// </summary>
    [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, PreserveSig = true, SetLastError = true)]
    public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

    /// <summary>
    /// DeleteObject()
    /// Win32 API Function to delete an object
    /// </summary>
    [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true, PreserveSig = true, SetLastError = true)]
    public static extern bool DeleteObject(IntPtr hObject);

    [System.Runtime.InteropServices.DllImport("gdiplus.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, PreserveSig = true, SetLastError = false)]
    public static extern int GdipCreateBitmapFromHBITMAP(IntPtr hbitmap, IntPtr hpalette, out IntPtr bitmap);

    [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "GetObject")]
    public static extern int GetObjectDIBSection(IntPtr hObject, int nCount, ref DIBSECTION lpObject);
    #endregion

    public static unsafe System.Drawing.Bitmap ConvertWithAlphaBlend(AddinExpress.MSO.IPictureDisp ipd) {
      IPictureDispConverter.DIBSECTION ds = new IPictureDispConverter.DIBSECTION();
      IPictureDispConverter.GetObjectDIBSection((System.IntPtr)ipd.Handle, System.Runtime.InteropServices.Marshal.SizeOf(ds), ref ds);
      int width = ds.dsBm.bmWidth;
      int height = ds.dsBm.bmHeight;
      // The indexing below treats the bits as width quads per row, which holds for 32 bits per
      // pixel; for x = 3, y = 2 in a 32-wide image the index is 2 * 32 + 3 = 67.
      IPictureDispConverter.RGBQUAD* argbs = (IPictureDispConverter.RGBQUAD*)ds.dsBm.bmBits;
      for (int x = 0; x < ds.dsBmih.biWidth; x++)
        for (int y = 0; y < ds.dsBmih.biHeight; y++) {
          int pixelIndex = y * ds.dsBmih.biWidth + x;
          // AlphaBlend with per-pixel alpha expects premultiplied color, so a pixel with alpha 0
          // must also have zero color or it would still add color to the target; this writes into
          // the picture's own bits.
          if (argbs[pixelIndex].rgbReserved == 0) {
            argbs[pixelIndex].rgbRed = 0;
            argbs[pixelIndex].rgbGreen = 0;
            argbs[pixelIndex].rgbBlue = 0;
          }
        }
      var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      System.Drawing.Graphics gx = System.Drawing.Graphics.FromImage(bitmap);
      IntPtr hDC = gx.GetHdc();
      IntPtr hMemDC = CreateCompatibleDC(hDC);
      // Selecting the picture into a memory DC makes it the blend source; the old object is
      // selected back before DeleteDC so the bitmap is not left selected in a deleted DC.
      IntPtr hOld = SelectObject(hMemDC, (System.IntPtr)ipd.Handle);
      IPictureDispConverter.BLENDFUNCTION bf = new BLENDFUNCTION(AC_SRC_OVER, 0, 0xFF, AC_SRC_ALPHA);
      AlphaBlend(hDC, 0, 0, width, height, hMemDC, 0, 0, width, height, bf);
      SelectObject(hMemDC, hOld);
      DeleteDC(hMemDC);
      // GetHdc locks the Graphics, so ReleaseHdc must come before Dispose.
      gx.ReleaseHdc(hDC);
      gx.Dispose();
      return bitmap;
    }

    public static unsafe System.Drawing.Bitmap ConvertPixelByPixel(AddinExpress.MSO.IPictureDisp ipd) {
      IPictureDispConverter.DIBSECTION ds = new IPictureDispConverter.DIBSECTION();
      IPictureDispConverter.GetObjectDIBSection((System.IntPtr)ipd.Handle, System.Runtime.InteropServices.Marshal.SizeOf(ds), ref ds);
      var width = ds.dsBm.bmWidth;
      var height = ds.dsBm.bmHeight;
      var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      IPictureDispConverter.RGBQUAD* argbs = (IPictureDispConverter.RGBQUAD*)ds.dsBm.bmBits;
      // A DIB with a positive height stores its rows bottom-up, so source row y is the bitmap's
      // row height - 1 - y.
      for (int x = 0; x < ds.dsBmih.biWidth; x++) {
        for (int y = 0; y < ds.dsBmih.biHeight; y++) {
          int pixelIndex = y * ds.dsBmih.biWidth + x;
          // A pixel with alpha 0 is skipped and left untouched in the new bitmap, so its color
          // bytes never matter here.
          if (argbs[pixelIndex].rgbReserved == 0)
            continue;
          // With height 32, source row 0 lands on bitmap row 31.
          bitmap.SetPixel(x, height - 1 - y,
                          System.Drawing.Color.FromArgb(argbs[pixelIndex].rgbReserved, argbs[pixelIndex].rgbRed, argbs[pixelIndex].rgbGreen, argbs[pixelIndex].rgbBlue));
        }
      }
      return bitmap;
    }
  }
}
