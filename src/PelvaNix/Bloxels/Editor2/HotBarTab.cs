/*
 * A tab button shows one of two graphics and forwards clicks to its listener. The click handler is
 * attached only while the component is enabled. Initialize must supply the listener before the
 * first click.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
	[RequireComponent(typeof(Button)), HideMonoScript]
	public sealed class HotBarTab: MonoBehaviour
	{
		IHotBarTabListener _controller;

		public enum Type { BlockColors, Art, Config, MidgroundArt, Triggers}

		[SerializeField]
		Type _hotType = Type.BlockColors;

		[SerializeField, HideInInspector, ReadOnly, Required]
		private Button _button = null;

		[SerializeField, ReadOnly, Required]
		GameObject _activeGraphic = null;

		[SerializeField, ReadOnly, Required]
		GameObject _inactiveGraphic = null;

		[SerializeField, Tooltip("This can be null"), ReadOnly, Required]
		HotBarTabText _optionalTextSwapper = null;

		public Type HotType => _hotType;
        public GameEditorController.State GameState { get; private set; }

        private void Reset()
        {
			ResetHiddenFields();
        }

		[ContextMenu("Reset Hidden Fields")]
		private void ResetHiddenFields()
		{
			// Fills the hidden button reference; it runs from Reset or from the context menu.
			_button = GetComponent<Button>();
		}

		private void OnEnable()
		{
			_button.onClick.AddListener(OnClick);
		}

		private void OnDisable()
		{
			_button.onClick.RemoveListener(OnClick);
		}

		public void Initialize(IHotBarTabListener controller)
        {
			_controller = controller;
		}

		/// <summary>
		/// Skipped when no text swapper is assigned. Otherwise it passes the listener's game state
		/// and engine toggle to the swapper.
		/// </summary>
		public void PostInitForLoadedGame()
        {
			if (_optionalTextSwapper != null)
			{
				_optionalTextSwapper.Initialize(this._controller.GameState, this._controller.EngineTypeToggle);
			}
        }



		/// <summary>
		/// Switches between the active and inactive graphics so that exactly one is visible. The
		/// tab's own GameObject stays active.
		/// </summary>
		public void SetActive(bool active)
		{
			if (active)
			{
				ActivateDisplay();
			}
			else {
				DeactivateDisplay();
			}
		}

		void ActivateDisplay()
		{
			_activeGraphic.gameObject.SetActive(true);
			_inactiveGraphic.gameObject.SetActive(false);
		}

		void DeactivateDisplay()
		{
			_activeGraphic.gameObject.SetActive(false);
			_inactiveGraphic.gameObject.SetActive(true);
		}

		void OnClick()
        {
			_controller.NotifyHotBarTabSelected(this);
        }
	}
}
