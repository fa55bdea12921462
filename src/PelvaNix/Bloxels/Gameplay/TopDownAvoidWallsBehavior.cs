/*
 * Sends a top-down enemy straight away from a wall it is touching, at most once per interval. It
 * sets a single direction and clears the other three. The deadline advances only when a turn is
 * made.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using UnityEngine;

	[RequireComponent(typeof(EnemyEntity))]
	public sealed class TopDownAvoidWallsBehavior : EnemyBehavior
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

			if (entityController.collision.right || entityController.collision.left || entityController.collision.above || entityController.collision.below)
			{
				AvoidWall();
			}
		}

		private void AvoidWall()
		{
			// Sides are checked in the order left, above, right, below. So touching left and above
			// at once gives right input only.
			if (entityController.collision.left)
			{
				directionalInput.left = directionalInput.up = directionalInput.down = false;
				directionalInput.right = true;
			}
			else if (entityController.collision.above)
			{
				directionalInput.left = directionalInput.up = directionalInput.right = false;
				directionalInput.down = true;
			}
			else if (entityController.collision.right)
			{

				directionalInput.right = directionalInput.up = directionalInput.down = false;
				directionalInput.left = true;
			}
			else if (entityController.collision.below)
			{
				directionalInput.left = directionalInput.right = directionalInput.down = false;
				directionalInput.up = true;
			}

			_timeOfNextAllowableChange += _inputDelayInterval;
		}
	}
}
