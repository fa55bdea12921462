/*
 * Drives the story text bubble during play. When the read button is pressed, FixedUpdate takes the
 * nearest registered story entity from GameState, tells its spawner about the interaction and
 * loads the entity's text into the shared StoryTextDisplayData. That asset's OnTextSet event calls
 * Show, which zooms the camera, opens the bubble and swaps the controller buttons for the story
 * buttons. The read-text input pages through the text, and Hide undoes Show after the last page.
 */
using TMPro;
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Input;
using PelvaNix.Utilities.Time;
using UnityEngine.UI;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public class StoryTextDisplayController : MonoBehaviour
    {
        [SerializeField]
        [Header("Dependencies")]
        private StoryTextDisplayData _textData;
        [SerializeField]
        private ButtonInput _readButton;

        [SerializeField]
        [Space]
        [Header("UI")]
        private RectTransform _buttonNext;
        
        [SerializeField]
        private GameObject _controllerButtonsContainer;
        [SerializeField]
        private GameObject _storyTextButtonsContainer;

        private StoryTextSpawner _activeStoryTextSpawner;
        
        [SerializeField]
        private StoryTextDisplay _bubbleDisplay;
        [SerializeField]
        private ButtonInput _readTextInput;

        public bool IsDisplayed;

        /// <summary>
        /// The subscription follows the enabled state, so a disabled controller does not react when
        /// text is set.
        /// </summary>
        private void OnEnable()
        {
            _textData.OnTextSet += Show;
        }

        private void OnDisable()
        {
            _textData.OnTextSet -= Show;
        }
        private void FixedUpdate()
        {
            if (_readButton.pressedThisFrame == true)
            {
                var nearestStoryEntity = GameState.Instance.GetNearestStoryEntityAndUnregister();
                // This must be set before SetFromEntity, because that call raises OnTextSet and
                // Show reads this spawner's entity.
                _activeStoryTextSpawner = nearestStoryEntity.GetComponentInChildren<StoryTextSpawner>();
                _activeStoryTextSpawner.HandleInteractWithNPC();
                // Cleared here so that the next FixedUpdate does not handle the same press again.
                _readButton.pressedThisFrame = false;
                _textData.SetFromEntity(nearestStoryEntity);
            }

            if (_readTextInput.pressedThisFrame == true)
            {
                Next();
            }
        }
        
        public void Show()
        {
            GameplayCameraController.Instance.ZoomInForNPC(_activeStoryTextSpawner.attachedEntity.transform);
            _bubbleDisplay.Activate(_activeStoryTextSpawner.attachedEntity.transform.localPosition);
            _buttonNext.gameObject.SetActive(true);
            _controllerButtonsContainer.SetActive(false);
            _storyTextButtonsContainer.SetActive(true);
            UpdateManager.Instance.DisableStoryTextGroup();
            IsDisplayed = true;
        }

        public void Hide()
        {
            // If no spawner was ever picked, nothing has been shown and there is nothing to undo.
            if (_activeStoryTextSpawner == null)
            {
                return;
            }
            GameplayCameraController.Instance.ZoomOutForNPC(_activeStoryTextSpawner.attachedEntity.transform);
            _bubbleDisplay.Deactivate();

            _buttonNext.gameObject.SetActive(false);
            _controllerButtonsContainer.SetActive(true);
            _storyTextButtonsContainer.SetActive(false);
            UpdateManager.Instance.EnableStoryTextGroup();
            IsDisplayed = false;

        }

        public void Next()
        {
            // A false result means there are no more pages, so the bubble closes.
            if (!_bubbleDisplay.GoToNextPage())
            {
                Hide();
                return;
            }
        }

    }
}
