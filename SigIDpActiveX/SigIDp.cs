/*
 * Exposes a fingerprint reader from the DPUruNet library to COM clients through modal capture and
 * verification dialogs. The constructor calls ConnectQuery, which picks the first reader reporting
 * a 500, 508 or 700 resolution and sets bConnect. Each COM method checks bConnect and raises
 * bInProgress while it works. It then builds a dialog (Capture, CaptureS, CaptureB, Verify or
 * Compare), lets Util place it from this object's window settings, and disposes it before mapping
 * the outcome to a string, a byte array or a numeric code. SetIdentificationFingerprint must fill
 * the template list before IdentifyUser. BitmapBufferWrite must fill a buffer before the per-byte
 * reads.
 */
using DPUruNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SigIDpActiveX
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach only the
    /// members declared by _SigIDp and IObjectSafety, under the ProgID and CLSID given here.
    /// </summary>
    [ProgId("SigIDp")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("E5255A12-9ED6-42C6-8066-9710379745DA")]
    public class SigIDp : _SigIDp, IObjectSafety
    {
        #region data type declaration
        /// <summary>
        /// Reader that OpenReader, GetStatus, CaptureFingerAsync and CancelCaptureAndCloseReader
        /// act on; ConnectQuery replaces it through CurrentReader when it finds a usable device.
        /// </summary>
        Reader _reader;
        /// <summary>
        /// Each dialog field is created on demand inside its COM method and set back to null after
        /// Dispose on a normal return, so each call starts with a fresh dialog.
        /// </summary>
        Capture _capture;
        CaptureS _captureS;
        CaptureB _captureB;
        Verify _verify;
        Compare _compare;
        /// <summary>
        /// Raised when the reader or a capture reports a non-success result code;
        /// CancelCaptureAndCloseReader reads it to decide whether to drop the reader reference
        /// after disposing it.
        /// </summary>
        bool reset;
        /// <summary>
        /// Result of the last GetFingerprintString call: the dialog's string on OK, empty on
        /// cancel, and untouched while bConnect is false.
        /// </summary>
        string _capturefp ;
        /// <summary>
        /// Full-size image bytes kept by BitmapBufferWrite so a COM client can read them one at a
        /// time through BmpBufferSize and GetBmpBufferByte until BmpBufferClose clears them.
        /// </summary>
        byte[] _fpbytes;
        /// <summary>
        /// Low-resolution counterpart of _fpbytes, filled by BitmapBufferWriteLowRes and cleared by
        /// BmpBufferCloseLowRes.
        /// </summary>
        byte[] _fplrbytes;
        /// <summary>
        /// True only after ConnectQuery found a reader with a supported resolution; every COM
        /// capture method returns its "not connected" result when this is false.
        /// </summary>
        bool _bConnect;
        /// <summary>
        /// Registration templates collected by SetIdentificationFingerprint and searched in order
        /// by IdentifyUser; CloseidentificationFingerprint empties it.
        /// </summary>
        public List<Fmd> _fmd2compare;

        public Reader CurrentReader
        {
            get { return _reader; }
            set { _reader = value; }
        }

        public bool bConnect
        {
            get { return _bConnect; }
            set { _bConnect = value; }

        }

        #endregion
        /// <summary>
        /// Largest positive 32-bit value, used as the base for the comparison threshold below.
        /// </summary>
        const int DPFJ_PROBABILITY_ONE = 0x7fffffff;
        /// <summary>
        /// Integer division gives 2147483647 / 100000 = 21474; IdentifyUser treats a comparison
        /// score below this as a match and a score at or above it as no match.
        /// </summary>
        const int GOODONE = (DPFJ_PROBABILITY_ONE / 100000);

        #region variablesforwindow position
        /// <summary>
        /// Window placement mode handed to Util.GetFormPosMode and cast to FormStartPosition;
        /// SetWindowPosMode only accepts 0 to 10.
        /// </summary>
        byte _posMode;
        /// <summary>
        /// Requested dialog coordinates, set by SetWindowPos, which ignores negative values; Util
        /// receives this object to compute dialog locations.
        /// </summary>
        public int _winPosX;
        public int _winPosY;

        /// <summary>
        /// Screen geometry fields start at zero in the constructor and are reached only through the
        /// properties below, which COM clients cannot see.
        /// </summary>
        Point _location;
        int _screenHeight;
        int _screenWidth;
        float _screenPixelX;
        float _screenPixelY;
        /// <summary>
        /// Set for the duration of each capture method; while it is true ConnectQuery returns true
        /// at once without enumerating readers again.
        /// </summary>
        bool _bInProgress;
        #endregion

        /// <summary>
        /// Dialog delay in milliseconds, 1000 by default, changed only by SetDialogDelay within 0
        /// to 4000 and read back by GetDialogDelay.
        /// </summary>
        int _displaydelay = 1000;

        /// <summary>
        /// Public scaling factor kept out of the COM type library, so only managed code such as the
        /// dialogs can read or change it.
        /// </summary>
        [ComVisible(false)]
        public double shrinkratio = 0.55;

        #region IObjectSafety net
        /// <summary>
        /// Option bits and HRESULTs used by the IObjectSafety methods; E_FAIL is the standard
        /// unspecified-failure HRESULT, written with unchecked because 0x80004005 exceeds
        /// int.MaxValue.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUST_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUST_DATA = 0x00000002;
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);





        // Not safe for untrusted callers: the methods delete, write and read files that the caller names.
        [ComVisible(true)]
        public int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            // Both the supported and enabled masks advertise only the untrusted-data bit, whatever
            // interface riid names.
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUST_DATA;
            pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUST_DATA;
            return S_OK;
        }

        [ComVisible(true)]
        public int SetInterfaceSafetyOptions(ref Guid riid, int dwSupportedOptions, int dwEnabledOptions)
        {
            // The request is refused only when the caller both supports and enables the
            // untrusted-caller bit: supported 3 and enabled 1 give 3 & 1 & 1 = 1, so E_FAIL;
            // supported 2 and enabled 2 give 0, so S_OK. The accepted options are not stored.
            if ((dwSupportedOptions & dwEnabledOptions & INTERFACESAFE_FOR_UNTRUST_CALLER) != 0)
                return E_FAIL;
            return S_OK;
        }



        /// <summary>
        /// PosMode and the properties after it wrap the placement and progress fields for managed
        /// callers such as Util; ComVisible(false) hides them from COM.
        /// </summary>
        [ComVisible(false)]
        public byte PosMode
        {
            get => _posMode;
            set => _posMode = value;
        }

        [ComVisible(false)]
        public System.Drawing.Point Location
        {
            get => _location;
            set => _location = value;
        }

        [ComVisible(false)]
        public int ScreenHeight
        {
            get => _screenHeight;
            set => _screenHeight = value;
        }

        [ComVisible(false)]
        public int ScreenWidth
        {
            get => _screenWidth;
            set => _screenWidth = value;
        }

        [ComVisible(false)]
        public float ScreenPixelX
        {
            get => _screenPixelX;
            set => _screenPixelX = value;
        }

        [ComVisible(false)]
        public float ScreenPixelY
        {
            get => _screenPixelY;
            set => _screenPixelY = value;
        }

        [ComVisible(false)]
        public bool bInProgress
        {
            get => _bInProgress;
            set => _bInProgress = value;
        }
        #endregion



        /// <summary>
        /// Connects at construction, so bConnect is already known when the first COM method runs.
        /// </summary>
        public SigIDp()
        {

            // _reader is always null in a new instance, so this block runs on every construction.
            if (_reader == null)
            {
                // A bare Reader is created first, so _reader is not null even when ConnectQuery
                // finds no device; ConnectQuery may then replace it with an enumerated reader.
                _reader = new Reader();
                ConnectQuery();
                _capturefp = string.Empty;
                _fmd2compare = new List<Fmd>();
                _posMode = 0;
                _winPosX = 0;
                _winPosY = 0;
                _screenHeight = 0;
                _screenWidth = 0;
                _screenPixelX = 0.0f;
                _screenPixelY = 0.0f;
            }

        }

        #region our methods
        /// <summary>
        /// Opens the current reader
        /// </summary>
        /// <returns></returns>
        public bool OpenReader()
        {
            // The Tracer in a using block is disposed on every exit, including the throw below.
            using (Tracer tracer = new Tracer("SigIDp::OpenReader"))
            {
                bool bRes = true;

                // The initial failure value is overwritten by the Open call right after it.
                Constants.ResultCode result = Constants.ResultCode.DP_DEVICE_FAILURE;

                // Cooperative priority lets other applications keep sharing the device.
                result = _reader.Open(Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);

                if (result != Constants.ResultCode.DP_SUCCESS)
                {
                    bRes = false;
                    // A failed open throws with the result code rather than returning, so any
                    // return from this method reports true.
                    throw new Exception("could not open fingerprint reader error " + result.ToString());
                }

                return bRes;
            }
        }

        /// <summary>
        /// Set Async capture and callback
        /// </summary>
        /// <param name="OnCaptured"></param>
        /// <returns></returns>
        public bool StartCaptureAsync(Reader.CaptureCallback OnCaptured)
        {
            // The handler is added on each call before capture starts, so calling this twice with
            // the same handler makes it run twice per capture.
            using (Tracer tracer = new Tracer("SigIDp::StartCaptureAsync"))
            {

                // The handler must be attached before CaptureFingerAsync starts the capture, or an
                // early result could arrive with no listener.
                _reader.On_Captured += new Reader.CaptureCallback(OnCaptured);

                //capture a fingerprint image
                if (!CaptureFingerAsync())
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Check current reader status, will throw if status not good
        /// </summary>
        public void GetStatus()
        {
            // Throws on any state other than ready, busy or needing calibration, so callers such
            // as CaptureFingerAsync can start a capture right after it returns.
            using (Tracer tracer = new Tracer("SigIDp::GetStatus"))
            {
                //get status
                Constants.ResultCode result = _reader.GetStatus();

                if ((result != Constants.ResultCode.DP_SUCCESS))
                {
                    // Marks the reader for dropping by CancelCaptureAndCloseReader before the
                    // exception leaves.
                    reset = true;
                    throw new Exception("" + result.ToString());
                }

                if ((_reader.Status.Status == Constants.ReaderStatuses.DP_STATUS_BUSY))
                {
                    // A busy reader only causes a 50 ms pause; no retry or recheck follows, and
                    // the method returns normally.
                    Thread.Sleep(50);
                }
                else if ((_reader.Status.Status == Constants.ReaderStatuses.DP_STATUS_NEED_CALIBRATION))
                {
                    // The return value of Calibrate is not checked, so a calibration failure
                    // surfaces only at the next status or capture call.
                    _reader.Calibrate();
                }
                else if ((_reader.Status.Status != Constants.ReaderStatuses.DP_STATUS_READY))
                {
                    throw new Exception("Reader Status - " + _reader.Status.Status.ToString());
                }
            }
        }

        /// <summary>
        /// Cancels current capture and disposes of reader
        /// </summary>
        /// <param name="OnCaptured"></param>
        public void CancelCaptureAndCloseReader(Reader.CaptureCallback OnCaptured)
        {
            // Cancels any pending capture before disposing the reader; the field is cleared only
            // when an earlier failure raised reset, otherwise it keeps the disposed object.
            using (Tracer tracer = new Tracer("SigIDp::CancelCaptureAndCloseReader"))
            {
                if (_reader != null)
                {
                    _reader.CancelCapture();
                    _reader.Dispose();
                    if (reset)
                    {
                        _reader = null;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the status of CaptureResult
        /// </summary>
        /// <param name="captureResult"></param>
        /// <returns>True if captureResult is okay, false if the capture was canceled</returns>
        public bool CheckCaptureResult(CaptureResult captureResult)
        {
            // Three outcomes: returns true for data with a success code, returns false for a user
            // cancel, and throws for anything else.
            using (Tracer tracer = new Tracer("SigIDp::CheckCaptureResult"))
            {
                bool bRes = true;
                // Check capture quality and throw an error if bad.
                if (captureResult.Data == null ||
                  captureResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                {
                    // A bad result code is checked first and wins over quality, so a failed
                    // capture never reaches the cancel test.
                    if (captureResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                    {
                        reset = true;
                        throw new Exception("" + captureResult.ResultCode.ToString());
                    }

                    // With a success code but no data, only a canceled quality is a normal
                    // outcome; any other quality, such as a poor finger placement, throws with its
                    // name.
                    if (captureResult.Quality != Constants.CaptureQuality.DP_QUALITY_CANCELED)
                    {
                        throw new Exception("Quality - " + captureResult.Quality.ToString());
                    }
                    else
                        bRes = false;
                }
                return bRes;
            }
        }

        /// <summary>
        /// Starts async capture on default reader
        /// </summary>
        /// <returns></returns>
        public bool CaptureFingerAsync()
        {
            // Errors from GetStatus or from starting the capture are shown to the user in a
            // message box and turned into a false return, so this method does not throw.
            using (Tracer tracer = new Tracer("SigIDp::CaptureFingerAsync"))
            {

                bool bRes = true;
                try
                {
                    // Status is checked first so a busy, uncalibrated or faulted reader is handled
                    // before the capture starts.
                    GetStatus();

                    // Asks for an ANSI image at the first resolution the reader lists;
                    // ConnectQuery checks only that one of the listed resolutions is 500, 508 or
                    // 700, not that the first one is.
                    Constants.ResultCode captureResult = _reader.CaptureAsync(
                   Constants.Formats.Fid.ANSI,
                  Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT,
                 _reader.Capabilities.Resolutions[0]);

                    if ((captureResult != Constants.ResultCode.DP_SUCCESS))
                    {
                        reset = true;
                        throw new Exception("" + captureResult.ToString());
                    }


                }
                catch (Exception ex)
                {
                    MessageBox.Show(" SigIDp:CaptureFingerAsync Error:  " + ex.Message);
                    bRes = false;
                }
                return bRes;
            }


        }
        #endregion

        /// <summary>
        /// Expands an 8-bit grayscale buffer of width * height bytes into a 24-bit RGB bitmap by
        /// copying each gray value into all three channels. bytes must hold at least width * height
        /// values, or the row copy reads past the expanded buffer.
        /// </summary>
        public Bitmap CreateBitmap(byte[] bytes, int width, int height)
        {
            // Three bytes per pixel: a 6-byte input gives an 18-byte RGB buffer.
            byte[] rgbbuffer = new byte[bytes.Length * 3];

            for (int i = 0; i <= (bytes.Length - 1); i++)
            {
                rgbbuffer[i * 3] = bytes[i];
                rgbbuffer[i * 3 + 1] = bytes[i];
                rgbbuffer[i * 3 + 2] = bytes[i];
            }


            var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly,
                                              PixelFormat.Format24bppRgb);
            // Rows are copied one at a time because GDI+ pads each bitmap row to a multiple of 4
            // bytes: width 3 gives 9 bytes of pixels but a stride of 12, so row 1 goes to Scan0 +
            // 12 while its source starts at offset 9.
            for (int i = 0; i <= bmp.Height - 1; i++)
            {
                IntPtr p = new IntPtr(bmpData.Scan0.ToInt64() + bmpData.Stride * i);
                System.Runtime.InteropServices.Marshal.Copy(rgbbuffer, i * bmp.Width * 3, p, bmp.Width * 3);
            }
            // The bits must be unlocked before the bitmap is returned and drawn or saved.
            bmp.UnlockBits(bmpData);

            return bmp;
        }

        #region com exposed methods
        /// <summary>
        /// Returns the captured fingerprint string, or empty on cancel; when bConnect is false no
        /// dialog is shown and the previous _capturefp is returned.
        /// </summary>
        [ComVisible(true)]
        public string GetFingerprintString()
        {
            if (bConnect)
            {
                bInProgress = true;
                if (_capture == null)
                {
                    _capture = new Capture();
                    _capture._sender = this;
                    Util.GetScreenInfo(this, _capture);
                }

                // Position mode comes from SetWindowPosMode; an explicit location is computed only
                // for modes other than the two centered ones, which WinForms places on its own.
                _capture.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                if (_capture.StartPosition != FormStartPosition.CenterParent &&
                    _capture.StartPosition != FormStartPosition.CenterScreen)
                {
                    _capture.Location = Util.GetFormPosLoc(this, _capture.Width, _capture.Height);
                }

                // ShowDialog blocks until the capture dialog closes; only an OK result carries a
                // fingerprint string back.
                if (_capture.ShowDialog() == DialogResult.OK)
                    _capturefp = _capture.fpstring;
                else
                    _capturefp = string.Empty;

                _capture.Dispose();
                _capture = null;

                bInProgress = false;
            }

            return _capturefp;
        }

        /// <summary>
        /// Returns 0 on success, 1 when not connected, 2 for an empty path, and 3 when the capture
        /// is canceled, returns nothing, or the write fails.
        /// </summary>
        [ComVisible(true)]
        public int GetFingerprintFile(string sFilePath)
        {
            int nRes = 0;

            // bInProgress is set here and again inside GetFingerprintString, which lowers it
            // before this method finishes and lowers it itself.
            bInProgress = true;
            if (bConnect)
            {
                if (sFilePath == string.Empty)
                    nRes = 2;
                else
                {
                    if (File.Exists(sFilePath))
                    {
                        // An existing file is deleted before the capture, so a cancel or failure
                        // leaves no file at that path.
                        File.Delete(sFilePath);
                    }

                    try
                    {
                        string stringfp = GetFingerprintString();
                        if (stringfp == string.Empty)
                            nRes = 3;
                        else
                            File.WriteAllText(sFilePath, stringfp);

                    }
                    catch (Exception)
                    {
                        nRes = 3;
                    }
                }
            }
            else
                nRes = 1;

            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// Returns 1 when not connected, 2 when the string is empty or cannot be turned into bytes,
        /// and otherwise whatever the Verify dialog reports as its result.
        /// </summary>
        [ComVisible(true)]
        public int ValidateFingerprintString(string stringfp)
        {
            int nRes = 0;
            byte[] fpbytes = null;

            bInProgress = true;
            if (bConnect)
            {
                if (stringfp != string.Empty)
                {
                    try
                    {
                        // Util.StringToByteArray turns the stored string into template bytes; any
                        // exception it throws becomes code 2.
                        fpbytes = Util.StringToByteArray(stringfp);
                    }
                    catch (Exception)
                    {
                        nRes = 2;
                    }
                }
                else
                    nRes = 2;

                if (nRes == 0)
                {
                    // The stored string is loaded as a registration template, the enrolled side
                    // the Verify dialog matches a live finger against.
                    int temptype = Convert.ToInt32(Constants.Formats.Fmd.DP_REGISTRATION);
                    Fmd template = new Fmd(fpbytes, temptype, "1.0.0");

                    if (_verify == null)
                    {
                        _verify = new Verify();
                        _verify._sender = this;

                        // FirstFinger is assigned only when the dialog is created, which is each
                        // call because the field is cleared at the end.
                        _verify.FirstFinger = template;
                        Util.GetScreenInfo(this, _verify);
                    }

                    _verify.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                    if (_verify.StartPosition != FormStartPosition.CenterParent &&
                    _verify.StartPosition != FormStartPosition.CenterScreen)
                    {
                        _verify.Location = Util.GetFormPosLoc(this, _verify.Width, _verify.Height);
                    }

                    // The dialog's return value is ignored; VerifyResult is the only outcome
                    // passed back.
                    _verify.ShowDialog();
                    nRes = _verify.VerifyResult;

                    _verify.Dispose();
                    _verify = null;
                }
            }
            else
                nRes = 1;

            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// Returns 1 when not connected, 2 for an empty path, 3 when the file is missing, 4 when it
        /// is empty, 5 when reading fails, or otherwise the code from ValidateFingerprintString.
        /// </summary>
        [ComVisible(true)]
        public int ValidateFingerprintFile(string sFilePath)
        {
            int nRes = 0;

            bInProgress = true;
            if (bConnect)
            {
                if (sFilePath == string.Empty)
                    nRes = 2;
                else if (!File.Exists(sFilePath))
                {
                    nRes = 3;
                }


                // nRes still being 0 means the path passed both checks above.
                if (nRes == 0)
                {
                    try
                    {
                        string stringfp = File.ReadAllText(sFilePath);
                        if (stringfp.Length > 0)
                        {
                            // An exception thrown inside the nested validation would also be
                            // caught below and reported as 5.
                            nRes = ValidateFingerprintString(stringfp);
                        }
                        else
                        {
                            nRes = 4;
                        }
                    }
                    catch (Exception)
                    {
                        nRes = 5;
                    }

                }

            }
            else
                nRes = 1;

            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// CreateBmp and the five Create methods after it share one flow and differ only in
        /// ImgType. Codes: 1 not connected, 2 empty path, 3 dialog canceled, otherwise the capture
        /// result code as an int.
        /// </summary>
        [ComVisible(true)]
        public int CreateBmp(string sFilePath)
        {
            int nRes = 0;

            bInProgress = true;
            if (bConnect)
            {
                if (sFilePath == string.Empty)
                    nRes = 2;
                else
                {
                    if (File.Exists(sFilePath))
                    {
                        // The old file is removed first so a canceled capture cannot leave an
                        // earlier image at the path.
                        File.Delete(sFilePath);
                    }

                    if (_captureS == null)
                    {
                        _captureS = new CaptureS();
                        _captureS._sender = this;
                        // CaptureS receives the target path and format and does the file writing
                        // itself; this method only reads back its capture result.
                        _captureS.TargetFile = sFilePath;
                        _captureS.ImgType = Util.ImageType.BMP;
                        Util.GetScreenInfo(this, _captureS);
                    }

                    _captureS.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                    if (_captureS.StartPosition != FormStartPosition.CenterParent &&
                       _captureS.StartPosition != FormStartPosition.CenterScreen)
                    {
                        _captureS.Location = Util.GetFormPosLoc(this, _captureS.Width, _captureS.Height);
                    }

                    // On OK the code comes from the dialog's capture result, so a non-success
                    // reader code reaches the COM caller as its integer value.
                    if (_captureS.ShowDialog() == DialogResult.OK)
                        nRes = (int)_captureS._captureResult.ResultCode;
                    else
                        nRes = 3; //no need to set bmpstatus
                    _captureS.Dispose();
                    _captureS = null;
                }
            }
            else
                nRes = 1;
            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// Same flow as CreateBmp, with the dialog asked for a JPG image.
        /// </summary>
        [ComVisible(true)]
        public int CreateJpg(string sFilePath)
        {
            int nRes = 0;

            bInProgress = true;
            if (bConnect)
            {
                if (sFilePath == string.Empty)
                    nRes = 2;
                else
                {
                    if (File.Exists(sFilePath))
                    {
                        File.Delete(sFilePath);
                    }

                    if (_captureS == null)
                    {
                        _captureS = new CaptureS();
                        _captureS._sender = this;
                        _captureS.TargetFile = sFilePath;
                        _captureS.ImgType = Util.ImageType.JPG;
                        Util.GetScreenInfo(this, _captureS);
                    }

                    _captureS.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                    if (_captureS.StartPosition != FormStartPosition.CenterParent &&
                       _captureS.StartPosition != FormStartPosition.CenterScreen)
                    {
                        _captureS.Location = Util.GetFormPosLoc(this, _captureS.Width, _captureS.Height);
                    }

                    if (_captureS.ShowDialog() == DialogResult.OK)
                        nRes = (int)_captureS._captureResult.ResultCode;
                    else
                        nRes = 3;  //no need to set bmpstatus
                    _captureS.Dispose();
                    _captureS = null;
                }
            }
            else
                nRes = 1;

            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// Same flow as CreateBmp, with the dialog asked for a TIF image.
        /// </summary>
        [ComVisible(true)]
        public int CreateTif(string sFilePath)
        {
            int nRes = 0;

            bInProgress = true;
            if (bConnect)
            {
                if (sFilePath == string.Empty)
                    nRes = 2;
                else
                {
                    if (File.Exists(sFilePath))
                    {
                        File.Delete(sFilePath);
                    }

                    if (_captureS == null)
                    {
                        _captureS = new CaptureS();
                        _captureS._sender = this;
                        _captureS.TargetFile = sFilePath;
                        _captureS.ImgType = Util.ImageType.TIF;
                        Util.GetScreenInfo(this, _captureS);
                    }

                    _captureS.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                    if (_captureS.StartPosition != FormStartPosition.CenterParent &&
                       _captureS.StartPosition != FormStartPosition.CenterScreen)
                    {
                        _captureS.Location = Util.GetFormPosLoc(this, _captureS.Width, _captureS.Height);
                    }

                    if (_captureS.ShowDialog() == DialogResult.OK)
                        nRes = (int)_captureS._captureResult.ResultCode;
                    else
                        nRes = 3;  //no need to set bmpstatus
                    _captureS.Dispose();
                    _captureS = null;
                }
            }
            else
                nRes = 1;

            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// Same flow as CreateBmp, with the dialog's LowResBmp image type.
        /// </summary>
        [ComVisible(true)]
        public int CreateLowResBmp(string sFilePath)
        {
            int nRes = 0;

            bInProgress = true;
            if (bConnect)
            {
                if (sFilePath == string.Empty)
                    nRes = 2;
                else
                {
                    if (File.Exists(sFilePath))
                    {
                        File.Delete(sFilePath);
                    }

                    if (_captureS == null)
                    {
                        _captureS = new CaptureS();
                        _captureS._sender = this;
                        _captureS.TargetFile = sFilePath;
                        _captureS.ImgType = Util.ImageType.LowResBmp;
                        Util.GetScreenInfo(this, _captureS);
                    }

                    _captureS.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                    if (_captureS.StartPosition != FormStartPosition.CenterParent &&
                       _captureS.StartPosition != FormStartPosition.CenterScreen)
                    {
                        _captureS.Location = Util.GetFormPosLoc(this, _captureS.Width, _captureS.Height);
                    }

                    if (_captureS.ShowDialog() == DialogResult.OK)
                        nRes = (int)_captureS._captureResult.ResultCode;
                    else
                        nRes = 3; //no need to set bmpstatus
                    _captureS.Dispose();
                    _captureS = null;
                }
            }
            else
                nRes = 1;
            bInProgress = false;
            return nRes;

        }

        /// <summary>
        /// Same flow as CreateBmp, with the dialog's LowResJpg image type.
        /// </summary>
        [ComVisible(true)]
        public int CreateLowResJpg(string sFilePath)
        {
            int nRes = 0;

            bInProgress = true;
            if (bConnect)
            {
                if (sFilePath == string.Empty)
                    nRes = 2;
                else
                {
                    if (File.Exists(sFilePath))
                    {
                        File.Delete(sFilePath);
                    }

                    if (_captureS == null)
                    {
                        _captureS = new CaptureS();
                        _captureS._sender = this;
                        _captureS.TargetFile = sFilePath;
                        _captureS.ImgType = Util.ImageType.LowResJpg;
                        Util.GetScreenInfo(this, _captureS);
                    }

                    _captureS.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                    if (_captureS.StartPosition != FormStartPosition.CenterParent &&
                       _captureS.StartPosition != FormStartPosition.CenterScreen)
                    {
                        _captureS.Location = Util.GetFormPosLoc(this, _captureS.Width, _captureS.Height);
                    }

                    if (_captureS.ShowDialog() == DialogResult.OK)
                        nRes = (int)_captureS._captureResult.ResultCode;
                    else
                        nRes = 3; //no need to set bmpstatus
                    _captureS.Dispose();
                    _captureS = null;
                }
            }
            else
                nRes = 1;

            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// Same flow as CreateBmp, with the dialog's LowResTif image type.
        /// </summary>
        [ComVisible(true)]
        public int CreateLowResTif(string sFilePath)
        {
            int nRes = 0;

            bInProgress = true;
            if (bConnect)
            {
                if (sFilePath == string.Empty)
                    nRes = 2;
                else
                {
                    if (File.Exists(sFilePath))
                    {
                        File.Delete(sFilePath);
                    }

                    if (_captureS == null)
                    {
                        _captureS = new CaptureS();
                        _captureS._sender = this;
                        _captureS.TargetFile = sFilePath;
                        _captureS.ImgType = Util.ImageType.LowResTif;
                        Util.GetScreenInfo(this, _captureS);
                    }

                    _captureS.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                    if (_captureS.StartPosition != FormStartPosition.CenterParent &&
                       _captureS.StartPosition != FormStartPosition.CenterScreen)
                    {
                        _captureS.Location = Util.GetFormPosLoc(this, _captureS.Width, _captureS.Height);
                    }

                    if (_captureS.ShowDialog() == DialogResult.OK)
                        nRes = (int)_captureS._captureResult.ResultCode;
                    else
                        nRes = 3; //no need to set bmpstatus
                    _captureS.Dispose();
                    _captureS = null;
                }
            }
            else
                nRes = 1;

            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// Returns the CaptureB dialog's string form of the captured image, or empty when not
        /// connected or canceled.
        /// </summary>
        [ComVisible(true)]
        public string GetBmpString()
        {
            string sFP = string.Empty;

            bInProgress = true;
            if (bConnect)
            {
                if (_captureB == null)
                {
                    _captureB = new CaptureB();
                    _captureB._sender = this;
                    Util.GetScreenInfo(this, _captureB);
                }

                _captureB.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                if (_captureB.StartPosition != FormStartPosition.CenterParent &&
                   _captureB.StartPosition != FormStartPosition.CenterScreen)
                {
                    _captureB.Location = Util.GetFormPosLoc(this, _captureB.Width, _captureB.Height);
                }

                if (_captureB.ShowDialog() == DialogResult.OK)
                {
                    sFP = _captureB.Fpstring;
                }

                _captureB.Dispose();
                _captureB = null;
            }


            bInProgress = false;
            return sFP;
        }

        /// <summary>
        /// Rebuilds an image from a string such as GetBmpString returns and saves it as BMP. Codes:
        /// 1 not connected, 2 empty path, 3 string shorter than two characters, 4 when conversion
        /// or saving throws.
        /// </summary>
        [ComVisible(true)]
        public int SetBmpString(string fpstring, string sFilePath)
        {
            int nRes = 0;

            bInProgress = true;
            if (bConnect)
            {
                if (sFilePath == string.Empty)
                    nRes = 2;
                else if (fpstring == string.Empty || fpstring.Length <= 1)
                    nRes = 3;
                else
                {
                    if (File.Exists(sFilePath))
                    {
                        // The existing file is deleted before conversion, so a failed conversion
                        // leaves no file.
                        File.Delete(sFilePath);
                    }

                    try
                    {
                        // The using block disposes the bitmap once Save returns.
                        using (Bitmap bmp = Util.HexString2Bmp(fpstring))
                            bmp.Save(sFilePath, System.Drawing.Imaging.ImageFormat.Bmp);

                    }
                    catch (Exception)
                    {
                        nRes = 4;//no need to set bmpstatus
                    }
                }
            }
            else
                nRes = 1;

            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// Returns the captured bytes as an object so COM receives them as a variant byte array: a
        /// copy on OK, an empty array on cancel, and null when not connected.
        /// </summary>
        [ComVisible(true)]
        public object GetBmpBufferBytes()
        {
            byte[] fpbytes = null;
            object objfp = null;

            bInProgress = true;
            if (bConnect)
            {
                if (_captureB == null)
                {
                    _captureB = new CaptureB();
                    _captureB._sender = this;
                    Util.GetScreenInfo(this, _captureB);
                }

                _captureB.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                if (_captureB.StartPosition != FormStartPosition.CenterParent &&
                   _captureB.StartPosition != FormStartPosition.CenterScreen)
                {
                    _captureB.Location = Util.GetFormPosLoc(this, _captureB.Width, _captureB.Height);
                }

                if (_captureB.ShowDialog() == DialogResult.OK)
                {
                    // The bytes are copied out because the dialog is disposed right after.
                    fpbytes = new byte[_captureB.Fpbytes.Length];
                    _captureB.Fpbytes.CopyTo(fpbytes, 0);
                }
                else
                    fpbytes = new byte[0];
                objfp = fpbytes;
                _captureB.Dispose();
                _captureB = null;
            }
            bInProgress = false;
            return objfp;

        }

        /// <summary>
        /// Same as GetBmpBufferBytes, but the dialog is given the LowResBmp image type before it is
        /// shown.
        /// </summary>
        [ComVisible(true)]
        public object GetBmpBufferBytesLowRes()
        {           
            byte[] fpbytes = null;
            object objfp = null;

            bInProgress = true;
            if (bConnect)
            {
                if (_captureB == null)
                {
                    _captureB = new CaptureB();
                    _captureB._sender = this;
                    _captureB.ImgType = Util.ImageType.LowResBmp;
                    Util.GetScreenInfo(this, _captureB);
                }

                _captureB.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                if (_captureB.StartPosition != FormStartPosition.CenterParent &&
                   _captureB.StartPosition != FormStartPosition.CenterScreen)
                {
                    _captureB.Location = Util.GetFormPosLoc(this, _captureB.Width, _captureB.Height);
                }

                if (_captureB.ShowDialog() == DialogResult.OK)
                {
                    fpbytes = new byte[_captureB.Fpbytes.Length];
                    _captureB.Fpbytes.CopyTo(fpbytes, 0);
                }
                else
                    fpbytes = new byte[0];
                objfp = fpbytes;
                _captureB.Dispose();
                _captureB = null;
            }

            bInProgress = false;
            return objfp;

        }

        /// <summary>
        /// Compares a verification template built from the string against each stored template in
        /// order and returns the index of the first match.
        /// </summary>
        [ComVisible(true)]
        public int IdentifyUser(string stringfingerprint)
        {
            //we only pass back an index, if >=0, success, -1 failure, -2 unload issue,
            //-3 parameter error, -4 compare error, -5 nomatch, -6 not a hex string
            int index = 0;
            bInProgress = true;
            if (bConnect)
            {
                // The empty-list check comes before the parameter check, so an empty list gives -2
                // even for an empty string.
                if (_fmd2compare.Count == 0)
                {
                    index = -2; // no user strings setup
                }
                else if (stringfingerprint.Length == 0)
                {
                    index = -3; // Invalid parameter
                }
                else
                {
                    try
                    {
                        //convert  from ascii string to byte[] throw  Exception
                        byte[] fp1bytes = Util.StringToByteArray(stringfingerprint);

                        Fmd fmd1;
                        int temptype = Convert.ToInt32(Constants.Formats.Fmd.DP_VERIFICATION);
                        // The probe is built as a verification template while the stored ones are
                        // registration templates; view 0 of each is compared.
                        fmd1 = new Fmd(fp1bytes, temptype, "1.0.0");

                        for (int i = 0; i < _fmd2compare.Count; i++)
                        {
                            CompareResult cmpResult = Comparison.Compare(_fmd2compare[i], 0, fmd1, 0);
                            // A failed comparison does not stop the loop, so index reports only
                            // the last template's outcome when nothing matches: a compare error on
                            // the first and score 30000 on the second gives -5.
                            if (cmpResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                            {
                                index = -4;
                            }
                            else if (cmpResult.Score >= GOODONE)
                            {
                                index = -5;

                            }
                            else
                            {
                                index = i;
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        index = -6; // can not convert fingerprint ascii hex string to byte array
                    }
                }
            }
            else
                index = -1;

            bInProgress = false;
            return index;
        }

        /// <summary>
        /// Captures a finger through GetFingerprintString and adds it to the identification list.
        /// Returns 0 when added, 1 when not connected, 2 when no template was built, and 3 when
        /// conversion throws.
        /// </summary>
        [ComVisible(true)]
        public int SetIdentificationFingerprint()
        {
            // The capture runs before bConnect is checked here; GetFingerprintString does its own
            // check and returns the previous string when not connected.
            string stringfingerprint = GetFingerprintString();

            Fmd metemplate;
            int nRes = 0;
            bInProgress = true;
            if (bConnect)
            {
                try
                {
                    byte[] fpbytes = Util.StringToByteArray(stringfingerprint);

                    int temptype = Convert.ToInt32(Constants.Formats.Fmd.DP_REGISTRATION);
                    metemplate = new Fmd(fpbytes, temptype, "1.0.0");
                    if (metemplate != null)
                    {
                        // Templates are appended with no duplicate check, so enrolling the same
                        // finger twice gives two entries and IdentifyUser reports the first.
                        _fmd2compare.Add(metemplate);
                    }
                    else
                    {
                        nRes = 2;
                    }
                }
                catch (Exception)
                {
                    nRes = 3;
                }

            }
            else
                nRes = 1;

            bInProgress = false;
            return nRes;
        }

        /// <summary>
        /// Searches the attached readers for one with a 500, 508 or 700 resolution and makes it
        /// CurrentReader. Returns true if one is found, and also when a capture is in progress.
        /// </summary>
        [ComVisible(true)]
        public bool ConnectQuery()
        {
            bool bRetcode = false;

            // Skipping enumeration during a capture keeps the open dialog's reader in place.
            if (bInProgress)
                return true;

            ReaderCollection rc = ReaderCollection.GetReaders(); //note: here cause exception sometime
            if (rc.Count == 0)
            {
                // With no readers attached, bConnect is cleared, so every capture method returns
                // its not-connected result.
                bConnect = false;
            }
            else
            {
                foreach (Reader reader in rc)
                {
                    //it is important to open reader to pickup the capabilities
                    Constants.ResultCode retCode = Constants.ResultCode.DP_DEVICE_FAILURE;
                    // A reader is opened only when its capabilities are not yet known; readers
                    // whose capabilities are already filled skip the open and keep
                    // DP_DEVICE_FAILURE in retCode.
                    if (reader.Capabilities == null)
                        retCode = reader.Open(Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);

                    // A reader is inspected if it was opened here or already had capabilities; one
                    // that failed to open is skipped.
                    if ((retCode == Constants.ResultCode.DP_SUCCESS) || (reader.Capabilities != null))
                    {
                        bool bfound = false;
                        foreach (int res in reader.Capabilities.Resolutions)
                        {
                            // The first listed resolution equal to 700, 508 or 500 qualifies the
                            // reader: a list of 1000 and 500 qualifies, one of 1000 alone does
                            // not.
                            if ((res == 700) || (res == 508) || (res == 500))
                            {
                                bfound = true;
                                break;
                            }
                        }

                        if (bfound == true)
                        {
                            CurrentReader = reader;
                            bConnect = true;
                            bRetcode = true;

                            // The chosen reader is disposed only if it was opened here, leaving it
                            // closed for OpenReader to open again.
                            if (retCode == Constants.ResultCode.DP_SUCCESS)
                            {
                                reader.Dispose();
                            }

                            // The search stops at the first qualifying reader, so enumeration
                            // order decides which device is used.
                            break;
                        }
                        else if (retCode == Constants.ResultCode.DP_SUCCESS)
                        {
                            reader.Dispose();
                        }
                    }
                }
            }

            return bRetcode;
        }

        /// <summary>
        /// Accepts 0 to 4000 inclusive and returns 0; any other value leaves the delay unchanged
        /// and returns 1.
        /// </summary>
        [ComVisible(true)]
        public int SetDialogDelay(int delaymilliseconds)
        {
            int nRes = 0;

            if (delaymilliseconds < 0 || delaymilliseconds > 4000)
            {
                nRes = 1;
            }
            else
                _displaydelay = delaymilliseconds;
            return nRes;
        }

        [ComVisible(true)]
        public int GetDialogDelay()
        {
            return _displaydelay;
        }

        /// <summary>
        /// Empties the identification list, so IdentifyUser returns -2 until new templates are
        /// added; it always returns 0.
        /// </summary>
        [ComVisible(true)]
        public int CloseidentificationFingerprint()
        {
            _fmd2compare.Clear();
            return 0;
        }

        /// <summary>
        /// Captures through CaptureB and keeps a copy of the bytes in _fpbytes for per-byte reads.
        /// Returns false when not connected or canceled; a cancel also clears the buffer.
        /// </summary>
        [ComVisible(true)]
        public bool BitmapBufferWrite()
        {
            bool retcode = true;
            bInProgress = true;

            if (bConnect)
            {
                if (_captureB == null)
                {
                    _captureB = new CaptureB();
                    _captureB._sender = this;
                    Util.GetScreenInfo(this, _captureB);
                }

                _captureB.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                if (_captureB.StartPosition != FormStartPosition.CenterParent &&
                   _captureB.StartPosition != FormStartPosition.CenterScreen)
                {
                    _captureB.Location = Util.GetFormPosLoc(this, _captureB.Width, _captureB.Height);
                }

                if (_captureB.ShowDialog() == DialogResult.OK)
                {
                    _fpbytes = new byte[_captureB.Fpbytes.Length];
                    _captureB.Fpbytes.CopyTo(_fpbytes, 0);
                }
                else
                {
                    _fpbytes = null;
                    retcode = false;
                }
                _captureB.Dispose();
                _captureB = null;
            }
            else
                retcode = false;

            bInProgress = false;
            return retcode;
        }

        /// <summary>
        /// Low-resolution counterpart of BitmapBufferWrite, storing into _fplrbytes; the dialog
        /// gets the LowResBmp type before it is shown.
        /// </summary>
        [ComVisible(true)]
        public bool BitmapBufferWriteLowRes()
        {            
            bool retcode = true;
            bInProgress = true;

            if (bConnect)
            {
                if (_captureB == null)
                {
                    _captureB = new CaptureB();
                    _captureB._sender = this;
                    _captureB.ImgType = Util.ImageType.LowResBmp;
                    Util.GetScreenInfo(this, _captureB);
                }

                _captureB.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                if (_captureB.StartPosition != FormStartPosition.CenterParent &&
                   _captureB.StartPosition != FormStartPosition.CenterScreen)
                {
                    _captureB.Location = Util.GetFormPosLoc(this, _captureB.Width, _captureB.Height);
                }

                if (_captureB.ShowDialog() == DialogResult.OK)
                {
                    _fplrbytes = new byte[_captureB.Fpbytes.Length];
                    _captureB.Fpbytes.CopyTo(_fplrbytes, 0);
                }
                else
                {
                    _fplrbytes = null;
                    retcode = false;
                }
                _captureB.Dispose();
                _captureB = null;
            }
            else
                retcode = false;

            bInProgress = false;
            return retcode;
        }

        /// <summary>
        /// Drops the full-size buffer so BmpBufferSize returns 0 and GetBmpBufferByte returns 0; it
        /// always returns true.
        /// </summary>
        [ComVisible(true)]
        public bool BmpBufferClose()
        {
            //cleanup the buffer used for reading single bytes
            bool retcode = true;
            _fpbytes = null;
            return retcode;
        }

        /// <summary>
        /// Drops the low-resolution buffer, after which its size and byte reads return 0.
        /// </summary>
        [ComVisible(true)]
        public bool BmpBufferCloseLowRes()
        {
            //cleanup the low resolution buffer used for reading single bytes
            bool retcode = true;
            _fplrbytes = null;
            return retcode;
        }
        /// <summary>
        /// Returns 0 when no buffer is held, which COM clients use as the read limit for
        /// GetBmpBufferByte.
        /// </summary>
        [ComVisible(true)]
        public int BmpBufferSize()
        {

            int reslen = 0;
            if (_fpbytes != null)
            {
                reslen = _fpbytes.Length;
            }

            return reslen;
        }

        [ComVisible(true)]
        public int BmpBufferSizeLowRes()
        {

            int reslen = 0;
            if (_fplrbytes != null)
            {
                reslen = _fplrbytes.Length;
            }

            return reslen;
        }
        /// <summary>
        /// Returns 0 when no buffer is held or the index is at or past the end, the same value as a
        /// real zero byte, so callers stay below BmpBufferSize.
        /// </summary>
        [ComVisible(true)]
        public byte GetBmpBufferByte(int index)
        {
            byte resbyte = 0;
            if (_fpbytes != null)
            {
                if (index < _fpbytes.Length)
                {
                    resbyte = _fpbytes[index];
                }
            }
            return resbyte;
        }

        /// <summary>
        /// Low-resolution counterpart of GetBmpBufferByte, with the same rule of 0 for a missing
        /// buffer or an index past the end.
        /// </summary>
        [ComVisible(true)]
        public byte GetBmpBufferByteLowRes(int index)
        {
            byte resbyte = 0;
            if (_fplrbytes != null)
            {
                if (index < _fplrbytes.Length)
                {
                    resbyte = _fplrbytes[index];
                }
            }
            return resbyte;
        }

        /// <summary>
        /// Values outside 0 to 10 are ignored silently, keeping the previous mode.
        /// </summary>
        [ComVisible(true)]
        public void SetWindowPosMode(int mode)
        {
            if (mode >= 0 && mode <= 10)
            {
                PosMode = (byte)mode;
            }
        }

        /// <summary>
        /// Both coordinates must be non-negative; if either is negative, neither is stored.
        /// </summary>
        [ComVisible(true)]
        public void SetWindowPos(int winPosX, int winPosY)
        {
            if (winPosX >= 0 && winPosY >= 0)
            {
                _winPosX = winPosX;
                _winPosY = winPosY;
            }
        }

        /// <summary>
        /// Returns the Compare dialog's verification string on OK, and empty when not connected,
        /// canceled, or when any exception occurs while placing or showing the dialog.
        /// </summary>
        [ComVisible(true)]
        public string GetVerificationFingerprintString()
        {
            string sFP = string.Empty;
            bInProgress = true;
            if (bConnect)
            {
                if (_compare == null)
                {
                    _compare = new Compare();
                    _compare._sender = this;
                    Util.GetScreenInfo(this, _compare);

                }
                try
                {
                    _compare.StartPosition = (FormStartPosition)Util.GetFormPosMode(this);

                    if (_compare.StartPosition != FormStartPosition.CenterParent &&
                        _compare.StartPosition != FormStartPosition.CenterScreen)
                    {
                        _compare.Location = Util.GetFormPosLoc(this, _compare.Width, _compare.Height);
                    }

                    if (_compare.ShowDialog() == DialogResult.OK)
                        sFP = _compare.verfpstr;
                }
                catch (Exception)
                {
                }

                // Dispose and reset run after the catch, so the dialog is released even when
                // showing it threw.
                _compare.Dispose();
                _compare = null;

            }
            bInProgress = false;
            return sFP;
        }
        #endregion
    }
}
