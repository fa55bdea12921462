/*
 * Holds shared state for chase behaviors: a target point and a chase flag that derived classes
 * read each tick. Starting a chase disables the configured competing behaviors, and ending it
 * re-enables them. Both act only on a change of state, so repeated SetTarget calls just move the
 * target.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using UnityEngine;

	public abstract class BaseChaseBehavior : EnemyBehavior
	{
		[Header("Chase Controls")]
		[Space]
		[SerializeField]
		protected float _inputDelayInterval = 0.1f;

		protected float _timeOfNextAllowableChange;
		protected Vector2 _targetPosition;
		protected bool _shouldChase;

		[SerializeField]
		private EnemyBehavior[] _overrideBehaviors;

		private void OnEnable()
		{
			_timeOfNextAllowableChange = unityTime.time + _inputDelayInterval;
		}

		public void SetTarget(Vector2 targetPosition)
		{
			if (!_shouldChase)
			{
				for (int i = 0; i < _overrideBehaviors.Length; i++)
				{
					_overrideBehaviors[i].enabled = false;
				}
			}

			_targetPosition = targetPosition;
			_shouldChase = true;
		}

		public void ClearTarget()
		{
			if (_shouldChase)
			{
				for (int i = 0; i < _overrideBehaviors.Length; i++)
				{
					_overrideBehaviors[i].enabled = true;
				}
			}

			_shouldChase = false;
		}
	}
}
