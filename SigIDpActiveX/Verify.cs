/*
 * A dialog captures one finger and compares it with a reference template that the caller puts in
 * FirstFinger, using the SigIDp in _sender for the reader. On load it opens the reader and starts
 * asynchronous capture with OnCaptured as the callback. OnCaptured extracts a template into
 * secondFinger and hands scaled images to SendMessage, which moves the work onto the UI thread.
 * There each shown image triggers the comparison, the score is displayed and a timer closes the
 * dialog with OK; any other close ends as Cancel and releases the reader.
 */
using System;
using System.Linq;
using DPUruNet;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SigIDpActiveX
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Verify : Form
    {
        /// <summary>
        /// Must be set before the form is shown; load, capture, image creation and close all go
        /// through it.
        /// </summary>
        public SigIDp _sender;

        /// <summary>
        /// Save off the first finger
        /// </summary>
        private Fmd firstFinger;
        /// <summary>
        /// Reference template that every capture is compared with; if it is null, the comparison
        /// step throws and the dialog closes without a verdict.
        /// </summary>
        public Fmd FirstFinger { get { return firstFinger; } set { firstFinger = value; } }

        private const int PROBABILITY_ONE = 0x7fffffff;
        /// <summary>
        /// 0x7fffffff / 100000 = 21474 by integer division; a score strictly below it counts as a
        /// match.
        /// </summary>
        private const int GOODONE = PROBABILITY_ONE / 100000;


        /// <summary>
        /// Written by OnCaptured for each capture and read by the comparison on the UI thread.
        /// </summary>
        private Fmd secondFinger;

        // Save the result we get back from the comparison of the two images
        CompareResult _verifyResult;

        private enum Action
        {
            SendMessage,
            CloseForm,
            SendBitmap
        }
        /// <summary>
        /// Lets SendMessage call itself again through Invoke on the UI thread.
        /// </summary>
        private delegate void SendMessageCallback(Action action, object payload);

        /// <summary>
        /// 0 means matched and 1 means not matched: a score of 500 gives 0 and 30000 gives 1.
        /// Having no result, as before any comparison, also gives 1.
        /// </summary>
        public int VerifyResult
        {
            get
            {
                if (_verifyResult != null) 
                {
                    if (_verifyResult.Score < GOODONE)
                        return 0;
                    else
                        return 1;
                }
                else
                    return 1;
            }
        }

        /// <summary>
        /// DialogResult starts as None, the marker that Verify_Closed and the catch in SendMessage
        /// use to tell an unfinished dialog from one closed with OK.
        /// </summary>
        public Verify()
        {
            InitializeComponent();
            DialogResult = DialogResult.None;
            txtResultCode.Text = string.Empty;
           

        }
        /// <summary>
        /// Opens the Reader and starts capturing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Verify_Load(object sender, EventArgs e)
        {
            try
            {
                if (!(_sender.OpenReader()))
                    this.Close();

                // Start streaming images        
                if (!_sender.StartCaptureAsync(this.OnCaptured))
                    this.Close();
            }
            catch
            {
                this.Close();
            }

        }

        /// <summary>
        /// Runs as the capture callback. A capture rejected by CheckCaptureResult returns without
        /// touching the form, and extraction errors end in the catch, which only posts a text
        /// message.
        /// </summary>
        private void OnCaptured(CaptureResult captureResult)
        {
            try
            {
                // Check capture quality and stop if bad.
                if (!_sender.CheckCaptureResult(captureResult))
                    return;

                SendMessage(Action.SendMessage, "Verify:A finger was captured.");

                // Extract second finger
                DataResult<Fmd> resultConversion = FeatureExtraction.CreateFmdFromFid(captureResult.Data, Constants.Formats.Fmd.DP_VERIFICATION);

                if (resultConversion.ResultCode != Constants.ResultCode.DP_SUCCESS)
                    throw new Exception(resultConversion.ResultCode.ToString());

                    secondFinger = resultConversion.Data;

                    foreach (Fid.Fiv fiv in captureResult.Data.Views)
                    {
                        Image image = _sender.CreateBitmap(fiv.RawImage, fiv.Width, fiv.Height);
                        if (image != null)
                        {
                            // Scales each view by shrinkratio with Convert.ToInt32 rounding, e.g.
                            // 400x500 at 0.5 becomes 200x250; the unscaled image is disposed and
                            // the scaled one passes to the picture box.
                            int newWidth = Convert.ToInt32(image.Width * _sender.shrinkratio);
                            int newHeight = Convert.ToInt32(image.Height * _sender.shrinkratio);

                            Image image2 = Util.ResizeImage(image, newWidth, newHeight);
                            image.Dispose();
                            SendMessage(Action.SendBitmap, image2);

                        }

                    }
            }

            catch(Exception ex)
            {
                SendMessage(Action.SendMessage,"Verify:Got Exception:  " + ex.Message);            
            }

        }

        /// <summary>
        /// Called from another thread, Invoke blocks the caller until the UI-thread run finishes;
        /// exceptions in that run are caught by its own catch.
        /// </summary>
        private void SendMessage(Action action, object payload)
        {
            try
            { 
            if (this.txtVerify.InvokeRequired)
            {
                SendMessageCallback d = new SendMessageCallback(SendMessage);
                this.Invoke(d, new object[] { action, payload });
            }
            else
            {
                switch (action)
                {
                    case Action.SendMessage:
                        break;

                    case Action.CloseForm:
                        this.CloseDialog();
                        break;

                    case Action.SendBitmap:
                        if (payload != null)
                        {
                           // The previous image is disposed before it is replaced, so repeated
                           // captures do not pile up GDI+ bitmaps.
                           this.pbFingerprint.Image?.Dispose();
                           this.pbFingerprint.Image = (Bitmap)payload;
                           this.pbFingerprint.Refresh();

                                if (firstFinger != null)
                                {
                                    _verifyResult = Comparison.Compare(firstFinger, 0, secondFinger, 0);
                                    if (_verifyResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                                    {
                                        throw new Exception(_verifyResult.ResultCode.ToString());
                                    }

                                    // Shows the raw score against the threshold, e.g. "score is
                                    // 500 compare to 21474".
                                    txtResultCode.Text = "score is " + _verifyResult.Score.ToString()  + " compare to " + GOODONE.ToString();

                                    txtVerify.Text = "Verify: Compare resulted " + (_verifyResult.Score < GOODONE ? "(fingerprints matched)" : "(fingerprints did not match)");
                                    Refresh();
                                    // The delay from GetDialogDelay is raised to at least 1 ms
                                    // because a Windows Forms Timer rejects an Interval of zero or
                                    // less.
                                    System.Windows.Forms.Timer dialogCloseTimer = new System.Windows.Forms.Timer()
                                    {
                                        Interval = Math.Max(1, _sender.GetDialogDelay()),
                                        Enabled = true,
                                    };
                                    dialogCloseTimer.Tick += OnTimerEvent;

                                }
                                else
                                {
                                    throw new Exception("Verify:can not find first fingerprint");
                                }

                        }
                        break;
                   


                }
                }
            }
           
            catch
            {
                // A failed comparison closes the open dialog without a verdict: VerifyResult reports no match.
                if (DialogResult == DialogResult.None)
                {
                    _verifyResult = null;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// If the user closes before capture is complete, cancel the capture and set values so that 
        /// parent dialog knows what happened.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Verify_Closed(object sender, FormClosedEventArgs e)
        {
            // None means CloseDialog never set the result, so closing by the user or after a
            // failure reports Cancel; the reader is released with the same callback that capture
            // was started with.
            if (DialogResult == DialogResult.None)
                DialogResult = DialogResult.Cancel;

            _sender.CancelCaptureAndCloseReader(this.OnCaptured);
        }
        private void CloseDialog()
        {
            DialogResult = DialogResult.OK;
            this.Close();
        }
        /// <summary>
        /// Disposing the timer first makes it fire only once.
        /// </summary>
        private void  OnTimerEvent(object sender, EventArgs e)
        {
            ((Timer)sender).Dispose();
            this.CloseDialog();
        }




        #region UI windows crapola


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Load and FormClosed handlers wired at the end start capture and release the reader;
        /// without them the dialog would show without ever reading a finger.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Verify));
            this.pbFingerprint = new System.Windows.Forms.PictureBox();
            this.txtVerify = new System.Windows.Forms.Label();
            this.txtResultCode = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbFingerprint)).BeginInit();
            this.SuspendLayout();
            // 
            // pbFingerprint
            // 
            this.pbFingerprint.Location = new System.Drawing.Point(3, 28);
            this.pbFingerprint.Name = "pbFingerprint";
            this.pbFingerprint.Size = new System.Drawing.Size(256, 323);
            this.pbFingerprint.TabIndex = 0;
            this.pbFingerprint.TabStop = false;
            // 
            // txtVerify
            // 
            this.txtVerify.AutoSize = true;
            this.txtVerify.Location = new System.Drawing.Point(0, 9);
            this.txtVerify.Name = "txtVerify";
            this.txtVerify.Size = new System.Drawing.Size(138, 13);
            this.txtVerify.TabIndex = 1;
            this.txtVerify.Text = "Place a finger on the reader";
            // 
            // txtResultCode
            // 
            this.txtResultCode.AutoSize = true;
            this.txtResultCode.Location = new System.Drawing.Point(15, 363);
            this.txtResultCode.Name = "txtResultCode";
            this.txtResultCode.Size = new System.Drawing.Size(0, 13);
            this.txtResultCode.TabIndex = 3;
            // 
            // Verify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(259, 381);
            this.Controls.Add(this.txtResultCode);
            this.Controls.Add(this.txtVerify);
            this.Controls.Add(this.pbFingerprint);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Verify";
            this.Text = "Verify Dialog";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Verify_Closed);
            this.Load += new System.EventHandler(this.Verify_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbFingerprint)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pbFingerprint;
        private System.Windows.Forms.Label txtVerify;
        private System.Windows.Forms.Label txtResultCode;

        #endregion
    }
}
