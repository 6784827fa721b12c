/*
 * Static helpers for the dialogs: hex text encoding of bytes and bitmaps, high-quality resizing,
 * conversion to 8-bit grayscale, and placing a form on a screen area stored on a SigIDp instance.
 * Bmp2HexString and HexString2Bmp round-trip a bitmap through BMP file bytes and hex.
 * GetScreenInfo fills the SigIDp screen bounds and DPI where they are still zero. GetFormPosLoc
 * offsets from those bounds, so it belongs after GetScreenInfo, and together with GetFormPosMode
 * it gives a form its StartPosition and Location.
 */
using System;
using System.Linq;
using System.Text;
using DPUruNet;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;

namespace SigIDpActiveX
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Util
    {
        [System.Runtime.InteropServices.ComVisible(false)]
        public enum ImageType : byte
        {
            BMP = 1,
            JPG,
            TIF,
            LowResBmp,
            LowResJpg,
            LowResTif,
        };

        /// <summary>
        /// Compared with SigIDp.PosMode as a byte; Auto and Center leave placement to Windows, and
        /// every other member takes its location from GetFormPosLoc.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public enum PositionMode : byte
        {
            Auto = 0,
            Manual = 1,
            Center = 2,
            TopLeft = 3,
            TopCenter = 4,
            TopRight = 5,
            RightCenter = 6,
            BottomRight = 7,
            BottomCenter = 8,
            BottomLeft = 9,
            LeftCenter = 10,
        }
        /// <summary>
        /// Writes two lowercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0aff"; an empty array
        /// gives an empty string.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
        /// <summary>
        /// Reads two characters per byte in either letter case, e.g. "0aFF" gives {0x0A, 0xFF}.
        /// With an odd length, Substring(i, 2) on the lone last character throws
        /// ArgumentOutOfRangeException, and non-hex text makes Convert.ToByte throw
        /// FormatException.
        /// </summary>
        public static byte[] StringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }
        public static string Bmp2HexString(Bitmap src)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                src.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                return ByteArrayToString(ms.ToArray());
            }
        }
        /// <summary>
        /// Decodes hex of any format GDI+ reads, not only BMP, and draws it into a new Bitmap that
        /// stays usable after the decoded image is disposed; the caller owns the result.
        /// </summary>
        public static Bitmap HexString2Bmp(String src)
        {
            byte[] bi = StringToByteArray(src);
            ImageConverter ic = new ImageConverter();
            using (Image image = (Image)ic.ConvertFrom(bi))
            {
                Bitmap bm = new Bitmap(image);
                return bm;
            }
        }
        /// <summary>
        /// Returns a new bitmap the caller must dispose; a zero width or height makes the Bitmap
        /// constructor throw ArgumentException.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            Rectangle destRect = new Rectangle(0, 0, width, height);
            Bitmap destImage = new Bitmap(width, height);

            // Mono's libgdiplus gives a bitmap made in memory a resolution of 0, which SetResolution refuses.
            if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
                destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // SourceCopy overwrites rather than blends, and TileFlipXY mirrors the source
                    // at its edges so the bicubic filter samples real pixels instead of
                    // transparency and the border of the result does not fade.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }
        /// <summary>
        /// Center gives CenterScreen, Auto gives CenterParent, and any other value, unknown ones
        /// included, gives Manual so that GetFormPosLoc decides the location.
        /// </summary>
        public static int GetFormPosMode(SigIDp sigp)
        {
            int mposmode = (int)FormStartPosition.CenterParent;
            if (sigp.PosMode == (Byte)PositionMode.Center)
                mposmode = (int)FormStartPosition.CenterScreen;
            else if (sigp.PosMode != (Byte)PositionMode.Auto)
                mposmode = (int)FormStartPosition.Manual;
            return mposmode;
        }
        /// <summary>
        /// Offsets from sigp.Location inside a ScreenWidth x ScreenHeight area using integer
        /// division: with Location (0,0), a 1920x1080 screen and a 300x400 form, TopCenter gives
        /// (810, 0) and BottomRight (1620, 680). Manual uses _winPosX/_winPosY without adding
        /// Location; Auto, Center and unknown modes return (0,0).
        /// </summary>
        public static Point GetFormPosLoc(SigIDp sigp, int formWidth, int formHeight)
        {
            Point fp = new Point(0, 0);
            if (sigp.PosMode == (Byte)PositionMode.Manual) //manual
            {
                fp.X = sigp._winPosX;
                fp.Y = sigp._winPosY;
            }
            else if (sigp.PosMode == (Byte)PositionMode.TopLeft)
            {
                fp.X = sigp.Location.X;
                fp.Y = sigp.Location.Y;
            }
            else if (sigp.PosMode == (Byte)PositionMode.TopCenter)
            {
                fp.X = sigp.Location.X + sigp.ScreenWidth / 2 - formWidth / 2;
                fp.Y = sigp.Location.Y;
            }
            else if (sigp.PosMode == (Byte)PositionMode.TopRight)
            {
                fp.X = sigp.Location.X + sigp.ScreenWidth - formWidth;
                fp.Y = sigp.Location.Y;
            }
            else if (sigp.PosMode == (Byte)PositionMode.RightCenter)
            {
                fp.X = sigp.Location.X + sigp.ScreenWidth - formWidth;
                fp.Y = sigp.Location.Y + sigp.ScreenHeight / 2 - formHeight / 2;
            }
            else if (sigp.PosMode == (Byte)PositionMode.BottomRight)
            {
                fp.X = sigp.Location.X + sigp.ScreenWidth - formWidth;
                fp.Y = sigp.Location.Y + sigp.ScreenHeight - formHeight;
            }
            else if (sigp.PosMode == (Byte)PositionMode.BottomCenter)
            {
                fp.X = sigp.Location.X + sigp.ScreenWidth / 2 - formWidth / 2;
                fp.Y = sigp.Location.Y + sigp.ScreenHeight - formHeight;
            }
            else if (sigp.PosMode == (Byte)PositionMode.BottomLeft)
            {
                fp.X = sigp.Location.X;
                fp.Y = sigp.Location.Y + sigp.ScreenHeight - formHeight;
            }
            else if (sigp.PosMode == (Byte)PositionMode.LeftCenter)
            {
                fp.X = sigp.Location.X;
                fp.Y = sigp.Location.Y + sigp.ScreenHeight / 2 - formHeight / 2;
            }
            return fp;
        }
        /// <summary>
        /// Only zero values are filled, so values set earlier or by the caller are kept. Bounds
        /// come from the screen holding most of target, DPI comes from a Graphics on target, and a
        /// null sender does nothing.
        /// </summary>
        public static void GetScreenInfo(SigIDp _sender, Form target)
        {
            if (_sender != null)
            {
                if (_sender.ScreenWidth == 0 || _sender.ScreenHeight == 0)
                {
                    Screen scr = Screen.FromControl(target);
                    _sender.Location = scr.Bounds.Location;
                    _sender.ScreenWidth = scr.Bounds.Width;
                    _sender.ScreenHeight = scr.Bounds.Height;
                }
                if (_sender.ScreenPixelX == 0 || _sender.ScreenPixelY == 0)
                {
                    using (Graphics currentGraphics = target.CreateGraphics())
                    {
                        _sender.ScreenPixelX = currentGraphics.DpiX;
                        _sender.ScreenPixelY = currentGraphics.DpiY;
                    }
                }
            }
        }
        /// <summary>
        /// Returns a new 8-bit indexed bitmap whose palette maps index i to gray level i, so each
        /// byte is a brightness; inputs other than 8bpp indexed, 24bpp or 32bpp throw
        /// InvalidOperationException.
        /// </summary>
        public static unsafe Bitmap ColorToGrayscale(Bitmap bmp)
        {
            int w = bmp.Width, h = bmp.Height;

            PixelFormat pfIn = bmp.PixelFormat;
            ColorPalette palette;
            Bitmap bmpout = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            palette = bmpout.Palette;
            for (int i = 0; i < 256; i++)
            {
                palette.Entries[i] = Color.FromArgb(255, i, i, i);
            }
            bmpout.Palette = palette;

            // Indexed input keeps its indices, which the gray palette now reads as levels instead
            // of as the original palette colors.
            if (pfIn == PixelFormat.Format8bppIndexed)
            {
                bmpout.Dispose();
                bmpout = (Bitmap)bmp.Clone();
                bmpout.Palette = palette;
                return bmpout;
            }

            int nWidthIn, nWidthOut, nPixelSize;

            switch (pfIn)
            {
                case PixelFormat.Format24bppRgb: nPixelSize = 3; break;

                case PixelFormat.Format32bppArgb: nPixelSize = 4; break;

                case PixelFormat.Format32bppRgb: nPixelSize = 4; break;

                default: throw new InvalidOperationException("Image format not supported");
            }

            BitmapData bmdIn = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, pfIn);
            BitmapData bmdOut = bmpout.LockBits(new Rectangle(0, 0, w,h), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            // Rows are addressed by stride because GDI+ pads each row to a multiple of four bytes:
            // three 24bpp pixels hold 9 bytes in a 12-byte stride.
            nWidthIn = bmdIn.Stride;
            nWidthOut = bmdOut.Stride;

            byte* pIn = (byte*)bmdIn.Scan0.ToPointer();
            byte* pOut = (byte*)bmdOut.Scan0.ToPointer();
            int x, y;

            if (nPixelSize == 3)
            {
                for (y = 0; y < h; y++)
                {
                    for (x = 0; x < w; x++)
                    {
                        // Bytes run blue, green, red, so offset 2 is red; pure red 255 gives 0.299
                        // x 255 = 76.245, stored as 76.
                        pOut[y * nWidthOut + x] =
                            (byte)(0.299f * pIn[y * nWidthIn + x * nPixelSize + 2] +
                                   0.587f * pIn[y * nWidthIn + x * nPixelSize + 1] +
                                   0.114f * pIn[y * nWidthIn + x * nPixelSize]);
                    }
                }
            }
            else
            {

                for (y = 0; y < h; y++)
                {
                    for (x = 0; x < w; x++)
                    {
                        // The fourth byte scales the luma by value/255: 0 gives black whatever the
                        // color, and 255 leaves it unchanged.
                        pOut[y * nWidthOut + x] =
                            (byte)((pIn[y * nWidthIn + x * nPixelSize + 3] / 255f) *
                                   (0.299f * pIn[y * nWidthIn + x * nPixelSize + 2] +
                                    0.587f * pIn[y * nWidthIn + x * nPixelSize + 1] +
                                    0.114f * pIn[y * nWidthIn + x * nPixelSize]));
                    }
                }
            }

            bmp.UnlockBits(bmdIn);
            bmpout.UnlockBits(bmdOut);

            return bmpout;
        }
    }
}
