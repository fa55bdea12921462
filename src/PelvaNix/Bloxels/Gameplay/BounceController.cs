namespace PelvaNix.Bloxels.Gameplay
{
	using PelvaNix.Platformer2D;
	using UnityEngine;
	using Utilities;
	using Utilities.Variables;

	/// <summary>
	/// This pushes the other entity away from this block along the dominant axis. Bounce strength
	/// is the magnitude times the multiplier for the chosen intensity.
	/// </summary>
	public sealed class BounceController : EntityCollisionEventResponder, IConfigurable
	{
		public byte Intensity => _intensity;

		[SerializeField]
		private CollisionDirectionFilter _collisionDirectionFilter;

		[SerializeField]
		private FloatReference _magnitude;

		[SerializeField]
		private FloatArray _intensityMultipliers;

		[SerializeField]
		[Range(0, 2)]
		private byte _intensity;

		protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => BounceController_HandleTriggerEnter;

		protected override EntityCollisionEventDispatcher.HandleCollision2D CollisionEnterHandler => BounceController_HandleCollisionEnter;

		private void BounceController_HandleTriggerEnter(Collider2D other)
		{
			// The direction filter runs first, so contacts on faces it rejects never bounce.
			if (!_collisionDirectionFilter.CheckValidCollision(EntityCollisionController.Collider, other)) { return; }
			var otherEntity = GetDynamicEntity(other);
			// Colliders without a dynamic entity on the parent are ignored.
			if (otherEntity == null) { return; }
			Bounce(otherEntity);
		}

		private void BounceController_HandleCollisionEnter(Collision2D collision)
		{
			if (!_collisionDirectionFilter.CheckValidCollision(EntityCollisionController.Collider, collision.collider)) { return; }
			var otherEntity = GetDynamicEntity(collision.collider);
			if (otherEntity == null) { return; }
			Bounce(otherEntity);
		}

		private DynamicEntity GetDynamicEntity(Collider2D other)
		{
			//entity has box collider on child transform
			return other.transform.parent.GetComponent<DynamicEntity>();
		}

		private void Bounce(DynamicEntity entity)
		{
			//Get direction of force from this entity's center to target entity's center
			var bounceForce = entity.transform.position - EntityCollisionController.entity.transform.position;

			//Calculate the proper guaranteed cardinal bounce based on the bounce force
			var ignoreGravity = false;
			var forceIsGround = false;
			float absX = Math.Abs(bounceForce.x);
			float absY = Math.Abs(bounceForce.y);

			// This takes the vertical axis when the y distance is the larger one, or within 0.05
			// of x. So (0.30, 0.27) bounces vertically, while (0.30, 0.20) bounces sideways.
			if (Math.ApproximatelyEqual(absX > absY ? absX : absY, absY, 0.05f))
			{
				bounceForce = Vector2.up * Math.Sign(bounceForce.y);
				// A vertical bounce is treated as ground: gravity stays on and the second flag is
				// set.
				forceIsGround = true;
			}
			else
			{
				bounceForce = Vector2.right * Math.Sign(bounceForce.x);
				// A sideways bounce ignores gravity, so the push stays horizontal.
				ignoreGravity = true;
			}

			//Apply total force of bounce at the bounce intensity
			bounceForce.Normalize();
			// The intensity is clamped to 0 to 2, so the multiplier array needs at least three
			// entries.
			entity.ApplyForce(bounceForce * _magnitude * _intensityMultipliers[_intensity], ignoreGravity, forceIsGround);

			//If entity is bounce on the ground, call to handle to ensure movement fields are reset
			if (forceIsGround && bounceForce.y >= 0f)
			{
				entity.HandleBecameGrounded();
			}

			entity.RendererComponent.PlayAnimation("Bounce", 1);
			Debug.Log("Bounce");
		}

		public void SetIntensity(byte intensity)
		{
			// Values above 2 are clamped down to 2.
			_intensity = (byte)Mathf.Clamp(intensity, 0, 2);
		}
	}
}
