/*
 * Turns a Character or Decoration asset into a hero or enemy character. Initialize reads the
 * asset's CharacterConfig and sets up health, movement scales, size, jump ability, jump effects
 * and attack, using lookup tables in CharacterConfigAssets. The movement filter is taken out of
 * MovementFilters while it is rebuilt and is registered again at the end of Initialize. Air jumps,
 * landing, sleep and death all branch on the same Config, so Initialize must run before any of
 * them. The hero and enemy paths differ only by whether the GameObject's layer is named Enemy.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.FX;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities.Input;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
	public abstract class CharacterEntity : DynamicEntity, IBloxelsEntity
	{
		[SerializeField]
		[Space]
		private CharacterConfigAssets _configAssets;
		[SerializeField]
		[Space]
		private GiveDamageController _giveDamageController;
		[SerializeField]
		private TakeDamageController _takeDamageController;
		[SerializeField]
		private AirJumpController _airJumpController;
		[SerializeField]
		private ProjectileLaunchController _projectileLaunchController;
		[SerializeField]
		private MeshTrail _meshTrail;
		[SerializeField]
		private Transform _renderer;
		[SerializeField]
		private AssetBoundsCache _boundsCache;

		// SFX
		[SerializeField]
		[Header("SFX")]
		[Space]
		private AudioClip[] _heroJumpSfx;
		[SerializeField]
		private AudioClip[] _enemyJumpSfx;
		[SerializeField]
		private AudioClip[] _heroLandSfx;
		[SerializeField]
		private AudioClip[] _enemyLandSfx;

		/// <summary>
		/// Created lazily by Filter and reused across repeated Initialize calls, so each character
		/// keeps a single filter instance.
		/// </summary>
		private MovementFilter _filter;

		private Asset _asset;

		public CharacterConfig Config
		{
			get;
			private set;
		}
		public TakeDamageController TakeDamageController => _takeDamageController;
		public GiveDamageController GiveDamageController => _giveDamageController;
		public bool IsEnemy => _isEnemy;

		protected GameplayController gameplayController;
		protected bool _isEnemy;

		public abstract void InitializeEntity(GameplayController controller);
		public abstract void UninitializeEntity();

		private MovementFilter Filter
		{
			get
			{
				if (_filter == null)
				{
					_filter = ScriptableObject.CreateInstance<MovementFilter>();
				}
				return _filter;
			}
		}

		/// <summary>
		/// Re-applies the last asset when the component is enabled again; before the first
		/// Initialize call this does nothing.
		/// </summary>
		protected sealed override void FinishOnEnable()
		{
			if (_asset != null)
			{
				Initialize(_asset);
			}
		}

		protected sealed override void FinishOnDisable()
		{
			Uninitialize();
		}

		public void Uninitialize()
		{
			if (Config.jumpFX != CharacterConfig.JumpFX.Trail)
			{
				_meshTrail.Disable(true);
			}
			if (Config.attackStyle != CharacterConfig.AttackStyle.Projectile)
			{
				_projectileLaunchController.Disable();
			}
		}

		public void Initialize(Asset asset)
		{
			// Recomputed on every call, including calls that return early below because the asset
			// is unchanged.
			_isEnemy = LayerMask.LayerToName(gameObject.layer) == "Enemy";

			if (_asset != null && _asset == asset)
			{
				return;
			}

			_asset = asset;

			switch (_asset)
			{
				case Character _character:
					Config = _character.Config ?? new CharacterConfig();
					break;
				case Decoration _decoration:
					// A Decoration is wrapped in a new Character, and the wrapper replaces _asset,
					// so GetAssetClone later clones the wrapper.
					Character _decoConvertChar = new Character(_decoration);
					_asset = _decoConvertChar;
					Config = _decoConvertChar.Config;
					break;
				default:
					throw new System.NotImplementedException("Must be a character or decoration. Type: " + _asset.GetType().Name);
			}

			_takeDamageController.SetStartingHP(Config.health);

			MovementFilter filter = Filter;
			// The filter is left out while its scales are reset to 1 and rebuilt; scales the speed
			// group does not set stay at 1.
			MovementFilters.RemoveFilter(filter);
			filter.SetAll(1f);

			// SpeedScalars needs an entry for every speed value a config can hold.
			CharacterConfigAssets.SpeedScalarGroup _scalarGroup = _configAssets.SpeedScalars[Config.speed];
			filter._runSpeedScale = _scalarGroup.runSpeedScale;
			filter._groundDampingScale = _scalarGroup.groundDampingScale;
			filter._inAirDampingScale = _scalarGroup.airDampingScale;

			// Normal, Double and Triple pass a scale of 1, 2 and 3 to AdjustSize.
			switch (Config.size)
			{
				case CharacterConfig.Size.Normal:
					AdjustSize(asset, 1);
					break;
				case CharacterConfig.Size.Double:
					AdjustSize(asset, 2);
					break;
				case CharacterConfig.Size.Triple:
					AdjustSize(asset, 3);
					break;
			}

			switch (Config.jumpPower)
			{
				// Double and Single jump power remove any carried or passive jetpack, heroes also
				// hide the charge meter, and the air jump controller gets one or zero extra jumps.
				case CharacterConfig.JumpPower.Double:
					DetachAllJetpacks();
					if (!_isEnemy)
					{
						ChargeMeter.ShowAtGameStart = false;
						DetachPassiveJetpack(true);
					}
					_airJumpController?.SetExtraJumpCount(1);
					break;
				case CharacterConfig.JumpPower.Single:
					DetachAllJetpacks();
					if (!_isEnemy)
					{
						ChargeMeter.ShowAtGameStart = false;
						DetachPassiveJetpack(true);
					}
					_airJumpController?.SetExtraJumpCount(0);
					break;
				case CharacterConfig.JumpPower.JetPack:
					// Enemies with JetPack power get only the dust or trail effect, not a jetpack
					// object.
					if (_isEnemy)
					{
						if (Config.jumpFX == CharacterConfig.JumpFX.Dust)
						{
							PrefabFactory.CreateJetpackFXOnly(this);
						}
						else if (Config.jumpFX == CharacterConfig.JumpFX.Trail)
						{
							_meshTrail.Enable(rendererComponent.GetComponentInChildren<EntityMeshRenderer>(true), Config);
						}
					}
					else
					{
						// Any existing passive jetpack is removed without a removal notice; the
						// add notice below is sent for the new one.
						DetachPassiveJetpack(false);
						switch (Config.jumpFX)
						{
							case CharacterConfig.JumpFX.Flip:
								PrefabFactory.CreatePassiveJetpackNoFX(this);
								break;
							case CharacterConfig.JumpFX.Dust:
								PrefabFactory.CreatePassiveJetpackSmoke(this);
								break;
							default:
								// Any other jumpFX, Trail included, gets a jetpack whose two
								// callbacks switch the mesh trail on and off.
								PrefabFactory.CreatePassiveJetpackGhostTrail(this, () =>
								{
									_meshTrail.Enable(rendererComponent.GetComponentInChildren<EntityMeshRenderer>(true), Config);
								}, () =>
								{
									_meshTrail.Disable(false);
								});
								break;
						}
						ChargeMeter.ShowAtGameStart = true;
						GameState.Instance.NotifyOnPassiveJetpackAdd(this);
					}
					break;
			}

			// Prevents a trail from an earlier configuration from staying on when this config has
			// no Trail effect.
			if (Config.jumpFX != CharacterConfig.JumpFX.Trail)
			{
				_meshTrail.Disable(false);
			}

			switch (Config.attackStyle)
			{
				// None and Projectile clear the hit effect, and damage per hit comes from
				// DamageConfigs keyed by attack style.
				case CharacterConfig.AttackStyle.None:
					_projectileLaunchController.Disable();
					_giveDamageController.SetHitVFXOverride(null);
					_giveDamageController.SetDamagePerHit(_configAssets.DamageConfigs[Config.attackStyle].damage);
					break;
				case CharacterConfig.AttackStyle.Projectile:
					// Both the projectile config and the projectile prefab are looked up by
					// attackFX.
					_projectileLaunchController.Enable(this, _configAssets.ProjectileConfigs[Config.attackFX], _configAssets.Projectiles[Config.attackFX]);
					_giveDamageController.SetHitVFXOverride(null);
					_giveDamageController.SetDamagePerHit(_configAssets.DamageConfigs[Config.attackStyle].damage);
					break;
				default:
					_projectileLaunchController.Disable();
					_giveDamageController.SetHitVFXOverride(_configAssets.DamageFX[Config.attackFX]);
					// Other styles multiply damage by the size value plus one: with a size value
					// of 2 and a base damage of 2, each hit deals 6.
					_giveDamageController.SetDamagePerHit(_configAssets.DamageConfigs[Config.attackStyle].damage * ((int)Config.size + 1));
					break;
			}

			// Added back only after every setting above is in place.
			MovementFilters.AddFilter(filter);
		}

		/// <summary>
		/// Toggles only the trail and the projectile launcher, and only when the config uses them.
		/// </summary>
		public virtual void SetAwake(bool awake)
		{
			if (awake)
			{
				if (Config.jumpFX == CharacterConfig.JumpFX.Trail)
				{
					_meshTrail.Enable(rendererComponent.GetComponentInChildren<EntityMeshRenderer>(true), Config);
				}
				if (Config.attackStyle == CharacterConfig.AttackStyle.Projectile)
				{
					_projectileLaunchController.Enable();
				}
			}
			else
			{
				if (Config.jumpFX == CharacterConfig.JumpFX.Trail)
				{
					_meshTrail.Disable(true);
				}
				if (Config.attackStyle == CharacterConfig.AttackStyle.Projectile)
				{
					_projectileLaunchController.Disable();
				}
			}
		}

		private void AdjustSize(Asset asset, int customSize)
		{
			AssetBounds _bounds = _boundsCache.Get(asset);

			// Size and horizontal offset come from the asset's cached bounds.
			Vector2 _boundsSize = _bounds.GetSize(0.9f, 0.95f, 0.07692308f);
			AdjustSize(_boundsSize, customSize, 13);
			float _boundsHorzOffset = _bounds.GetHorizontalOffset(0.07692308f);
			// The renderer is shifted by the bounds offset, and the entity is moved by the
			// opposite amount.
			rendererComponent.SetHorizontalOffset(_boundsHorzOffset);
			// Lifts the entity half a unit for each size step: a scale of 1 gives 0, 2 gives 0.5
			// and 3 gives 1.0.
			float _vertPos = (customSize - 1f) * 0.5f;
			SetPositionDelta(new Vector3(-_boundsHorzOffset, _vertPos, 0f));
		}

		private void DetachAllJetpacks()
		{
			// Drops a carried Jetpack if there is one, then removes the passive jetpack and sends
			// a notice.
			GetComponentInChildren<Jetpack>(true)?.Drop();
			DetachPassiveJetpack(true);
		}

		private void DetachPassiveJetpack(bool notify)
		{
			// Inactive children are searched too. Heroes get a removal notice whenever notify is
			// set, even if no jetpack was found.
			PassiveJetpack _passiveJetpack = GetComponentInChildren<PassiveJetpack>(true);
			if (_passiveJetpack != null)
			{
				_passiveJetpack?.Drop();
				Destroy(_passiveJetpack.gameObject);
			}
			if (notify && !_isEnemy)
			{
				GameState.Instance.NotifyOnPassiveJetpackRemove(this);
			}
		}

		public void ResetRenderer()
		{
			_renderer.transform.localPosition = new Vector3(0f, 0f, 0f);
			_renderer.transform.localScale = new Vector3(1f, 1f, 1f);
		}

		protected override void HandleDeath()
		{
			base.HandleDeath();
			// The death effect is chosen by Config.deathFX and spawned under the entity's parent
			// rather than under the entity.
			Instantiate(_configAssets.DeathFX[Config.deathFX], transform.position, Quaternion.identity, transform.parent).GetComponent<IDeathFX>().Play(rendererComponent.GetComponentInChildren<EntityMeshRenderer>(true), Config);
		}

		protected sealed override void HandleAirJumpPressed()
		{
			base.HandleAirJumpPressed();
			// Effects play only when the base call actually jumped this frame and the character
			// has JetPack power.
			if (!jumpedThisFrame || Config.jumpPower != CharacterConfig.JumpPower.JetPack)
			{
				return;
			}
			switch (Config.jumpFX)
			{
				case CharacterConfig.JumpFX.Flip:
					rendererComponent.SetAnimatorParameter("airJump", true);
					break;
				case CharacterConfig.JumpFX.Trail:
					_meshTrail.Enable(rendererComponent.GetComponentInChildren<EntityMeshRenderer>(true), Config);
					break;
				case CharacterConfig.JumpFX.Dust:
					Instantiate(_configAssets.JumpFX[Config.jumpFX], transform.position, Quaternion.identity, transform.parent).GetComponent<IJumpFX>().Play(rendererComponent.GetComponentInChildren<EntityMeshRenderer>(true), Config);
					break;
				default:
					break;
			}
		}

		public override void Jump()
		{
			base.Jump();
			// The sound arrays are indexed by size, so each array needs an entry for every size
			// value; no sound plays while submerged.
			int size = (int)Config.size;
			if (!submerged)
				SoundManager.PlayOneShot(_isEnemy ? _enemyJumpSfx[size] : _heroJumpSfx[size]);
		}

		protected override void CoyoteJump()
		{
			base.CoyoteJump();
			// A coyote jump plays the same sound as a normal jump.
			int size = (int)Config.size;
			if (!submerged)
				SoundManager.PlayOneShot(_isEnemy ? _enemyJumpSfx[size] : _heroJumpSfx[size]);
		}

		public sealed override void HandleBecameGrounded()
		{
			base.HandleBecameGrounded();
			// Ends a trail that an air jump started.
			if (Config.jumpFX == CharacterConfig.JumpFX.Trail)
			{
				_meshTrail.Disable(false);
			}

			int size = (int)Config.size;
			// The landing sound plays even while submerged.
			SoundManager.PlayOneShot(_isEnemy ? _enemyLandSfx[size] : _heroLandSfx[size]);
		}

		public Asset GetAssetClone()
		{
			// Returns null when no asset has been set.
			return _asset?.CloneAsset();
		}
	}
}
