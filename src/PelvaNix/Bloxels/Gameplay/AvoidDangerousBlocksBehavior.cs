/*
 * Turns an enemy around before it walks into blocks on the danger layers. When the timer allows,
 * three short rays are cast straight down just ahead of the top corner on the side the enemy is
 * heading. A hit reverses the shared left/right input. The wait until the next check shrinks as
 * horizontal speed grows.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using UnityEngine;

	[RequireComponent(typeof(EnemyEntity))]
	public sealed class AvoidDangerousBlocksBehavior : EnemyBehavior
	{
		[Header("Layer Mask Controls")]
		[Space]
		[SerializeField]
		private LayerMask _dangerMask;

		/// <summary>
		/// Base wait in seconds between checks. It is also the upper bound of the speed-scaled
		/// wait.
		/// </summary>
		private float _inputDelayInterval = 0.25f;

		private int _numRayCasts = 3;
		private float _halfBlockSize = 0.03846154f;
		private float _hitDistanceErrorRange = 0.0000000000001f;
		private float _velocityErrorRange = 0.0000000000001f;

		private float _timeOfNextAllowableChange;
		private float _rayHeight;
		private float _rayCastInitialXOffset;
		private float _rayCastXStep;

		private void OnEnable()
		{
			// With the half block size as set, the rays start 0.192 units ahead of the corner and
			// step 0.077 further each time, so the three rays sit at 0.192, 0.269 and 0.346.
			_rayCastInitialXOffset = _halfBlockSize * 5f;
			_rayCastXStep = _halfBlockSize * 2f;

			// Each ray reaches from the top corner down past the collider's bottom by 0.3 units.
			_rayHeight = entity.Controller.BoxCollider.size.y + 0.3f;
			_timeOfNextAllowableChange = unityTime.time + _inputDelayInterval;
		}

		public override void ProcessAbility()
		{
			if (unityTime.time < _timeOfNextAllowableChange)
			{
				return;
			}

			if (IsAboutToHitDanger())
			{
				// Passing the current right flag flips the direction. Heading right turns the
				// enemy left; heading left or standing still turns it right.
				AvoidDanger(directionalInput.right);
			}
			_timeOfNextAllowableChange += AdjustRayFireBasedOnVelocity();
		}

		private void AvoidDanger(bool shouldTurnLeft)
		{
			directionalInput.left = shouldTurnLeft;
			directionalInput.right = !shouldTurnLeft;
		}

		private bool IsAboutToHitDanger()
		{
			var hit = false;

			var xOffset = directionalInput.left ? -_rayCastInitialXOffset : _rayCastInitialXOffset;
			var directionSign = directionalInput.left ? -1 : 1;
			var rayOrigin = directionalInput.left ? entity.Controller.RayOrigins.topLeft : entity.Controller.RayOrigins.topRight;

			var direction = new Vector2(0, -1);

			for (int i = 0; i < _numRayCasts; i++)
			{
				// A miss returns a default hit whose point is the origin, so a point of non-zero
				// length counts as a hit. The loop stops at the first hit.
				hit = Mathf.Abs(Physics2D.Raycast(rayOrigin + new Vector2(xOffset + (directionSign * i * _rayCastXStep), 0f), direction, _rayHeight, _dangerMask).point.magnitude) > _hitDistanceErrorRange;

				if (hit)
				{
					break;
				}
			}

			return hit;
		}

		private float AdjustRayFireBasedOnVelocity()
		{
			var adjustFactor = Mathf.Abs(entity.Velocity.x) + _velocityErrorRange;
			// The wait is the base interval divided by horizontal speed, capped at the base. At
			// speed 2 it is 0.125 s; at 0.5 or less it stays 0.25 s. The tiny addend keeps a
			// standing entity from dividing by zero.
			return Mathf.Min(_inputDelayInterval, _inputDelayInterval * (1 / adjustFactor));
		}
	}
}
