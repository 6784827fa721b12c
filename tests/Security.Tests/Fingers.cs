using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Finger images for the stand-in reader, which scans the file that DPURUNET_FINGER names.
    /// </summary>
    static class Fingers
    {
        public const string Variable = "DPURUNET_FINGER";
        public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>A finger of one grey level: every feature of its template is that level.</summary>
        public static string Flat(int grey)
        {
            return Draw("flat" + grey, (x, y) => grey);
        }

        /// <summary>A finger of rings around (cx, cy), one ridge each period pixels.</summary>
        public static string Rings(int cx, int cy, double period)
        {
            return Draw(string.Format("rings{0}-{1}-{2}", cx, cy, period), (x, y) => (int)(127 + 110 * Math.Cos(2 * Math.PI * Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)) / period)));
        }

        public static string Draw(string name, Func<int, int, int> grey)
        {
            string path = Path.Combine(Folder, name + ".png");
            using (Bitmap bmp = new Bitmap(96, 104, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(grey(x, y), grey(x, y), grey(x, y)));
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>Attaches the stand-in reader with this finger on it; null detaches it.</summary>
        public static void Place(string finger)
        {
            Environment.SetEnvironmentVariable(Variable, finger);
        }

        public static string Hex(int value, int count)
        {
            return new string(' ', count).Replace(" ", value.ToString("x2"));
        }
    }
}
