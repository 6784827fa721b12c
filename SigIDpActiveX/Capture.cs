/*
 * Collects four captures of the same finger and turns each into a pre-registration feature set. It
 * then combines the four into an enrollment feature set and leaves its string form in fpstring
 * before the form closes with OK. Load opens the reader through _sender and starts asynchronous
 * capture with OnCaptured as the handler. Each capture arrives off the UI thread, so OnCaptured
 * reports progress through SendMessage, which moves to the UI thread before touching controls. The
 * count field is shared by OnCaptured and the label text. Closing the form cancels capture and
 * closes the reader.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DPUruNet;
using System.Runtime.InteropServices;


namespace SigIDpActiveX
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class Capture : Form
    {
        /// <summary>
        /// The kinds of work SendMessage carries out on the UI thread.
        /// </summary>
        enum Action
        {
            CloseForm, SendBitmap, SendMessage
        }
        /// <summary>
        /// Matches SendMessage's signature so that the method can be re-invoked through
        /// Control.Invoke.
        /// </summary>
        delegate void SendMessageCallback(Action action, object payload);

        public SigIDp _sender;
		/// <summary>
		/// Result of the latest per-capture extraction; on success its data fills the next slot of
		/// fmds.
		/// </summary>
		private DataResult<DPUruNet.Fmd> fmdRslt;
        private DataResult<DPUruNet.Fmd> enrollmentFMD;
        /// <summary>
        /// String form of the enrollment feature set bytes, set once four captures are combined, or
        /// empty when enrollment yields no data; callers read it after the dialog closes.
        /// </summary>
        public string  fpstring;
        private CaptureResult _captureResult;
        /// <summary>
        /// Captures taken in the current round; it indexes fmds and appears in the label text, and
        /// a rejected capture or an exception sets it back to 0.
        /// </summary>
        private int count;

        /// <summary>
        /// One slot per capture; all four are passed together to CreateEnrollmentFmd.
        /// </summary>
        private DPUruNet.Fmd[] fmds;

        public Capture()
        {
            InitializeComponent();
            // Left as None so that Capture_Closed can tell a plain close apart from CloseDialog's
            // OK.
            DialogResult = DialogResult.None;
            count = 0;
            fmds = new DPUruNet.Fmd[4];
        }



        private string updatelabelText(string txt, int iCount)
        {
            string retxt = txt;

            // add count
            if (iCount > 0)
            {
                // Example: "Now place the same finger on the reader" with iCount 2 gives "Now
                // place the same finger on the reader, 2 of 4"; with iCount 0 the text is returned
                // unchanged.
                retxt = string.Format("{0}, {1} of 4", txt, iCount);
            }

            return retxt;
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

        private void OnCaptured(DPUruNet.CaptureResult captureResult)
        {
            try
            {
                // A rejected capture restarts the round from zero; the message is shown before the
                // reset, so it still carries the old count.
                if (!_sender.CheckCaptureResult(captureResult))
                {
                    SendMessage(Action.SendMessage, "Capture:OnCapture::fingerprint was unsuccessful created. Please try again.");
                    count = 0;
                    return;
                }
        
				DataResult<Fmd> rslt = FeatureExtraction.CreateFmdFromFid(captureResult.Data, Constants.Formats.Fmd.DP_PRE_REGISTRATION);
				if (rslt.ResultCode != Constants.ResultCode.DP_SUCCESS)
				{
					SendMessage(Action.SendMessage, "Capture:OnCapture::createdfmdfromFid failed.");
					// The throw lands in the catch below, which resets count, so this capture is
					// not counted.
					throw new Exception(rslt.ResultCode.ToString());
				}

                _captureResult = captureResult;
                fmdRslt = FeatureExtraction.CreateFmdFromFid(_captureResult.Data, Constants.Formats.Fmd.DP_PRE_REGISTRATION);
                if (fmdRslt.ResultCode == Constants.ResultCode.DP_SUCCESS)
                {
                    fmds[count] = fmdRslt.Data;
                }

                count++;

                // The fourth accepted capture (count 4) triggers enrollment, and the label then
                // reads "fingerprints were successfully created., 4 of 4".
                if (count > 3)
                {
                    SendMessage(Action.SendMessage, "fingerprints were successfully created.");

                    enrollmentFMD = DPUruNet.Enrollment.CreateEnrollmentFmd(Constants.Formats.Fmd.DP_REGISTRATION, fmds);
                    if (enrollmentFMD != null)
                    {
                        if (enrollmentFMD.Data != null)
                        {
                            fpstring = Util.ByteArrayToString(enrollmentFMD.Data.Bytes);
                            SendMessage(Action.CloseForm, null);
                        }
                        else
                        {
                            fpstring = String.Empty;
                            // Both branches close with OK, so an empty fpstring is what marks an
                            // enrollment without data.
                            SendMessage(Action.CloseForm, null);
                        }
                    }
                }
                else
                {

                    // gets each fingerimage captured 
                    // "ViEW" is the image
                    foreach (Fid.Fiv fiv in captureResult.Data.Views)
                    {
                        Image bmp = _sender.CreateBitmap(fiv.RawImage, fiv.Width, fiv.Height);

                        if (bmp != null)
                        {
                            SendMessage(Action.SendBitmap, bmp);
                        }
                    }
                    // Prompts for the next capture with the updated count, for example "Now place
                    // the same finger on the reader, 1 of 4" after the first.
                    SendMessage(Action.SendMessage, "Now place the same finger on the reader");
                 }
            }
            catch (Exception)
            {
              // Any failure, including one rethrown by SendMessage, drops the progress and starts
              // the round over.
              count = 0;
            }
        }

        private void Capture_Closed(object sender, EventArgs e)
        {
            if (this.DialogResult == DialogResult.None)
            {
                // Any close that does not go through CloseDialog reports Cancel to the caller.
                this.DialogResult = DialogResult.Cancel;
            }

            // Passes the same handler that Capture_Load registered with StartCaptureAsync.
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
                    // Re-enters this method on the UI thread; Invoke blocks the capture thread
                    // until the UI work is done.
                    this.Invoke(d, new object[] { action, payload });
                }
                else
                {
                    // It's on the same thread, no need for Invoke
                    switch (action)
                    {
                        case Action.CloseForm:
                            // This branch already runs on the UI thread, so Invoke runs
                            // CloseDialog synchronously.
                            this.Invoke(new MethodInvoker(delegate() { CloseDialog(); }));
                            break;
                        case Action.SendMessage:
                            this.Invoke(new MethodInvoker(delegate() { lblPlaceFinger.Text = updatelabelText((string)payload, count); }));
                            break;
                        case Action.SendBitmap:
                            if (payload != null)
                            {
                                // Disposes the previous image before it is replaced, because each
                                // capture brings a new bitmap.
                                pbFingerprint.Image?.Dispose();
                                pbFingerprint.Image = (Bitmap)payload;
                                pbFingerprint.Refresh();
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Replaces the original exception; when called from OnCaptured, the throw reaches
                // that method's catch.
                throw new Exception("Debug");
               
            }
        }

        private void CloseDialog()
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
