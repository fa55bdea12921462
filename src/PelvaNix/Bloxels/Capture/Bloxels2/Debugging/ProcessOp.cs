/*
 * Enumerates debug views of the image-processing stages, grouped by name prefix. Members take
 * implicit sequential values starting at None = 0, so inserting a member shifts every later value,
 * and any number stored for a later member then points at a different view.
 */
using PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding;
using PelvaNix.Bloxels.Capture.Bloxels2.Environment;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.Debugging
{
	public enum ProcessOp
	{
		/// <summary>
		/// None is 0 and is also the enum's default value.
		/// </summary>
		None,
		CameraMat,
		BrightnessMask,
		FinalCorners,
		/// <summary>
		/// The edge views run left, top, right, bottom, while the per-corner groups below run TL,
		/// TR, BR, BL.
		/// </summary>
		GrayEdgeLeft,
		GrayEdgeTop,
		GrayEdgeRight,
		GrayEdgeBottom,
		FloodLeft,
		FloodTop,
		FloodRight,
		FloodBottom,
		FinalLeft,
		FinalTop,
		FinalRight,
		FinalBottom,
		CornerProcess_Warped,
		/// <summary>
		/// Each per-corner group lists TL, TR, BR, BL, the same order as CornerDirection.
		/// </summary>
		CornerProcessClahe_TL,
		CornerProcessClahe_TR,
		CornerProcessClahe_BR,
		CornerProcessClahe_BL,
		CornerProcess_TL,
		CornerProcess_TR,
		CornerProcess_BR,
		CornerProcess_BL,
		CornerProcessBinary_TL,
		CornerProcessBinary_TR,
		CornerProcessBinary_BR,
		CornerProcessBinary_BL,
		Corner_CombinedThresh,
		Corner_SmoothEdge,
		Corner_CombinedMorph,
		Corner_Flood,
		Corner_LeftEgdeMorph,
		Corner_TopEgdeMorph,
		Corner_RightEgdeMorph,
		Corner_BottomEgdeMorph,
		Corner_LeftEgdeSobel,
		Corner_TopEgdeSobel,
		Corner_RightEgdeSobel,
		Corner_BottomEgdeSobel,
		Corner_LeftEgdeThresh,
		Corner_TopEgdeThresh,
		Corner_RightEgdeThresh,
		Corner_BottomEgdeThresh,
		GridPre_CvtGray,
		GridPre_WindowClahe,
		GridPre_GaussBlur,
		GridPre_SobelGrayXScaled,
		GridPre_SobelGrayYScaled,
		GridPre_AddWeighted,
		GridPre_NoiseThreshold,
		GridPre_MorphOps,
		GridPre_Sharpen,
		GridPre_Laplace,
		GridPre_Subtraction,
		GridPre_DTCvtGray,
		GridPre_DistTransform,
		CenterMass_FloodFill,
		PolygonHull_MatToProcess,
		PolygonHull_Contours,
		GridVerify_WarpedMat,
		GridVerify_WarpedClahe,
		GridVerify_DisplayX,
		GridVerify_DisplayY,
		GridVerify_AddWeighted,
		GridVerify_ThreshBinary,
		GridVerify_LineMat,
		Color_HSVMatPre,
		Blank_Mask,
		OpenCVWhiteBalanceMat,
		// Classification Pre-Process Visualization
		ClassificationGridMat,  // Full - Color
		ClassificationGridMatB, // Blue
		ClassificationGridMatG, // Green
		ClassificationGridMatR  // Red
	}
}
