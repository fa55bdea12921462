/*
 * Names the board corners, the board grid sizes and the board surface types used in board finding.
 */
using System;
using OpenCVForUnity.CoreModule;
using PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
	public enum CornerDirection
	{
		TL,
		TR,
		BR,
		BL
	}

	public enum GameBoardSize
	{
		Square3x3,
		Square10x10,
		Square13x13,
		Square13x13_Sinatra,
		Square13x13_original,
		Square20x20,
		GoldieBlue,
		SquareMoldFinalv1_13x13
	}

	public enum GameBoardType
	{
		physicalBlack,
		physicalWhite,
		physicalWoodBrownDark,
		GoldieBlue
	}
}

namespace PelvaNix.Bloxels.Capture.Bloxels2.Environment
{
	/// <summary>
	/// A second CornerDirection with the same members in another namespace. It is a distinct type,
	/// so converting between the two needs a cast.
	/// </summary>
	public enum CornerDirection
	{
		TL,
		TR,
		BR,
		BL
	}
}
