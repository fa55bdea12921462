namespace PelvaNix.Bloxels.Gameplay
{
	using PelvaNix.Platformer2D;
	using UnityEngine;
	using Utilities;
	using Utilities.Variables;

	/// <summary>
	/// This version pushes its own entity away from what touched it, and plays animation on both
	/// entities.
	/// </summary>
	public sealed class BounceControllerSelf : EntityCollisionEventResponder, IConfigurable
	{
		public byte Intensity => _intensity;

		[SerializeField]
		private CollisionDirectionFilter _collisionDirectionFilter;

		[SerializeField]
		private FloatReference _magnitude;

		[SerializeField]
		private FloatArray _intensityMultipliers;

		[SerializeField]
		private AudioClip _bounceSfx;

		[SerializeField]
		[Range(0, 2)]
		private byte _intensity;

		protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => BounceController_HandleTriggerEnter;

		protected override EntityCollisionEventDispatcher.HandleCollision2D CollisionEnterHandler => BounceController_HandleCollisionEnter;

		private void BounceController_HandleTriggerEnter(Collider2D other)
		{
			if (!_collisionDirectionFilter.CheckValidCollision(EntityCollisionController.Collider, other)) { return; }
			var otherEntity = GetEntity(other);
			if (otherEntity == null) { return; }
			Bounce(otherEntity);
		}

		private void BounceController_HandleCollisionEnter(Collision2D collision)
		{
			if (!_collisionDirectionFilter.CheckValidCollision(EntityCollisionController.Collider, collision.collider)) { return; }
			var otherEntity = GetEntity(collision.collider);
			if (otherEntity == null) { return; }
			Bounce(otherEntity);
		}

		/// <summary>
		/// Any entity is accepted here, not only dynamic ones, because only the entity that owns
		/// this component gets moved.
		/// </summary>
		private Entity GetEntity(Collider2D other)
		{
			//entity has box collider on child transform
			return other.transform.parent.GetComponent<Entity>();
		}

		private void Bounce(Entity otherEntity)
		{
			//Get direction of force from the other entity's center to this entity's center
			var bounceForce = attachedEntity.transform.position - otherEntity.transform.position;

			//Calculate the proper guaranteed cardinal bounce based on the bounce force
			var ignoreGravity = false;
			var forceIsGround = false;
			float absX = Math.Abs(bounceForce.x);
			float absY = Math.Abs(bounceForce.y);

			// The same rule as the other version: vertical wins when the y distance is the larger
			// one or within 0.05 of x.
			if (Math.ApproximatelyEqual(absX > absY ? absX : absY, absY, 0.05f))
			{
				bounceForce = Vector2.up * Math.Sign(bounceForce.y);
				forceIsGround = true;
			}
			else
			{
				bounceForce = Vector2.right * Math.Sign(bounceForce.x);
				ignoreGravity = true;
			}

			//Apply total force of bounce at the bounce intensity
			bounceForce.Normalize();

			// The owning entity must be a dynamic entity. Otherwise the cast gives null and the
			// force call below fails.
			var dynamicEntity = attachedEntity as DynamicEntity;
			// The shared magnitude and the intensity multiplier scale the push, and the array
			// needs entries for indices 0 to 2.
			dynamicEntity.ApplyForce(bounceForce * _magnitude * _intensityMultipliers[_intensity], ignoreGravity, forceIsGround);

			//If entity is bounce on the ground, call to handle to ensure movement fields are reset
			if (forceIsGround && bounceForce.y >= 0f)
			{
				dynamicEntity.HandleBecameGrounded();
			}

			dynamicEntity.RendererComponent.PlayAnimation("Bounce", 1);
			otherEntity.RendererComponent.PlayAnimation("Bounce", 1);
			// The sound clip comes from the serialized field and is played on every accepted
			// contact.
			SoundManager.PlayProjectileSound(_bounceSfx);
		}

		public void SetIntensity(byte intensity)
		{
			// Keeping the intensity at 0 to 2 keeps the multiplier index in range.
			_intensity = (byte)Mathf.Clamp(intensity, 0, 2);
		}
	}
}
