// Stand-in for the DPUruNet fingerprint reader SDK (a device): only the values that SigIDpActiveX names.
namespace DPUruNet
{
    public static class Constants
    {
        /// <summary>
        /// Only three codes exist here; the SDK's ResultCode defines many more.
        /// </summary>
        public enum ResultCode
        {
            DP_SUCCESS = 0,
            DP_DEVICE_FAILURE,
            DP_INVALID_PARAMETER
        }

        public enum CapturePriority
        {
            DP_PRIORITY_COOPERATIVE
        }

        public enum ReaderStatuses
        {
            DP_STATUS_READY,
            DP_STATUS_BUSY,
            DP_STATUS_NEED_CALIBRATION
        }

        public enum CaptureProcessing
        {
            DP_IMG_PROC_DEFAULT
        }

        public enum CaptureQuality
        {
            DP_QUALITY_GOOD,
            DP_QUALITY_CANCELED
        }

        public static class Formats
        {
            public enum Fid
            {
                ANSI
            }

            public enum Fmd
            {
                DP_PRE_REGISTRATION,
                DP_REGISTRATION,
                DP_VERIFICATION
            }
        }
    }
}
