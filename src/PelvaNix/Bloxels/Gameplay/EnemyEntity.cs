/*
 * The enemy character. It registers with the AggroSystem, runs its EnemyBehavior components every
 * ManagedUpdate while awake, and switches between an active Enemy state and an inert Terrain-layer
 * state. TryActivateAggroState tests the player's bounds against a rectangle around the collider.
 * That rectangle is grown by AggroData, and the test sets or clears the chase target.
 */
using System.Diagnostics;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Input;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class EnemyEntity : CharacterEntity, IBlockEntity
	{
		[System.Serializable]
		public class AggroData
		{
			/// <summary>
			/// Distances added on each side of the collider, vertically and horizontally, when
			/// building the aggro rectangle.
			/// </summary>
			public FloatReference verticalMagnitude = new FloatReference(3f);
			public FloatReference horizontalMagnitude = new FloatReference(3f);
		}

		public BlockEntityData Data => _data;

		[SerializeField]
		private AggroData _aggroData = new AggroData();

		[SerializeField]
		private EnemyBlockEntityData _data;

		/// <summary>
		/// Starts true, so a first SetAwake(true) changes nothing.
		/// </summary>
		private bool _awake = true;

		private FlyBehavior _flyBehaviour;
		private BaseChaseBehavior _chaseBehaviour;
		private EnemyBehavior[] _enemyBehaviors;
		private int _behaviorLength;

		public override void InitializeEntity(GameplayController gameplayController)
		{
			// Reads Config, so CharacterEntity.Initialize must already have run. The jump
			// behaviour is enabled only for Double jump power.
			this.gameplayController = gameplayController;
			gameplayController.AggroSystem.RegisterEnemyEntity(this);
			_flyBehaviour = GetComponent<FlyBehavior>();
			_chaseBehaviour = GetComponent<BaseChaseBehavior>();
			JumpBehavior _jumpBehaviour = GetComponent<JumpBehavior>();
			if (_jumpBehaviour != null)
			{
				_jumpBehaviour.enabled = Config.jumpPower == CharacterConfig.JumpPower.Double;
			}
		}

		public override void SetAwake(bool awake)
		{
			// Acts only on a change of state, so repeated calls with the same value do nothing.
			if (_awake != awake)
			{
				_awake = awake;

				base.SetAwake(_awake);

				GiveDamageController.enabled = _awake;
				TakeDamageController.enabled = _awake;
				if (_flyBehaviour != null)
				{
					_flyBehaviour.enabled = _awake;
				}

				if (_awake)
				{
					// A woken enemy returns to the Enemy layer and starts moving right. A sleeping
					// one goes on the Terrain layer with left, right and down input cleared.
					SetCollisionLayer(LayerMask.NameToLayer("Enemy"));
					directionalInput.right = true;
				}
				else
				{
					SetCollisionLayer(LayerMask.NameToLayer("Terrain"));
					directionalInput.left = directionalInput.right = directionalInput.down = false;
				}
			}
		}

		public override void UninitializeEntity()
		{
			gameplayController.AggroSystem.UnregisterEnemyEntity(this);
		}

		protected override void Awake()
		{
			base.Awake();
			_enemyBehaviors = GetComponents<EnemyBehavior>();
			_behaviorLength = _enemyBehaviors.Length;
			// The behaviour list is cached once here, so behaviours added later are not run. A
			// fresh ButtonInput becomes the third input controller.
			SetInputControllers(directionalInput, jumpInput, ScriptableObject.CreateInstance<ButtonInput>());
		}

		public override void ManagedUpdate()
		{
			// Behaviours run before the base update within the same call.
			EveryFrame();
			base.ManagedUpdate();
		}

		private void EveryFrame()
		{
			// Three passes, so every enabled and initialized behaviour finishes its early step
			// before any runs its main step, and likewise for the late step.
			if (_awake)
			{
				EarlyProcessAbilities();
				ProcessAbilities();
				LateProcessAbilities();
			}
		}

		private void EarlyProcessAbilities()
		{
			for (int i = 0; i < _behaviorLength; i++)
			{
				EnemyBehavior _ability = _enemyBehaviors[i];
				if (_ability.enabled && _ability.AbilityInitialized)
				{
					_ability.EarlyProcessAbility();
				}
			}
		}
		private void ProcessAbilities()
		{
			for (int i = 0; i < _behaviorLength; i++)
			{
				EnemyBehavior _ability = _enemyBehaviors[i];
				if (_ability.enabled && _ability.AbilityInitialized)
				{
					_ability.ProcessAbility();
				}
			}
		}
		private void LateProcessAbilities()
		{
			for (int i = 0; i < _behaviorLength; i++)
			{
				EnemyBehavior _ability = _enemyBehaviors[i];
				if (_ability.enabled && _ability.AbilityInitialized)
				{
					_ability.LateProcessAbility();
				}
			}
		}

		public void TryActivateAggroState(Rect playerBounds)
		{
			if (_chaseBehaviour == null)
			{
				return;
			}

			var _collider = controller.BoxCollider;
			Vector2 _aggroAreaBdsCenter = transform.localPosition.XY() + _collider.offset;

			// With a collider of 1 by 1 and both magnitudes at 3, the rectangle is 7 by 7, centred
			// on the local position plus the collider offset.
			Vector2 _aggroAreaBdsSize = new Vector2(_collider.size.x + _aggroData.horizontalMagnitude * 2f, _collider.size.y + _aggroData.verticalMagnitude * 2f);
			Rect _aggroAreaBds = new Rect(_aggroAreaBdsCenter - _aggroAreaBdsSize * 0.5f, _aggroAreaBdsSize);

			if (playerBounds.Overlaps(_aggroAreaBds))
			{
				// Without a chase behaviour the method returns at once, so no target is set.
				_chaseBehaviour.SetTarget(playerBounds.center);
			}
			else
			{
				_chaseBehaviour.ClearTarget();
			}
		}

		/// <summary>
		/// Calls are compiled out unless DEBUG_ENEMY_AGGRO is defined. The collider box is drawn
		/// red for aggro and yellow otherwise, lasting one fixed step.
		/// </summary>
		[Conditional("DEBUG_ENEMY_AGGRO")]
		private void DrawAggroIndicator(bool aggroOn)
		{
			Bounds _bounds = controller.BoxCollider.bounds;
			Vector3 _vertex1 = _bounds.min;
			Vector3 _vertex2 = _vertex1 + new Vector3(0f, _bounds.size.y, 0f);
			Vector3 _vertex3 = _bounds.max;
			Vector3 _vertex4 = _vertex1 + new Vector3(_bounds.size.x, 0f, 0f);

			Color _color = aggroOn ? Color.red : Color.yellow;
			Debug.DrawLine(_vertex1, _vertex2, _color, Time.fixedDeltaTime);
			Debug.DrawLine(_vertex2, _vertex3, _color, Time.fixedDeltaTime);
			Debug.DrawLine(_vertex3, _vertex4, _color, Time.fixedDeltaTime);
			Debug.DrawLine(_vertex4, _vertex1, _color, Time.fixedDeltaTime);
		}
	}
}
