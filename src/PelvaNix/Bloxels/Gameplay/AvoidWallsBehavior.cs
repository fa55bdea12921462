/*
 * Turns an enemy away from whichever side its controller reports touching, at most once per
 * interval. The deadline advances only when a turn actually happens.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using UnityEngine;

	[RequireComponent(typeof(EnemyEntity))]
	public sealed class AvoidWallsBehavior : EnemyBehavior
	{
		[Header("Movement Controls")]
		[Space]
		[SerializeField]
		private float _inputDelayInterval = 0.1f;

		private float _timeOfNextAllowableChange;

		private void OnEnable()
		{
			_timeOfNextAllowableChange = unityTime.time + _inputDelayInterval;
		}

		public override void ProcessAbility()
		{
			if (unityTime.time < _timeOfNextAllowableChange)
			{
				return;
			}

			if (entityController.collision.right || entityController.collision.left)
			{
				// A right-side contact sets left input; a left-only contact sets right input.
				AvoidWall(entityController.collision.right);
			}
		}

		private void AvoidWall(bool isCollisionRight)
		{
			directionalInput.left = isCollisionRight;
			directionalInput.right = !isCollisionRight;
			_timeOfNextAllowableChange += _inputDelayInterval;
		}
	}
}
