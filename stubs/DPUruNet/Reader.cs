// Stand-in for the DPUruNet fingerprint reader SDK (a device). The reader is attached while the
// environment variable DPURUNET_FINGER names an existing image file; each simulated touch of a
// finger reads that file as it is at that moment and hands its grey pixels to On_Captured.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Threading;

namespace DPUruNet
{
    public class Reader : IDisposable
    {
        public const string FingerVariable = "DPURUNET_FINGER";
        /// <summary>Pause between two simulated finger touches, in milliseconds.</summary>
        public const int TouchInterval = 150;

        public delegate void CaptureCallback(CaptureResult result);

        public event CaptureCallback On_Captured;

        public class ReaderDescription
        {
            public string Name { get; set; }
            public string SerialNumber { get; set; }
        }

        public class ReaderCapabilities
        {
            public int[] Resolutions { get; set; }
        }

        public class ReaderStatus
        {
            public Constants.ReaderStatuses Status { get; set; }
        }

        private CancellationTokenSource capture;

        public ReaderDescription Description { get; } = new ReaderDescription { Name = "Stand-in reader", SerialNumber = "0" };
        public ReaderCapabilities Capabilities { get; private set; }
        public ReaderStatus Status { get; private set; }
        private bool opened;

        internal static string FingerFile
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(FingerVariable);
                return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
            }
        }

        public Constants.ResultCode Open(Constants.CapturePriority priority)
        {
            if (FingerFile == null)
                return Constants.ResultCode.DP_DEVICE_FAILURE;
            opened = true;
            Capabilities = new ReaderCapabilities { Resolutions = new[] { 500 } };
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode GetStatus()
        {
            if (!opened || FingerFile == null)
                return Constants.ResultCode.DP_DEVICE_FAILURE;
            Status = new ReaderStatus { Status = Constants.ReaderStatuses.DP_STATUS_READY };
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode Calibrate()
        {
            return GetStatus();
        }

        /// <summary>
        /// Streams captures on a thread of its own, one a touch, until CancelCapture or Dispose.
        /// </summary>
        public Constants.ResultCode CaptureAsync(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int resolution)
        {
            if (!opened)
                return Constants.ResultCode.DP_DEVICE_FAILURE;
            CancelCapture();
            CancellationTokenSource token = new CancellationTokenSource();
            capture = token;
            new Thread(() =>
            {
                while (!token.Token.WaitHandle.WaitOne(TouchInterval))
                {
                    CaptureResult result = Scan();
                    CaptureCallback handlers = On_Captured;
                    if (token.IsCancellationRequested || handlers == null)
                        break;
                    handlers(result);
                }
            }) { IsBackground = true }.Start();
            return Constants.ResultCode.DP_SUCCESS;
        }

        /// <summary>
        /// Only signals the capture thread, since it is called from inside On_Captured.
        /// </summary>
        public void CancelCapture()
        {
            capture?.Cancel();
        }

        /// <summary>
        /// Stops capturing and drops the On_Captured handlers; the reader can be opened again.
        /// </summary>
        public void Dispose()
        {
            CancelCapture();
            On_Captured = null;
            opened = false;
        }

        private static CaptureResult Scan()
        {
            try
            {
                using (Bitmap image = new Bitmap(FingerFile))
                {
                    Fid.Fiv view = new Fid.Fiv { Width = image.Width, Height = image.Height, RawImage = new byte[image.Width * image.Height] };
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            Color pixel = image.GetPixel(x, y);
                            view.RawImage[y * image.Width + x] = (byte)((pixel.R * 299 + pixel.G * 587 + pixel.B * 114) / 1000);
                        }
                    }
                    Fid fid = new Fid();
                    fid.Views.Add(view);
                    return new CaptureResult { ResultCode = Constants.ResultCode.DP_SUCCESS, Quality = Constants.CaptureQuality.DP_QUALITY_GOOD, Data = fid };
                }
            }
            catch (Exception)
            {
                return new CaptureResult { ResultCode = Constants.ResultCode.DP_DEVICE_FAILURE };
            }
        }
    }

    /// <summary>
    /// The attached readers: one while DPURUNET_FINGER names an existing file, else none.
    /// </summary>
    public class ReaderCollection : ReadOnlyCollection<Reader>
    {
        private ReaderCollection(IList<Reader> readers) : base(readers)
        {
        }

        public static ReaderCollection GetReaders()
        {
            return new ReaderCollection(Reader.FingerFile == null ? new Reader[0] : new[] { new Reader() });
        }
    }
}
