/*
 * Gathers shared enums, small data structs and per-step hook interfaces. Each hook interface pairs
 * one method that takes the step's deltaTime with an integer order property that can be read and
 * written.
 */
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	//Elements
	public enum AutoScaleMode { None, Floor, Ceil, Round };
	public enum ContentFitterMode { AspectRatio, FixedWidth, FixedHeight };
	public enum FollowMode { BothAxis, HorizontalAxis, VerticalAxis }
	public enum EaseType { EaseInOut, EaseOut, EaseIn, Linear }
	public enum MovementAxis { XY, XZ, YZ }
	public enum TransitionFXDirection { Horizontal, Vertical }
	public enum TransitionFXSide { Left, Right, Up, Down }
	public enum TransitionsFXShaders { Fade, Circle, Shutters, Wipe, Blinds, Texture }
	public enum TriggerRailsMode { Disable, Enable }
	public enum TriggerShape { CIRCLE, RECTANGLE }
	public enum UpdateType { LateUpdate, FixedUpdate, ManualUpdate }

	//Structs
	[System.Serializable]
	public struct ConstantShakeLayer
	{
		[MinMaxSlider(0.001f, 10)]
		public Vector2 Frequency;
		/// <summary>
		/// Unity's Range attribute limits these inspector sliders to 0–100. Values assigned from
		/// code are not clamped by it.
		/// </summary>
		[Range(0f, 100f)]
		public float AmplitudeHorizontal;
		[Range(0f, 100f)]
		public float AmplitudeVertical;
		[Range(0f, 100f)]
		public float AmplitudeDepth;
	}

	/// <summary>
	/// Holds one vertical and one horizontal flag for each of the four corners, eight bools in all.
	/// </summary>
	public struct CameraCollisionState
	{
		public bool VTopLeft, HTopLeft;
		public bool VTopRight, HTopRight;
		public bool VBottomLeft, HBottomLeft;
		public bool VBottomRight, HBottomRight;
	}

	/// <summary>
	/// UseNumericBoundaries is its own flag, apart from the four per-side Use flags, and each
	/// boundary float has its own Use flag beside it.
	/// </summary>
	public struct NumericBoundariesSettings
	{
		public bool UseNumericBoundaries;
		public bool UseTopBoundary;
		public float TopBoundary;
		public bool UseBottomBoundary;
		public float BottomBoundary;
		public bool UseLeftBoundary;
		public float LeftBoundary;
		public bool UseRightBoundary;
		public float RightBoundary;
	}

	/// <summary>
	/// Keeps the four corner positions as full Vector3 values, so each one also carries a z
	/// component.
	/// </summary>
	public struct RaycastOrigins
	{
		public Vector3 TopRight;
		public Vector3 TopLeft;
		public Vector3 BottomRight;
		public Vector3 BottomLeft;
	}

	//Interfaces
	public interface IPositionDeltaChanger
	{
		/// <summary>
		/// Takes the step's elapsed time and a proposed position change, and returns the change to
		/// use in its place.
		/// </summary>
		Vector3 AdjustDelta(float deltaTime, Vector3 originalDelta);
		int PDCOrder { get; set; }
	}

	public interface IPositionOverrider
	{
		Vector3 OverridePosition(float deltaTime, Vector3 originalPosition);
		int POOrder { get; set; }
	}

	public interface IPostMover
	{
		void PostMove(float deltaTime);
		int PMOrder { get; set; }
	}

	public interface IPreMover
	{
		void PreMove(float deltaTime);
		int PrMOrder { get; set; }
	}

	public interface ISizeDeltaChanger
	{
		/// <summary>
		/// Works the same way for size: a proposed float size change goes in and the adjusted
		/// change comes out.
		/// </summary>
		float AdjustSize(float deltaTime, float originalDelta);
		int SDCOrder { get; set; }
	}

	public interface ISizeOverrider
	{
		float OverrideSize(float deltaTime, float originalSize);
		int SOOrder { get; set; }
	}
}
