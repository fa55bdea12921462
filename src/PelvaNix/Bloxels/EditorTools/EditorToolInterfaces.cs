/*
 * Declares editor tool callback contracts: capture delivering raw block color bytes, adjustment
 * buttons and interaction modes, and brush selection. Also declares delegates for color, register,
 * bay and asset changes.
 */
using UnityEngine.UI;
using PelvaNix.Bloxels.EditorTools.CharacterTools;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Drawing;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
	/// <summary>
	/// Shares its name with ICaptureListener in the Editor2 namespace but is a different type with
	/// a different callback. Which one a file gets depends on its using directives.
	/// </summary>
	public interface ICaptureListener
	{
		void OnCaptureComplete(byte[] blockColors);
	}

	public interface IAdjustmentToolListener
	{
		void OnCapturePressed();
		void OnDeletePressed();
		void OnUndoPressed();
		void OnRedoPressed();
		void OnCopyPressed();
		void OnPastePressed();
		void OnNudgeUpPressed();
		void OnNudgeRightPressed();
		void OnNudgeDownPressed();
		void OnNudgeLeftPressed();
		void OnFlipHorizontalPressed();
		void OnFlipVerticalPressed();
	}

	public interface IAdjustmentToolsController
	{
		void OnInteractionClickToSelect(AdjustmentTool tool);
		void OnInteractionClickSingleUse(AdjustmentTool tool);
		void OnInteractionPressAndHold(AdjustmentTool tool);
		void OnInteractionRelease(AdjustmentTool tool);
	}

	public interface IBrushSizeListener
	{
		void SetBrush(Brush brush);
	}

	public delegate void HandleColorSelected(IColorPicker picker);
	public delegate void HandleRegisterSelected(ColorRegisterBay register);
	public delegate void HandleBayColorChange(ColorRegisterBay bay);
	public delegate void HandleAssetChanged(Asset asset);
}
