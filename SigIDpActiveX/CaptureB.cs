using System;
using System.Drawing;
using System.Windows.Forms;
using DPUruNet;

using System.Runtime.InteropServices;
using System.IO;
using System.Drawing.Imaging;


namespace SigIDpActiveX
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class CaptureB : Form
    {
        /// <summary>
        /// Commands that SendMessage carries out on the UI thread. There is no close command here;
        /// a timer closes the dialog.
        /// </summary>
        enum Action
        {
            SendBitmap, SendMessage
        }

        delegate void SendMessageCallback(Action action, object payload);


        public SigIDp _sender;
        /// <summary>
        /// Both stay null until a capture has been scaled, and a cancelled dialog leaves them null.
        /// </summary>
        string fpstring = null;
        byte[] fpbytes = null;
        private CaptureResult _captureResult;
        private Util.ImageType _imagetype;
        /// <summary>
        /// Output size of ScaleBmp, in pixels.
        /// </summary>
        int BMPWIDTH = 125;
        int BMPHEIGHT = 125;

  
        public CaptureB()
        {
            InitializeComponent();
            DialogResult = DialogResult.None;
            _imagetype = Util.ImageType.BMP;
        }

        /// <summary>
        /// Only LowResBmp changes the output, to grayscale. Every other value gives a colour 125 x
        /// 125 BMP.
        /// </summary>
        public Util.ImageType ImgType
        {
            set
            {
                this._imagetype = value;
            }

            get
            {
                return this._imagetype;
            }
        }

        public string Fpstring
        {
            get { return fpstring; }
        }

        public byte[] Fpbytes
        {
            get { return fpbytes; }
        }


        private void Capture_Load(object sender, EventArgs e)
        {
            try
            {
                if (!_sender.OpenReader())
                {
                    Close();
                }

                if (!_sender.StartCaptureAsync(this.OnCaptured))
                {
                    Close();
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Called for each scan, possibly off the UI thread.
        /// </summary>
        public void OnCaptured(DPUruNet.CaptureResult captureResult)
        {
            try
            {
                // A failed quality check leaves the dialog open and shows no message.
                if (!_sender.CheckCaptureResult(captureResult)) return;

                _captureResult = captureResult;
                    foreach (Fid.Fiv fiv in captureResult.Data.Views)
                    {
                        Image bmp = _sender.CreateBitmap(fiv.RawImage, fiv.Width, fiv.Height);

                        if (bmp != null)
                        {
                            SendMessage(Action.SendBitmap, bmp);
                        }
                    }
            }
            catch (Exception ex)
            {
                // The text appears in the label and the dialog stays open.
                SendMessage(Action.SendMessage, "CaptureB:Exception:  " + ex.Message);
            }
}

        private void Capture_Closed(object sender, EventArgs e)
        {
            if (this.DialogResult == DialogResult.None)
            {
                this.DialogResult = DialogResult.Cancel;
           }
            // Unhooks the same handler that Load registered.
            _sender.CancelCaptureAndCloseReader(this.OnCaptured);
        }

        private void SendMessage(Action action, object payload)
        {
            try
            {

                if (this.pbFingerprint.InvokeRequired)
                {
                    // It's on a different thread, so use Invoke.
                    SendMessageCallback d = new SendMessageCallback(this.SendMessage);
                    this.Invoke(d, new object[] { action, payload });
                }
                else
                {
                    // It's on the same thread, no need for Invoke
                    switch (action)
                    {
                        case Action.SendBitmap:
                            if (payload != null)
                            {
                                pbFingerprint.Image?.Dispose();
                                pbFingerprint.Image = (Bitmap)payload;
                                pbFingerprint.Refresh();

                                // ScaleBmp works on a copy and keeps no reference to it, so
                                // disposing raw here leaves fpbytes intact.
                                using (Bitmap raw = new Bitmap(pbFingerprint.Image))
                                {
                                    // little hack to get the right image size
                                    ScaleBmp(raw);
                                }

                                // Already on the UI thread, so this recursive call sets the label
                                // directly.
                                SendMessage(Action.SendMessage, "fingerprint displayed");

                                // put up for a bit so that prompt can be read
                                // fingerprint will be sent via a fpstring attribute
                                System.Windows.Forms.Timer timer1 = new Timer() { Interval = Math.Max(1, _sender.GetDialogDelay()) };
                                // A Windows Forms timer ticks on the UI thread, and its first tick
                                // closes the dialog with OK. Interval is in milliseconds and must
                                // be at least 1, so a delay of 0 waits 1 ms.
                                timer1.Tick += new EventHandler(OnTimerEvent);
                                timer1.Enabled = true;
                            }
                            break;

                        case Action.SendMessage:
                            lblPlaceFinger.Text = (string)payload;
                            break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        ///  Scales the fingerprint to 125 wide x 125 high on a white background. For the low resolution
        ///  bitmap type the scaled image is converted to grayscale first. The result is kept as a bitmap
        ///  byte array (fpbytes) and as its string encoding (fpstring) so that it can be passed back to the client.
        /// </summary>
        /// <param name="newbmp"></param>
        private void ScaleBmp(Image newbmp)
        {
            // The size is fixed at 125 x 125 whatever the source shape.
            float W = BMPWIDTH;
            float H = BMPHEIGHT;
            bool toGrayscale = false;

            if (_imagetype == Util.ImageType.LowResBmp )
            {
                toGrayscale = true;
            }

            /// bmp output and down size bitmap - based on the original bitmap
            SolidBrush sb = new SolidBrush(Color.White);
            Image imgToResize = newbmp;

            /// minumum factor of the requires/actual widths or height
            float min = Math.Min(W / imgToResize.Width, H / imgToResize.Height);

            /// compute required size
            int newW = (int)(imgToResize.Width * min);
            // The output is always W x H, so the source is stretched. For example, a 357 x 392
            // source is drawn at 125 x 125.
            newW = (int)W;
            int newH = (int)(imgToResize.Height * min);
            newH = (int)H;

             var destImage = new Bitmap(newW, newH);
            Graphics grDest = Graphics.FromImage(destImage);

            /// fill destination bitmap widths and heights
            grDest.FillRectangle(sb, new RectangleF(0, 0, W, H));
            sb.Dispose();

            /// resize the image
            grDest.DrawImage(imgToResize, new Rectangle(0, 0, newW, newH));

            // now this scaloped  image can be saved into  another (grayscale) bitmap
            grDest.Dispose();


            // Only LowResBmp is turned to grayscale. Both branches store BMP-encoded bytes.
            if (toGrayscale)
            {
                using (Bitmap grayscale = Util.ColorToGrayscale(destImage))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        grayscale.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                        // fpbytes holds a whole BMP file, header included, and fpstring holds its
                        // text form from ByteArrayToString.
                        fpbytes = ms.ToArray();

                       fpstring = Util.ByteArrayToString(fpbytes);
                    }
                }
            }
            else
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    destImage.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    fpbytes = ms.ToArray();

                    fpstring = Util.ByteArrayToString(fpbytes);
                }
            }
            destImage.Dispose();
        }
 

        /// <summary>
        /// Closes with OK whatever ScaleBmp produced. Fpstring and Fpbytes carry the result.
        /// </summary>
        private void OnTimerEvent(object sender, EventArgs e)
        {
            ((Timer)sender).Dispose();
            DialogResult = DialogResult.OK;
            Close();
        }

     }
}
