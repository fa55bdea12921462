/*
 * Checks and orders the four corners of a detected board quad and derives related geometry from
 * them. SortCorners places points as top-left, top-right, bottom-right, bottom-left around their
 * centroid, then rotates that order by two when ProcessorEnvironment.FlipCamera is set.
 * VerifyQuadAndSortCorners relies on the rotation that call leaves in static state. SortCorners
 * and ExtendCorners reuse static buffers and Mats, so each call overwrites the previous call's
 * scratch data.
 */
using System.Collections.Generic;
using System.Linq;
using OpenCVForUnity.CoreModule;
using PelvaNix.Bloxels.Capture.Bloxels2.Environment;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UtilsModule;
using UnityEngine;
using Mat = OpenCVForUnity.CoreModule.Mat;
using Point = OpenCVForUnity.CoreModule.Point;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
	public class BoardUtils
	{
		 private const int CORNER_ROTATIONS_FOR_FLIP = 2;

        /// <summary>
        /// Set to 0 or 2 by every SortCorners call and read by VerifyQuadAndSortCorners right after
        /// it, so the edge checks use the positions before rotation.
        /// </summary>
        private static int rotateFlippedCornersBy = CORNER_ROTATIONS_FOR_FLIP;

		private static float[] _CurrentPoint = new float[2];
		private static Point[] _CornerBuffer = 
		{
			new Point(0,0),
			new Point(0,0),
			new Point(0,0),
			new Point(0,0)
		};

		private static Vector3 _tlCornerPosition;
		private static Size _resolution;

		/// <summary>
		/// Rejects the quad when any corner lies within 3 pixels of the frame edge it faces. The
		/// list must already be ordered top-left, top-right, bottom-right, bottom-left, because
		/// each index is tested only against its own two edges.
		/// </summary>
		public static bool VerifyQuad(ref List<Point> cornersToSort, Size previewFrame)
		{
			if (cornersToSort[0].x < 3 || cornersToSort[1].x > (previewFrame.width - 3) || cornersToSort[2].x > (previewFrame.width - 3) || cornersToSort[3].x < 3)
				return false;
			if (cornersToSort[0].y < 3 || cornersToSort[1].y < 3 || cornersToSort[2].y > (previewFrame.height - 3) || cornersToSort[3].y > (previewFrame.height - 3))
				return false;
			return true;
		}

		public static bool VerifyQuadAndSortCorners(Size resolution, ref MatOfPoint2f finalPolyPoints, ref Point[] cornersToSort)
		{
			_resolution = resolution;
			if (finalPolyPoints.rows() != 4)
				return false;

			SortCorners(ref cornersToSort, finalPolyPoints);
			// Indices are offset by the rotation SortCorners just applied, so with a flip of 2,
			// index 2 holds the original top-left and is still tested against the left and top
			// edges.
			if (cornersToSort[rotateFlippedCornersBy % 4].x < 3 || cornersToSort[(1+rotateFlippedCornersBy) % 4].x > (_resolution.width - 3) || cornersToSort[(2+rotateFlippedCornersBy) % 4].x > (_resolution.width - 3) || cornersToSort[(3+rotateFlippedCornersBy) % 4].x < 3)
				return false;
			if (cornersToSort[rotateFlippedCornersBy % 4].y < 3 || cornersToSort[(1+rotateFlippedCornersBy) % 4].y < 3 || cornersToSort[(2+rotateFlippedCornersBy) % 4].y > (_resolution.height - 3) || cornersToSort[(3+rotateFlippedCornersBy) % 4].y > (_resolution.height - 3))
				return false;

			return true;
		}

		public static void SortCorners(ref Point[] cornersToReturn, MatOfPoint2f cornersMat)
		{
			for (int i = 0; i < 4; ++i) {
				cornersMat.get(i, 0, _CurrentPoint); // NOTE: Expects float points
				_CornerBuffer[i].x = _CurrentPoint[0];
				_CornerBuffer[i].y = _CurrentPoint[1];
			}

			// Each point is placed by which side of the centroid it falls on; x or y equal to the
			// centroid counts as right or bottom. Example: (10,10),(100,12),(98,90),(12,88) give
			// centroid (55,50) and fill slots 0 to 3 in order. If two points share a quadrant, the
			// later one wins, and the unfilled slot keeps what the caller's array held.
			Point center = FindCenterOfPoints(_CornerBuffer);
			for (int i = 0; i < 4; i++)
			{
				if (_CornerBuffer[i].x < center.x)
				{
					if (_CornerBuffer[i].y < center.y)
					{
						cornersToReturn[0].x = _CornerBuffer[i].x;
						cornersToReturn[0].y = _CornerBuffer[i].y;
					}
					else
					{
						cornersToReturn[3].x = _CornerBuffer[i].x;
						cornersToReturn[3].y = _CornerBuffer[i].y;
					}
				}
				else
				{
					if (_CornerBuffer[i].y < center.y)
					{
						cornersToReturn[1].x = _CornerBuffer[i].x;
						cornersToReturn[1].y = _CornerBuffer[i].y;	
					}
					else
					{
						cornersToReturn[2].x = _CornerBuffer[i].x;
						cornersToReturn[2].y = _CornerBuffer[i].y;	
					}
				}
			}

			#region Flip Rotation

            // The sorted result is copied into the buffer first because the rotation reads from it
            // while overwriting cornersToReturn. With 2, slot 0 gets the old bottom-right, 1 the
            // bottom-left, 2 the top-left and 3 the top-right.
            rotateFlippedCornersBy = 0;
            for (int i = 0; i < 4; i++)
            {
                _CornerBuffer[i].x = cornersToReturn[i].x;
                _CornerBuffer[i].y = cornersToReturn[i].y;
            }
            if (ProcessorEnvironment.FlipCamera)
            {
                rotateFlippedCornersBy = CORNER_ROTATIONS_FOR_FLIP;
                for (int i = 0; i < 4; i++)
                {
                    cornersToReturn[i].x = _CornerBuffer[(i + rotateFlippedCornersBy) % 4].x;
                    cornersToReturn[i].y = _CornerBuffer[(i + rotateFlippedCornersBy) % 4].y;
                }
            }

			#endregion
		}

		/// <summary>
		/// Expects [0] = top left, [1] = top right, [2] = bottom right, [3] = bottom left
		/// </summary>
		public static Point FindCenterOfPoints(List<Point> corners)
		{
			Point p1 = corners[0];
			Point p2 = corners[1];
			Point p3 = corners[2];
			Point p4 = corners[3];
			double centerX = (p1.x + p2.x + p3.x + p4.x) / 4;
			double centerY = (p1.y + p2.y + p3.y + p4.y) / 4;
			return new Point(centerX, centerY);
		}

		/// <summary>
		/// Expects [0] = top left, [1] = top right, [2] = bottom right, [3] = bottom left
		/// </summary>
		public static Point FindCenterOfPoints(Point[] corners)
		{
			Point p1 = corners[0];
			Point p2 = corners[1];
			Point p3 = corners[2];
			Point p4 = corners[3];
			double centerX = (p1.x + p2.x + p3.x + p4.x) / 4;
			double centerY = (p1.y + p2.y + p3.y + p4.y) / 4;
			return new Point(centerX, centerY);
		}

		/// <summary>
		/// For Tilt correction, compare the top and bottom edge lengths and find the ratio that tells us how distorted it is.
		/// </summary>
		/// <returns>ROI OFFSET</returns>
		public static float ComputeROIOffset(ref Point[] corners, float blockHeight)
		{
			// Example: a top edge of 80 and a bottom edge of 100 give a ratio of 0.2, which with
			// blockHeight 10 yields 2. A longer top edge gives a negative offset, and a zero
			// bottom edge gives an infinite or NaN result rather than an exception.
			Point p1 = corners[0];
			Point p2 = corners[1];
			Point p3 = corners[2];
			Point p4 = corners[3];

			// Lengths of the top edge and the bottom edge.
			float topEdgeLength = Mathf.Sqrt(Mathf.Pow((float)(p1.x - p2.x), 2) + Mathf.Pow((float)(p1.y - p2.y), 2));
			float bottomEdgeLength = Mathf.Sqrt(Mathf.Pow((float)(p4.x - p3.x), 2) + Mathf.Pow((float)(p4.y - p3.y), 2));
			float tiltRatio = 1 - topEdgeLength / bottomEdgeLength; //the tilt done in the image appears to make the top appear smaller than the bottom, so this is what we get
			return tiltRatio * blockHeight; // blockHeight needed because roi scaling must mirror grid size
		}

		public static Point[] GetInversePerspectiveCorners(Point[] sortedCorners, Mat inversePerspectiveTransform)
		{
			double[] corners2List = { sortedCorners[0].x, sortedCorners[0].y,
				sortedCorners[1].x, sortedCorners[1].y,
				sortedCorners[2].x, sortedCorners[2].y,
				sortedCorners[3].x, sortedCorners[3].y};
			// The corners go into a 4x1 two-channel float Mat because perspectiveTransform treats
			// each element as one point. Both Mats are newly allocated on every call.
			Mat cornersMat = new Mat(4, 1, CvType.CV_32FC2);

			cornersMat.put(0, 0, corners2List);

			var cornersList = new List<Point>(4);

			Mat outputMat = new Mat(4, 1, CvType.CV_32FC2);
			Core.perspectiveTransform(cornersMat, outputMat, inversePerspectiveTransform);
			Converters.Mat_to_vector_Point(outputMat, cornersList);
			return cornersList.ToArray();
		}

		public static Point[] ExtendCorners(Point[] sortedCorners, float boardCenterToExtendedCorner, float boardCenterToGridCorner)
		{
			_diagonal02[0] = sortedCorners[0].x;
			_diagonal02[1] = sortedCorners[0].y;
			_diagonal02[2] = sortedCorners[2].x;
			_diagonal02[3] = sortedCorners[2].y;
			_diagonal13[0] = sortedCorners[1].x;
			_diagonal13[1] = sortedCorners[1].y;
			_diagonal13[2] = sortedCorners[3].x;
			_diagonal13[3] = sortedCorners[3].y;
			// The crossing of diagonals 0-2 and 1-3 is where the centre of the flat board projects
			// to in the image.
			ComputeIntersectNonAlloc(_diagonal02, _diagonal13, _Center);

			var extendedBoardCorners = new List<Point>(4);
			int h = 0;
			for (int i = 0; i < 4; i++)
			{
				_CornersPerspective[h] = sortedCorners[i].x;
				_CornersPerspective[h + 1] = sortedCorners[i].y;
				h += 2;
			}

			// A 2x2 square around that point, listed in the same corner order, is mapped onto the
			// sorted corners. The resulting transform sends square space to image space, and the
			// square's centre lands on the diagonal crossing.
			_CornersSquare[0] = _Center.x - 1;
			_CornersSquare[1] = _Center.y - 1;
			_CornersSquare[2] = _Center.x + 1;
			_CornersSquare[3] = _Center.y - 1;
			_CornersSquare[4] = _Center.x + 1;
			_CornersSquare[5] = _Center.y + 1;
			_CornersSquare[6] = _Center.x - 1;
			_CornersSquare[7] = _Center.y + 1;

			_SquareMat.put(0, 0, _CornersSquare);
			_CornerMatPerspective.put(0, 0, _CornersPerspective);

			var perspectiveTransform = Imgproc.getPerspectiveTransform(_SquareMat, _CornerMatPerspective);

			// Scaling the square about its centre and passing it through the same transform pushes
			// each corner outward along the board's own perspective. For example, 1.25 over 1.0
			// moves each corner a quarter further out in board space, and a factor of 1 returns
			// the input corners.
			float scalingFactor = boardCenterToExtendedCorner / boardCenterToGridCorner;

			_CornersSquare[0] = _Center.x - scalingFactor;
			_CornersSquare[1] = _Center.y - scalingFactor;
			_CornersSquare[2] = _Center.x + scalingFactor;
			_CornersSquare[3] = _Center.y - scalingFactor;
			_CornersSquare[4] = _Center.x + scalingFactor;
			_CornersSquare[5] = _Center.y + scalingFactor;
			_CornersSquare[6] = _Center.x - scalingFactor;
			_CornersSquare[7] = _Center.y + scalingFactor;

			_SquareMat.put(0, 0, _CornersSquare);

			Core.perspectiveTransform(_SquareMat, _CornerMatPerspective, perspectiveTransform);
			Converters.Mat_to_vector_Point(_CornerMatPerspective, extendedBoardCorners);
			return extendedBoardCorners.ToArray();
		}		
	

		private static double[] _diagonal02 = new double[4];
		private static double[] _diagonal13 = new double[4];
		 private static Point _Center = new Point(0, 0);

		/// <summary>
		/// Determinant form of the intersection of the line through (x1,y1)-(x2,y2) with the line
		/// through (x3,y3)-(x4,y4). Parallel lines make d zero and the coordinates infinite or NaN.
		/// The result is written into the passed Point, so no Point is allocated.
		/// </summary>
		public static void ComputeIntersectNonAlloc(double[] a, double[] b, Point result)
		{
			double x1 = a[0], y1 = a[1], x2 = a[2], y2 = a[3];
			double x3 = b[0], y3 = b[1], x4 = b[2], y4 = b[3];

			float d = (float)(x1 - x2) * (float)(y3 - y4) - (float)(y1 - y2) * (float)(x3 - x4);
			result.x = (((x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4)) / d);
			result.y = (((x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4)) / d);
		}

		private static double[] _CornersPerspective = new double[8];
		private static double[] _CornersSquare = new double[8];
		private static Mat _SquareMat = new Mat(4,1,CvType.CV_32FC2);
		private static Mat _CornerMatPerspective = new Mat(4,1,CvType.CV_32FC2);
		
	}
}
