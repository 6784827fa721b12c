/*
 * Checks rules of SigIDpActiveX directly, without the extension host. It covers where each
 * position mode puts the dialog, the grey weights of ColorToGrayscale, the control's IObjectSafety
 * answers, and AxSigIDp1 with no control attached. Fingers.Place(null) clears DPURUNET_FINGER
 * before a SigIDp is made, so those tests run with no reader. The variable is process-wide, which
 * is why Fingers.cs disables test parallelization.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SigIDpActiveX;
using Xunit;

namespace Security.Tests
{
    public class RulesTests
    {
        [Fact]
        public void PositionModesPlaceTheDialogOnTheScreen()
        {
            Fingers.Place(null);
            // With a 1000 by 800 screen, a 200 by 100 dialog and Location (10, 20), the right
            // column is x = 1000 - 200 + 10 = 810. The middle row is y = (800 - 100) / 2 + 20 =
            // 370.
            SigIDpActiveX.SigIDp control = new SigIDpActiveX.SigIDp { Location = new Point(10, 20), ScreenWidth = 1000, ScreenHeight = 800 };
            var expected = new (int mode, FormStartPosition start, Point at)[]
            {
                (0, FormStartPosition.CenterParent, Point.Empty),
                (2, FormStartPosition.CenterScreen, Point.Empty),
                (3, FormStartPosition.Manual, new Point(10, 20)),
                (4, FormStartPosition.Manual, new Point(410, 20)),
                (5, FormStartPosition.Manual, new Point(810, 20)),
                (6, FormStartPosition.Manual, new Point(810, 370)),
                (7, FormStartPosition.Manual, new Point(810, 720)),
                (8, FormStartPosition.Manual, new Point(410, 720)),
                (9, FormStartPosition.Manual, new Point(10, 720)),
                (10, FormStartPosition.Manual, new Point(10, 370)),
            };
            foreach (var e in expected)
            {
                control.SetWindowPosMode(e.mode);
                Assert.Equal((int)e.start, Util.GetFormPosMode(control));
                Assert.Equal(e.at, Util.GetFormPosLoc(control, 200, 100));
            }

            // Mode 11 is past the table, and afterwards PosMode reads 10, which is both the last
            // mode set and the highest one listed.
            control.SetWindowPosMode(11);
            Assert.Equal(10, control.PosMode);
            control.SetWindowPosMode(1);
            control.SetWindowPos(30, 40);
            // In mode 1 the dialog goes where SetWindowPos put it, and after the call with -1 the
            // point still reads (30, 40).
            control.SetWindowPos(-1, 50);
            Assert.Equal(new Point(30, 40), Util.GetFormPosLoc(control, 200, 100));
        }

        [Fact]
        public void ColorToGrayscaleWeighsRedGreenAndBlueOfEachPixel()
        {
            foreach (PixelFormat format in new[] { PixelFormat.Format24bppRgb, PixelFormat.Format32bppArgb })
            {
                using (Bitmap bmp = new Bitmap(3, 1, format))
                {
                    bmp.SetPixel(0, 0, Color.FromArgb(128, 128, 128));
                    bmp.SetPixel(1, 0, Color.FromArgb(255, 0, 0));
                    bmp.SetPixel(2, 0, Color.FromArgb(0, 0, 255));
                    using (Bitmap grey = Util.ColorToGrayscale(bmp))
                    {
                        Assert.Equal(PixelFormat.Format8bppIndexed, grey.PixelFormat);
                        Assert.Equal(128, grey.GetPixel(0, 0).R);
                        // The weights are 0.299, 0.587 and 0.114. Pure red 255 gives 76.2, stored
                        // as 76, and pure blue gives 29.1, stored as 29.
                        Assert.Equal(76, grey.GetPixel(1, 0).R);
                        Assert.Equal(29, grey.GetPixel(2, 0).R);
                    }
                }
            }
        }

        [Fact]
        public void TheControlIsNotMarkedSafeForUntrustedCallers()
        {
            Fingers.Place(null);
            IObjectSafety safety = new SigIDpActiveX.SigIDp();
            System.Guid iid = typeof(_SigIDp).GUID;
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref iid, out int supported, out int enabled));
            // Bit 1 is INTERFACESAFE_FOR_UNTRUSTED_CALLER, so neither mask may carry it, and
            // asking to enable it must return a failure HRESULT.
            Assert.Equal(0, (supported | enabled) & 1);
            Assert.NotEqual(0, safety.SetInterfaceSafetyOptions(ref iid, 1, 1));
        }

        [Fact]
        public void AxSigIDp1RefusesCallsWhileNoControlIsAttached()
        {
            var host = new AxSigIDp.AxSigIDp1();
            // With no ActiveX control attached, AxHost throws this exception, and its text must
            // name the member that was called.
            var refused = Assert.Throws<AxHost.InvalidActiveXStateException>(() => host.ConnectQuery());
            Assert.Contains("ConnectQuery", refused.ToString());
            string file = "x.bmp";
            refused = Assert.Throws<AxHost.InvalidActiveXStateException>(() => host.CreateBmp(ref file));
            Assert.Contains("CreateBmp", refused.ToString());
        }
    }
}
