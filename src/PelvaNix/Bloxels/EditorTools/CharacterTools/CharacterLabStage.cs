/*
 * Shows a character in the lab, either as a decoration whose renderer plays while the component is
 * enabled or as a sprite animation with a set frame rate. Both Initialize overloads store the
 * listener, and UpdateRenderer and SetData change what is shown afterwards.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools.CharacterTools
{
	public class CharacterLabStage : MonoBehaviour
	{
		[SerializeField] private UIDecoration _decorationRenderer;
		[SerializeField] private UISimpleSpriteAnimator _animator;

		private ICharacterLabListener _controller;

		public void Initialize(ICharacterLabListener listener, Decoration[] states)
		{
			_controller = listener;

			// Uses the second state when it is not empty and falls back to the first, so the array
			// needs at least two entries.
			if (!states[1].IsEmpty())
			{
				_decorationRenderer.Initialize(states[1], false);
			}
			else
			{
				_decorationRenderer.Initialize(states[0], false);
			}
		}

		public void Initialize(ICharacterLabListener listener, Sprite[] sprites, float fps)
		{
			_controller = listener;
			SetData(sprites, fps);
		}

		/// <summary>
		/// Uses the same choice of state as Initialize but passes true instead of false to the
		/// renderer.
		/// </summary>
		public void UpdateRenderer(Decoration[] states)
		{
			if (!states[1].IsEmpty())
			{
				_decorationRenderer.Initialize(states[1], true);
			}
			else
			{
				_decorationRenderer.Initialize(states[0], true);
			}
		}

		public void SetData(Sprite[] sprites, float fps)
		{
			_animator.SetSprites(sprites);
			_animator.SetFrameRate(fps);
		}

		/// <summary>
		/// Playback follows the component's active state, starting when it is enabled and stopping
		/// when it is disabled.
		/// </summary>
		private void OnEnable()
		{
			_decorationRenderer.Play();
		}

		private void OnDisable()
		{
			_decorationRenderer.Stop();
		}
	}
}
