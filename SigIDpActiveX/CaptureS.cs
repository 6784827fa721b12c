using System;
using System.Drawing;
using System.Windows.Forms;
using DPUruNet;

using System.Runtime.InteropServices;

namespace SigIDpActiveX
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class CaptureS : Form
    {
        /// <summary>
        /// Commands that SendMessage carries out on the UI thread.
        /// </summary>
        enum Action
        {
            SendBitmap, SendMessage
        }

        delegate void SendMessageCallback(Action action, object payload);

        public SigIDp _sender;
        public CaptureResult _captureResult;
         /// <summary>
         /// Empty until the caller sets it. It must name a writable path before the first capture,
         /// because ScaleBmp saves there directly.
         /// </summary>
         private string targetfile;
        private Util.ImageType _Imgtype;
        /// <summary>
        /// Output size for the LowRes types.
        /// </summary>
        int LOWRESWIDTH = 125;
        int LOWRESHEIGHT = 125;
        /// <summary>
        /// Output size for BMP, JPG and TIF.
        /// </summary>
        int FULLSIZEWIDTH = 500;
        int FULLSIZEHEIGHT = 550; // equals input device

        public string TargetFile
        {
            get { return targetfile; }
            set { targetfile = value; }
        }

        /// <summary>
        /// gets or sets the image type the fingerprint is saved as
        /// </summary>
        public Util.ImageType ImgType
        {
            get { return _Imgtype; }
            set { _Imgtype = value; }
        }

        public CaptureS()
        {
            InitializeComponent();
            DialogResult = DialogResult.None;
            targetfile = string.Empty;
            _Imgtype = Util.ImageType.BMP;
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
        /// Every good capture before the dialog closes saves over TargetFile again and starts
        /// another timer.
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
                SendMessage(Action.SendMessage, "CaptureS: Got Exception:  " + ex.Message);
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

                                // copy the displayed image and scale it
                                 using (Bitmap raw = new Bitmap(pbFingerprint.Image))
                                  {
                                      // Each ImageType is passed through as itself. A value
                                      // outside these six skips ScaleBmp, but the prompt and timer
                                      // below run either way.
                                      if (_Imgtype == Util.ImageType.BMP) 
                                      {
                                          ScaleBmp(raw, Util.ImageType.BMP);
                                      }
                                      else if (_Imgtype == Util.ImageType.JPG)
                                      {
                                          ScaleBmp(raw, Util.ImageType.JPG);
                                      }
                                      else if (_Imgtype == Util.ImageType.TIF)
                                      {
                                          ScaleBmp(raw, Util.ImageType.TIF);
                                      }
                                      else if (_Imgtype == Util.ImageType.LowResBmp)
                                      {
                                          ScaleBmp(raw, Util.ImageType.LowResBmp);
                                      }
                                      else if (_Imgtype == Util.ImageType.LowResJpg)
                                      {
                                          ScaleBmp(raw, Util.ImageType.LowResJpg);
                                      }
                                      else if (_Imgtype == Util.ImageType.LowResTif)
                                      {
                                          ScaleBmp(raw, Util.ImageType.LowResTif);
                                      }
                                  }
                                   SendMessage(Action.SendMessage, "fingerprint captured and saved");

                                  // put up for a bit so that prompt can be read 
                                  System.Windows.Forms.Timer timer1 = new Timer(){Interval = Math.Max(1, _sender.GetDialogDelay())};
                                  timer1.Tick += new EventHandler(OnTimerEvent);
                                  // Interval is in milliseconds and must be at least 1, so a delay
                                  // of 0 waits 1 ms.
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
                // Reached when scaling or saving fails, for example with an unwritable TargetFile.
                // The dialog closes with Cancel, after a fixed 2000 ms that ignores
                // GetDialogDelay.
                SendMessage(Action.SendMessage, "fingerprint captured failed");
                // put up for a bit so that prompt can be read 
                System.Windows.Forms.Timer timer1 = new Timer();
                timer1.Tick += (s, a) => { ((Timer)s).Dispose(); DialogResult = DialogResult.Cancel; Close(); };
                timer1.Interval = 2000;
                timer1.Enabled = true;
            }
        }

        private void butBack_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();

        }

        /// <summary>
        /// Scales the fingerprint to the required size on a white background and saves it to the target file
        /// in the requested format. The low resolution types use 125 wide x 125 high; BMP, JPG and TIF use
        /// 500 wide x 550 high with high quality interpolation. For the low resolution bitmap type the scaled
        /// image is converted to grayscale before it is saved.
        /// </summary>
        /// <param name="newbmp"></param>
        private void ScaleBmp(Image newbmp, Util.ImageType reqformat)
        {
            // The LowRes size is the default.
            float W = LOWRESWIDTH;
            float H = LOWRESHEIGHT;
            // Set only for the full-size types, which are drawn with high-quality interpolation.
            bool fullSize = false;
            bool toGrayscale = false;

            // BMP, JPG and TIF are written at 500 x 550.
            if (reqformat == Util.ImageType.JPG || reqformat == Util.ImageType.TIF || reqformat == Util.ImageType.BMP)
            {
                W = FULLSIZEWIDTH;
                H = FULLSIZEHEIGHT;
                fullSize = true;
            }

            // Only LowResBmp is made grayscale. LowResJpg and LowResTif stay in colour.
            if (reqformat == Util.ImageType.LowResBmp)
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
            // source becomes 500 x 550 or 125 x 125.
            newW = (int)W;
            int newH = (int)(imgToResize.Height * min);
            newH = (int)H;

           var destImage  = new Bitmap(newW, newH);
            Graphics grDest = Graphics.FromImage(destImage);
            if (fullSize)
            {
                // need the best compression possible - whaatever we're throwing away for GIF or whtever compression is doing
                grDest.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                grDest.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

            }


            /// fill destination bitmap widths and heights
             grDest.FillRectangle(sb, new RectangleF(0, 0, W, H));
             sb.Dispose();

            /// resize the image
            grDest.DrawImage(imgToResize, new Rectangle(0, 0, newW, newH));

            // now this scaloped  image can be saved into  another (grayscale) bitmap
             grDest.Dispose();


          // Bmp is only the starting value; each of the six types sets its own format below.
          System.Drawing.Imaging.ImageFormat fmt = System.Drawing.Imaging.ImageFormat.Bmp;

            if (reqformat == Util.ImageType.BMP || reqformat == Util.ImageType.LowResBmp)
            {
                fmt = System.Drawing.Imaging.ImageFormat.Bmp;
              }
            else if (reqformat == Util.ImageType.JPG || reqformat == Util.ImageType.LowResJpg)
            {
                fmt = System.Drawing.Imaging.ImageFormat.Jpeg;
             }
            else if (reqformat == Util.ImageType.TIF || reqformat == Util.ImageType.LowResTif)
            {
                fmt = System.Drawing.Imaging.ImageFormat.Tiff;
            }

            if (toGrayscale)
            {
                // The file format follows reqformat, and the grayscale step is independent of it.
                using (Bitmap grayscale = Util.ColorToGrayscale(destImage))
                    grayscale.Save(TargetFile, fmt);
            }
            else
            {
                destImage.Save(TargetFile, fmt);
            }
            destImage.Dispose();

        }

 
        private void OnTimerEvent(object sender, EventArgs e)
        {
            ((Timer)sender).Dispose();
            DialogResult = DialogResult.OK;
            Close();
        }

    }
}
