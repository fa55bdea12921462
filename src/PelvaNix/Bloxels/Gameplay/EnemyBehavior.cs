/*
 * Base for enemy AI pieces that steer an entity by writing into its shared input objects rather
 * than moving it directly. Awake caches the time source, entity, controller and inputs, so a
 * subclass's OnEnable, which Unity runs after Awake, can use them. Several behaviors on one entity
 * all write the same directional input.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using Platformer2D;
	using UnityEngine;
	using Utilities.Input;
	using Utilities.Time;

	[RequireComponent(typeof(EnemyEntity))]
	public abstract class EnemyBehavior : MonoBehaviour
	{
		public bool AbilityInitialized { get { return _abilityInitialized; } }

		protected bool _abilityInitialized = false;

		protected UnityTimeCache unityTime;

		protected DynamicEntity entity;

		protected Controller2D entityController;

		protected DirectionalInput directionalInput;

		protected ButtonInput jumpInput;

		protected virtual void Awake()
		{
			Initialization();
		}

		protected virtual void Initialization()
		{
			unityTime = UnityTimeCache.Instance;

			entity = GetComponent<DynamicEntity>();
			entityController = entity.Controller;
			directionalInput = entity.directionalInput;
			jumpInput = entity.jumpInput;

			_abilityInitialized = true;
		}

		public virtual void EarlyProcessAbility() { }

		public virtual void ProcessAbility() { }

		public virtual void LateProcessAbility() { }
	}
}
