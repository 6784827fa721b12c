// Stand-in for the DPUruNet fingerprint reader SDK (a device): the data that a capture and the
// fingerprint algorithms hand back.
using System.Collections.Generic;

namespace DPUruNet
{
    /// <summary>
    /// A fingerprint image: one view of 8-bit grey pixels, row by row.
    /// </summary>
    public class Fid
    {
        public class Fiv
        {
            public byte[] RawImage { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public IList<Fiv> Views { get; } = new List<Fiv>();
    }

    /// <summary>
    /// A fingerprint template: the feature vector that FeatureExtraction computes.
    /// </summary>
    public class Fmd
    {
        public Fmd(byte[] bytes, int format, string version)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }

    public class CaptureResult
    {
        public Constants.ResultCode ResultCode { get; set; }
        public Constants.CaptureQuality Quality { get; set; }
        public Fid Data { get; set; }
    }

    public class DataResult<T>
    {
        public Constants.ResultCode ResultCode { get; set; }
        public T Data { get; set; }
    }

    public class CompareResult
    {
        public Constants.ResultCode ResultCode { get; set; }
        /// <summary>Dissimilarity: 0 for equal features, up to 0x7fffffff.</summary>
        public int Score { get; set; }
    }
}
