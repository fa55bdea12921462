// Stands in for OpenCVForUnity's XphotoModule over OpenCvSharp.XPhoto: the simple white balance.
using OpenCVForUnity.CoreModule;

namespace OpenCVForUnity.XphotoModule
{
    public static class Xphoto
    {
        public static SimpleWB createSimpleWB() => new SimpleWB(OpenCvSharp.XPhoto.SimpleWB.Create());
    }

    public class SimpleWB
    {
        private readonly OpenCvSharp.XPhoto.SimpleWB _wb;

        internal SimpleWB(OpenCvSharp.XPhoto.SimpleWB wb)
        {
            _wb = wb;
        }

        public void setP(float val) => _wb.P = val;

        public void balanceWhite(Mat src, Mat dst) => _wb.BalanceWhite(src.m, dst.m);
    }
}
