using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
    /// <summary>
    /// Contrast-limited histogram equalisation for the board finder. The window (the number of
    /// tiles per side) and the clip limits are shared by every instance: GridCenterMassProcessor
    /// widens or narrows the window from frame to frame, and the static Apply methods use it.
    /// </summary>
    public class CLAHEProcessor
    {
        private const int MIN_WINDOW = 1;
        private const int MAX_WINDOW = 16;
        private const double WARPED_CLIP_LIMIT = 2.0;

        private static int _window = 4;
        private static double _windowClipLimit = 2.0;

        public void IncrementWindow()
        {
            if (_window < MAX_WINDOW)
            {
                _window++;
            }
        }

        public void DecrementWindow()
        {
            if (_window > MIN_WINDOW)
            {
                _window--;
            }
        }

        /// <summary>
        /// The window's clip limit follows the window: 1.25 at one tile, 2 at four, 5 at sixteen.
        /// </summary>
        public void AdjustDependentClipLimits()
        {
            _windowClipLimit = System.Math.Max(1.0, _window * 0.25 + 1.0);
        }

        public static void ApplyWindowClahe(Mat src, Mat dst)
        {
            Imgproc.createCLAHE(_windowClipLimit, new Size(_window, _window)).apply(src, dst);
        }

        /// <summary>
        /// The straightened grid image always shows the board alone, so it uses a fixed 8x8 window.
        /// </summary>
        public static void ApplyWarpedClahe(Mat src, Mat dst)
        {
            Imgproc.createCLAHE(WARPED_CLIP_LIMIT, new Size(8, 8)).apply(src, dst);
        }
    }
}
