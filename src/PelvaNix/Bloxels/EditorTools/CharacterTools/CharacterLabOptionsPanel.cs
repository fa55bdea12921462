/*
 * Connects the character lab's sliders and radio groups to an ICharacterLabListener, sending each
 * user change to the listener as a value clamped to that setting's range. SetUIFromConfig pushes a
 * CharacterConfig into the controls and turns event dispatch off while it runs, so loading a
 * config does not echo back as edits. The jump power choice decides which jump or fly effect group
 * is shown and whether it can be used. The jump and fly effect groups share one handler and stay
 * on the same selection. Initialize must supply a listener before any handler dispatches, because
 * the handlers call it without a null check.
 */
using UnityEngine;
using UnityEngine.Events;
using PelvaNix;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.UI;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools.CharacterTools
{
	public class CharacterLabOptionsPanel : MonoBehaviour
	{
		[SerializeField] private SliderSimple _speed;
		[SerializeField] private SliderSimple _size;
		[SerializeField] private SliderSimple _health;

		// Radio button controller children are conditionally displayed based on selection
		[SerializeField] private RadioButtonController _deathFX;
		[SerializeField] private RadioButtonController _jumpPower;
		[SerializeField] private RadioButtonController _jumpFX;
		[SerializeField] private RadioButtonController _flyFX;
		[SerializeField] private RadioButtonController _attackStyle;
		[SerializeField] private RadioButtonController _attackFX;

		// Visual feedback specific to this part of the game
		[SerializeField] private GameObject[] _speedAnimationContainers;
		[SerializeField] private Sprite[] _sizeIcons;
		[SerializeField] private Image _sizeIconDisplay;
		[SerializeField] private GameObject _jumpAndFlyFXContainer;

		/// <summary>
		/// While false, the Handle methods skip the listener call, but they still update local
		/// visuals such as the jump and fly groups.
		/// </summary>
		protected bool _dispatchEvents = true;
		private ICharacterLabListener _controller;

		private void OnEnable()
		{
			_speed.OnValueChanged.AddListener(HandleSpeed);
			_size.OnValueChanged.AddListener(HandleSize);
			_health.OnValueChanged.AddListener(HandleHealth);

			_deathFX.OnChoiceSelected += HandleDeathFX;
			_jumpPower.OnChoiceSelected += HandleJumpPower;
			_jumpFX.OnChoiceSelected += HandleJumpFX;
			_flyFX.OnChoiceSelected += HandleJumpFX;
			_attackStyle.OnChoiceSelected += HandleAttackStyle;
			_attackFX.OnChoiceSelected += HandleAttackFX;
		}

		private void OnDisable()
		{
			_speed.OnValueChanged.RemoveListener(HandleSpeed);
			_size.OnValueChanged.RemoveListener(HandleSize);
			_health.OnValueChanged.RemoveListener(HandleHealth);

			_deathFX.OnChoiceSelected -= HandleDeathFX;
			_jumpPower.OnChoiceSelected -= HandleJumpPower;
			_jumpFX.OnChoiceSelected -= HandleJumpFX;
			_flyFX.OnChoiceSelected -= HandleJumpFX;
			_attackStyle.OnChoiceSelected -= HandleAttackStyle;
			_attackFX.OnChoiceSelected -= HandleAttackFX;
		}

		public void Initialize(ICharacterLabListener listener)
		{
			_controller = listener;
		}

		/// <summary>
		/// Sets the listener before loading the config; dispatch is off during the load, so the
		/// order only matters to later user changes.
		/// </summary>
		public void Initialize(ICharacterLabListener listener, CharacterConfig config)
		{
			Initialize(listener);
			SetUIFromConfig(config);
		}

		public void SetUIFromConfig(CharacterConfig config)
		{
			_dispatchEvents = false;

			_health.value = config.health;

			_size.value = (byte)config.size;
			_speed.value = (byte)config.speed;

			_deathFX.SetActiveButtonWithoutEvent((byte)config.deathFX);
			_jumpPower.SetActiveButtonWithoutEvent((byte)config.jumpPower);
			_jumpFX.SetActiveButtonWithoutEvent((byte)config.jumpFX);
			// The fly effect group reads jumpFX too, so the jump and fly groups always start on
			// the same choice.
			_flyFX.SetActiveButtonWithoutEvent((byte)config.jumpFX);
			_attackStyle.SetActiveButtonWithoutEvent((byte)config.attackStyle);
			_attackFX.SetActiveButtonWithoutEvent((byte)config.attackFX);

			// Only the container whose index equals the speed stays active; if the speed is not
			// below the array length, none are active.
			for (int i = 0; i < _speedAnimationContainers.Length; i++)
			{
				_speedAnimationContainers[i].SetActive((byte)config.speed == i);
			}

			// The size enum value is used directly as an index into _sizeIcons, so every size
			// needs a matching sprite.
			_sizeIconDisplay.sprite = _sizeIcons[(byte)config.size];
			SetJumpFlyFXRadioStates(config.jumpPower);
			// Re-enabled only at the end; if an exception is thrown above, dispatch stays off.
			_dispatchEvents = true;
		}

		public void SetUIFromConfig(PowerupCharacter config)
		{
			SetUIFromConfig(config.character.Config);
		}

		protected virtual void HandleSpeed(float val)
		{
			if (_dispatchEvents)
			{
				_controller.OnLabSpeedAdjusted(Validate(val, (byte)CharacterConfig.Speed.Fast));
			}
		}

		protected virtual void HandleSize(float val)
		{
			if (_dispatchEvents)
			{
				_controller.OnLabSizeAdjusted(Validate(val, (byte)CharacterConfig.Size.Huge));
			}
		}

		protected virtual void HandleHealth(float val)
		{
			if (_dispatchEvents)
			{
				// Health is cast to a byte and then clamped to 1..9, so a slider value of 0 is
				// sent as 1 and 12 is sent as 9.
				_controller.OnLabHealthAdjusted(Validate((byte)val, 1, 9));
			}
		}

		protected virtual void HandleDeathFX(int val)
		{
			if (_dispatchEvents)
			{
				_controller.OnLabDeathFX(Validate((byte)val, (byte)CharacterConfig.DeathFX.Bounce));
			}
		}

		/// <summary>
		/// Single shows the jump group with its buttons disabled and hides the shared container.
		/// Normal shows the container with the jump group enabled. Any other power, such as Flight,
		/// hides the jump group and shows the fly group.
		/// </summary>
		protected virtual void SetJumpFlyFXRadioStates(CharacterConfig.JumpPower power)
		{
			if (power == CharacterConfig.JumpPower.Single)
			{
				_jumpFX.gameObject.SetActive(true);
				_jumpFX.DisableRadioButtons();

				_flyFX.gameObject.SetActive(false);

				_jumpAndFlyFXContainer.SetActive(false);
			}
			else if (power == CharacterConfig.JumpPower.Normal)
			{
				_jumpAndFlyFXContainer.SetActive(true);

				_jumpFX.gameObject.SetActive(true);
				_jumpFX.EnableRadioButtons();

				_flyFX.gameObject.SetActive(false);
			}
			else
			{
				_jumpAndFlyFXContainer.SetActive(true);

				_jumpFX.gameObject.SetActive(false);
				_flyFX.gameObject.SetActive(true);
			}
		}

		protected virtual void HandleJumpPower(int val)
		{
			if (_dispatchEvents)
			{
				_controller.OnLabJumpPower(Validate((byte)val, (byte)CharacterConfig.JumpPower.Flight));
			}

			// Runs whether or not dispatch is on, so the effect groups follow the chosen power
			// even while a config is loading.
			SetJumpFlyFXRadioStates((CharacterConfig.JumpPower)val);
		}

		/// <summary>
		/// Both the jump and fly groups raise this handler, and it copies the choice into both
		/// without firing events, so switching power keeps the shown effect.
		/// </summary>
		protected virtual void HandleJumpFX(int val)
		{
			_jumpFX.SetActiveButtonWithoutEvent(val);
			_flyFX.SetActiveButtonWithoutEvent(val);

			if (_dispatchEvents)
			{
				_controller.OnLabJumpFX(Validate((byte)val, (byte)CharacterConfig.JumpFX.Roll));
			}
		}

		protected virtual void HandleAttackStyle(int val)
		{
			if (_dispatchEvents)
			{
				_controller.OnLabAttackStyle(Validate((byte)val, (byte)CharacterConfig.AttackStyle.Active));
			}
		}

		protected virtual void HandleAttackFX(int val)
		{
			if (_dispatchEvents)
			{
				_controller.OnLabAttackFX(Validate((byte)val, (byte)CharacterConfig.AttackFX.ShootLine));
			}
		}

		public void SetSpeedGraphics(byte value)
		{
			foreach (GameObject obj in _speedAnimationContainers)
			{
				obj.SetActive(false);
			}

			// The value is used as an index with no bounds check, so it must be smaller than the
			// number of containers.
			_speedAnimationContainers[value].SetActive(true);
		}

		public void SetSizeGraphics(byte value)
		{
			_sizeIconDisplay.sprite = _sizeIcons[value];
		}

		/// <summary>
		/// Only the truncated byte is compared to max, so 5.0 with max 2 returns 2, but 2.7 with
		/// max 2 returns 2.7 with its fraction kept.
		/// </summary>
		public float Validate(float value, byte max)
		{
			if (value < 0) { value = 0; }
			if ((byte)value > max) { value = max; }

			return value;
		}

		public byte Validate(byte value, byte max)
		{
			if (value < 0) { value = 0; }
			if (value > max) { value = max; }

			return value;
		}

		/// <summary>
		/// Clamps into min..max inclusive, for example 0 with 1..9 gives 1.
		/// </summary>
		public byte Validate(byte value, byte min, byte max)
		{
			if (value < min) { value = min; }
			if (value > max) { value = max; }

			return value;
		}
	}
}
