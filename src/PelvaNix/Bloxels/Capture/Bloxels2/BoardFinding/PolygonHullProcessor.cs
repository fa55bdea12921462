/*
 * Finds the board outline in a binary image by picking the largest contour whose area lies between
 * a fixed minimum and 95% of the frame. It then takes that contour's convex hull and simplifies
 * the hull to a closed polygon. Process returns null when no contour qualifies. Otherwise it
 * returns the same reused MatOfPoint2f on every call, so the next call overwrites points a caller
 * still holds.
 */
using UnityEngine;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
    public class PolygonHullProcessor
    {
        List<MatOfPoint> _contours;

        int[] _hullIntArray;

        MatOfPoint2f _finalPolyPoints;
        MatOfPoint _bestContour;

        int _minArea = 8000, _maxArea = 900000;
        double _polyTolerance = 15;

        public PolygonHullProcessor()
        {
            Init();
        }

        public void Init()
        {
            _contours = new List<MatOfPoint>(128);

            _hullIntArray = new int[64];

            _finalPolyPoints = new MatOfPoint2f();
            _bestContour = new MatOfPoint();
        }

        public MatOfPoint2f Process(Mat matToProcess)
        {
            // Upper bound keeps out contours covering nearly the whole frame; for 640x480 it is
            // (int)(307200 * 0.95) = 291840.
            _maxArea = (int)((matToProcess.rows() * matToProcess.cols()) * 0.95);
            _contours.Clear();
            // Reset to an empty Mat so the rows() check below sees zero rows when no contour on
            // this call qualifies.
            _bestContour = new MatOfPoint();
            //Get the edges of the acrylic board in grayscale
            Imgproc.findContours(matToProcess, _contours, new Mat(), Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_TC89_KCOS);
            int contourCount = _contours.Count;

            //Find the largest contour whose area lies within the allowed bounds
            int currentBest = 0;
            for (int c = 0; c < contourCount; c++)
            {
                int currentArea = (int)Imgproc.contourArea(_contours[c]);
                // Strict greater-than keeps the first of several equally sized contours.
                if (currentArea > currentBest && currentArea >= _minArea && currentArea <= _maxArea)
                {
                    currentBest = currentArea;
                    _bestContour = _contours[c];
                }
            }

            if (_bestContour.rows() == 0)
            {
                return null;
            }

            MatOfInt returnedHull = new MatOfInt();
            Imgproc.convexHull(_bestContour, returnedHull);

            int returnedHullLength = returnedHull.rows();
            if (_hullIntArray.Length < returnedHullLength)
                System.Array.Resize(ref _hullIntArray, returnedHullLength);

            // convexHull yields indices into the contour, not coordinates; only the first
            // returnedHullLength entries are read below.
            Utils.copyFromMat(returnedHull, _hullIntArray);

            Point[] returnedPointArray = new Point[returnedHullLength];
            int[] tempIntArray = new int[2];

            for (int cornerI = 0; cornerI < returnedHullLength; cornerI++)
            {
                Point tempPoint = new Point();

                _bestContour.get(_hullIntArray[cornerI], 0, tempIntArray);
                tempPoint.x = tempIntArray[0];
                tempPoint.y = tempIntArray[1];

                //Add the points from the list to an array for a Poly Hull
                returnedPointArray[cornerI] = tempPoint;
            }

            //Make a Poly Hull surrounding the game board and
            //and reduce the number of points if necessary
            _finalPolyPoints.fromArray(returnedPointArray);
            // Closed-polygon simplification in place, allowing up to 15 pixels of deviation, so a
            // hull with many points collapses to a few corners.
            Imgproc.approxPolyDP(_finalPolyPoints, _finalPolyPoints, _polyTolerance, true);
            return _finalPolyPoints;
        }
    }
}
