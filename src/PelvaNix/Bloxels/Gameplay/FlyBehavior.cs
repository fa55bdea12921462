namespace PelvaNix.Bloxels.Gameplay
{
	using UnityEngine;

	[RequireComponent(typeof(EnemyEntity))]
	public sealed class FlyBehavior : EnemyBehavior
	{
		private float _correctiveUpwardForce;
		private float _correctiveDownwardForce;
		private float _maxDownwardVelocity;
		private float _maxUpwardVelocity;

		private void OnEnable()
		{
			// Both the speed limits and the corrections scale with the gravity magnitude, whatever
			// its sign.
			var absoluteGravity = Mathf.Abs(entity.Movement.gravity);

			_maxDownwardVelocity = -absoluteGravity;
			_maxUpwardVelocity = absoluteGravity;
			// The upward push is 1.3 times gravity. For example, with gravity -20 that is 26 up
			// against a 20 limit.
			_correctiveUpwardForce = absoluteGravity * 1.3f;
			_correctiveDownwardForce = absoluteGravity;
			// This presses jump once on enable, and each frame after that holds it, so the entity
			// stays airborne.
			jumpInput.pressedThisFrame = true;
		}

		public override void ProcessAbility()
		{
			//Acquire this entity's current velocity
			var currentVelocityY = entity.Velocity.y;

			//Check to see if the velocity is exceeding the allowable velocities in either the negative or positive direction
			//ignoring the velocity x direction
			if (currentVelocityY > _maxUpwardVelocity || currentVelocityY < _maxDownwardVelocity)
			{
				//If the current y velocity is less than zero, then we are moving downwards, so we will apply an upwards force
				if (currentVelocityY < 0)
				{
					ApplyYForce(_correctiveUpwardForce);
				}
				//If the current y velocity is greater than or equal to zero, then we are moving upwards, so we will apply a downwards force
				else
				{
					// The downward correction passes a positive value, the same sign as the upward
					// one.
					ApplyYForce(_correctiveDownwardForce);
				}
			}

			//Hold the jump button regardless
			jumpInput.held = true;
		}

		private void ApplyYForce(float correctionForce)
		{
			// Gravity is still applied along with the correction, and friction is skipped.
			entity.ApplyForce(new Vector2(0f, correctionForce), false, true);
		}
	}
}
