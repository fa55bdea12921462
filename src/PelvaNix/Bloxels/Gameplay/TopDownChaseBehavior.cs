/*
 * Steers a top-down enemy toward the chase target on both axes, refreshing at most once per
 * interval. A 0.2-unit dead band on each axis clears both flags for that axis. For example, with
 * target x 1.0 and local x 0.9, no horizontal input is set.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	public sealed class TopDownChaseBehavior : BaseChaseBehavior
	{
		private const float DIRECTIONAL_THRESHHOLD = 0.2f;

		public override void ProcessAbility()
		{
			if (!_shouldChase || unityTime.time < _timeOfNextAllowableChange)
			{
				return;
			}

			directionalInput.left = _targetPosition.x + DIRECTIONAL_THRESHHOLD < entity.transform.localPosition.x;
			directionalInput.right = _targetPosition.x - DIRECTIONAL_THRESHHOLD > entity.transform.localPosition.x;

			directionalInput.down = _targetPosition.y + DIRECTIONAL_THRESHHOLD < entity.transform.localPosition.y;
			directionalInput.up = _targetPosition.y - DIRECTIONAL_THRESHHOLD > entity.transform.localPosition.y;

			_timeOfNextAllowableChange += _inputDelayInterval;
		}
	}
}
