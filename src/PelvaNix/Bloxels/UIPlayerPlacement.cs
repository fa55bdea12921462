/*
 * Shows the game's player character on the editor map as a draggable marker. Holding the pointer
 * plays the walk animation and moves the marker wherever the game editor allows, and releasing
 * returns it to idle. A click zooms in, or opens game settings if already zoomed in. The marker
 * fades out when a zoom starts, comes back at the player start position when it ends, and is
 * hidden at once during test play. Its character comes from the loaded game or from the settings
 * controller.
 */
namespace PelvaNix.Bloxels {
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	using DG.Tweening;

	using PelvaNix.UI;
	using PelvaNix.Bloxels.EditorTools;
	using Object = UnityEngine.Object;
	using PelvaNix.Bloxels.DataStructures;

	public sealed class UIPlayerPlacement : InputReceiver {
		/// <summary>
		/// Hooks SetGame to the editor state's game-loaded event; InitForGame passes a game
		/// straight to SetGame.
		/// </summary>
		private class Initializer : EditorStateInitializer<UIPlayerPlacement> {
			public Initializer(UIPlayerPlacement container) : base(container) { }

			public override void Subscribe () {
				editorState.OnGameLoaded += container.SetGame;
			}

			public override void Unsubscribe () {
				editorState.OnGameLoaded -= container.SetGame;
			}

			public override void InitForGame (Game game) {
				container.SetGame(game);
			}
		}

		private Initializer _initializer;

		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private UIDecoration _decorationRenderer;
		[SerializeField] private GameEditor _gameEditor;
		[SerializeField] private GameEditorNavigationController _navController;
		[SerializeField] private GameSettingsController _gameSettings;

		/// <summary>
		/// Holds the target visibility, so a repeated activate or deactivate does nothing until the
		/// state flips.
		/// </summary>
		private bool _active;
		private Character _character;
		private Tweener _activationTween;

		protected override void Awake () {
			base.Awake();

			_initializer = new Initializer(this);
		}

		private void OnEnable () {
			// The editor state is read before the events are hooked up; OnDisable undoes every
			// subscription made here.
			_initializer.InitFromEditorState(EditorState.Instance);
			_initializer.Subscribe();

			_navController.OnInit += RefreshPosition;
			_navController.OnZoomInStart += Deactivate;
			_navController.OnZoomOutStart += Deactivate;
			_navController.OnZoomInComplete += RefreshPosition;
			_navController.OnZoomOutComplete += RefreshPosition;

			_gameEditor.OnTestEnter += DeactivateImmediate;
			_gameEditor.OnTestExit += ActivateImmediate;
			// On leaving test play, the marker is shown and put back at the player start position.
			_gameEditor.OnTestExit += SetPosition;

			_gameSettings.OnCharacterSet += SetCharacter;

			SubscribeToInput();

			ActivateImmediate();
		}

		private void OnDisable () {
			_initializer.Unsubscribe();

			_navController.OnInit -= RefreshPosition;
			_navController.OnZoomInStart -= Deactivate;
			_navController.OnZoomOutStart -= Deactivate;
			_navController.OnZoomInComplete -= RefreshPosition;
			_navController.OnZoomOutComplete -= RefreshPosition;

			_gameEditor.OnTestEnter -= DeactivateImmediate;
			_gameEditor.OnTestExit -= ActivateImmediate;
			_gameEditor.OnTestExit -= SetPosition;

			_gameSettings.OnCharacterSet -= SetCharacter;

			UnsubscribeFromInput();
		}

		private void SubscribeToInput () {
			OnPointerDownEvent += HandlePointerDownEvent;
			OnPointerUpEvent += HandlePointerUpEvent;
			OnHoldEvent += HandlePlayerMoved;
			OnClickEvent += HandleClickEvent;
		}

		private void UnsubscribeFromInput () {
			OnPointerDownEvent -= HandlePointerDownEvent;
			OnPointerUpEvent -= HandlePointerUpEvent;
			OnHoldEvent -= HandlePlayerMoved;
			OnClickEvent -= HandleClickEvent;
		}

		private void SetGame (Game game) {
			SetCharacter(game.AssetData.character);
		}

		private void SetCharacter (Character character) {
			if ( character == null ) {
				// A missing character throws rather than being ignored, because the pointer
				// handlers index _character.
				throw new System.ArgumentNullException("character", "Game's character shouldn't ever be unassigned.");
			}

			_character = character;

			// The idle animation shows until the pointer is pressed.
			_decorationRenderer.Initialize(_character[Character.AnimationStates.Idle], true);
		}

		private void HandlePointerDownEvent (PointerEventData eventData) {
			_decorationRenderer.Initialize(_character[Character.AnimationStates.Walk], true);
		}

		private void HandlePointerUpEvent (PointerEventData eventData) {
			_decorationRenderer.Initialize(_character[Character.AnimationStates.Idle], true);
		}

		private void HandlePlayerMoved (PointerEventData eventData) {
			Vector2 anchoredPos;

			// The marker moves only when the game editor accepts the drag, which returns the new
			// position in anchored coordinates.
			if ( _gameEditor.TryMovePlayer(eventData, out anchoredPos) ) {
				selfRect.anchoredPosition = anchoredPos;
			}
		}

		private void HandleClickEvent (PointerEventData eventData) {
			if ( _navController.ZoomedIn ) {
				_gameSettings.ShowMenu();
			} else {
				_gameEditor.ZoomIn();
			}
		}

		private void RefreshPosition () {
			// Fades in over one second; the fade is skipped if the marker is already active.
			Activate(1f);
			SetPosition();
		}

		private void SetPosition () {
			selfRect.anchoredPosition = _gameEditor.GetPlayerStartAnchoredPositionInView();
		}

		private void Activate (float transitionDuration) {
			if ( _active ) {
				return;
			}

			_active = true;

			// Any running fade is killed first, so an opposite fade cannot finish after this one.
			_activationTween?.Kill();

			_activationTween = _canvasGroup.DOFade(1f, transitionDuration);
		}

		private void Deactivate (float transitionDuration) {
			if ( !_active ) {
				return;
			}

			_active = false;

			_activationTween?.Kill();

			_activationTween = _canvasGroup.DOFade(0f, transitionDuration);
		}

		private void ActivateImmediate () {
			if ( _active ) {
				return;
			}

			_active = true;

			// The immediate variants set alpha directly, without a tween.
			_canvasGroup.alpha = 1f;
		}

		private void DeactivateImmediate () {
			if ( !_active ) {
				return;
			}

			_active = false;

			_canvasGroup.alpha = 0f;
		}
	}
}
