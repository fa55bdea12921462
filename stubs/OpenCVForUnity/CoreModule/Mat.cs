// Stands in for OpenCVForUnity's Mat (CoreModule) over OpenCvSharp: each Mat wraps an OpenCvSharp.Mat,
// and views (submat) share its pixels as in OpenCV.
using System;
using System.Numerics;

namespace OpenCVForUnity.CoreModule
{
    public class Mat
    {
        internal OpenCvSharp.Mat m;

        internal Mat(OpenCvSharp.Mat native)
        {
            m = native;
        }

        public Mat() : this(new OpenCvSharp.Mat()) { }

        public Mat(int rows, int cols, int type) : this(new OpenCvSharp.Mat(rows, cols, type)) { }

        public Mat(Size size, int type) : this((int)size.height, (int)size.width, type) { }

        public Mat(Mat m, Rect roi) : this(new OpenCvSharp.Mat(m.m, roi.ToCv())) { }

        public static Mat zeros(int rows, int cols, int type)
        {
            return new Mat(OpenCvSharp.Mat.Zeros(rows, cols, (OpenCvSharp.MatType)type).ToMat());
        }

        public static Mat ones(int rows, int cols, int type)
        {
            return new Mat(OpenCvSharp.Mat.Ones(rows, cols, (OpenCvSharp.MatType)type).ToMat());
        }

        public static Mat operator -(Mat a, Mat b)
        {
            return new Mat((a.m - b.m).ToMat());
        }

        public int rows() => m.Rows;
        public int cols() => m.Cols;
        public int width() => m.Cols;
        public int height() => m.Rows;
        public long total() => m.Total();
        public int channels() => m.Channels();
        public int type() => (int)m.Type();
        public Size size() => new Size(m.Cols, m.Rows);
        public string dump() => m.Dump();
        public void Dispose() => m.Dispose();

        public Mat submat(int rowStart, int rowEnd, int colStart, int colEnd)
        {
            return new Mat(m.SubMat(rowStart, rowEnd, colStart, colEnd));
        }

        public Mat submat(Rect roi)
        {
            return new Mat(m.SubMat(roi.ToCv()));
        }

        public void copyTo(Mat dst) => m.CopyTo(dst.m);

        public void convertTo(Mat dst, int rtype) => m.ConvertTo(dst.m, rtype);

        public Mat setTo(Scalar value)
        {
            m.SetTo(value.ToCv());
            return this;
        }

        public int put(int row, int col, params double[] data) => Transfer(row, col, data, true);
        /// <summary>
        /// The byte, int and float overloads here take an array of any length and convert to and
        /// from any depth. OpenCV's binding throws instead when the Mat's depth does not match the
        /// array's type, or when the length is not a multiple of the channel count.
        /// </summary>
        public int put(int row, int col, byte[] data) => Transfer(row, col, data, true);
        public int get(int row, int col, byte[] data) => Transfer(row, col, data, false);
        public int get(int row, int col, int[] data) => Transfer(row, col, data, false);
        public int get(int row, int col, float[] data) => Transfer(row, col, data, false);

        /// <summary>
        /// A row at or past the last gives an array of zeros here, one per channel, while OpenCV's
        /// binding returns null for an index out of range.
        /// </summary>
        public double[] get(int row, int col)
        {
            double[] values = new double[m.Channels()];
            Transfer(row, col, values, false);
            return values;
        }

        /// <summary>
        /// Copies values element by element from (row, col) on, in row order across rows,
        /// converting between the array's type and the Mat's depth (saturating, as OpenCV does).
        /// </summary>
        internal unsafe int Transfer<T>(int row, int col, T[] data, bool write) where T : unmanaged, INumber<T>
        {
            int depth = m.Depth();
            int elemSize1 = (int)m.ElemSize1();
            int rows = m.Rows;
            int rowLength = m.Cols * m.Channels();
            int k = 0;
            for (int r = row, start = col * m.Channels(); r < rows && k < data.Length; r++, start = 0)
            {
                byte* rowPtr = (byte*)m.Ptr(r).ToPointer();
                for (int i = start; i < rowLength && k < data.Length; i++, k++)
                {
                    byte* p = rowPtr + (i * elemSize1);
                    if (write)
                    {
                        Write(p, depth, double.CreateTruncating(data[k]));
                    }
                    else
                    {
                        data[k] = T.CreateSaturating(Read(p, depth));
                    }
                }
            }
            return k;
        }

        private static unsafe double Read(byte* p, int depth)
        {
            switch (depth)
            {
                case CvType.CV_8U: return *p;
                case 1: return *(sbyte*)p;
                case 2: return *(ushort*)p;
                case CvType.CV_16S: return *(short*)p;
                case 4: return *(int*)p;
                case CvType.CV_32F: return *(float*)p;
                default: return *(double*)p;
            }
        }

        private static unsafe void Write(byte* p, int depth, double v)
        {
            double r = Math.Round(v);
            switch (depth)
            {
                case CvType.CV_8U: *p = (byte)Math.Clamp(r, byte.MinValue, byte.MaxValue); break;
                case 1: *(sbyte*)p = (sbyte)Math.Clamp(r, sbyte.MinValue, sbyte.MaxValue); break;
                case 2: *(ushort*)p = (ushort)Math.Clamp(r, ushort.MinValue, ushort.MaxValue); break;
                case CvType.CV_16S: *(short*)p = (short)Math.Clamp(r, short.MinValue, short.MaxValue); break;
                case 4: *(int*)p = (int)Math.Clamp(r, int.MinValue, int.MaxValue); break;
                case CvType.CV_32F: *(float*)p = (float)v; break;
                default: *(double*)p = v; break;
            }
        }
    }

    /// <summary>Contour points: N x 1, two 32-bit ints.</summary>
    public class MatOfPoint : Mat
    {
        public MatOfPoint() : base(new OpenCvSharp.Mat(0, 1, OpenCvSharp.MatType.CV_32SC2)) { }

        internal MatOfPoint(OpenCvSharp.Mat native) : base(native) { }
    }

    /// <summary>Float points: N x 1, two 32-bit floats.</summary>
    public class MatOfPoint2f : Mat
    {
        public MatOfPoint2f() : base(new OpenCvSharp.Mat(0, 1, OpenCvSharp.MatType.CV_32FC2)) { }

        public void fromArray(params Point[] points)
        {
            // An empty array makes an empty 0 x 1 Mat here. OpenCV's binding returns at once on an
            // empty or null array and leaves the Mat as it was.
            m = new OpenCvSharp.Mat(points.Length, 1, OpenCvSharp.MatType.CV_32FC2);
            for (int i = 0; i < points.Length; i++)
            {
                m.Set(i, 0, new OpenCvSharp.Point2f((float)points[i].x, (float)points[i].y));
            }
        }
    }

    /// <summary>Indices: N x 1, one 32-bit int.</summary>
    public class MatOfInt : Mat
    {
        public MatOfInt() : base(new OpenCvSharp.Mat(0, 1, OpenCvSharp.MatType.CV_32SC1)) { }
    }
}
