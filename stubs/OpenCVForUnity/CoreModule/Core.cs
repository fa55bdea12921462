// Stands in for OpenCVForUnity's Core (CoreModule) over OpenCvSharp's Cv2.
using System.Collections.Generic;
using OpenCvSharp;

namespace OpenCVForUnity.CoreModule
{
    public static class Core
    {
        public const int BORDER_DEFAULT = (int)BorderTypes.Default;

        public static void flip(Mat src, Mat dst, int flipCode) => Cv2.Flip(src.m, dst.m, (FlipMode)flipCode);

        public static void convertScaleAbs(Mat src, Mat dst) => Cv2.ConvertScaleAbs(src.m, dst.m);

        public static void convertScaleAbs(Mat src, Mat dst, double alpha, double beta) => Cv2.ConvertScaleAbs(src.m, dst.m, alpha, beta);

        public static void addWeighted(Mat src1, double alpha, Mat src2, double beta, double gamma, Mat dst)
        {
            Cv2.AddWeighted(src1.m, alpha, src2.m, beta, gamma, dst.m);
        }

        public static void bitwise_and(Mat src1, Mat src2, Mat dst) => Cv2.BitwiseAnd(src1.m, src2.m, dst.m);

        public static int countNonZero(Mat src) => Cv2.CountNonZero(src.m);

        /// <summary>Writes the per-channel mean of the pixels under the mask into result.</summary>
        public static void meanNonAlloc(Mat src, Mat mask, double[] result)
        {
            var mean = Cv2.Mean(src.m, mask.m);
            for (int i = 0; i < result.Length && i < 4; i++)
            {
                result[i] = mean[i];
            }
        }

        public static void split(Mat m, List<Mat> mv)
        {
            mv.Clear();
            foreach (OpenCvSharp.Mat channel in Cv2.Split(m.m))
            {
                mv.Add(new Mat(channel));
            }
        }

        public static void perspectiveTransform(Mat src, Mat dst, Mat m) => Cv2.PerspectiveTransform(src.m, dst.m, m.m);
    }
}
