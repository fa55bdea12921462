/*
 * Relays clicks on the attached UIInteractable to whichever Action was last passed to Init; a
 * click before Init invokes a null delegate and throws.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	[RequireComponent(typeof(UIInteractable))]
	public class PlayInfoButton : MonoBehaviour
	{
		[SerializeField]
		private UIInteractable _interactable;

		private Action _interactionHandler;

		private void OnEnable()
		{
			_interactable.OnClick += HandleInteraction;
		}

		private void OnDisable()
		{
			_interactable.OnClick -= HandleInteraction;
		}

		public void Init(Action handler)
		{
			_interactionHandler = handler;
		}

		private void HandleInteraction()
		{
			_interactionHandler();
		}
	}
}
