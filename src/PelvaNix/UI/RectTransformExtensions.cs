using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.UI
{
	public static class RectTransformExtensions
	{
		/// <summary>
		/// Shared static buffers avoid allocations; this makes these methods unsafe to call from
		/// other threads or re-entrantly.
		/// </summary>
		private static readonly Vector3[] _quadCornerBuffer = new Vector3[4];
		private static List<Canvas> _canvasComponentBuffer = new List<Canvas>(4);

		/// <summary>
		/// Returns the screen space rect of this RectTransform
		/// relative to the given camera.
		/// </summary>
		public static Rect RectTransformToScreenRect(this RectTransform rectTransform, Camera eventCamera)
		{
			var cornerBuffer = _quadCornerBuffer;
			rectTransform.GetWorldCorners(cornerBuffer);
			// Corner 0 is bottom-left and corner 2 is top-right; a rotated rect gives only the box
			// between those two corners.
			var min = RectTransformUtility.WorldToScreenPoint(eventCamera, cornerBuffer[0]);
			var max = RectTransformUtility.WorldToScreenPoint(eventCamera, cornerBuffer[2]);

			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}

		/// <summary>
		/// Returns the viewport space rect of this RectTransform
		/// relative to the given camera.
		/// </summary>
		public static Rect RectTransformToViewportRect(this RectTransform rectTransform, Camera camera)
		{
			var cornerBuffer = _quadCornerBuffer;
			rectTransform.GetWorldCorners(cornerBuffer);
			var min = camera.WorldToViewportPoint(cornerBuffer[0]);
			var max = camera.WorldToViewportPoint(cornerBuffer[2]);

			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}

		/// <summary>
		/// Converts the given screen rect into local-space coordinates
		/// relative to this transform's parent's rect transform.
		/// </summary>
		public static Rect ScreenRectToLocalRect(
			this RectTransform rectTransform, Rect screenRect, Camera eventCamera)
		{
			var parent = rectTransform.parent as RectTransform;
			// The result is in the parent's space, so it lines up with this rect's anchored
			// layout. A null parent is passed on as is.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				parent, screenRect.min, eventCamera, out var localMin);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				parent, screenRect.max, eventCamera, out var localMax);

			return new Rect(localMin.x, localMin.y, localMax.x - localMin.x, localMax.y - localMin.y);
		}

		/// <summary>
		/// Get the nearest canvas of the rectTransform, as well
		/// as the root canvas all the way up the hierarchical chain.
		/// 
		/// Returns TRUE when the rect has a single canvas, FALSE when multiple canvae are present.
		/// </summary>
		public static bool GetParentCanvases(this RectTransform rectTransform, out Canvas parentCanvas, out Canvas rootCanvas)
		{
			var canvasBuffer = _canvasComponentBuffer;
			
			// The list runs from the nearest canvas up to the root; inactive canvases are
			// included.
			rectTransform.GetComponentsInParent(true, canvasBuffer);
			var canvasCount = canvasBuffer.Count;
			if (canvasCount == 0)
			{
				// Throws rather than returning null, so callers outside a canvas fail at once.
				throw new Exception("RectTransform is not part of any canvas.");
			}

			parentCanvas = canvasBuffer[0];
			rootCanvas = canvasBuffer[canvasCount - 1];

			return canvasCount == 1;
		}

		public static void MatchPositionAndSize(this RectTransform rectTransform, RectTransform other)
		{
			// Anchors at top-centre and then sizes in that frame, so the size equals the other
			// rect regardless of its anchors; position is copied last.
			rectTransform.anchorMin = new Vector2(0.5f, 1f);
			rectTransform.anchorMax = new Vector2(0.5f, 1f);
			rectTransform.localScale = Vector3.one;
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, other.rect.size.x);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, other.rect.size.y);
			rectTransform.position = other.position;
		}
	}
}
