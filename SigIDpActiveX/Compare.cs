/*
 * Captures one finger, extracts a verification feature set from it, and keeps that set's string
 * form in verfpstr for the caller. Load opens the reader through _sender and starts asynchronous
 * capture with OnCaptured as the handler. OnCaptured runs off the UI thread and passes each result
 * to SendMessage, which moves to the UI thread. There a scaled fingerprint image is shown and a
 * timer is started, and the timer's tick closes the dialog with OK. Closing by any route cancels
 * capture and closes the reader.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DPUruNet;

using System.Runtime.InteropServices;

namespace SigIDpActiveX
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class Compare : Form
    {
        /// <summary>
        /// The kinds of work SendMessage carries out on the UI thread.
        /// </summary>
        enum Action
        {
            SendMessage, CloseForm, SendBitmap
        }

        /// <summary>
        /// Matches SendMessage's signature so that the method can be re-invoked through
        /// Control.Invoke.
        /// </summary>
        delegate void SendMessageCallback(Action action, object payload);

        public SigIDp _sender;
        /// <summary>
        /// String form of the verification feature set bytes; it stays empty unless extraction
        /// succeeds with data, so callers must check it even after OK.
        /// </summary>
        public string verfpstr;


        public Compare()
        {
            InitializeComponent();
            // Left as None so that Compare_Closed can tell a plain close apart from CloseDialog's
            // OK.
            DialogResult = DialogResult.None;
            verfpstr = string.Empty;
        }

        private void Compare_Load(object sender, EventArgs e)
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

        private void OnCaptured(DPUruNet.CaptureResult captureResult)
        {

            try
            {
                // Check the result code of the data property on the CaptureResult object.
                if (!_sender.CheckCaptureResult(captureResult))
                {
                    // A rejected capture goes to the catch below; nothing closes the form there.
                    throw new Exception("Compare::bad capture quality");
                }

                SendMessage(Action.SendMessage, "Compare::A finger was captured.");

                // Extract a verification feature set from the captured finger image.
                DataResult<Fmd> resultConversion = FeatureExtraction.CreateFmdFromFid(captureResult.Data, Constants.Formats.Fmd.DP_VERIFICATION);

                // Check the result code of the extraction operation.
                if (resultConversion.ResultCode == Constants.ResultCode.DP_SUCCESS)  // found a finger
                {
                    if (resultConversion.Data != null)
                    {
                        verfpstr = Util.ByteArrayToString(resultConversion.Data.Bytes);
                        SendMessage(Action.SendMessage, "Compare:string created length " + verfpstr.Length.ToString());

                        // loop through the views and show each image
                        foreach (Fid.Fiv fiv in captureResult.Data.Views)
                        {
                            Image imgtmp = _sender.CreateBitmap(fiv.RawImage, fiv.Width, fiv.Height);

                            if (imgtmp != null)
                            {
                                // Each side is scaled by shrinkratio, for example 400 x 500 with a
                                // ratio of 0.5 gives 200 x 250.
                                int Newwidth = System.Convert.ToInt32(imgtmp.Width * _sender.shrinkratio);
                                int Newheight = System.Convert.ToInt32(imgtmp.Height * _sender.shrinkratio);
                                Image outbmp = Util.ResizeImage(imgtmp, Newwidth, Newheight);
                                // The unscaled bitmap is disposed once the resized image exists;
                                // only the resized one is displayed.
                                imgtmp.Dispose();
                                SendMessage(Action.SendBitmap, outbmp);
                            }
                        }
                    }
                    else
                    {
                        verfpstr = String.Empty;
                        SendMessage(Action.SendMessage, "Compare:resultConversion data is null!!" + verfpstr.Length.ToString());
                        // With no data the dialog still closes with OK, and verfpstr is left
                        // empty.
                        SendMessage(Action.CloseForm, null);
                    }

                }
                else
                {
                    // An extraction failure shows no image and starts no timer, so the form stays
                    // open.
                    SendMessage(Action.SendMessage, "Compare:Resultcode= " + resultConversion.ResultCode.ToString());
                }
            }
            catch (Exception ex)
            {
                SendMessage(Action.SendMessage, "Compare:Exception:  " + ex.Message);
            }
        }

 
        private void SendMessage(Action action, object payload)
        {
            try
            {

                // Checks the label's thread, which is the same UI thread that owns the whole form.
                if (this.txtVerify.InvokeRequired)
                {
                    // It's on a different thread, so use Invoke.
                    SendMessageCallback d = new SendMessageCallback(this.SendMessage);
                    // Re-enters this method on the UI thread; Invoke blocks the capture thread
                    // until the UI work is done.
                    this.Invoke(d, new object[] { action, payload });
                }
                else
                {
                    // It's on the same thread, no need for Invoke
                    switch (action)
                    {
                        case Action.SendMessage:
                            // Status text payloads are dropped here, so the label keeps its
                            // designer text.
                            break;

                        case Action.CloseForm:
                            CloseDialog();
                            break;

                        case Action.SendBitmap:
                            if (payload != null)
                            {
                                // Disposes the previous image before it is replaced.
                                pbFingerprint.Image?.Dispose();
                                pbFingerprint.Image = (Bitmap)payload;
                                pbFingerprint.Refresh();

                                // put up for a bit so that prompt can be read
                                System.Windows.Forms.Timer timer1 = new Timer() { Interval = Math.Max(1, _sender.GetDialogDelay()) };
                                // Each displayed view starts its own timer, and the first tick
                                // closes the dialog.
                                timer1.Tick += new EventHandler(OnTimerEvent);
                                timer1.Enabled = true;
                              }
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void Compare_Closed(object sender, FormClosedEventArgs e)
        {
            if (this.DialogResult == DialogResult.None)
            {
                // Any close that does not go through CloseDialog reports Cancel to the caller.
                this.DialogResult = DialogResult.Cancel;
            }
            // Passes the same handler that Compare_Load registered with StartCaptureAsync.
            _sender.CancelCaptureAndCloseReader(this.OnCaptured);
        }

        private void CloseDialog()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnTimerEvent(object sender, EventArgs e)
        {
            ((Timer)sender).Dispose();
            // The timer is disposed first so that it cannot tick again after the form closes.
            CloseDialog();
        }
   }
}
