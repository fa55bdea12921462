using System;
using UnityEngine;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
	public class LineSegment
	{
		public const double EPSILON = 0.000001;

        public double x1;
        public double y1;
        public double x2;
        public double y2;
        public Point start, end;
        public double length;
        public double slope;

        /// <summary>
        /// This constructor leaves length and slope at 0. Only the Point constructor computes them.
        /// </summary>
        public LineSegment(double _startX, double _startY, double _endX, double _endY)
        {
            x1 = _startX; y1 = _startY; x2 = _endX; y2 = _endY;
            start = new Point(x1, y1);
            end = new Point(x2, y2);
        }

        public LineSegment() : this(0f, 0f, 0f, 0f) {}

        public LineSegment(Point _start, Point _end)
        {
            start = _start;
            end = _end;

            x1 = _start.x;
            y1 = _start.y;

            x2 = _end.x;
            y2 = _end.y;

            length = GetLength(this);
            slope = GetSlope(this);
        }

        public LineSegment Clone()
        {
            // The clone is made through the coordinate constructor, so its length and slope are 0.
            return new LineSegment(x1, y1, x2, y2);
        }          
        
        //Draw the LineSegment on the mat that's passed in
        public void Draw(ref Mat _displayMat, Scalar _color, int _thickness = 1)
        {
            Imgproc.line(_displayMat, start,end, _color, _thickness);
        }

        public override string ToString()
        {
            return "{" + start?.ToString() + ", " + end?.ToString() + "}";
        }

        //Get Euclidean length of line segment
        public static double GetLength(LineSegment line)
        {
            //Euclidean distance between points
            return Math.Sqrt(Math.Pow(line.x2 - line.x1, 2.0) + Math.Pow(line.y2 - line.y1, 2.0));
        }                  
        
        //Find line slope.  Representation is dictated by use-case.
        public static double GetSlope(LineSegment line)
        {
            // Vertical lines give infinity or NaN, not an exception.
            return (line.y2 - line.y1) / (line.x2 - line.x1);
        }

        //The bounding box is returned as its minimum corner followed by its maximum corner
        public Point[] GetBoundingBox()
        {
            return new Point[] 
            {
               new Point(Math.Min(start.x, end.x), Math.Min(start.y, end.y)),
               new Point(Math.Max(start.x, end.x), Math.Max(start.y, end.y))
            };
        }

        //Adapted from http://stackoverflow.com/a/3838357
        public static double CrossProduct(Point a, Point b)
        {
            // This is the z part of the 2D cross product. A positive value means b lies
            // counter-clockwise from a.
            return (a.x * b.y) - (b.x * a.y);
        }      
        
        //Two bounding boxes intersect if the left edge of the first box is left of the right edge of the second box, and vice versa
        public static bool DoBoundingBoxesIntersect(Point[] a, Point[] b)
        {
            return a[0].x <= b[1].x && a[1].x >= b[0].x && a[0].y <= b[1].y && a[1].y >= b[0].y;
        }
        //Inclusive test of whether one Point target is on line segment between start and end.
        public static bool IsPointOnLine(LineSegment a, Point b)
        {
            // Moving the segment to the origin lets a single cross product decide which side of
            // the line the point is on.
            LineSegment aTmp = new LineSegment(new Point(0, 0), new Point(a.end.x - a.start.x, a.end.y - a.start.y));

            Point bTmp = new Point(b.x - a.start.x, b.y - a.start.y);

            //Credit: http://stackoverflow.com/a/3842157
            double r = CrossProduct(aTmp.end, bTmp);

            // This tests for a point on the infinite line through the segment, not on the segment
            // itself. DoLinesIntersect adds the bounding-box test for that.
            return Math.Abs(r) < EPSILON;
        }
        //Tests whether Point a falls on the right side of line.
        public static bool IsPointRightOfLine(LineSegment a, Point b)
        {
            LineSegment aTmp = new LineSegment(new Point(0, 0), new Point(a.end.x - a.start.x, a.end.y - a.start.y));

            Point bTmp = new Point(b.x - a.start.x, b.y - a.start.y);

            //Credit: http://stackoverflow.com/a/3842157
            double r = CrossProduct(aTmp.end, bTmp);

            // In image coordinates, where y grows downward, the sign tells which side the point is
            // on.
            return r < 0;
        }

        //Tests whether line segment b touches or crosses line a.
        public static bool LineSegmentTouchesOrCrossesLine(LineSegment a, LineSegment b)
        {
            return IsPointOnLine(a, b.start)
            || IsPointOnLine(a, b.end)
            || IsPointRightOfLine(a, b.start) ^ IsPointRightOfLine(a, b.end);
        }

        //Credit: http://stackoverflow.com/a/16725715
        public static bool DoLinesIntersect(LineSegment a, LineSegment b)
        {
            Point[] box1 = a.GetBoundingBox();
            Point[] box2 = b.GetBoundingBox();

            // All three tests are needed. The two touch-or-cross tests alone accept collinear
            // segments that do not overlap.
            return DoBoundingBoxesIntersect(box1, box2)
                && LineSegmentTouchesOrCrossesLine(a, b)
                && LineSegmentTouchesOrCrossesLine(b, a);
        }

        //Note: assumes colinear.
        private static bool IsRightEnd(double x, LineSegment l)
        {
            return x >= l.start.x && x >= l.end.x;
        }

        //Test whether the bend formed by three points is a left bend
        public static bool IsLeftBend(Point i, Point j, Point k)
        {
            Point p = new Point(i.x, i.y);
            Point q = new Point(j.x, j.y);
            Point r = new Point(k.x, k.y);

            q.x -= p.x;
            r.x -= p.x;
            q.y -= p.y;
            r.y -= p.y;

            LineSegment qp = new LineSegment(new Point(0, 0), q);
            r.x -= q.x;
            r.y -= q.y;

            return !(IsPointRightOfLine(qp, r) || IsPointOnLine(qp, r));
        }
    }
}
