/*
 * Builds one CharacterState tab per character state inside a container and tracks which tab is
 * active. Initialize must run before SpawnStates, since each spawned tab receives the stored
 * listener. SpawnStates adds tabs in state order, so child i stands for state i. ActivateState
 * highlights one tab and records its index, and SetActiveStateData redraws that tab.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using AnimationStates = PelvaNix.Bloxels.DataStructures.Character.AnimationStates;

namespace PelvaNix.Bloxels.EditorTools.CharacterTools
{
    /// <summary>
    /// 
    /// Controls view and internal operations for a collection of <see cref="CharacterState"/>.
	/// Owner's methods call its public API to operate.
	/// Delegates internal <see cref="CharacterState"/> events to  <see cref="ICharacterStateListener"/>.
    /// </summary>
    public class CharacterStateController : MonoBehaviour
    {
		[SerializeField] private RectTransform _stateContainer;
		[SerializeField] private GameObject _characterStatePrefab;

		private ICharacterStateListener _controller;

        public int ActiveStateIndex { get; private set; }

        public RectTransform ActiveTabsContainer {get; private set; }

        public void Initialize(ICharacterStateListener listener, RectTransform activeTabsContainer)
        {
            _controller = listener;
            ActiveTabsContainer = activeTabsContainer;
        }

		public void SpawnStates(Character character)
		{
			for (int stateIndex = 0; stateIndex < character.States.Length; stateIndex++)
			{
				var characterStateObject = Instantiate(_characterStatePrefab, _stateContainer);
				// After parenting, scale and position are reset so each tab starts at the
				// container's origin at unit size.
				characterStateObject.transform.localScale = Vector3.one;
				characterStateObject.transform.localPosition = Vector3.zero;

				characterStateObject.name = string.Format("Character State - {0}", (AnimationStates)stateIndex);

				var characterState = characterStateObject.GetComponent<CharacterState>();
				characterState.Initialize(_controller);
                characterState.SetData(character.States[stateIndex], stateIndex);
			}
		}

		public void SetActiveStateData(Decoration decoration)
		{
            // ActiveStateIndex is 0 until ActivateState runs, so the first tab is updated by
            // default. An index past the last child makes GetChild throw.
            _stateContainer.GetChild(ActiveStateIndex).GetComponent<CharacterState>().SetData(decoration);
		}

		public void ActivateState(int index)
		{
			// Every child is visited so the others are deactivated. For example, index 2 with four
			// tabs activates child 2 and deactivates children 0, 1 and 3.
			for (int i = 0; i < _stateContainer.childCount; i++)
			{
				var characterState = _stateContainer.GetChild(i).GetComponent<CharacterState>();
				characterState.SetActive(i == index);
			}

			// The index is stored even when it matches no child, in which case no tab ends up
			// active.
			ActiveStateIndex = index;
		}
    }
}
