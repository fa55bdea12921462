/*
 * Forwards clicks on the interactable to the listener's OnCharacterLabTest while the component is
 * enabled.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools.CharacterTools
{
	public class CharacterLabTestButton : MonoBehaviour
	{
		[SerializeField] UIInteractable _interactable;

		private ICharacterLabListener _controller;

		private void OnEnable()
		{
			_interactable.OnClick += HandleClick;
		}

		private void OnDisable()
		{
			_interactable.OnClick -= HandleClick;
		}

		public void Initialize(ICharacterLabListener listener)
		{
			_controller = listener;
		}

		/// <summary>
		/// Initialize must be called before the first click, since the listener is used without a
		/// null check.
		/// </summary>
		private void HandleClick()
		{
			_controller.OnCharacterLabTest();
		}
	}
}
