// Stands in for OpenCVForUnity's Imgproc (ImgprocModule) over OpenCvSharp's Cv2.
using System.Collections.Generic;
using OpenCvSharp;
using Mat = OpenCVForUnity.CoreModule.Mat;
using MatOfInt = OpenCVForUnity.CoreModule.MatOfInt;
using MatOfPoint = OpenCVForUnity.CoreModule.MatOfPoint;
using MatOfPoint2f = OpenCVForUnity.CoreModule.MatOfPoint2f;
using Point = OpenCVForUnity.CoreModule.Point;
using Rect = OpenCVForUnity.CoreModule.Rect;
using Scalar = OpenCVForUnity.CoreModule.Scalar;
using Size = OpenCVForUnity.CoreModule.Size;

namespace OpenCVForUnity.ImgprocModule
{
    public static partial class Imgproc
    {
        public const int COLOR_RGB2GRAY = (int)ColorConversionCodes.RGB2GRAY;
        public const int COLOR_RGB2Lab = (int)ColorConversionCodes.RGB2Lab;
        public const int COLOR_RGBA2RGB = (int)ColorConversionCodes.RGBA2RGB;
        public const int INTER_NEAREST = (int)InterpolationFlags.Nearest;
        public const int INTER_LINEAR = (int)InterpolationFlags.Linear;
        public const int THRESH_BINARY = (int)ThresholdTypes.Binary;
        public const int THRESH_BINARY_INV = (int)ThresholdTypes.BinaryInv;
        public const int MORPH_OPEN = (int)MorphTypes.Open;
        public const int MORPH_CLOSE = (int)MorphTypes.Close;
        public const int CV_SHAPE_RECT = (int)MorphShapes.Rect;
        public const int CV_SHAPE_ELLIPSE = (int)MorphShapes.Ellipse;
        public const int CV_DIST_L2 = (int)DistanceTypes.L2;
        public const int FLOODFILL_FIXED_RANGE = (int)FloodFillFlags.FixedRange;
        public const int RETR_EXTERNAL = (int)RetrievalModes.External;
        public const int RETR_CCOMP = (int)RetrievalModes.CComp;
        public const int CHAIN_APPROX_TC89_KCOS = (int)ContourApproximationModes.ApproxTC89KCOS;

        public static void cvtColor(Mat src, Mat dst, int code) => Cv2.CvtColor(src.m, dst.m, (ColorConversionCodes)code);

        public static void resize(Mat src, Mat dst, Size dsize, double fx, double fy, int interpolation)
        {
            Cv2.Resize(src.m, dst.m, dsize.ToCv(), fx, fy, (InterpolationFlags)interpolation);
        }

        public static void GaussianBlur(Mat src, Mat dst, Size ksize, double sigmaX, double sigmaY, int borderType)
        {
            Cv2.GaussianBlur(src.m, dst.m, ksize.ToCv(), sigmaX, sigmaY, (BorderTypes)borderType);
        }

        public static void Sobel(Mat src, Mat dst, int ddepth, int dx, int dy, int ksize, double scale, double delta, int borderType)
        {
            Cv2.Sobel(src.m, dst.m, ddepth, dx, dy, ksize, scale, delta, (BorderTypes)borderType);
        }

        public static double threshold(Mat src, Mat dst, double thresh, double maxval, int type)
        {
            return Cv2.Threshold(src.m, dst.m, thresh, maxval, (ThresholdTypes)type);
        }

        public static Mat getStructuringElement(int shape, Size ksize)
        {
            return new Mat(Cv2.GetStructuringElement((MorphShapes)shape, ksize.ToCv()));
        }

        public static Mat getStructuringElement(int shape, Size ksize, Point anchor)
        {
            return new Mat(Cv2.GetStructuringElement((MorphShapes)shape, ksize.ToCv(), anchor.ToCv()));
        }

        public static void morphologyEx(Mat src, Mat dst, int op, Mat kernel) => Cv2.MorphologyEx(src.m, dst.m, (MorphTypes)op, kernel.m);

        public static void dilate(Mat src, Mat dst, Mat kernel) => Cv2.Dilate(src.m, dst.m, kernel.m);

        public static void filter2D(Mat src, Mat dst, int ddepth, Mat kernel) => Cv2.Filter2D(src.m, dst.m, ddepth, kernel.m);

        public static void distanceTransform(Mat src, Mat dst, int distanceType, int maskSize)
        {
            Cv2.DistanceTransform(src.m, dst.m, (DistanceTypes)distanceType, (DistanceTransformMasks)maskSize);
        }

        public static void circle(Mat img, Point center, int radius, Scalar color, int thickness)
        {
            Cv2.Circle(img.m, center.ToCv(), radius, color.ToCv(), thickness);
        }

        public static void line(Mat img, Point pt1, Point pt2, Scalar color, int thickness)
        {
            Cv2.Line(img.m, pt1.ToCv(), pt2.ToCv(), color.ToCv(), thickness);
        }

        /// <summary>Returns the number of pixels filled; rect receives the filled bounds.</summary>
        public static int floodFill(Mat image, Mat mask, Point seedPoint, Scalar newVal, Rect rect, Scalar loDiff, Scalar upDiff, int flags)
        {
            int area = Cv2.FloodFill(image.m, mask.m, seedPoint.ToCv(), newVal.ToCv(), out OpenCvSharp.Rect bounds, loDiff.ToCv(), upDiff.ToCv(), (FloodFillFlags)flags);
            rect.x = bounds.X;
            rect.y = bounds.Y;
            rect.width = bounds.Width;
            rect.height = bounds.Height;
            return area;
        }

        public static void findContours(Mat image, List<MatOfPoint> contours, Mat hierarchy, int mode, int method)
        {
            Cv2.FindContours(image.m, out OpenCvSharp.Mat[] found, hierarchy.m, (RetrievalModes)mode, (ContourApproximationModes)method);
            contours.Clear();
            foreach (OpenCvSharp.Mat contour in found)
            {
                contours.Add(new MatOfPoint(contour));
            }
        }

        public static double contourArea(Mat contour) => Cv2.ContourArea(contour.m);

        /// <summary>Fills hull with indices into points, as OpenCVForUnity's MatOfInt overload does.</summary>
        public static void convexHull(MatOfPoint points, MatOfInt hull) => Cv2.ConvexHull(points.m, hull.m, false, false);

        public static void approxPolyDP(MatOfPoint2f curve, MatOfPoint2f approxCurve, double epsilon, bool closed)
        {
            Cv2.ApproxPolyDP(curve.m, approxCurve.m, epsilon, closed);
        }

        public static Mat getPerspectiveTransform(Mat src, Mat dst) => new Mat(Cv2.GetPerspectiveTransform(src.m, dst.m));

        public static void warpPerspective(Mat src, Mat dst, Mat M, Size dsize) => Cv2.WarpPerspective(src.m, dst.m, M.m, dsize.ToCv());
    }
}
