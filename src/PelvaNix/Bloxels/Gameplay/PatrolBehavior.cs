/*
 * Walks an enemy back and forth, reversing its left/right input every interval. Any change to the
 * input since the previous tick, whether made by another behavior or by this one's own reversal,
 * restarts the full interval from that tick.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using UnityEngine;

	[RequireComponent(typeof(EnemyEntity))]
	public sealed class PatrolBehavior : EnemyBehavior
	{
		[Header("Movement Controls")]
		[Space]
		[SerializeField]
		private float _directionChangeInterval;

		private float timeOfNextPatrolChange;
		private bool currentlyHeadingRight;
		private bool currentlyHeadingLeft;

		private void OnEnable()
		{
			//Initialization
			directionalInput.right = currentlyHeadingRight = true;
			directionalInput.left = currentlyHeadingLeft = false;
			timeOfNextPatrolChange = unityTime.time + _directionChangeInterval;
		}

		public override void ProcessAbility()
		{
			TryResetTimer();
			// With interval 2 from t=0, the first flip is at 2. If a wall behavior reverses the
			// enemy at t=1.5, the next flip moves to 3.5.
			if (unityTime.time >= timeOfNextPatrolChange)
			{
				ChangeDirection();
			}
		}

		private void ChangeDirection()
		{
			directionalInput.left = !directionalInput.left;
			directionalInput.right = !directionalInput.right;
			timeOfNextPatrolChange += _directionChangeInterval;
		}

		private void TryResetTimer()
		{
			//If the directional input has changed since the last tick
			if (directionalInput.right != currentlyHeadingRight || directionalInput.left != currentlyHeadingLeft)
			{
				//Reset the time that a direction change should occur
				timeOfNextPatrolChange = unityTime.time + _directionChangeInterval;
			}

			// The snapshot is taken before ChangeDirection, so a flip made in this tick is seen as
			// a change on the next tick.
			currentlyHeadingRight = directionalInput.right;
			currentlyHeadingLeft = directionalInput.left;
		}
	}
}
