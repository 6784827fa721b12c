/*
 * Tests the SigIDp control through its _SigIDp COM interface, with each test placing a finger
 * image on the reader before it builds a control. Methods report results as integer codes,
 * booleans or strings, and the tests pin down each code: 0 for success and distinct values for no
 * reader, empty path, missing file and bad input. Output files go to Fingers.Folder through Out.
 * Enrolment, verification and identification templates are compared against Fingers.Hex for the
 * same image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SigIDpActiveX;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The SigIDp control called as a COM host calls it, through its _SigIDp interface, with the
    /// stand-in reader scanning the finger images that the tests draw.
    /// </summary>
    public class SigIDpTests
    {
        /// <summary>
        /// The finger is placed before the control is built, and a null finger leaves no reader
        /// attached. A dialog delay of 1 ms keeps each capture dialog up only briefly, so tests
        /// stay fast; SetDialogDelay accepts values from 0 to 4000.
        /// </summary>
        static _SigIDp Control(string finger)
        {
            Fingers.Place(finger);
            _SigIDp control = new SigIDpActiveX.SigIDp();
            control.SetDialogDelay(1);
            return control;
        }

        /// <summary>
        /// All files written or read by the tests are kept together in Fingers.Folder.
        /// </summary>
        static string Out(string name)
        {
            return Path.Combine(Fingers.Folder, name);
        }

        [Fact]
        public void ConnectQueryTellsWhetherAReaderIsAttached()
        {
            // ConnectQuery checks the reader on each call, not when the control is built, so the
            // same control answers false and then true once a finger is placed.
            _SigIDp control = Control(null);
            Assert.False(control.ConnectQuery());
            Fingers.Place(Fingers.Flat(90));
            Assert.True(control.ConnectQuery());
        }

        [Fact]
        public void GetFingerprintStringEnrolsFourScansIntoATemplate()
        {
            // With no reader, the template call returns an empty string rather than an error code.
            Assert.Equal(Fingers.Hex(90, 64), Control(Fingers.Flat(90)).GetFingerprintString());
            Assert.Equal("", Control(null).GetFingerprintString());
        }

        [Fact]
        public void GetFingerprintFileWritesTheTemplate()
        {
            _SigIDp control = Control(Fingers.Flat(70));
            // The codes are 0 for written, 2 for an empty path and 1 for no reader.
            Assert.Equal(0, control.GetFingerprintFile(Out("template.txt")));
            Assert.Equal(Fingers.Hex(70, 64), File.ReadAllText(Out("template.txt")));
            Assert.Equal(2, control.GetFingerprintFile(""));
            Assert.Equal(1, Control(null).GetFingerprintFile(Out("none.txt")));

            // A reader unplugged after connecting: the capture dialog closes without a template.
            Fingers.Place(null);
            // Code 3 means capture failed after the reader had connected. The next line expects no
            // file at the path, including the one written earlier in this test.
            Assert.Equal(3, control.GetFingerprintFile(Out("template.txt")));
            Assert.False(File.Exists(Out("template.txt")));
        }

        [Fact]
        public void ValidateFingerprintStringMatchesTheScanAgainstTheTemplate()
        {
            string finger = Fingers.Rings(40, 50, 9);
            _SigIDp control = Control(finger);
            string template = control.GetFingerprintString();
            // The codes are 0 for a match, 1 for a mismatch, and 2 for a template that is not hex
            // or is empty.
            Assert.Equal(0, control.ValidateFingerprintString(template));
            Fingers.Place(Fingers.Rings(60, 40, 12));
            Assert.Equal(1, control.ValidateFingerprintString(template));
            Assert.Equal(2, control.ValidateFingerprintString("not hex"));
            Assert.Equal(2, control.ValidateFingerprintString(""));
        }

        [Fact]
        public void ValidateFingerprintFileReadsTheTemplateFromTheFile()
        {
            _SigIDp control = Control(Fingers.Flat(120));
            // The template is written straight from Fingers.Hex(120, 64), which matches the
            // Flat(120) scan, so validation succeeds without enrolling through the control.
            File.WriteAllText(Out("enrolled.txt"), Fingers.Hex(120, 64));
            File.WriteAllText(Out("empty.txt"), "");
            // The codes are 0 for a match, 2 for an empty path, 3 for a missing file and 4 for an
            // empty file.
            Assert.Equal(0, control.ValidateFingerprintFile(Out("enrolled.txt")));
            Assert.Equal(2, control.ValidateFingerprintFile(""));
            Assert.Equal(3, control.ValidateFingerprintFile(Out("missing.txt")));
            Assert.Equal(4, control.ValidateFingerprintFile(Out("empty.txt")));
        }

        [Fact]
        public void CreateImageMethodsSaveTheScanInTheirFormatAndSize()
        {
            _SigIDp control = Control(Fingers.Flat(100));
            // Full-size images are 500 by 550 and low-resolution ones 125 by 125, whatever the
            // format.
            var cases = new (Func<string, int> create, string file, ImageFormat format, int width, int height)[]
            {
                (control.CreateBmp, "scan.bmp", ImageFormat.Bmp, 500, 550),
                (control.CreateJpg, "scan.jpg", ImageFormat.Jpeg, 500, 550),
                (control.CreateTif, "scan.tif", ImageFormat.Tiff, 500, 550),
                (control.CreateLowResBmp, "low.bmp", ImageFormat.Bmp, 125, 125),
                (control.CreateLowResJpg, "low.jpg", ImageFormat.Jpeg, 125, 125),
                (control.CreateLowResTif, "low.tif", ImageFormat.Tiff, 125, 125),
            };
            foreach (var c in cases)
            {
                Assert.Equal(0, c.create(Out(c.file)));
                using (Bitmap saved = new Bitmap(Out(c.file)))
                {
                    Assert.Equal(c.format.Guid, saved.RawFormat.Guid);
                    Assert.Equal(new Size(c.width, c.height), saved.Size);
                    // The centre pixel of the gray-100 scan may vary from 98 to 102, which allows
                    // for JPEG rounding; for 500 by 550 the test reads (250, 275).
                    Assert.InRange(saved.GetPixel(c.width / 2, c.height / 2).G, 98, 102);
                }
                // Each create method returns 2 for an empty path.
                Assert.Equal(2, c.create(""));
            }
            // The low-resolution bitmap is saved as 8-bit indexed, not as full colour.
            using (Bitmap low = new Bitmap(Out("low.bmp")))
                Assert.Equal(PixelFormat.Format8bppIndexed, low.PixelFormat);
            // A path inside a directory that does not exist returns 3.
            Assert.Equal(3, control.CreateBmp(Path.Combine(Out("missing"), "scan.bmp")));
            Assert.Equal(1, Control(null).CreateBmp(Out("none.bmp")));
        }

        [Fact]
        public void GetBmpStringAndSetBmpStringCarryTheScanAsHex()
        {
            _SigIDp control = Control(Fingers.Flat(60));
            // The hex bitmap is 125 by 125, so its centre pixel is (62, 62), and its red value
            // equals the gray level 60.
            string hex = control.GetBmpString();
            using (Bitmap bmp = Util.HexString2Bmp(hex))
            {
                Assert.Equal(new Size(125, 125), bmp.Size);
                Assert.Equal(60, bmp.GetPixel(62, 62).R);
            }

            Assert.Equal(0, control.SetBmpString(hex, Out("fromhex.bmp")));
            // The file holds exactly the bytes decoded from the hex.
            Assert.Equal(Util.StringToByteArray(hex).Length, new FileInfo(Out("fromhex.bmp")).Length);
            Assert.Equal(2, control.SetBmpString(hex, ""));
            // Empty hex returns 3. Well-formed hex whose four bytes are not a bitmap returns 4.
            Assert.Equal(3, control.SetBmpString("", Out("fromhex.bmp")));
            Assert.Equal(4, control.SetBmpString("00112233", Out("fromhex.bmp")));
        }

        [Fact]
        public void GetBmpBufferBytesGiveTheScanAsABitmap()
        {
            _SigIDp control = Control(Fingers.Flat(128));
            // The buffer comes back in a form the test must cast to byte[]. The full buffer keeps
            // the exact gray 128 in all channels.
            using (Bitmap bmp = new Bitmap(new MemoryStream((byte[])control.GetBmpBufferBytes())))
            {
                Assert.Equal(new Size(125, 125), bmp.Size);
                Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), bmp.GetPixel(62, 62).ToArgb());
            }
            using (Bitmap low = new Bitmap(new MemoryStream((byte[])control.GetBmpBufferBytesLowRes())))
            {
                Assert.Equal(PixelFormat.Format8bppIndexed, low.PixelFormat);
                Assert.Equal(128, low.GetPixel(62, 62).R);
            }
        }

        [Fact]
        public void BitmapBufferKeepsTheScanToReadAByteAtATime()
        {
            _SigIDp control = Control(Fingers.Flat(80));
            // Both write calls fill buffers that the size and per-byte methods then read, one
            // index at a time.
            Assert.True(control.BitmapBufferWrite());
            Assert.True(control.BitmapBufferWriteLowRes());
            byte[] bmp = new byte[control.BmpBufferSize()];
            for (int i = 0; i < bmp.Length; i++)
                bmp[i] = control.GetBmpBufferByte(i);
            byte[] low = new byte[control.BmpBufferSizeLowRes()];
            for (int i = 0; i < low.Length; i++)
                low[i] = control.GetBmpBufferByteLowRes(i);

            using (Bitmap image = new Bitmap(new MemoryStream(bmp)))
                Assert.Equal(80, image.GetPixel(62, 62).R);
            using (Bitmap image = new Bitmap(new MemoryStream(low)))
                Assert.Equal(PixelFormat.Format8bppIndexed, image.PixelFormat);
            // Reading one past the end returns 0 rather than throwing.
            Assert.Equal(0, control.GetBmpBufferByte(bmp.Length));

            // Closing empties each buffer, so the sizes then read 0.
            Assert.True(control.BmpBufferClose());
            Assert.True(control.BmpBufferCloseLowRes());
            Assert.Equal(0, control.BmpBufferSize());
            Assert.Equal(0, control.BmpBufferSizeLowRes());
            Assert.False(Control(null).BitmapBufferWrite());
        }

        [Fact]
        public void IdentifyUserFindsTheEnrolledUserOfAVerificationTemplate()
        {
            string first = Fingers.Rings(30, 30, 8), second = Fingers.Rings(70, 60, 10);
            _SigIDp control = Control(first);
            // Each call enrols the finger scanned at that moment. The second enrolment is found as
            // user 1, so users are numbered in enrolment order from 0.
            Assert.Equal(0, control.SetIdentificationFingerprint());
            Fingers.Place(second);
            Assert.Equal(0, control.SetIdentificationFingerprint());

            string verification = control.GetVerificationFingerprintString();
            Assert.Equal(1, control.IdentifyUser(verification));
            Fingers.Place(Fingers.Rings(50, 20, 7));
            // The codes are -5 for no enrolled match, -4 for hex that is no template, -3 for an
            // empty string and -6 for text that is not hex.
            Assert.Equal(-5, control.IdentifyUser(control.GetVerificationFingerprintString()));
            Assert.Equal(-4, control.IdentifyUser("00ff"));
            Assert.Equal(-3, control.IdentifyUser(""));
            Assert.Equal(-6, control.IdentifyUser("not hex"));

            // Closing clears the enrolled set, after which identification returns -2.
            Assert.Equal(0, control.CloseidentificationFingerprint());
            Assert.Equal(-2, control.IdentifyUser(verification));
        }

        [Fact]
        public void GetVerificationFingerprintStringGivesTheScansFeatures()
        {
            Assert.Equal(Fingers.Hex(150, 64), Control(Fingers.Flat(150)).GetVerificationFingerprintString());
            Assert.Equal("", Control(null).GetVerificationFingerprintString());
        }

        [Fact]
        public void DialogDelayKeepsTheDialogUpAfterTheScan()
        {
            _SigIDp control = Control(Fingers.Flat(50));
            // The delay is in milliseconds, and the stopwatch confirms the scan call blocks for at
            // least that long.
            Assert.Equal(0, control.SetDialogDelay(1200));
            Assert.Equal(1200, control.GetDialogDelay());
            var watch = System.Diagnostics.Stopwatch.StartNew();
            control.GetBmpString();
            Assert.True(watch.ElapsedMilliseconds >= 1200);
            // A delay of 0 is allowed and still yields a scan.
            Assert.Equal(0, control.SetDialogDelay(0));
            Assert.NotEqual("", control.GetBmpString());
            // Values above 4000 or below 0 are refused with 1.
            Assert.Equal(1, control.SetDialogDelay(4001));
            Assert.Equal(1, control.SetDialogDelay(-1));
        }

        [Fact]
        public void WindowPositionPlacesTheDialogs()
        {
            // The control is kept as the concrete class because the Util helpers take it that way,
            // and it is cast to the interface for the calls.
            SigIDpActiveX.SigIDp control = new SigIDpActiveX.SigIDp();
            ((_SigIDp)control).SetWindowPosMode(1);
            ((_SigIDp)control).SetWindowPos(30, 40);
            // Mode 1 gives the dialogs a manual start position at the coordinates set by
            // SetWindowPos.
            Assert.Equal((int)System.Windows.Forms.FormStartPosition.Manual, Util.GetFormPosMode(control));
            Assert.Equal(new Point(30, 40), Util.GetFormPosLoc(control, 200, 100));
        }
    }
}
