// Stands in for OpenCVForUnity's CoreModule value types (Point, Size, Rect, Scalar, CvType) over
// OpenCvSharp: each converts to its OpenCvSharp counterpart where a Cv2 call takes it.
namespace OpenCVForUnity.CoreModule
{
    public class Point
    {
        public double x;
        public double y;

        public Point() { }

        public Point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        // OpenCV's bindings truncate to whole pixels where a call takes an integer point.
        internal OpenCvSharp.Point ToCv() => new OpenCvSharp.Point((int)x, (int)y);

        public override string ToString() => "{" + x + ", " + y + "}";
    }

    public class Size
    {
        public double width;
        public double height;

        public Size() { }

        public Size(double width, double height)
        {
            this.width = width;
            this.height = height;
        }

        internal OpenCvSharp.Size ToCv() => new OpenCvSharp.Size((int)width, (int)height);
    }

    public class Rect
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public Rect() { }

        public Rect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        internal OpenCvSharp.Rect ToCv() => new OpenCvSharp.Rect(x, y, width, height);
    }

    public class Scalar
    {
        public double[] val = new double[4];

        public Scalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            val = new[] { v0, v1, v2, v3 };
        }

        public static Scalar all(double v) => new Scalar(v, v, v, v);

        internal OpenCvSharp.Scalar ToCv() => new OpenCvSharp.Scalar(val[0], val[1], val[2], val[3]);
    }

    public static class CvType
    {
        // OpenCV's type codes: depth in the low three bits, channels - 1 above them.
        public const int CV_8U = 0;
        public const int CV_16S = 3;
        public const int CV_32F = 5;
        public const int CV_8UC1 = CV_8U;
        public const int CV_8UC3 = CV_8U + (2 << 3);
        public const int CV_8UC4 = CV_8U + (3 << 3);
        public const int CV_16SC1 = CV_16S;
        public const int CV_32FC1 = CV_32F;
        public const int CV_32FC2 = CV_32F + (1 << 3);
    }
}
