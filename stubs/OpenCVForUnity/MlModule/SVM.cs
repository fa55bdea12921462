// Stands in for OpenCVForUnity's SVM (MlModule) over OpenCvSharp.ML.SVM: loads a model saved by
// OpenCV and predicts with it.
using OpenCVForUnity.CoreModule;

namespace OpenCVForUnity.MlModule
{
    public class SVM
    {
        private readonly OpenCvSharp.ML.SVM _svm;

        private SVM(OpenCvSharp.ML.SVM svm)
        {
            _svm = svm;
        }

        public static SVM load(string filepath) => new SVM(OpenCvSharp.ML.SVM.Load(filepath));

        public float predict(Mat samples) => _svm.Predict(samples.m);

        public float predict(Mat samples, Mat results, int flags)
        {
            return _svm.Predict(samples.m, results.m, (OpenCvSharp.ML.StatModel.Flags)flags);
        }
    }
}
