// Stand-in for the DPUruNet fingerprint reader SDK (a device): feature extraction, enrolment and
// comparison worked out from their inputs. The features are the mean grey of each cell of an
// 8 x 8 grid laid over the image.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DPUruNet
{
    public static class FeatureExtraction
    {
        internal const int Grid = 8;
        internal const int FeatureCount = Grid * Grid;

        public static DataResult<Fmd> CreateFmdFromFid(Fid fid, Constants.Formats.Fmd format)
        {
            var result = new DataResult<Fmd> { ResultCode = Constants.ResultCode.DP_INVALID_PARAMETER };
            Fid.Fiv view = fid?.Views.FirstOrDefault();
            if (view == null || view.Width < Grid || view.Height < Grid || view.RawImage.Length < view.Width * view.Height)
                return result;

            long[] sums = new long[FeatureCount];
            int[] counts = new int[FeatureCount];
            for (int y = 0; y < view.Height; y++)
            {
                for (int x = 0; x < view.Width; x++)
                {
                    int cell = y * Grid / view.Height * Grid + x * Grid / view.Width;
                    sums[cell] += view.RawImage[y * view.Width + x];
                    counts[cell]++;
                }
            }

            byte[] features = new byte[FeatureCount];
            for (int i = 0; i < FeatureCount; i++)
                features[i] = (byte)(sums[i] / counts[i]);

            result.ResultCode = Constants.ResultCode.DP_SUCCESS;
            result.Data = new Fmd(features, (int)format, "1.0.0");
            return result;
        }

        internal static bool IsFeatures(Fmd fmd)
        {
            return fmd != null && fmd.Bytes != null && fmd.Bytes.Length == FeatureCount;
        }
    }

    public static class Enrollment
    {
        /// <summary>
        /// Combines the pre-registration templates into one registration template: their mean.
        /// </summary>
        public static DataResult<Fmd> CreateEnrollmentFmd(Constants.Formats.Fmd format, IEnumerable<Fmd> preRegistrationFmds)
        {
            var result = new DataResult<Fmd> { ResultCode = Constants.ResultCode.DP_INVALID_PARAMETER };
            List<Fmd> fmds = preRegistrationFmds.ToList();
            if (fmds.Count == 0 || !fmds.All(FeatureExtraction.IsFeatures))
                return result;

            byte[] mean = new byte[FeatureExtraction.FeatureCount];
            for (int i = 0; i < mean.Length; i++)
                mean[i] = (byte)Math.Round(fmds.Average(f => f.Bytes[i]));

            result.ResultCode = Constants.ResultCode.DP_SUCCESS;
            result.Data = new Fmd(mean, (int)format, "1.0.0");
            return result;
        }
    }

    public static class Comparison
    {
        private const int PROBABILITY_ONE = 0x7fffffff;

        /// <summary>
        /// Scores how unlike the two templates are: the sum of their feature differences, scaled
        /// so that equal features give 0 and the largest difference gives 0x7fffffff.
        /// </summary>
        public static CompareResult Compare(Fmd first, int firstView, Fmd second, int secondView)
        {
            if (!FeatureExtraction.IsFeatures(first) || !FeatureExtraction.IsFeatures(second))
                return new CompareResult { ResultCode = Constants.ResultCode.DP_INVALID_PARAMETER, Score = PROBABILITY_ONE };

            long difference = 0;
            for (int i = 0; i < FeatureExtraction.FeatureCount; i++)
                difference += Math.Abs(first.Bytes[i] - second.Bytes[i]);

            return new CompareResult
            {
                ResultCode = Constants.ResultCode.DP_SUCCESS,
                Score = (int)(difference * PROBABILITY_ONE / (FeatureExtraction.FeatureCount * 255L))
            };
        }
    }
}
