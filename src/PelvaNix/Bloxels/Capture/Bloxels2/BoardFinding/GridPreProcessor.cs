/*
 * Turns an RGB camera frame into a binary map of low-gradient areas: grayscale, CLAHE
 * equalisation, a light blur, Sobel edge strength, an inverted threshold and a morphological
 * opening. Init preallocates the working mats at the preview size, and Process returns the same
 * resultMat on every call, so its contents are replaced by the next call. A private
 * distance-transform routine offers a separate sharpen, threshold and distance pipeline whose
 * output is left in _dstTFrmMat.
 */
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
    public class GridPreProcessor
    {
        private Mat _grayMat;
        private Mat _threshMat;
        private Mat _sobelXMat;
        private Mat _sobelYMat;
        private Mat _sobelXYMat;
        private Mat _absGradX;
        private Mat _absGradY;
        private Mat _preProcessKernel;
        private Mat _tmpMat;
        private Mat _sharpMat;
        private Mat _laplaceMat;
        private Mat _dtGrayMat;
        private Mat _dstTFrmMat;
        private Mat _dtkernel;
        private Mat _dtkernel2;

        public Mat resultMat;

        /// <summary>
        /// Both stay zero, so GaussianBlur derives its sigmas from the 3-by-3 kernel size.
        /// </summary>
        private int _gaussianX;
        private int _gaussianY;
        private int _gaussianAmount = 3;

        /// <summary>
        /// Sobel writes 16-bit signed output so negative gradients are kept until convertScaleAbs
        /// takes their magnitude.
        /// </summary>
        private int _dDepth = CvType.CV_16S;
        /// <summary>
        /// Combined gradient magnitudes above 40 count as edges.
        /// </summary>
        private float _binaryNoiseThreshold = 40;
        private Size _morphKernelSize = new Size(7.0, 7.0);

        public GridPreProcessor(Size previewSize)
        {
            Init(previewSize);
        }

        public void Init(Size previewSize)
        {
            Size previewRes = previewSize;
            _grayMat = new Mat(previewRes, CvType.CV_8UC1);
            _absGradX = new Mat(previewRes, CvType.CV_8UC1);
            _absGradY = new Mat(previewRes, CvType.CV_8UC1);
            _sobelXMat = new Mat(previewRes, CvType.CV_8UC1);
            _sobelYMat = new Mat(previewRes, CvType.CV_8UC1);
            _sobelXYMat = new Mat(previewRes, CvType.CV_8UC1);
            _threshMat = new Mat(previewRes, CvType.CV_8UC1);
            _tmpMat = new Mat(previewRes, CvType.CV_8UC1);
            _sharpMat = new Mat(previewRes, CvType.CV_8UC1);
            _laplaceMat = new Mat(previewRes, CvType.CV_8UC1);
            _dtGrayMat = new Mat(previewRes, CvType.CV_8UC1);
            _dstTFrmMat = new Mat(previewRes, CvType.CV_32FC1);
            resultMat = new Mat(previewRes, CvType.CV_8UC1);

            _preProcessKernel = Imgproc.getStructuringElement(Imgproc.CV_SHAPE_RECT, _morphKernelSize);

            // Ones with -8 in the centre is a 3-by-3 Laplacian kernel, used for sharpening in
            // DoDistTransform.
            _dtkernel = Mat.ones(3, 3, CvType.CV_16SC1);
            _dtkernel.put(1, 1, -8);
            _dtkernel2 = Mat.ones(3, 3, CvType.CV_8UC1);
        }

        public Mat Process(Mat cameraMat)
        {
            // Expects RGB channel order; a BGR frame would weight red and blue the other way
            // round.
            Imgproc.cvtColor(cameraMat, _grayMat, Imgproc.COLOR_RGB2GRAY);
            CLAHEProcessor.ApplyWindowClahe(_grayMat, _grayMat);
            Imgproc.GaussianBlur(_grayMat, _grayMat, new Size(_gaussianAmount, _gaussianAmount), _gaussianX, _gaussianY, Core.BORDER_DEFAULT);

            Imgproc.Sobel(_grayMat, _sobelXMat, _dDepth, 1, 0, 3, 1, 0, Core.BORDER_DEFAULT);
            Imgproc.Sobel(_grayMat, _sobelYMat, _dDepth, 0, 1, 3, 1, 0, Core.BORDER_DEFAULT);

            Core.convertScaleAbs(_sobelXMat, _absGradX);
            Core.convertScaleAbs(_sobelYMat, _absGradY);
            // Weights of 0.7 each with saturation put the magnitude sum in the 0 to 255 range,
            // e.g. gradients 100 and 80 give 126.
            Core.addWeighted(_absGradX, 0.7, _absGradY, 0.7, 0, _sobelXYMat);

            // Inverted, so flat regions become 255 and edges 0.
            Imgproc.threshold(_sobelXYMat, _threshMat, _binaryNoiseThreshold, 255, Imgproc.THRESH_BINARY_INV);
            // Opening with a 7-by-7 rectangle removes white specks smaller than the kernel while
            // keeping larger flat areas.
            Imgproc.morphologyEx(_threshMat, resultMat, Imgproc.MORPH_OPEN, _preProcessKernel);

            return resultMat;
        }

        /// <summary>
        /// cameraMat must be three-channel, since the sharpened image is converted with
        /// COLOR_RGB2GRAY.
        /// </summary>
        private void DoDistTransform(Mat cameraMat)
        {
            cameraMat.copyTo(_tmpMat);
            _tmpMat.copyTo(_sharpMat);

            Imgproc.filter2D(_sharpMat, _laplaceMat, CvType.CV_32F, _dtkernel);
            _tmpMat.convertTo(_sharpMat, CvType.CV_32F);
            // Subtracting the Laplacian response from the float image sharpens edges.
            Mat imgResult = _sharpMat - _laplaceMat;

            imgResult.convertTo(imgResult, CvType.CV_8UC3);
            _laplaceMat.convertTo(_laplaceMat, CvType.CV_8UC3);
            imgResult.copyTo(_tmpMat);

            Imgproc.cvtColor(_tmpMat, _dtGrayMat, Imgproc.COLOR_RGB2GRAY);
            // Inverted threshold at 100 makes dark pixels the foreground for the distance
            // transform.
            Imgproc.threshold(_dtGrayMat, _dtGrayMat, 100, 255, Imgproc.THRESH_BINARY_INV);

            // Gives each foreground pixel its L2 distance to the nearest zero pixel using a 3-by-3
            // mask.
            Imgproc.distanceTransform(_dtGrayMat, _dstTFrmMat, Imgproc.CV_DIST_L2, 3);

            // Scaling by 15 then thresholding at 120 keeps pixels more than 8 pixels from the
            // nearest background, since 8 * 15 = 120.
            Core.convertScaleAbs(_dstTFrmMat, _dstTFrmMat, 15.0, 0);
            Imgproc.threshold(_dstTFrmMat, _dstTFrmMat, 120, 255, Imgproc.THRESH_BINARY);
            // A 3-by-3 dilation slightly grows the kept cores; the result stays in _dstTFrmMat and
            // nothing is returned.
            Imgproc.dilate(_dstTFrmMat, _dstTFrmMat, _dtkernel2);
        }

        /// <summary>
        /// Logs the full matrix contents and then pauses the Unity editor through Debug.Break.
        /// </summary>
        private void LogMat(Mat mat)
        {
            Debug.Log(mat.dump());
            Debug.Break();
        }
    }
}
