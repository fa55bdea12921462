/*
 * Reverses a grounded enemy when there is no safe-layer ground just past the edge it is walking
 * toward. At most once per interval, a horizontal line is cast one collider width ahead and
 * slightly below the collider's bottom. No hit means a drop, and the shared left/right input is
 * flipped. While the enemy is airborne, no check happens.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using System.Diagnostics;

	using UnityEngine;

	[RequireComponent(typeof(EnemyEntity))]
	public sealed class AvoidFallsBehavior : EnemyBehavior
	{
		[Header("Layer Mask Controls")]
		[Space]
		[SerializeField]
		private LayerMask _safeGroundMask;

		/// <summary>
		/// One results buffer is shared by every instance. Only the count the linecast returns is
		/// read, so the buffer's contents do not matter.
		/// </summary>
		private static RaycastHit2D[] _groundCheckSharedResults = new RaycastHit2D[4];
		private float _inputDelayInterval = 0.1f;
		private float _halfBlockSize = 0.03846154f;
		private float _hitDistanceErrorRange = 0.0000000000001f;
		private float _velocityErrorRange = 0.0000000000001f;

		private float _timeOfNextAllowableChange;
		private float _rayLength;
		private float _rayCastYOffset;
		private float _rayCastXOffset;
		private RaycastHit2D[] _groundCheckResults = _groundCheckSharedResults;

		private void OnEnable()
		{
			_rayCastYOffset = -_halfBlockSize;
			_rayCastXOffset = _halfBlockSize * 4f;
			_rayLength = entity.Controller.BoxCollider.size.x;
			_timeOfNextAllowableChange = unityTime.time + _inputDelayInterval;
		}

		public override void ProcessAbility()
		{
			if (unityTime.time < _timeOfNextAllowableChange)
			{
				return;
			}

			if (isAboutToFall())
			{
				AvoidFall(directionalInput.right);
			}

			// Unlike the danger check, the next check here is scheduled from the current time, 0.1
			// s ahead.
			_timeOfNextAllowableChange = unityTime.time + _inputDelayInterval;
		}

		private void AvoidFall(bool shouldTurnLeft)
		{
			directionalInput.left = shouldTurnLeft;
			directionalInput.right = !shouldTurnLeft;
		}

		private bool isAboutToFall()
		{
			if (!entity.Controller.isGrounded)
			{
				return false;
			}

			var bounds = entity.Controller.BoxCollider.bounds;
			// Shifts the collider's footprint one full width forward. With bounds from x 0 to 0.5
			// heading right, the line runs from 0.538 to 0.962, inset by half a block at each end.
			var xOffset = directionalInput.right ? bounds.size.x : -bounds.size.x;
			var yOffset = -0.07692308f;

			// The line sits a fixed 0.077 below the collider's bottom. The linecast counts only
			// colliders with depth between -1 and 1.
			var lineOrigin = new Vector2(bounds.min.x + xOffset + _halfBlockSize, bounds.min.y + yOffset);
			var lineEnd = new Vector2(bounds.max.x + xOffset - _halfBlockSize, lineOrigin.y);

			//Checks to see if the line had a valid hit
			//if so then there is ground below the box collider, if not then there is a fall below the collider
			return Physics2D.LinecastNonAlloc(lineOrigin, lineEnd, _groundCheckResults, _safeGroundMask, -1f, 1f) == 0;
		}

		/// <summary>
		/// Calls to this method compile only in builds that define UNITY_EDITOR. The line is drawn
		/// at the entity's depth and lasts one fixed timestep.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private void DrawLine(Vector2 lineOrigin, Vector2 lineEnd)
		{
			UnityEngine.Debug.DrawLine(new Vector3(lineOrigin.x, lineOrigin.y, entity.transform.position.z), new Vector3(lineEnd.x, lineEnd.y, entity.transform.position.z), Color.green, unityTime.fixedDeltaTime);
		}
	}
}
