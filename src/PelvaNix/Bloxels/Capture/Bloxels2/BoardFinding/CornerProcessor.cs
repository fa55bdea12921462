/*
 * Refines the four grid corners of a board seen in a camera frame by warping the board into a
 * square image and mapping fixed points of that square back to camera coordinates. Process widens
 * the incoming grid corners into board corners and builds forward and inverse perspective
 * transforms from them to a square of side preview height minus one. It warps the frame into a
 * reused buffer, places each grid corner a fixed margin in from the matching square corner, maps
 * those points back through the inverse transform, and rebuilds the board corners from them. The
 * scanning and convex-hull helpers turn an edge or vertex found in a small binary patch around a
 * corner into a square coordinate relative to that corner.
 */
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;
using System.Collections.Generic;
using UnityEngine;
using Rect = OpenCVForUnity.CoreModule.Rect;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
    /// <summary>
    /// Holds reusable buffers and sizes derived from the preview size and the board geometry, so
    /// one instance serves a single preview resolution and Init must be rerun if that resolution
    /// changes.
    /// </summary>
    public class CornerProcessor
    {   
        /// <summary>
        /// Square view into _warp, created on the first Process call; being a view, it shows each
        /// later warp as long as _warp keeps the same size.
        /// </summary>
        private Mat _perspectiveCorrectedSubmat;
        /// <summary>
        /// Receives the perspective-corrected frame; warpPerspective gives it a side of the preview
        /// height, so its initial width-by-height allocation is replaced on the first warp.
        /// </summary>
        private Mat _warp;
        /// <summary>
        /// Maps square coordinates back to camera coordinates; rebuilt on every Process call and
        /// used to return the refined grid corners to the frame.
        /// </summary>
        private Mat _inversePerspectiveTransform;
        private Mat _cornerCorrectionMat;

        /// <summary>
        /// Half the side of a corner patch in pixels; the corner helpers treat patch index
        /// _cornerAdjustment as the corner itself, so a patch coordinate minus this value is an
        /// offset from the corner.
        /// </summary>
        private int _cornerAdjustment;
        /// <summary>
        /// Fraction of the image width used for _cornerAdjustment, e.g. 0.08 of a 640-pixel preview
        /// gives 51.
        /// </summary>
        private float _cornerAdjustmentPercentage = 0.08f;
        private Size _morphKernelSize = new Size(21, 21);

        private float _extendCornerAmount;

        /// <summary>
        /// Four source points packed as x0,y0,x1,y1,... for getPerspectiveCorrectedMat, refilled
        /// from the board corners on every call.
        /// </summary>
        private double[] _srcPointArray;
        /// <summary>
        /// Destination square corners in the order top-left, top-right, bottom-right, bottom-left,
        /// so the source corners must arrive in that same order.
        /// </summary>
        private double[] _dstPointArray;

        /// <summary>
        /// Distance in square pixels from each square corner to the grid corner, derived from the
        /// board geometry in Init.
        /// </summary>
        private int _cornerOffset;

        /// <summary>
        /// Grown to the patch pixel count by getCorrectedCorner before each read, so the one-byte
        /// start size is only a placeholder.
        /// </summary>
        private byte[] _cornerMatPixels = new byte[1];
        /// <summary>
        /// Hold at most six edge positions per axis, gathered by getCorrectedCorner and reduced to
        /// a median.
        /// </summary>
        private List<int> _xMaxVals = new List<int>(16);
        private List<int> _yMaxVals = new List<int>(16);

        Size _previewSize;
        GameBoard _gameBoard;

        /// <summary>
        /// Output of BoardUtils.SortCorners in getCorrectedCornerFromConvexHull; reused so each
        /// call fills the same four points.
        /// </summary>
        private Point [] _correctedSortedCorners = new Point[] { new Point(0, 0), new Point(0, 0), new Point(0, 0), new Point(0, 0) };
        private List<MatOfPoint> _contours = new List<MatOfPoint>(128);
        /// <summary>
        /// Hull vertex indices copied out of the MatOfInt; grown when a hull has more than 64
        /// vertices.
        /// </summary>
        private int[] _hullIntArray = new int[64];

        /// <summary>
        /// Contours with area outside 10 to 50000 square pixels are skipped when looking for the
        /// corner shape.
        /// </summary>
        private float _cornerContourMinArea = 10f;
        private float _cornerContourMaxArea = 50000f;
        /// <summary>
        /// approxPolyDP epsilon: hull vertices closer than this to a simplified edge are dropped,
        /// which is what lets a noisy hull collapse to four vertices.
        /// </summary>
        private float _cornerHullPolyTolerance = 15f;

        /// <summary>
        /// Keeps the board before calling Init, because Init reads its corner distances to compute
        /// _cornerOffset.
        /// </summary>
        public CornerProcessor(Size _previewSize, GameBoard gameBoard)
        {
            _gameBoard = gameBoard;
            this._previewSize = _previewSize;
            Init((int)_previewSize.height, (int)_previewSize.width);
        }

        /// <summary>
        /// Sizes everything from the preview: the destination square side is previewHeight - 1, so
        /// the warp ignores the extra width of a landscape frame.
        /// </summary>
        public void Init(int previewHeight, int previewWidth)
        {
            _srcPointArray = new double[8];
            _dstPointArray = new double[]
            {
                0.0, 0.0 ,
                previewHeight -1, 0.0,
                previewHeight-1, previewHeight -1,
                0.0, previewHeight -1
            };

            // Provisional value from the full preview width; Process recomputes it from the square
            // view width on every call.
            _cornerAdjustment = Mathf.FloorToInt(previewWidth * _cornerAdjustmentPercentage);
            // The grid corner sits (centerToCorner - centerToGridCorner) / centerToCorner of the
            // half-diagonal in from the board corner; e.g. a height of 480 with distances 10 and 8
            // gives 480 * 2 / 10 / 2 = 48 pixels.
            _cornerOffset = (int)((previewHeight * (_gameBoard.centerToCorner() - _gameBoard.centerToGridCorner())/(_gameBoard.centerToCorner())) / 2);

            int cornerSize = _cornerAdjustment * 2;

            // Three-channel patch of side 2 * _cornerAdjustment, e.g. 102 by 102 for a 640-pixel
            // width.
            _cornerCorrectionMat = new Mat(cornerSize, cornerSize, CvType.CV_8UC3);
            _warp = new Mat(new Size(previewWidth, previewHeight), CvType.CV_8UC3);

            Imgproc.getStructuringElement(Imgproc.CV_SHAPE_RECT, _morphKernelSize, new Point(10, 10));
        }

        /// <summary>
        /// gridCorners must hold at least four points ordered top-left, top-right, bottom-right,
        /// bottom-left; both arrays are replaced with new arrays, so callers see the results
        /// through the ref parameters.
        /// </summary>
        public void Process(Mat cameraMat, ref Point[] boardCorners,  ref Point[] gridCorners)
        {
            // Board corners are rebuilt from the grid corners first, because the warp is anchored
            // on the outer board corners rather than on the grid.
            boardCorners = BoardUtils.ExtendCorners(gridCorners, _gameBoard.centerToCorner(), _gameBoard.centerToGridCorner());

            // Must run before the steps below: it creates the square view on its first call and
            // refreshes _inversePerspectiveTransform, which is used at the end.
            getPerspectiveCorrectedMat(ref boardCorners, cameraMat, _previewSize);

            // Square view width is previewHeight - 1, so a 480-pixel height gives floor(479 *
            // 0.08) = 38, replacing the width-based value from Init.
            _cornerAdjustment = Mathf.FloorToInt(_perspectiveCorrectedSubmat.width() * _cornerAdjustmentPercentage);

            // Reallocates the patch only when its side no longer equals 2 * _cornerAdjustment,
            // e.g. moving from 102 to 76 after the first frame.
            if (_cornerCorrectionMat.width() != _cornerAdjustment * 2)
            {
                int cornerSize = _cornerAdjustment * 2;
                _cornerCorrectionMat = new Mat(cornerSize, cornerSize, CvType.CV_8UC3);
            }

            // Fills the slots in the destination square's order so each result lines up with its
            // source corner for the inverse transform.
            gridCorners[0] = processWarpedCorner(ref _perspectiveCorrectedSubmat, ref _cornerCorrectionMat, CornerDirection.TL, _previewSize);
            gridCorners[1] = processWarpedCorner(ref _perspectiveCorrectedSubmat, ref _cornerCorrectionMat, CornerDirection.TR, _previewSize);
            gridCorners[2] = processWarpedCorner(ref _perspectiveCorrectedSubmat, ref _cornerCorrectionMat, CornerDirection.BR, _previewSize);
            gridCorners[3] = processWarpedCorner(ref _perspectiveCorrectedSubmat, ref _cornerCorrectionMat, CornerDirection.BL, _previewSize);

            // Brings the square-space corner positions back into camera coordinates.
            gridCorners = BoardUtils.GetInversePerspectiveCorners(gridCorners, _inversePerspectiveTransform);

            // Board corners are recomputed so they agree with the refined grid corners handed back
            // to the caller.
            boardCorners = BoardUtils.ExtendCorners(gridCorners, _gameBoard.centerToCorner(), _gameBoard.centerToGridCorner());
        }

        /// <summary>
        /// Reads only the first four sortedCorners; the bool result carries no information since
        /// every path returns true.
        /// </summary>
        private bool getPerspectiveCorrectedMat(ref Point[] sortedCorners, Mat CameraMat, Size previewSize)
        {
            // Packs point i into slots 2i and 2i+1, e.g. corner 2 goes to indices 4 and 5.
            for (int srcPointArrayIndex = 0, pointIndex = 0; srcPointArrayIndex < _srcPointArray.Length; srcPointArrayIndex += 2, pointIndex++)
            {
                _srcPointArray[srcPointArrayIndex] = sortedCorners[pointIndex].x;
                _srcPointArray[srcPointArrayIndex + 1] = sortedCorners[pointIndex].y;
            }

            // getPerspectiveTransform needs four float point pairs, so the packed doubles are
            // stored as 4-by-1 two-channel float mats.
            Mat srcMat = new Mat(4, 1, CvType.CV_32FC2);
            Mat dstMat = new Mat(4, 1, CvType.CV_32FC2);

            srcMat.put(0, 0, _srcPointArray);
            dstMat.put(0, 0, _dstPointArray);

            // Get the perspective transform.
            Mat homographyMat = Imgproc.getPerspectiveTransform(srcMat, dstMat);
            // Built from the same point pair swapped rather than by inverting the forward matrix;
            // Process uses it to undo the warp.
            _inversePerspectiveTransform = Imgproc.getPerspectiveTransform(dstMat, srcMat);

            // Warp to the correct perspective transform.
            Imgproc.warpPerspective(CameraMat, _warp, homographyMat, new Size((int)previewSize.height, (int)previewSize.height));

            // Extract board submat to use as a quadrant region of interest.
            if (_perspectiveCorrectedSubmat == null)
            {
                // The region is one pixel smaller than the warp output, matching the destination
                // square whose last corner is at previewHeight - 1.
                int _width = (int)previewSize.height - 1;
                Rect roi = new Rect(0, 0, _width, _width);
                _perspectiveCorrectedSubmat = new Mat(_warp, roi);
            }

            // Returns true on every path; callers cannot detect a failed warp from this value.
            return true;
        }

        /// <summary>
        /// Returns a fixed point per direction inside the square without reading warpedMat or
        /// cornerMat, so the refined corner depends only on _cornerOffset and the preview height.
        /// </summary>
        private Point processWarpedCorner(ref Mat warpedMat, ref Mat cornerMat, CornerDirection dir, Size previewSize)
        {
            Point corner = new Point();
           
            // Each corner is _cornerOffset in from its square corner; with height 480 and offset
            // 48, TR is (432, 48) and BL is (48, 432).
            switch (dir)
            {
                case CornerDirection.TL:

                    corner.x = _cornerOffset;
                    corner.y = _cornerOffset;

                    break;

                case CornerDirection.TR:

                    corner.x = (int)previewSize.height - _cornerOffset;
                    corner.y = _cornerOffset;

                    break;

                case CornerDirection.BR:

                    corner.x = (int)previewSize.height - _cornerOffset;
                    corner.y = (int)previewSize.height - _cornerOffset;

                    break;

                case CornerDirection.BL:

                    corner.x = _cornerOffset;
                    corner.y = (int)previewSize.height - _cornerOffset;

                    break;
            }

            return corner;
        }

        /// <summary>
        /// cornerSubmat must be a single-channel, cornerMatSize-by-cornerMatSize patch, because one
        /// byte is read per pixel and indexed as y * cornerMatSize + x.
        /// </summary>
        private Point getCorrectedCorner(Mat cornerSubmat, int cornerMatSize, CornerDirection direction, Point corner)
        {
            // The pixel buffer is resized only when the patch size changes, so steady frames reuse
            // the same array.
            int pixelCount = cornerMatSize * cornerMatSize;

            if (_cornerMatPixels.Length != pixelCount)
            {
                System.Array.Resize(ref _cornerMatPixels, pixelCount);
            }
            cornerSubmat.get(0, 0, _cornerMatPixels);

            // Up to six rows and six columns feed each median; once six hits are found the inner
            // loops stop at their first check, so later lines add nothing.
            int maxPixelCount = 6;
            _xMaxVals.Clear();
            _yMaxVals.Clear();

            int yMax = 0, xMax = 0;
            int pxCount = 0;

            switch (direction)
            {   
                // Every case scans only indices up to (int)((cornerMatSize - 1) * 0.65), e.g. 48
                // for a 76-pixel patch, and searches toward that corner's edge.
                case CornerDirection.BR:

                    // For the first six rows from the top that contain a set pixel, records the
                    // rightmost set x at or below the scan limit.
                    for (int y = 0; y < (int)((cornerMatSize - 1) * 0.65f); y++)
                    {
                        // Moving right to left and breaking on the first set pixel keeps only the
                        // rightmost hit in each row.
                        for (int x = (int)((cornerMatSize - 1) * 0.65f); x >= 0 && pxCount < maxPixelCount; x--)
                        {
                            if (_cornerMatPixels[(y * cornerMatSize) + x] > 0)
                            {
                                _xMaxVals.Add(x);
                                pxCount++;
                                break;
                            }
                        }
                    }

                    pxCount = 0;
                    // For the first six columns from the left that contain a set pixel, records
                    // the lowest set y at or below the scan limit.
                    for (int x = 0; x < (int)((cornerMatSize - 1) * 0.65f); x++)
                    {
                        for (int y = (int)((cornerMatSize - 1) * 0.65f); y >= 0 && pxCount < maxPixelCount; y--)
                        {
                            if (_cornerMatPixels[(y * cornerMatSize) + x] > 0)
                            {
                                _yMaxVals.Add(y);
                                pxCount++;
                                break;
                            }
                        }
                    }

                    // No hit on an axis falls back to _cornerAdjustment, which makes that axis
                    // offset zero and leaves the input coordinate unchanged.
                    if (_xMaxVals.Count == 0)
                    {
                        xMax = _cornerAdjustment;
                    }
                    else
                    {
                        xMax = BoardFinderUtilities.GetMedianInt(_xMaxVals.ToArray(), _xMaxVals.Count);
                    }

                    if(_yMaxVals.Count == 0)
                    {
                        yMax = _cornerAdjustment;
                    }
                    else
                    {
                        yMax = BoardFinderUtilities.GetMedianInt(_yMaxVals.ToArray(), _yMaxVals.Count);
                    }

                    // Converts patch coordinates to an offset from the patch centre; e.g. xMax 40
                    // with _cornerAdjustment 38 and corner.x 48 gives x = 50.
                    return new Point((xMax - _cornerAdjustment) + corner.x, (yMax - _cornerAdjustment) + corner.y);

    
                // Rows are taken from the scan limit upward and keep the rightmost set x; columns
                // from the left keep the topmost set y.
                case CornerDirection.TR:

                    for (int y = (int)((cornerMatSize - 1) * 0.65f); y >= 0; y--)
                    {
                        for (int x = (int)((cornerMatSize - 1) * 0.65f); x >= 0 && pxCount < maxPixelCount; x--)
                        {
                            if (_cornerMatPixels[(y * cornerMatSize) + x] > 0)
                            {
                                _xMaxVals.Add(x);
                                pxCount++;
                                break;
                            }
                        }
                    }

                    pxCount = 0;
                    for (int x =  0; x < (int)((cornerMatSize - 1) * 0.65f); x++)
                    {
                        for (int y = 0; y < (int)((cornerMatSize - 1) * 0.65f) && pxCount < maxPixelCount; y++)
                        {
                            if (_cornerMatPixels[(y * cornerMatSize) + x] > 0)
                            {
                                _yMaxVals.Add(y);
                                pxCount++;
                                break;
                            }
                        }
                    }

                    if (_xMaxVals.Count == 0)
                    {
                        xMax = _cornerAdjustment;
                    }
                    else
                    {
                        xMax = BoardFinderUtilities.GetMedianInt(_xMaxVals.ToArray(), _xMaxVals.Count);
                    }

                    if (_yMaxVals.Count == 0)
                    {
                        yMax = _cornerAdjustment;
                    }
                    else
                    {
                        yMax = BoardFinderUtilities.GetMedianInt(_yMaxVals.ToArray(), _yMaxVals.Count);
                    }

                    return new Point((xMax - _cornerAdjustment) + corner.x, (yMax - _cornerAdjustment) + corner.y);


                // Rows from the scan limit upward keep the leftmost set x; columns from the scan
                // limit leftward keep the topmost set y.
                case CornerDirection.TL:

                    for (int y = (int)((cornerMatSize - 1) * 0.65f); y >= 0; y--)
                    {
                        for (int x = 0; x < (int)((cornerMatSize - 1) * 0.65f) && pxCount < maxPixelCount; x++)
                        {
                            if (_cornerMatPixels[(y * cornerMatSize) + x] > 0)
                            {
                                _xMaxVals.Add(x);
                                pxCount++;
                                break;
                            }
                        }
                    }

                    pxCount = 0;
                    for (int x = (int)((cornerMatSize - 1) * 0.65f); x >= 0; x--)
                    {
                        for (int y = 0; y < (int)((cornerMatSize - 1) * 0.65f) && pxCount < maxPixelCount; y++)
                        {
                            if (_cornerMatPixels[(y * cornerMatSize) + x] > 0)
                            {
                                _yMaxVals.Add(y);
                                pxCount++;
                                break;
                            }
                        }
                    }

                    if (_xMaxVals.Count == 0)
                    {
                        xMax = _cornerAdjustment;
                    }
                    else
                    {
                        xMax = BoardFinderUtilities.GetMedianInt(_xMaxVals.ToArray(), _xMaxVals.Count);
                    }

                    if (_yMaxVals.Count == 0)
                    {
                        yMax = _cornerAdjustment;
                    }
                    else
                    {
                        yMax = BoardFinderUtilities.GetMedianInt(_yMaxVals.ToArray(), _yMaxVals.Count);
                    }

                    return new Point((xMax -_cornerAdjustment) + corner.x, (yMax - _cornerAdjustment) + corner.y);

                // Rows from the scan limit upward keep the leftmost set x; columns from the scan
                // limit leftward keep the lowest set y.
                case CornerDirection.BL:

                    for (int y = (int)((cornerMatSize - 1) * 0.65f); y >= 0; y--)
                    {
                        for (int x = 0; x < (int)((cornerMatSize - 1) * 0.65f) && pxCount < maxPixelCount; x++)
                        {
                            if (_cornerMatPixels[(y * cornerMatSize) + x] > 0)
                            {
                                _xMaxVals.Add(x);
                                pxCount++;
                                break;
                            }
                        }
                    }

                    pxCount = 0;
                    for (int x = (int)((cornerMatSize - 1) * 0.65f); x >= 0; x--)
                    {
                        for (int y = (int)((cornerMatSize - 1) * 0.65f); y >= 0 && pxCount < maxPixelCount; y--)
                        {
                            if (_cornerMatPixels[(y * cornerMatSize) + x] > 0)
                            {
                                _yMaxVals.Add(y);
                                pxCount++;
                                break;
                            }
                        }
                    }

                    if (_xMaxVals.Count == 0)
                    {
                        xMax = _cornerAdjustment;
                    }
                    else
                    {
                        xMax = BoardFinderUtilities.GetMedianInt(_xMaxVals.ToArray(), _xMaxVals.Count);
                    }

                    if (_yMaxVals.Count == 0)
                    {
                        yMax = _cornerAdjustment;
                    }
                    else
                    {
                        yMax = BoardFinderUtilities.GetMedianInt(_yMaxVals.ToArray(), _yMaxVals.Count);
                    }

                    return new Point((xMax - _cornerAdjustment) + corner.x, (yMax - _cornerAdjustment) + corner.y);
            }

            // Any direction without a case returns the input corner unchanged.
            return  corner;
        }

        /// <summary>
        /// Needs a binary single-channel source; if no contour is in range or its simplified hull
        /// does not have exactly four vertices, the input corner is returned unchanged.
        /// </summary>
        private Point getCorrectedCornerFromConvexHull(Mat source, Point corner, CornerDirection cornerDirection)
        {
            // Find the contours for the source mat and select the first one within the defined area limits.
            _contours.Clear();

            MatOfPoint2f poly = new MatOfPoint2f();
            MatOfPoint polyOut = null;

            // Only outer contours are returned, so holes inside the shape do not compete with it.
            Imgproc.findContours(source, _contours, new Mat(), Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_TC89_KCOS);

            int contourSize = _contours.Count;

            // Stops at the first contour whose area lies inside the limits, so the result depends
            // on findContours' ordering when several qualify.
            for (int contourIndex = 0; contourIndex < contourSize; contourIndex++)
            {
                double contourArea = Imgproc.contourArea(_contours[contourIndex]);

                if (contourArea < _cornerContourMinArea || contourArea > _cornerContourMaxArea)
                {
                    continue;
                }
                else
                {
                    polyOut = _contours[contourIndex];
                    break;
                }
            }

            if (polyOut != null)
            {
                MatOfInt hull = new MatOfInt();
                // Default convexHull output is indices into polyOut rather than coordinates, so
                // the vertices are fetched one by one below.
                Imgproc.convexHull(polyOut, hull);

                var hLen = hull.rows();

                if (_hullIntArray.Length < hLen)
                {
                    System.Array.Resize(ref _hullIntArray, hLen);
                }

                // Only the first hLen entries are meaningful; the array can be longer from an
                // earlier, larger hull.
                Utils.copyFromMat(hull, _hullIntArray);

                Point[] hullPoints = new Point[hLen];

                var point = new int[2];

                for (int hIndex = 0; hIndex < hull.rows(); hIndex++)
                {
                    // polyOut holds integer point pairs, so each index yields an x and a y in the
                    // two-element buffer.
                    polyOut.get(_hullIntArray[hIndex], 0, point);
                    hullPoints[hIndex] = new Point(point[0], point[1]);
                }

                poly.fromArray(hullPoints);
                // Simplifies in place; a rectangle-like hull reduces to four vertices, which the
                // check below requires.
                Imgproc.approxPolyDP(poly, poly, _cornerHullPolyTolerance, true);
            }


            // An empty poly from a missing contour has zero rows and fails this test too.
            if (poly.rows() == 4)
            {
                // Fills _correctedSortedCorners in the fixed order BoardUtils.SortCorners defines,
                // which the index choices below depend on.
                BoardUtils.SortCorners(ref _correctedSortedCorners, poly);

                switch (cornerDirection) 
                {
                    case CornerDirection.TL:
                        // Each case takes x from one sorted vertex and y from another, then shifts
                        // both by -_cornerAdjustment plus the input corner to turn patch
                        // coordinates into square coordinates.
                        return new Point((_correctedSortedCorners[3].x - _cornerAdjustment) + corner.x, (_correctedSortedCorners[1].y) - _cornerAdjustment + corner.y);

                    case CornerDirection.TR:
                        return new Point((_correctedSortedCorners[2].x - _cornerAdjustment) + corner.x, (_correctedSortedCorners[0].y) - _cornerAdjustment + corner.y);

                    case CornerDirection.BR:
                        return new Point((_correctedSortedCorners[1].x - _cornerAdjustment) + corner.x, (_correctedSortedCorners[3].y) - _cornerAdjustment + corner.y);

                    case CornerDirection.BL:
                        return new Point((_correctedSortedCorners[0].x - _cornerAdjustment) + corner.x, (_correctedSortedCorners[2].y) - _cornerAdjustment + corner.y);
                }
            }

            // Reached when no four-vertex shape was found or the direction has no case.
            return corner;
        }
    }
}
