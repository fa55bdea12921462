using UnityEngine;
using Rect = OpenCVForUnity.CoreModule.Rect;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
    //Referenced https://stackoverflow.com/questions/9785137/detector-grid-and-empty-pixel-on-a-grid-in-opencv for Sobel and Morph Closing implementation
    public class GridVerification
    {
        const float EPSILON = 0.01f;

        public Mat WarpedMatWithGutters, WarpedMat;
        Mat _warpedThreshold, _warp;
        Mat _displayX, _displayY, _sobelX, _sobelY, _sobelXY, _absGradX, _absGradY, _morphStructureX, _morphStructureY, _kernelX, _kernelY;

        int _morphKernelSizeX = 25;
        int _morphKernelSizeY = 31;
        int _pixelBuffer;
        byte[] _warpedPixelsX = new byte[1];
        byte[] _warpedPixelsY = new byte[1];
        double[] _srcPointArray, _dstPointArray;
        float _threshold = 65;
        int _dDepth = CvType.CV_16S;
        float _extendCornerAmount = 5;
        int _extendCornerAmountCorrection = 30;
        Size _warpedSize;
        Size _warpedSubMatSize;

        public GridVerification(Size previewSize)
        {
            Init(previewSize);
        }

        //Get a warped image of each grid found, scan warp image for gaps in rows and columns of the grid
        public void Init(Size previewSize)
        {
            //Pixels per row / col in a warped image
            int warpedTileSizeCalc = (int)previewSize.height;

            //Clears out any array values entered previously
            _srcPointArray = new double[8];
            // Destination corners run clockwise from top-left: (0,0), (n-1,0), (n-1,n-1), (0,n-1),
            // where n is the preview height. For a 480 preview that gives 0..479. The source
            // corners must come in the same order.
            _dstPointArray = new double[] { 0, 0, warpedTileSizeCalc - 1, 0, warpedTileSizeCalc - 1, warpedTileSizeCalc - 1, 0, warpedTileSizeCalc - 1 };
            // The warped output is square with side height-1. For a 480 preview that is 479 by
            // 479.
            _warpedSize = new Size(warpedTileSizeCalc - 1, warpedTileSizeCalc - 1);
            //Instantiate Mats needed for processing
            _warp = new Mat(previewSize, CvType.CV_8UC4);
            WarpedMatWithGutters = new Mat(_warpedSize, CvType.CV_8UC3);
            _warpedThreshold = new Mat(_warpedSize, CvType.CV_8UC3);
            _sobelX = new Mat(_warpedSize, CvType.CV_8UC1);
            _sobelY = new Mat(_warpedSize, CvType.CV_8UC1);
            _sobelXY = new Mat(_warpedSize, CvType.CV_8UC1);
            _absGradX = new Mat(_warpedSize, CvType.CV_8UC1);
            _absGradY = new Mat(_warpedSize, CvType.CV_8UC1);
            _morphStructureY = Imgproc.getStructuringElement(Imgproc.CV_SHAPE_ELLIPSE, new Size(3, 3));
            _morphStructureX = Imgproc.getStructuringElement(Imgproc.CV_SHAPE_ELLIPSE, new Size(5, 5));
            _displayX = new Mat(_warpedSize, CvType.CV_8UC1);
            _displayY = new Mat(_warpedSize, CvType.CV_8UC1);
            // Tall 1 by 25 kernel, so the closing joins breaks along vertical lines in the
            // x-derivative image.
            _kernelX = Imgproc.getStructuringElement(Imgproc.CV_SHAPE_RECT, new Size(1, _morphKernelSizeX));
            // Wide 31 by 1 kernel, so the closing joins breaks along horizontal lines in the
            // y-derivative image.
            _kernelY = Imgproc.getStructuringElement(Imgproc.CV_SHAPE_RECT, new Size(_morphKernelSizeY, 1));
            // Rows and columns this many pixels from each edge of the warped image are skipped
            // when scanning for gaps, so the border does not count.
            _pixelBuffer = 13;
        }

        //Runs through all the grid processing steps, including warping the image to the grid size, then applying filters
        //and operations to find gaps in the grid
        public bool Process(Mat CameraMat, GameBoard gameBoard, ref Point[] gridCornersWithPad, Point[] gridCorners,
            Mat labMat, bool checkForStraight = true, bool verifyGrid = true)
        {
            //Test that the grid edges are straight
            LineSegment lineTop = new LineSegment(gridCorners[0], gridCorners[1]);
            // Both segments are built from corners 0 and 1, so the straightness test below checks
            // only that one edge, twice.
            LineSegment lineRight = new LineSegment(gridCorners[0], gridCorners[1]);

            if (checkForStraight)
            {
                // A slope above 0.15 in absolute value, about 8.5 degrees, rejects the frame
                // before any warping. A vertical edge gives an infinite slope and also fails.
                if (Mathf.Abs((float)lineTop.slope) > 0.15f || Mathf.Abs((float)lineRight.slope) > 0.15f)
                {
                    return false;
                }
            }

            //Get the corners of the grid extended out a bit so the perspective warp doesn't cut off the edges
            gridCornersWithPad = BoardUtils.ExtendCorners(gridCorners,
                gameBoard.centerToGridCorner() + _extendCornerAmountCorrection - _extendCornerAmount,
                gameBoard.centerToGridCorner());

            //Warp the image to the size of the game(squares)
            //using the grid corners extended out as points for the warp
            bool success = getPerspectiveCorrectedMat(ref CameraMat, ref gridCornersWithPad, ref WarpedMatWithGutters);

            //The _tileGridCornersWithPad were calculated to take the perspective transform around the actual grid corners
            //we need to subMat it to get to the actual grid corners and warped size
            if (WarpedMat == null)
            WarpedMat = WarpedMatWithGutters.
                submat(_extendCornerAmountCorrection,
                _extendCornerAmountCorrection + (WarpedMatWithGutters.cols()-(2*_extendCornerAmountCorrection)),
                _extendCornerAmountCorrection, 
                _extendCornerAmountCorrection + (WarpedMatWithGutters.cols() - (2 * _extendCornerAmountCorrection)));


            // WarpedMat is set before this check. Because the current warp always returns true,
            // the check never stops processing here.
            if (!(success))
            {
                return false;
            }

            // With verification off, labMat is not filled for this frame.
            if (!verifyGrid)
            {
                return true;
            }

            //Convert the warped image to the Lab color space
            Imgproc.cvtColor(WarpedMat, labMat, Imgproc.COLOR_RGB2Lab);

            //Convert the warped image to grayscale and equalize it
            Imgproc.cvtColor(WarpedMat, _warpedThreshold, Imgproc.COLOR_RGB2GRAY);
            // Contrast is equalised before the Sobel step, so the fixed threshold of 65 behaves
            // the same under different lighting.
            CLAHEProcessor.ApplyWarpedClahe(_warpedThreshold, _warpedThreshold);

            //Use the Sobel operator to compute the x and y derivatives of the board with a 3x3 kernel, and to accentuate vertical changes
            Imgproc.Sobel(_warpedThreshold, _sobelX, _dDepth, 1, 0, 3, 1, 0, Core.BORDER_DEFAULT);
            Imgproc.Sobel(_warpedThreshold, _sobelY, _dDepth, 0, 1, 3, 1, 0, Core.BORDER_DEFAULT);

            //Return grayscale version of the result
            Core.convertScaleAbs(_sobelX, _absGradX);
            Core.convertScaleAbs(_sobelY, _absGradY);

            //Overlay the derivative images on top of one another
            Core.addWeighted(_absGradX, 0.5, _absGradY, 0.5, 0, _sobelXY);

            //Apply a threshold to remove noise from the image to distinguish between real lines and smaller artifacts
            Imgproc.threshold(_absGradX, _displayX, _threshold, 255, Imgproc.THRESH_BINARY);
            Imgproc.threshold(_absGradY, _displayY, _threshold, 255, Imgproc.THRESH_BINARY);

            //Use a Morph closing to close any remaining gaps (including intentional holes in the grid)
            Imgproc.morphologyEx(_displayX, _displayX, Imgproc.MORPH_CLOSE, _kernelX);
            // The closing also fills holes that belong to the board design, so those holes are not
            // reported as gaps.
            Imgproc.morphologyEx(_displayY, _displayY, Imgproc.MORPH_CLOSE, _kernelY);
            Imgproc.dilate(_displayX, _displayX, _morphStructureX);
            Imgproc.dilate(_displayY, _displayY, _morphStructureY);

            //Ensure the size of the arrays are the same as the mats that are read from, then param the converted images into those arrays.
            if (_warpedPixelsX.Length != _displayX.total())
            {
                _warpedPixelsX = new byte[_displayX.total()];
            }
            if (_warpedPixelsY.Length != _displayY.total())
            {
                _warpedPixelsY = new byte[_displayY.total()];
            }

            Utils.copyFromMat(_displayX, _warpedPixelsX);
            Utils.copyFromMat(_displayY, _warpedPixelsY);

            //Save the width and height of the warped image that was processed
            int realNumCols = _displayX.cols();
            int realNumRows = _displayX.rows();
            int checkNumRows = 12;
            int[] checkRows = new int[checkNumRows];
            bool hasGap = false;
            int lineIndex = 0;

            for (int i = 0; i < checkNumRows; i++)
            {
                // Expected grid line positions divide the inner span into 12 steps past the
                // buffer. For 449 rows and a buffer of 13, the step is (449-26)/12 = 35, giving
                // rows 48, 83, ... up to 433.
                checkRows[i] = _pixelBuffer + ((realNumRows - (_pixelBuffer * 2)) / checkNumRows) * (i + 1);
            }

            //Look in each row of the processed image for a gap in the grid
            for (int row = _pixelBuffer; row < realNumRows - _pixelBuffer; row++)
            {
                //Each row contains the width number of pixels, so it is isolated and then checked
                for (int pixel = _pixelBuffer; pixel < realNumCols - _pixelBuffer; pixel++)
                {
                    // A zero pixel means this row has at least one spot with no line. A row made
                    // up only of line pixels lies on a grid line.
                    if (_warpedPixelsY[(row * realNumCols) + pixel] == 0)
                    {
                        hasGap = true;
                    }
                }

                if (!hasGap)
                {
                    // A full line row before the next expected position jumps the scan to just
                    // before that position and counts one line. A full line row found at or after
                    // that position fails the check.
                    if (row < checkRows[lineIndex])
                    {
                        row = checkRows[lineIndex] - 1;
                        lineIndex++;
                        if (lineIndex == checkNumRows)
                        {
                            break;
                        }
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
                hasGap = false;
            }

            // All 12 expected lines must be matched. Fewer means the grid is incomplete.
            if (lineIndex != checkNumRows)
            {
                return false;
            }

            hasGap = false;
            lineIndex = 0;
            //Look in each column of the processed image for a gap in the grid
            for (int col = _pixelBuffer; col < realNumCols - _pixelBuffer; col++)
            {
                //Each column contains the height number of pixels, so it is isolated and then checked
                for (int pixel = _pixelBuffer; pixel < realNumRows - _pixelBuffer; pixel++)
                {
                    // This scan uses the x-derivative image indexed by column, and reuses the row
                    // positions, which assumes the image is square.
                    if (_warpedPixelsX[pixel * realNumCols + col] == 0)
                    {
                        hasGap = true;
                    }
                }

                if (!hasGap)
                {
                    if (col < checkRows[lineIndex])
                    {
                        col = checkRows[lineIndex] - 1;
                        lineIndex++;
                        if (lineIndex == checkNumRows)
                        {
                            break;
                        }
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }                    
                hasGap = false;
            }

            if (lineIndex != checkNumRows)
            {
                return false;
            }

            return true;
        }

        //Uses Perspective Transform to warp a skewed grid into a square with gutters between the pieces
        public bool getPerspectiveCorrectedMat(ref Mat sourceMat, ref Point[] sortedCorners, ref Mat destinationMat)
        {
            int width = sourceMat.width();
            int height = sourceMat.height();

            //Populate the source points related to the last verified grid corners passed in
            for (int i = 0, j = 0; i < _srcPointArray.Length; i += 2, j++)
            {
                // sortedCorners needs at least four points, in the same clockwise order as the
                // destination points.
                _srcPointArray[i] = sortedCorners[j].x;
                _srcPointArray[i + 1] = sortedCorners[j].y;
            }

            Mat srcPoints = new Mat(4, 1, CvType.CV_32FC2);
            Mat dstPoints = new Mat(4, 1, CvType.CV_32FC2);
            srcPoints.put(0, 0, _srcPointArray);
            dstPoints.put(0, 0, _dstPointArray);

            //Find the perspective between the src points and dst points
            Mat lambda = Imgproc.getPerspectiveTransform(srcPoints, dstPoints);

            // The warp fills the whole preview-sized buffer. Only the top-left (height-1) square
            // holds the board.
            Imgproc.warpPerspective(sourceMat, _warp, lambda, new Size(width, height));

            float warpedSquareSize = height - 1;
            Rect subMatSize = new Rect(0, 0,  (int) warpedSquareSize,(int) warpedSquareSize);
            // The result is a view into _warp, so the next warp overwrites the destination's
            // pixels.
            destinationMat = _warp.submat(subMatSize);
            return true;
        }
    }
}
