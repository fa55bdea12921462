/*
 * Patrols a top-down enemy in one of four directions, switching to a random different direction
 * every interval. Awake builds a lookup from each direction to a method that sets exactly one
 * directional flag and clears the other three. OnEnable starts the enemy heading right, and
 * ChangeDirection picks the next direction and runs its entry.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public sealed class TopDownPatrolBehavior : EnemyBehavior
	{
		[Header("Movement Controls")]
		[Space]
		[SerializeField]
		private float _directionChangeInterval;

		private float _timeOfNextPatrolChange;
		private Dictionary<Direction, Action> _actionForDirection;
		private Direction[] _directions = new Direction[] {Direction.Left, Direction.Up, Direction.Right, Direction.Down};

		private Direction _currentDirection, _previousDirection;

		protected override void Awake()
		{
			base.Awake();
			// The lookup holds all four values in _directions, so the lookup in ChangeDirection
			// always finds an action.
			_actionForDirection = new Dictionary<Direction, Action>()
			{
				{Direction.Left, () => Left()},
				{Direction.Up, () => Up()},
				{Direction.Right, () => Right()},
				{Direction.Down, () => Down()},
			};
		}

		private void OnEnable()
		{
			directionalInput.down = directionalInput.up = directionalInput.left = false;
			directionalInput.right = true;

			_currentDirection = Direction.Right;
			_previousDirection = _directions[UnityEngine.Random.Range(0, _directions.Length)];

			_timeOfNextPatrolChange = unityTime.time + _directionChangeInterval;
		}

		public override void ProcessAbility()
		{
			// ChangeDirection advances the deadline from its previous value, so switches keep a
			// fixed cadence. With interval 3 from t=0, they happen at 3, 6 and 9.
			if (unityTime.time >= _timeOfNextPatrolChange)
			{
				ChangeDirection();
			}
		}

		private void ChangeDirection()
		{
			//Set new patrol direction and ensure it does not match the previous patrol direction
			_previousDirection = _currentDirection;
			// Each draw matches the current direction with a chance of 1/4, so on average about
			// 1.33 draws are needed.
			do
			{
				// Random.Range with int arguments excludes the upper bound, so the index runs from
				// 0 to 3.
				_currentDirection = _directions[UnityEngine.Random.Range(0, _directions.Length)];
			}
			while (_currentDirection == _previousDirection);

			//Based on that direction, apply the corresponding input logic
			if (_actionForDirection.TryGetValue(_currentDirection, out var action))
			{
				// Runs the input setter for the chosen direction, leaving exactly that one flag
				// set.
				action();
			}

			//Set the next direction change timer
			_timeOfNextPatrolChange += _directionChangeInterval;
		}

		private void Left()
		{
			directionalInput.down = directionalInput.up = directionalInput.right = false;
			directionalInput.left = true;
		}

		private void Up()
		{
			directionalInput.down = directionalInput.left = directionalInput.right = false;
			directionalInput.up = true;
		}

		private void Right()
		{
			directionalInput.down = directionalInput.left = directionalInput.up = false;
			directionalInput.right = true;
		}

		private void Down()
		{
			directionalInput.up = directionalInput.left = directionalInput.right = false;
			directionalInput.down = true;
		}

		private void TryResetTimer()
		{
			//If the directional input has changed since the last tick
			if (directionalInput.right != (_currentDirection == Direction.Right) || directionalInput.left != (_currentDirection == Direction.Left)|| directionalInput.up != (_currentDirection == Direction.Up) || directionalInput.down != (_currentDirection == Direction.Down))
			{
				//Reset the time that a direction change should occur
				_timeOfNextPatrolChange = unityTime.time + _directionChangeInterval;
			}
		}
	}
}
