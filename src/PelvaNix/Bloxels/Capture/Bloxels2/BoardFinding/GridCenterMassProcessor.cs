/*
 * Flood-fills the preview image from its centre, returns the filled area as a mask, and uses the
 * size of that area to nudge the CLAHE window for later frames. Init sizes the mask and the
 * pixel-count bounds from the preview size, and Process must be called with an image of that size.
 */
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using UnityEngine;
using Rect = OpenCVForUnity.CoreModule.Rect;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
    public class GridCenterMassProcessor
    {
        /// <summary>
        /// Flood-fill mask two pixels wider and taller than the image, as floodFill requires; image
        /// pixel (x, y) appears at mask (x + 1, y + 1).
        /// </summary>
        public Mat resultMat;

        private Point _edgesMatInvCenter;

        private int _floodPixelCount;
        private float _maxFloodPixels;
        private float _floodPixelMaxPercentage = 0.2f;

        private float _minFloodPixels;
        private float _floodPixelMinPercentage = 0.1f;

        public GridCenterMassProcessor(Size previewSize)
        {
            Init(previewSize);
        }

        public void Init(Size previewSize)
        {
            int _previewHeight = (int)previewSize.height;
            int _previewWidth = (int)previewSize.width;

            resultMat = new Mat(new Size(_previewWidth + 2, _previewHeight + 2), CvType.CV_8UC1);
            _edgesMatInvCenter = new Point(_previewWidth / 2, _previewHeight / 2);

            // Bounds are 20% and 10% of the image area, e.g. 61440 and 30720 pixels for a 640 by
            // 480 preview.
            _maxFloodPixels = Mathf.FloorToInt(_previewWidth * _previewHeight * _floodPixelMaxPercentage);
            _minFloodPixels = Mathf.FloorToInt(_previewWidth * _previewHeight * _floodPixelMinPercentage);

        }

        /// <summary>
        /// Draws onto matToProcess, so the caller's image is changed.
        /// </summary>
        public Mat Process(CLAHEProcessor claheProcessor, Mat matToProcess)
        {
            // Cleared first because floodFill does not fill over non-zero mask pixels, so the
            // previous frame's region would otherwise block this fill.
            resultMat.setTo(BoardFinderUtilities.ZeroScalar);

            // Paints the seed neighbourhood so the fill starts from a known value rather than
            // whatever lies at the centre.
            Imgproc.circle(matToProcess, _edgesMatInvCenter, 1, BoardFinderUtilities.Black3D, 8);
            
            // Four-connected fill that writes 255 into the mask; with the fixed range each pixel
            // is compared to the seed value and joins if it lies from 10 below to 150 above it.
            _floodPixelCount = Imgproc.floodFill(matToProcess, resultMat, _edgesMatInvCenter, BoardFinderUtilities.White3D, new Rect(), Scalar.all(10), Scalar.all(150), 4 + (255 << 8) + Imgproc.FLOODFILL_FIXED_RANGE);

            // Too large a region shrinks the CLAHE window and too small a region enlarges it; a
            // count between the bounds leaves the window unchanged.
            if (_floodPixelCount > _maxFloodPixels) 
            {
                claheProcessor.DecrementWindow();
            }
            else if (_floodPixelCount < _minFloodPixels) 
            {
                claheProcessor.IncrementWindow();
            }

            claheProcessor.AdjustDependentClipLimits();
            return resultMat;
        }
    }
}
