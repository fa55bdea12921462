/*
 * Makes an enemy jump three seconds after it is enabled and again three seconds after each
 * landing. A jump presses and holds the jump input until the controller reports landing; then both
 * are released and the next jump is queued. For example, if enabled at t=10, it jumps once time
 * passes 13.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using UnityEngine;
	using Utilities.Input;
	using Utilities.Time;

	[RequireComponent(typeof(EnemyEntity))]
	public sealed class JumpBehavior : EnemyBehavior
	{
		private const float JUMP_FREQUENCY_SECONDS = 3f;

		private float _nextJump = 0f;
		private UnityTimeCache _unityTime;
		private bool _didJump = false;

		private void OnEnable()
		{
			_unityTime = UnityTimeCache.Instance;
			_didJump = false;
			QueueJump();
		}

		private void QueueJump()
		{
			_nextJump = _unityTime.time + JUMP_FREQUENCY_SECONDS;
		}

		public override void ProcessAbility()
		{
			if (_didJump)
			{
				if (entity.Controller.BecameGroundedThisFrame)
				{
					jumpInput.pressedThisFrame = jumpInput.held = _didJump = false;
					QueueJump();
				}
			}
			else
			{
				if (_unityTime.time > _nextJump)
				{
					jumpInput.pressedThisFrame = jumpInput.held = _didJump = true;
				}
			}
		}
	}
}
