/*
 * Draws capture overlays onto an OpenCV Mat in place: either a closed four-sided outline through
 * the board corners or short corner brackets along a quadrilateral's edges. Each public method has
 * a List and an array overload with the same behavior, and only the first four points are read.
 * The static segments hold the last outline drawn and are shared by both outline overloads.
 */
using UnityEngine;
using System.Collections.Generic;
using PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding;

using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;

public class DiscoUI {
	static LineSegment topBaseExtended;
	static LineSegment rightLegExtended;
	static LineSegment bottomBaseExtended;
	static LineSegment leftLegExtended;

	public static void DrawBoardOutline(ref Mat displayMat, ref List<Point> corners, Scalar color) {
		// Edges join corners 0, 1, 2, 3 and back to 0, so the points must be in order around the
		// board; any other order draws crossing lines.
		topBaseExtended = new LineSegment(corners[0], corners[1]);
		rightLegExtended = new LineSegment(corners[1], corners[2]);
		bottomBaseExtended = new LineSegment(corners[2], corners[3]);
		leftLegExtended = new LineSegment(corners[3], corners[0]);
		topBaseExtended.Draw(ref displayMat, color, 3);
		rightLegExtended.Draw(ref displayMat, color, 3);
		bottomBaseExtended.Draw(ref displayMat, color, 3);
		leftLegExtended.Draw(ref displayMat, color, 3);
	}

	public static void DrawBoardOutline(ref Mat displayMat, ref Point[] corners, Scalar color) {
		topBaseExtended = new LineSegment(corners[0], corners[1]);
		rightLegExtended = new LineSegment(corners[1], corners[2]);
		bottomBaseExtended = new LineSegment(corners[2], corners[3]);
		leftLegExtended = new LineSegment(corners[3], corners[0]);
		topBaseExtended.Draw(ref displayMat, color, 3);
		rightLegExtended.Draw(ref displayMat, color, 3);
		bottomBaseExtended.Draw(ref displayMat, color, 3);
		leftLegExtended.Draw(ref displayMat, color, 3);
	}

	public static void DrawGridCorners(ref Mat theMat, ref Point[] gridCorners, Scalar lineColor, float percentLength = 0.075f, int thickness = 1) {
		for (int i = 0; i < 4; i++) {
			var startPoint = gridCorners[i];
			// The modulo wraps the last edge from corner 3 back to corner 0.
			var EndPoint = gridCorners[(i + 1) % 4];
			DrawPartialLinesFromEndPoints(ref theMat, startPoint, EndPoint, lineColor, percentLength, thickness);
		}
	}

	public static void DrawGridCorners(ref Mat theMat, ref List<Point> gridCorners, Scalar lineColor, float percentLength = 0.075f, int thickness = 1) {
		for (int i = 0; i < 4; i++) {
			var startPoint = gridCorners[i];
			var EndPoint = gridCorners[(i + 1) % 4];
			DrawPartialLinesFromEndPoints(ref theMat, startPoint, EndPoint, lineColor, percentLength, thickness);
		}
	}

	static void DrawPartialLinesFromEndPoints(ref Mat theMat, Point startPoint, Point EndPoint, Scalar lineColor, float percentLength = 0.075f, int thickness = 1) {
		DrawPartialLineFromPoint(ref theMat, startPoint, EndPoint, lineColor, percentLength, thickness);
		// Drawing from both ends puts a tick at each end of this edge, and together with the
		// adjacent edge's tick each corner shows an L-shaped bracket.
		DrawPartialLineFromPoint(ref theMat, EndPoint, startPoint, lineColor, percentLength, thickness);
	}

	static void DrawPartialLineFromPoint(ref Mat theMat, Point startPoint, Point EndPoint, Scalar lineColor, float percentLength = 0.075f, int thickness = 1) {
		// Moves percentLength of the way toward EndPoint; from (0,0) to (200,0) at 0.075, the tick
		// ends at (15,0).
		var partialEndPoint = new Point(startPoint.x + ((EndPoint.x - startPoint.x) * percentLength), startPoint.y + ((EndPoint.y - startPoint.y) * percentLength));
		Imgproc.line(theMat, startPoint, partialEndPoint, lineColor, thickness);
	}
}
