/*
 * Shows an animated character preview on a button and turns clicks into an
 * OnCharacterEditorActivate call on the stored listener. The click subscription and the preview
 * playback are tied to the object's enabled state: they start in OnEnable and stop in OnDisable.
 * One Initialize overload fills the preview from a character's states; the other passes sprite
 * frames and a frame rate to the sprite animator, and SetData can later replace those frames. A
 * listener must be set through Initialize before the first click.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using AnimationStates = PelvaNix.Bloxels.DataStructures.Character.AnimationStates;

namespace PelvaNix.Bloxels.EditorTools.CharacterTools
{
    /// <summary>
    /// 
	/// Receives UI input and alerts a <see cref="ICharacterLabListener"/>.
    /// 
    /// </summary>
    public class CharacterEditorActivateButton : MonoBehaviour
    {
		[SerializeField] private UIInteractable _interactable;
		[SerializeField] private UIDecoration _decorationRenderer;
		[SerializeField] private UISimpleSpriteAnimator _animator;

		private ICharacterLabListener _controller;

		private void OnEnable()
		{
			_interactable.OnClick += HandleClick;

			_decorationRenderer.Play();
		}

		private void OnDisable()
		{
			_interactable.OnClick -= HandleClick;

			_decorationRenderer.Stop();
		}

		public void Initialize(ICharacterLabListener listener, Character character)
		{
			_controller = listener;

			// The first state with content drives the preview.
			if(character.GetFirstNonemptyState(out Decoration decoration, out AnimationStates state))
			{
				_decorationRenderer.Initialize(decoration, false);
			}
			else
			{
				// When no state has content, the preview falls back to the entry at index 0 of
				// States.
				_decorationRenderer.Initialize(character.States[0], false);
			}
		}

		public void Initialize(ICharacterLabListener listener, Sprite[] sprites, float fps)
		{
			_controller = listener;

			SetData(sprites, fps);
		}

		public void SetData(Sprite[] sprites, float fps)
		{
			_animator.SetSprites(sprites);
			_animator.SetFrameRate(fps);
		}

		#region Handlers..
		private void HandleClick()
		{
			_controller.OnCharacterEditorActivate();
		}
		#endregion
    }
}
