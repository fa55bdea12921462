/*
 * Reverses a top-down enemy before it moves into blocks on the danger layers. When the timer
 * allows, three rays are cast forward along the axis the enemy is moving on. A hit flips both its
 * horizontal and vertical input. The wait until the next check shrinks with horizontal speed.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using UnityEngine;

	[RequireComponent(typeof(EnemyEntity))]
	public sealed class TopDownAvoidDangerousBlocksBehavior : EnemyBehavior
	{
		[Header("Layer Mask Controls")]
		[Space]
		[SerializeField]
		private LayerMask _dangerMask;

		private float _inputDelayInterval = 0.25f;

		private int _numRayCasts = 3;
		private float _halfBlockSize = 0.03846154f;
		private float _hitDistanceErrorRange = 0.0000000000001f;
		private float _velocityErrorRange = 0.0000000000001f;

		private float _timeOfNextAllowableChange;
		private float _rayHeight;
		private float _rayCastInitialOffset;
		private float _rayCastStep;

		private void OnEnable()
		{
			_rayCastInitialOffset = _halfBlockSize * 5f;
			_rayCastStep = _halfBlockSize * 2f;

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
				// Both axes are always set. An enemy moving only up ends up moving right and down,
				// since right was false and up was true.
				AvoidDanger(directionalInput.right, directionalInput.up);
			}
			// This adds to the previous deadline. At horizontal speed 2, the added wait is 0.125
			// s.
			_timeOfNextAllowableChange += AdjustRayFireBasedOnVelocity();
		}

		private void AvoidDanger(bool shouldTurnLeft, bool shouldTurnDown)
		{
			directionalInput.left = shouldTurnLeft;
			directionalInput.right = !shouldTurnLeft;

			directionalInput.down = shouldTurnDown;
			directionalInput.up = !shouldTurnDown;
		}

		private bool IsAboutToHitDanger()
		{
			var hit = false;

			// Ray spacing always runs along x, using a 0.192 start and a 0.077 step, even when the
			// rays point up or down.
			var xOffset = directionalInput.left ? -_rayCastInitialOffset : _rayCastInitialOffset;
			var xDirection = directionalInput.left ? -1 : 1;
			var rayOrigin = entity.Controller.RayOrigins.topLeft;

			var direction = Vector2.zero;

			// Direction is chosen by priority left, right, down, up, so an enemy moving diagonally
			// probes only horizontally.
			if (directionalInput.left)
			{
				rayOrigin = entity.Controller.RayOrigins.topLeft;
				direction = new Vector2(-1, 0);
			}
			else if (directionalInput.right)
			{
				rayOrigin = entity.Controller.RayOrigins.topRight;
				direction = new Vector2(1, 0);
			}
			else if (directionalInput.down)
			{
				rayOrigin = entity.Controller.RayOrigins.bottomLeft;
				direction = new Vector2(0, -1);
			}
			else if (directionalInput.up)
			{
				rayOrigin = entity.Controller.RayOrigins.topLeft;
				direction = new Vector2(0, 1);
			}

			for (int i = 0; i < _numRayCasts; i++)
			{
				// A miss yields a zero point, so any hit point of non-zero length counts as a hit.
				// The loop stops at the first hit.
				hit = Mathf.Abs(Physics2D.Raycast(rayOrigin + new Vector2(xOffset + (xDirection * i * _rayCastStep), 0f), direction, _rayHeight, _dangerMask).point.magnitude) > _hitDistanceErrorRange;

				if (hit)
				{
					break;
				}
			}

			return hit;
		}

		private float AdjustRayFireBasedOnVelocity()
		{
			// Only horizontal speed shortens the wait. An entity moving purely vertically gets a
			// delay of at most the base interval before the next check.
			var adjustFactor = Mathf.Abs(entity.Velocity.x) + _velocityErrorRange;
			return Mathf.Min(_inputDelayInterval, _inputDelayInterval * (1 / adjustFactor));
		}
	}
}
