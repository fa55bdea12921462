// Stands in for OpenCVForUnity's Converters (UtilsModule) over OpenCvSharp: reads a Mat of 2-channel
// points into a list.
using System.Collections.Generic;
using OpenCVForUnity.CoreModule;

namespace OpenCVForUnity.UtilsModule
{
    public static class Converters
    {
        public static void Mat_to_vector_Point(Mat m, List<Point> pts)
        {
            pts.Clear();
            for (int i = 0; i < m.rows(); i++)
            {
                double[] xy = m.get(i, 0);
                pts.Add(new Point(xy[0], xy[1]));
            }
        }
    }
}
