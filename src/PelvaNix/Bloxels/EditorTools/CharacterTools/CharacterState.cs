/*
 * Draws one selectable tab for a single character animation state. The tab shows either the
 * state's decoration or an empty backing, swaps its container sprite and plays or stops the
 * preview when activated, and reports clicks by its sibling index. Its owning controller calls
 * Initialize first, then SetData with an index; afterwards SetData without an index refreshes only
 * the picture, and SetActive toggles highlighting. The sibling index stands for the state index,
 * so children must stay in spawn order.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using TMPro;
using UnityEngine.UI;
using AnimationStates = PelvaNix.Bloxels.DataStructures.Character.AnimationStates;

namespace PelvaNix.Bloxels.EditorTools.CharacterTools
{
    /// <summary>
    /// 
    /// Represents a <see cref="Character"/> <see cref="AnimationStates"/>.
	/// Listens for UI interactions and alerts a <see cref="ICharacterStateListener"/>.
	/// Its owning  <see cref="CharacterStateController"/> calls methods that update view and internal data.
    /// 
    /// </summary>
    public class CharacterState : MonoBehaviour
    {
		[SerializeField] private UIDecorationDisplay _stateRenderer;
		[SerializeField] private Image _containerImage;
		[SerializeField] private GameObject _emptyBacking;
		[SerializeField] private Sprite _inactiveSprite, _activeSprite;
		[SerializeField] private UIInteractable _interactable;
        [SerializeField] private TextMeshProUGUI _label;

		[Space(), Header("Contextual Helpers")]
		[SerializeField] private GameObject _idleHelper;
		[SerializeField] private GameObject _walkHelper;
		[SerializeField] private GameObject _jumpHelper;
		[SerializeField] private GameObject _fallHelper;

		private Dictionary<AnimationStates, GameObject> _helperMap;
		private ICharacterStateListener _controller;

		private void OnEnable()
		{
			_interactable.OnClick += HandlePointerClick;
		}

		private void OnDisable()
		{
			_interactable.OnClick -= HandlePointerClick;
		}

		/// <summary>
		/// All four helpers start hidden, and the map is built here, so this must run before the
		/// indexed SetData.
		/// </summary>
		public void Initialize(ICharacterStateListener listener)
		{
			_controller = listener;

			_idleHelper.SetActive(false);
			_walkHelper.SetActive(false);
			_jumpHelper.SetActive(false);
			_fallHelper.SetActive(false);

			_helperMap = new Dictionary<AnimationStates, GameObject>
			{
				{AnimationStates.Idle, _idleHelper},
				{AnimationStates.Walk, _walkHelper},
				{AnimationStates.Jump, _jumpHelper},
				{AnimationStates.Fall, _fallHelper},
			};
		}

		public void SetData(Decoration decoration, int index)
		{
			SetData(decoration);
            // The label shows the name of the enum member whose value equals index.
            _label.SetText(((AnimationStates)index).ToString());
			// Only the helper for this tab's state becomes visible. The index must be one of the
			// four mapped states, because the dictionary indexer throws for any other key.
			_helperMap[(AnimationStates)index].SetActive(true);
		}

        public void SetData(Decoration decoration)
		{
			// For an empty decoration, the renderer is hidden and the backing shown, and the
			// method returns before Initialize, so the renderer keeps its previous data.
			if (decoration.IsEmpty())
			{
				_stateRenderer.gameObject.SetActive(false);
				_emptyBacking.SetActive(true);
				return;
			}

			_stateRenderer.gameObject.SetActive(true);
			_emptyBacking.SetActive(false);
			_stateRenderer.Initialize(decoration, true);
		}

		public void SetActive(bool shouldActivate)
		{
			if(shouldActivate)
			{
				Activate();
			}
			else
			{
				DeActivate();
			}
		}

		public void Activate()
		{
			_containerImage.sprite = _activeSprite;

			_stateRenderer.Play();
		}

		public void DeActivate()
		{
			_containerImage.sprite = _inactiveSprite;
			_stateRenderer.Stop();
		}

		#region Handlers...
		private void HandlePointerClick()
		{
			// The tab's position in the container identifies its state, for example the third
			// child reports 2.
			_controller.OnStateSelect(transform.GetSiblingIndex());
		}
		#endregion
    }
}
