// Stands in for OpenCVForUnity's CLAHE (ImgprocModule) over OpenCvSharp.CLAHE.
using OpenCVForUnity.CoreModule;

namespace OpenCVForUnity.ImgprocModule
{
    public class CLAHE
    {
        private readonly OpenCvSharp.CLAHE _clahe;

        internal CLAHE(OpenCvSharp.CLAHE clahe)
        {
            _clahe = clahe;
        }

        public void apply(Mat src, Mat dst) => _clahe.Apply(src.m, dst.m);
    }

    public static partial class Imgproc
    {
        public static CLAHE createCLAHE(double clipLimit, Size tileGridSize)
        {
            return new CLAHE(OpenCvSharp.Cv2.CreateCLAHE(clipLimit, tileGridSize.ToCv()));
        }
    }
}
