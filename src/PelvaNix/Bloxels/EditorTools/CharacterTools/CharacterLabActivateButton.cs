/*
 * Forwards clicks on its interactable to the listener's OnCharacterLabActivate, holding the
 * subscription only while enabled. Initialize must supply the listener before the first click,
 * because the handler calls it directly.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools.CharacterTools
{
    /// <summary>
    /// 
	/// Receives UI input and alerts a <see cref="ICharacterLabListener"/>.
    /// 
    /// </summary>
    public class CharacterLabActivateButton : MonoBehaviour
    {
		[SerializeField] private UIInteractable _interactable;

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

		#region Handlers..
		private void HandleClick()
		{
			_controller.OnCharacterLabActivate();
		}
		#endregion
    }
}
