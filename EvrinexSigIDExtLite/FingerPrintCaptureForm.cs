/*
 * Runs one fingerprint operation against a dynamically bound SigIDp component when the capture
 * form is shown, then writes the result through Support.writeOutputMessage. Callers set the
 * component object, the target form, the call style and the incoming _message before the Shown
 * handler fires. The handler checks the device connection and may position the device window. It
 * then branches on requestType to register a template, to validate against an enrolled template
 * with retries, or to return a full or low resolution bitmap as Base64 PNG. Every outcome,
 * including exceptions, lands in one JSONMessageOUT before the form is closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evrinex.SigIDExtLite
{
    /// <summary>
    /// Holds the state that FingerPrintCapture_Shown reads; the Set methods and _message fill it in
    /// before the handler runs, and none of those values are checked when they are set.
    /// </summary>
    public class FingerPrintCaptureForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Written into the reply whenever a positioning call on the component throws; it ends with
        /// a space so that result text later appended with += reads as a second sentence.
        /// </summary>
        private const string oldSigIDpVrsnErrMsg = "Window positioning failed. Please update to latest SigIDp to use this functionality. ";
        /// <summary>
        /// The form that the handler hides and closes; it is a separate reference from this
        /// instance, so SetFingerPrintCaptureForm must run before the form is shown.
        /// </summary>
        System.Windows.Forms.Form fingerPrintCaptureForm = null;
        string padInfo = string.Empty;
        /// <summary>
        /// One reply object per form instance; result text is appended with +=, so a positioning
        /// error and the operation result end up in the same message.
        /// </summary>
        private JSONMessageOUT outMsg = new JSONMessageOUT();
        /// <summary>
        /// Declared dynamic so method names on the component are bound at run time; a missing
        /// method or a wrong argument shape surfaces as an exception rather than a compile error.
        /// </summary>
        dynamic sigIDpObj = null;
        /// <summary>
        /// When true, calls that take arguments pass them with ref, matching the older SigIDp1
        /// calling style; the same choice is made at every such call below.
        /// </summary>
        private bool usingSigIDp1FingerPrintCapMethod = false;

        /// <summary>
        /// The incoming request, read without a null check, so it must be assigned before the form
        /// is shown; requestType picks the operation and the other fields tune positioning and
        /// retries.
        /// </summary>
        public JSONMessageIN _message { get; set; }

        /// <summary>
        /// Set the form for fingerprint capture.
        /// </summary>
        /// <param name="fingerPrintCaptureForm"></param>
        public void SetFingerPrintCaptureForm(FingerPrintCaptureForm fingerPrintCaptureForm)
        {
            this.fingerPrintCaptureForm = fingerPrintCaptureForm;
        }

        /// <summary>
        /// Set the sigidpObj for the active-X component used.
        /// </summary>
        /// <param name="sigidpobj"></param>
        public void SetSigIDpObj(Object sigidpobj)
        {
            // Accepts any object; whether it supports ConnectQuery and the capture methods is only
            // found out when those members are called.
            sigIDpObj = sigidpobj;
        }

        /// <summary>
        /// Set the usingSigIDp1FingerPrintCapMethod variable to determine if the older SigIDp1 call method (arguments passed by reference) should be used.
        /// </summary>
        /// <param name="usingOldMethod"></param>
        public void SetUsingSigIDp1FingerPrintCapMethod(bool usingOldMethod)
        {
            usingSigIDp1FingerPrintCapMethod = usingOldMethod;
        }

        /// <summary>
        /// Execute data capture on shown event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void FingerPrintCapture_Shown(object sender, EventArgs e)
        {
            // With no component set, the handler returns without writing any reply.
            if (sigIDpObj != null)
            {
                try
                {
                    // The connection is checked before anything else; a false result leads to the
                    // throw in the else branch, so the reply then carries only that exception
                    // message.
                    if (ValidateConnect())
                    {
                        this.fingerPrintCaptureForm.Hide();
                        string templateString = "";
                        object byteArray = null;
                        object lowResByteBufferArray = null;
                        this.fingerPrintCaptureForm.Close();

                        //position window
                        //SetWindowPosMode 
                        //parameter    
                        //0 – determine placement programmatically
                        //1 – set location through api call.
                        //any other parameter remains at default.
                        short winPosMode = 0;
                        // Only modes 1 through 10 are forwarded; for 0, negative or larger values
                        // SetWindowPosMode is never called. Modes 2 to 10 are passed on, but only
                        // mode 1 gets explicit coordinates below.
                        if (_message.winPositionMode > 0 && _message.winPositionMode <= 10)
                        {
                            winPosMode = _message.winPositionMode;
                            try
                            {
                                if (usingSigIDp1FingerPrintCapMethod)
                                {
                                    dynamic scanner = sigIDpObj;
                                    // Passed by ref, so the component may change winPosMode, and
                                    // the mode 1 check below sees whatever value it leaves.
                                    scanner.SetWindowPosMode(ref winPosMode);
                                }
                                else {
                                    dynamic scanner = sigIDpObj;
                                    scanner.SetWindowPosMode(winPosMode);
                                }
                                
                            }
                            catch
                            {
                                // Assignment, not +=, so this text replaces any earlier message
                                // and becomes the prefix for the operation result; processing
                                // continues after the failure.
                                outMsg.message = oldSigIDpVrsnErrMsg;
                            }
                            if (winPosMode == 1)
                            {
                                short xPos, yPos;
                                // Both strings must parse as Int16 (-32768 to 32767). Null,
                                // non-numeric or out-of-range text in either one falls to the
                                // default branch; for example, xPos "40000" with yPos "300" gives
                                // 150 and 200 for both.
                                if (Int16.TryParse(_message.xPos, out xPos) && Int16.TryParse(_message.yPos, out yPos))
                                {
                                    try
                                    {
                                        if (usingSigIDp1FingerPrintCapMethod)
                                        {
                                            dynamic scanner = sigIDpObj;
                                            scanner.SetWindowPos(ref xPos, ref yPos);
                                        }
                                        else {
                                            dynamic scanner = sigIDpObj;
                                            scanner.SetWindowPos(xPos, yPos);
                                        }
                                    }
                                    catch
                                    {
                                        outMsg.message = oldSigIDpVrsnErrMsg;
                                    }
                                }
                                else
                                {
                                    //default position
                                    xPos = 150;
                                    yPos = 200;
                                    try
                                    {
                                        if (usingSigIDp1FingerPrintCapMethod)
                                        {
                                            dynamic scanner = sigIDpObj;
                                            scanner.SetWindowPos(ref xPos, ref yPos);
                                        }
                                        else {
                                            dynamic scanner = sigIDpObj;
                                            scanner.SetWindowPos(xPos, yPos);
                                        }
                                        
                                    }
                                    catch
                                    {
                                        outMsg.message = oldSigIDpVrsnErrMsg;
                                    }
                                }
                            }
                        }
                        //setWindowPosMode ends

                        //fingerprint registration 
                        if (_message.requestType == 1)
                        {
                            // An empty template string counts as a failed registration; any other
                            // text is returned as outputString.
                            templateString = (string)sigIDpObj.GetFingerprintString();
                            if (templateString.Equals(string.Empty))
                            {
                                outMsg.status = false;
                                
                                outMsg.outputString = "";
                                outMsg.message += "Fingerprint registration failed.";
                            }
                            else
                            {
                                outMsg.status = true;
                                outMsg.outputString = templateString;
                                outMsg.message += "Fingerprint registration successful.";
                            }
                        }
                        //fingerprint validation
                        else if (_message.requestType == 2)
                        {
                            // validate starts at 1, so if no attempt reports a match the outcome
                            // below is failure.
                            int validate = 1;
                            int retries = 1;
                            int validateretrylimit = 5;//default

                            string enrolledString = _message.enrollTemplateData;

                            // Limits outside 1 to 10, including 0, keep the default of 5 attempts.
                            if (_message.validateRetryLimit >= 1 && _message.validateRetryLimit <= 10)
                            {
                                validateretrylimit = _message.validateRetryLimit;
                            }

                            // With no enrolled template, this branch sets no status or output, and
                            // the reply is written with whatever outMsg already holds.
                            if (enrolledString != null)
                            {
                                // Each pass checks the connection and tries one match. A match
                                // sets retries to the limit, and the increment then pushes it
                                // past, ending the loop. With limit 5 and a match on attempt 2,
                                // retries goes 2 to 5 to 6. Without a match, exactly limit
                                // attempts run.
                                while (retries <= validateretrylimit)
                                {
                                    if (ValidateConnect())
                                    {
                                        if (usingSigIDp1FingerPrintCapMethod)
                                        {
                                            // The SigIDp1 style passes the template by ref; either
                                            // way the dynamic result is cast to int, and 0 means a
                                            // match.
                                            validate = (int)sigIDpObj.ValidateFingerprintString(ref enrolledString);
                                        }
                                        else {
                                            validate = (int)sigIDpObj.ValidateFingerprintString(enrolledString);
                                        }
                                        if (validate == 0)//match found exit loop and proceed
                                        {
                                            retries = validateretrylimit;//match found set to validateretrylimit for exit from enclosing condition
                                        }
                                    }
                                    else {
                                        // A lost connection during the loop abandons the remaining
                                        // attempts, and the outer catch reports this text.
                                        throw new Exception("Fingerprint device could not be initialized.");
                                    }
                                    retries++;
                                }

                                // Only a return of 0 (a match) is success; 1 (no match) and any
                                // error code returned by the device are reported as failure.
                                if (validate != 0)
                                {
                                    outMsg.status = false;
                                    outMsg.message += "Fingerprint validation failed.";

                                    outMsg.outputString = "";
                                }
                                else
                                {
                                    outMsg.status = true;
                                    outMsg.message += "Fingerprint validation successful. ";
                                    outMsg.outputString = "";
                                }
                            }
                        }
                        // Bitmap capture in Base64 format
                        else if (_message.requestType == 3)
                        {
                            // A null buffer means no image. Otherwise the cast to byte[] expects
                            // raw image bytes, and an object of another type throws
                            // InvalidCastException into the outer catch.
                            byteArray = sigIDpObj.GetBmpBufferBytes();
                            if (byteArray == null)
                            {
                                outMsg.status = false;
                                outMsg.message += "Bitmap capture failed.";
                                
                                outMsg.outputString = "";
                            }
                            else
                            {
                                // Bitmap decodes the buffer in any format GDI+ recognises and
                                // re-encodes it as PNG, so the Base64 text in outputString is PNG
                                // data whatever format the buffer held.
                                System.IO.MemoryStream mStream = new System.IO.MemoryStream((byte[])byteArray);
                                Bitmap bImage = new Bitmap(mStream);
                                System.IO.MemoryStream msn = new System.IO.MemoryStream();
                                bImage.Save(msn, System.Drawing.Imaging.ImageFormat.Png);
                                string base64CapturedImage = Convert.ToBase64String(msn.ToArray());
                                // The streams and the Bitmap are cleared and disposed by hand
                                // rather than by using blocks, so an exception in Bitmap decoding
                                // or saving leaves them undisposed.
                                mStream.SetLength(0);
                                msn.SetLength(0);
                                bImage.Dispose();
                                mStream.Dispose();
                                msn.Dispose();

                                outMsg.status = true;
                                outMsg.message += "Bitmap capture successful.";
                                outMsg.outputString = base64CapturedImage;

                            }
                        }
                        // Low Resolution Bitmap capture in Base64 format
                        else if (_message.requestType == 4)
                        {
                            // Follows the same decode, PNG re-encode and Base64 path as the full
                            // resolution branch, using the low resolution buffer instead.
                            lowResByteBufferArray = sigIDpObj.GetBmpBufferBytesLowRes();
                            if (lowResByteBufferArray == null)
                            {
                                outMsg.status = false;
                                outMsg.message += "Low resolution Bitmap capture failed.";
                                outMsg.outputString = "";
                            }
                            else
                            {
                                System.IO.MemoryStream mStream = new System.IO.MemoryStream((byte[])lowResByteBufferArray);
                                Bitmap lowResImage = new Bitmap(mStream);
                                System.IO.MemoryStream msn = new System.IO.MemoryStream();
                                lowResImage.Save(msn, System.Drawing.Imaging.ImageFormat.Png);
                                string lowResBase64 = Convert.ToBase64String(msn.ToArray());
                                mStream.SetLength(0);
                                msn.SetLength(0);
                                lowResImage.Dispose();
                                mStream.Dispose();
                                msn.Dispose();

                                outMsg.status = true;
                                outMsg.message += "Low resolution Bitmap capture successful.";
                                outMsg.outputString = lowResBase64;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Fingerprint device could not be initialized.");
                    }
                    // Reached for every requestType. Values other than 1 to 4 match no branch, so
                    // the reply then carries only whatever positioning message was set.
                    Support.writeOutputMessage(outMsg);
                    this.fingerPrintCaptureForm.Close();
                }
                catch (Exception ex)
                {
                    // The exception text replaces the whole message, but status and outputString
                    // keep whatever was set before the throw.
                    outMsg.message = ex.Message;
                    Support.writeOutputMessage(outMsg);

                    this.fingerPrintCaptureForm.Close();
                }
            }
        }

        /// <summary>
        /// Returns the component's ConnectQuery result converted to bool at run time, or false when
        /// no component is set. It is called once before any operation and again before each
        /// validation attempt.
        /// </summary>
        internal bool ValidateConnect()
        {
            if (sigIDpObj != null)
            {
                return sigIDpObj.ConnectQuery();
            }
            return false;
        }
    }
}
