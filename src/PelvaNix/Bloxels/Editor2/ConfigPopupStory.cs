/*
 * Edits a story block's configuration, which is either dialogue text split into bubbles with a
 * checkpoint flag, or an end flag with a chosen visual effect. InitializeFromCurrentBlockData
 * loads the block's config into one of two working objects. The mode radio buttons switch between
 * those objects, and each switch first writes the current edits back through ApplyChanges. Bubble
 * text is edited in one shared input bubble: a click hides the bubble, shows the input and darkens
 * panels, and when the input hides, a listener either writes the text back or deletes the bubble
 * if it is empty. Hide closes an open input bubble first, and only a later call applies changes
 * and hides the popup, whose hide tween clears the working data and invokes the save callback.
 */
using DG.Tweening;
using DG.Tweening.Core;
using System;
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Tweening;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class ConfigPopupStory : ConfigPopupBase, IStoryTextConfig
    {
        #region Inspector
        [Header("Main Settings"), Space]
        [SerializeField] private RectTransform _mainSettingsContainer;
        [SerializeField] private TMP_Text _mainSettingsLabel;
        private const string TEXT_LABEL = "DIALOGUE";
        private const string ENDFLAG_LABEL = "ENDFLAG";
        [SerializeField] private AnimationCurve _mainSettingsShowTransitionCurve;
        [SerializeField] private AnimationCurve _mainSettingsHideTransitionCurve;
        /// <summary>
        /// Resting position captured in ShowTransition; the show tween slides the container up from
        /// y 0 to it, and the hide tween's completion puts it back here.
        /// </summary>
        private Vector2 _mainSettingsOriginalPosition;
        private Tweener _mainSettingsPositionTween;

        [Header("Text"), Space]
        [SerializeField] private UIResizable _bubbleContainer;
        [SerializeField] private VerticalLayoutGroup _bubbleLayoutContainer;
        /// <summary>
        /// Height added to the bubble container for each bubble by CalculateBubbleContainerHeight.
        /// </summary>
        [SerializeField] private float _bubbleHeight;
        [SerializeField] private GameObject _bubblePrefab;
        [SerializeField] private Button _buttonAddBubble;
        [SerializeField] private CanvasGroupFadeTweenComponent _addButtonFader;
        private Tweener _addBubbleTween;
        [SerializeField] private float _addBubbleTransitionDuration = 0.25f;

        [Header("Checkpoint Toggle"), Space]
        [SerializeField] private Toggle _checkpointToggle;
        [SerializeField] private float _checkpointToggleTransitionDuration;
        [SerializeField] private AnimationCurve _checkpointToggleShowTweenEase;
        [SerializeField] private AnimationCurve _checkpointToggleHideTweenEase;
        private RectTransform _checkpointToggleTransform;
        /// <summary>
        /// Captured in ShowTransition; ShowCheckpointToggle tweens back to it, and
        /// HideCheckpointToggle tweens to the same x with y 0.
        /// </summary>
        private Vector2 _checkpointToggleOriginalAnchoredPosition;
        private Tweener _checkpointToggleShowHideTween;

        [Header("End Flag"), Space]
        [SerializeField] private RadioButtonController _endflagRadioButtonController;
        [SerializeField] private RawImage _endFlagPreviewDisplay;
        [SerializeField] private Camera _endFlagPreviewCamera;
        [SerializeField] private GameObject _endFlagPreviewContainer;
        [SerializeField] private GameObject[] _endFlagPreviews;

        [Header("Mode Toggle"), Space]
        [SerializeField] private RadioButtonController _modeRadioButtonController;
        [SerializeField] private RectTransform _mainTextPanel;
        [SerializeField] private RectTransform _mainEndFlagPanel;

        [Header("Text Input"), Space]
        [SerializeField] private UIStoryTextInputBubble _inputBubble;
        [SerializeField] private Image[] _darkenedPanelsForTextInput;
        [SerializeField] private float _inputTransitionDuration = 0.25f;
        private Tweener _panelDarkeningTween;
        #endregion

        /// <summary>
        /// Working copies are edited in place and written into the block by ApplyChanges; either
        /// may be null until its mode is first selected, and both are nulled when the hide tween
        /// completes.
        /// </summary>
        private StoryEndFlag _currentStoryEndFlagData;
        private StoryText _currentStoryTextData;
        /// <summary>
        /// Bubbles in display order; ApplyChanges joins their texts in this order.
        /// </summary>
        private List<UIStoryTextConfigBubble> _bubbles = new List<UIStoryTextConfigBubble>(4);
        /// <summary>
        /// Scratch buffer reused both to copy each bubble's text out of StoryText's buffers and to
        /// join the texts back together.
        /// </summary>
        private StringBuilder _bubbleTextBuffer = new StringBuilder();

        public List<Image> PanelsToDarkenForInput { get; private set; }

        private void Awake()
        {
            _addButtonFader.Initialize();
            _bubbleContainer.Initialize();
            _inputBubble.Initialize();
            _endflagRadioButtonController.Initialize();
        }

        protected override void SubscribeUI()
        {
            base.SubscribeUI();

            _buttonAddBubble.onClick.AddListener(AddBubble);
            _checkpointToggle.onValueChanged.AddListener(SetCheckpoint);
            _modeRadioButtonController.OnChoiceSelected += SetConfigChoice;
            _endflagRadioButtonController.OnChoiceSelected += SetEndFlagVFX;
        }

        protected override void UnsubscribeUI()
        {
            base.UnsubscribeUI();

            _buttonAddBubble.onClick.RemoveListener(AddBubble);
            _checkpointToggle.onValueChanged.RemoveListener(SetCheckpoint);
            _modeRadioButtonController.OnChoiceSelected -= SetConfigChoice;
            _endflagRadioButtonController.OnChoiceSelected -= SetEndFlagVFX;
        }

        protected override void InitializeFromCurrentBlockData()
        {
            // The list is rebuilt from the serialized array each time block data is loaded.
            PanelsToDarkenForInput = new List<Image>(_darkenedPanelsForTextInput);
            // The runtime type of the config picks the mode; any other type only logs an error,
            // and the panel is still set below.
            switch (_blockData.block.configData)
            {
                case StoryText s: InitializeForStoryText(s); break;
                case StoryEndFlag e: InitializeForEndFlag(e); break;
                default: Debug.LogError("Not Implemented"); break;
            }
            // The panel comes from the config's choice value cast to StoryText.Choice, not from
            // the type matched above.
            SetMainPanel((StoryText.Choice)_blockData.block.configData.choice);
        }

        private void InitializeForStoryText(StoryText storyTextData)
        {
            _currentStoryTextData = storyTextData;
            _mainSettingsLabel.SetText(TEXT_LABEL, true);
            _modeRadioButtonController.SetActiveButtonWithoutEvent((byte)StoryText.Choice.Text);
            // The returned count sizes the panel instantly (duration 0) and sets how many entries
            // InitializeBubbles reads from StoryText's static buffers.
            StoryText.PopulateBubbles(storyTextData.text, out int bubbleCount);
            InitializeBubblesPanelSize(bubbleCount, 0);
            InitializeBubbles(bubbleCount);
            _checkpointToggle.isOn = storyTextData.checkpoint == StoryText.Checkpoint.ON;
            ShowCheckpointToggle();
            _endFlagPreviewContainer.gameObject.SetActive(false);
        }

        private void InitializeForEndFlag(StoryEndFlag endFlagData)
        {
            _currentStoryEndFlagData = endFlagData;
            _mainSettingsLabel.SetText(ENDFLAG_LABEL, true);
            _modeRadioButtonController.SetActiveButtonWithoutEvent((byte)StoryText.Choice.EndFlag);
            HideCheckpointToggle();
            // Layout is forced so the display rect is current; the camera aspect then matches it,
            // e.g. a 400 by 200 display gives aspect 2.
            _endFlagPreviewDisplay.rectTransform.ForceUpdateRectTransforms();
            Vector2 previewDisplaySize = _endFlagPreviewDisplay.rectTransform.rect.size;
            _endFlagPreviewCamera.aspect = previewDisplaySize.x / previewDisplaySize.y;
            // The vfx value serves both as the radio button index and as the index into
            // _endFlagPreviews, so both must follow the VFX order.
            _endflagRadioButtonController.SetActiveButtonWithoutEvent((byte)endFlagData.vfx);
            _endFlagPreviewContainer.gameObject.SetActive(true);
            _endFlagPreviews[(byte)endFlagData.vfx].SetActive(true);
        }

        private void ShowCheckpointToggle()
        {
            _checkpointToggle.interactable = true;
            // The running tween is killed first so a show and a hide never move the toggle at the
            // same time.
            _checkpointToggleShowHideTween?.Kill();
            _checkpointToggleShowHideTween = _checkpointToggleTransform.DOAnchorPos(_checkpointToggleOriginalAnchoredPosition, _checkpointToggleTransitionDuration)
                .SetEase(_checkpointToggleShowTweenEase);
        }

        private void HideCheckpointToggle()
        {
            _checkpointToggle.interactable = false;
            _checkpointToggleShowHideTween?.Kill();
            _checkpointToggleShowHideTween = _checkpointToggleTransform.DOAnchorPos(new Vector2(_checkpointToggleOriginalAnchoredPosition.x, 0), _checkpointToggleTransitionDuration)
                .SetEase(_checkpointToggleHideTweenEase);
        }

        private void SetMainPanel(StoryText.Choice choice)
        {
            // Both panels are set from the same choice, so only one is active for Text or EndFlag,
            // and neither is active for any other value.
            _mainTextPanel.gameObject.SetActive(choice == StoryText.Choice.Text);
            _mainEndFlagPanel.gameObject.SetActive(choice == StoryText.Choice.EndFlag);
        }

        private void SetConfigChoice(int choiceIndex)
        {
            // Edits are saved while the old panel is still active, because ApplyChanges uses the
            // active panel to decide what to store. The other working object stays in its field,
            // so switching back restores its earlier edits.
            ApplyChanges();
            StoryText.Choice choice = (StoryText.Choice)choiceIndex;
            switch (choice)
            {
                // An existing working object is reused; otherwise a new one starts, and an end
                // flag defaults to Fireworks with HeroDance OFF.
                case StoryText.Choice.Text: InitializeForStoryText(_currentStoryTextData ?? new StoryText()); break;
                case StoryText.Choice.EndFlag: InitializeForEndFlag(_currentStoryEndFlagData ?? new StoryEndFlag(StoryEndFlag.VFX.Fireworks, StoryEndFlag.HeroDance.OFF)); break;
                default: throw new ArgumentException("Index doesn't correspond to a valid story text config choice: " + choiceIndex);
            }
            SetMainPanel(choice);
        }

        private void SetEndFlagVFX(int choiceIndex)
        {
            // The old effect's preview is turned off before the new one is stored, so only one
            // preview stays active; choiceIndex must index _endFlagPreviews.
            _endFlagPreviews[(byte)_currentStoryEndFlagData.vfx].SetActive(false);
            _currentStoryEndFlagData.vfx = (StoryEndFlag.VFX)(byte)choiceIndex;
            _endFlagPreviews[choiceIndex].SetActive(true);
        }

        private void SetCheckpoint(bool isActive)
        {
            // ApplyChanges also reads the toggle, so the stored checkpoint matches the toggle
            // either way.
            _currentStoryTextData.checkpoint = isActive ? StoryText.Checkpoint.ON : StoryText.Checkpoint.OFF;
        }

        #region Bubble Handling
        /// <summary>
        /// Sets the add button's visibility instantly and resizes the container over
        /// transitionDuration. Counts below MAX_BUBBLES show the button and exactly MAX_BUBBLES
        /// hides it; a larger count logs and throws before any resize.
        /// </summary>
        private void InitializeBubblesPanelSize(int bubbleCount, float transitionDuration)
        {
            float bubbleContainerHeight = CalculateBubbleContainerHeight(bubbleCount);

            if (bubbleCount < StoryText.MAX_BUBBLES)
            {
                _addButtonFader.FadeIn(0, 0);
            }
            else if (bubbleCount == StoryText.MAX_BUBBLES)
            {
                _addButtonFader.FadeOut(0, 0);
            }
            else
            {
                Debug.LogError($"Cannot have more than {StoryText.MAX_BUBBLES} text bubbles.", gameObject);
                throw new ArgumentException($"Cannot have more than {StoryText.MAX_BUBBLES} text bubbles.");
            }

            _bubbleContainer.Resize(new Vector2(_bubbleContainer.rectTransform.rect.size.x, bubbleContainerHeight), transitionDuration);
        }

        private float CalculateBubbleContainerHeight(int bubbleCount)
        {
            // offsetMax.y is the layout's top inset; Abs turns an inward, negative offset into
            // positive padding, and the same value is used again for the group padding.
            float verticalPadding = Mathf.Abs(((RectTransform)_bubbleLayoutContainer.transform).offsetMax.y);
            float bubbleGroupPadding = verticalPadding;
            // E.g. _bubbleHeight 60, inset 10 and 2 bubbles give 120 + 10 + 10 = 140, and then a
            // 40-high add button below the limit brings it to 180.
            float newHeight = (bubbleCount * _bubbleHeight) + verticalPadding + bubbleGroupPadding;

            if (bubbleCount < StoryText.MAX_BUBBLES)
            {
                var addButtonTransform = ((RectTransform)_addButtonFader.transform);
                // Forced so the button's rect size is current before its height is added.
                addButtonTransform.ForceUpdateRectTransforms();
                Vector2 buttonSize = addButtonTransform.rect.size;
                newHeight += buttonSize.y;
            }
            else
            {
                newHeight -= 14.4f;
            }

            return newHeight;
        }

        private void InitializeBubbles(int bubbleCount)
        {
            // Existing bubbles are destroyed first so reloading the text does not duplicate them.
            ClearBubbles();

            for (int i = 0; i < bubbleCount; ++i)
            {
                _bubbleTextBuffer.Clear();
                // Only the first CharacterCountsBuffer[i] characters of slot i are copied, so a
                // slot may hold more characters than its text.
                _bubbleTextBuffer.Append(StoryText.BubbleTextBuffer[i], 0, StoryText.CharacterCountsBuffer[i]);
                UIStoryTextConfigBubble newBubble = UIStoryTextConfigBubble.Create(_bubblePrefab, this, _bubbleLayoutContainer.transform, i, _bubbleTextBuffer.ToString());
                _bubbles.Add(newBubble);
            }
        }

        private void ClearBubbles()
        {
            foreach (UIStoryTextConfigBubble bubble in _bubbles)
            {
                // Destroy takes effect later in the frame, but the list is cleared now so only the
                // new bubbles are tracked.
                Destroy(bubble.gameObject);
            }
            _bubbles.Clear();
        }
        #endregion

        private void AddBubble()
        {
            int numBubbles = _bubbles.Count;
            int newNumBubbles = numBubbles + 1;
            // The panel grows right away. If the new count would pass MAX_BUBBLES, this throws
            // before the tween starts.
            InitializeBubblesPanelSize(newNumBubbles, _addBubbleTransitionDuration);

            // A second click before completion kills the pending tween, which drops its
            // completion, and resizes for the same count, so only one bubble is added.
            _addBubbleTween?.Kill();
            float progress = 0;
            // The tween moves a local value that nothing reads; it only delays creating the bubble
            // until the container has grown.
            _addBubbleTween = DOTween.To(() => progress, (float x) => progress = x, 1, _addBubbleTransitionDuration)
                .OnComplete(() =>
                {
                    // The index is the list count at completion time, which places the new bubble
                    // last.
                    var newBubble = UIStoryTextConfigBubble.Create(_bubblePrefab, this, _bubbleLayoutContainer.transform, _bubbles.Count, string.Empty);
                    _bubbles.Add(newBubble);
                    // The layout is rebuilt so the new bubble has its position before the input
                    // bubble opens over it.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(((RectTransform)_bubbleLayoutContainer.transform));
                    // Editing opens at once on the empty bubble; if it is left empty, the hide
                    // listener deletes it.
                    NotifyBubbleClicked(newBubble);
                });
        }

        public void ApplyChanges()
        {
            // The active panel decides what is stored, not which working objects are set.
            if (_mainTextPanel.gameObject.activeSelf)
            {
                _bubbleTextBuffer.Clear();
                int bubbleCount = _bubbles.Count;

                if (bubbleCount != 0)
                {
                    // Texts are joined with BUBBLE_DELIMITER between them and none at the end,
                    // e.g. bubbles A, B and C give A, delimiter, B, delimiter, C.
                    for (int i = 0; i < bubbleCount - 1; ++i)
                    {
                        UIStoryTextConfigBubble bubble = _bubbles[i];
                        _bubbleTextBuffer.Append(bubble.Text);
                        _bubbleTextBuffer.Append(StoryText.BUBBLE_DELIMITER);
                    }
                    _bubbleTextBuffer.Append(_bubbles[bubbleCount - 1].Text);
                    _currentStoryTextData.SetText(_bubbleTextBuffer.ToString());
                }
                else
                {
                    _currentStoryTextData.SetText(string.Empty);
                }

                _currentStoryTextData.checkpoint = _checkpointToggle.isOn ? StoryText.Checkpoint.ON : StoryText.Checkpoint.OFF;
                // The working object replaces the block's config, which also covers a switch from
                // end flag mode.
                _blockData.block.configData = _currentStoryTextData;
            }
            else
            {
                _blockData.block.configData = _currentStoryEndFlagData;
            }
        }

        #region IStoryTextConfig implementation
        public void NotifyBubbleClicked(UIStoryTextConfigBubble bubble)
        {
            // The bubble is hidden while the shared input bubble edits it. The listener carries
            // the bubble so that its hide completion knows where to write the result. The panels
            // fade from alpha 0 to 0.7.
            bubble.HideImmediate();
            var listener = new InputBubbleTransitionListener(this, _inputBubble, bubble);
            _inputBubble.Show(bubble, listener, _inputTransitionDuration);
            PlayDarkPanelTransparencyTransition(0, 0.7f, _inputTransitionDuration);
        }

        public void NotifyTryBubbleDelete(UIStoryTextConfigBubble bubble)
        {
            // The bubble is removed from the list before it is deleted; a bubble not in the list
            // only logs and nothing changes.
            if (!_bubbles.Remove(bubble))
            {
                Debug.LogError("Bubble not found in bubbles list.");
                return;
            }

            int numBubbles = _bubbles.Count;
            // Count before removal; if that was the maximum, the add button was hidden and fades
            // back in.
            int oldNumBubbles = numBubbles + 1;

            bubble.Delete(_addBubbleTransitionDuration);

            if (oldNumBubbles == StoryText.MAX_BUBBLES)
            {
                _addButtonFader.FadeIn(_addBubbleTransitionDuration, 0);
            }

            // Resized for the remaining bubbles over the same duration as the delete.
            _bubbleContainer.Resize(new Vector2(_bubbleContainer.rectTransform.rect.size.x, CalculateBubbleContainerHeight(numBubbles)), _addBubbleTransitionDuration);
        }

        /// <summary>
        /// Listener for the input bubble's transitions; only the hide completion does work.
        /// </summary>
        private struct InputBubbleTransitionListener : ITransitionListener
        {
            private IStoryTextConfig _controller;
            private UIStoryTextInputBubble _inputBubble;
            private UIStoryTextConfigBubble _configBubble;

            public InputBubbleTransitionListener(IStoryTextConfig controller, UIStoryTextInputBubble inputBubble, UIStoryTextConfigBubble configBubble)
            {
                _controller = controller;
                _inputBubble = inputBubble;
                _configBubble = configBubble;
            }

            public void NotifyShowComplete()
            {
            }

            public void NotifyHideComplete()
            {
                string currentText = _inputBubble.GetCleanText();
                // Empty cleaned text deletes the bubble through the controller; otherwise the
                // bubble takes the text and shows again.
                if (currentText.Length == 0)
                {
                    _controller.NotifyTryBubbleDelete(_configBubble);
                }
                else
                {
                    _configBubble.Text = currentText;
                    _configBubble.ShowImmediate();
                }
            }
        }
        #endregion

        protected override void ShowTransition()
        {
            base.ShowTransition();

            // Resting positions are captured on every show, after forcing layout, before the
            // container snaps to y 0 and tweens back up.
            _mainSettingsContainer.ForceUpdateRectTransforms();
            _mainSettingsOriginalPosition = _mainSettingsContainer.anchoredPosition;
            _checkpointToggleTransform = (RectTransform)_checkpointToggle.transform;
            _checkpointToggleTransform.ForceUpdateRectTransforms();
            _checkpointToggleOriginalAnchoredPosition = _checkpointToggleTransform.anchoredPosition;
            _mainSettingsPositionTween?.Kill();
            _mainSettingsContainer.anchoredPosition = new Vector2(_mainSettingsContainer.anchoredPosition.x, 0);
            _mainSettingsPositionTween = _mainSettingsContainer.DOAnchorPos(_mainSettingsOriginalPosition, blockTransitionDuration)
                .SetEase(_mainSettingsShowTransitionCurve);
        }

        protected override void HideTransition(Action completeCallback = null)
        {
            base.HideTransition(completeCallback);

            _mainSettingsPositionTween?.Kill();
            _mainSettingsPositionTween = _mainSettingsContainer.DOAnchorPos(new Vector2(_mainSettingsContainer.anchoredPosition.x, 0), blockTransitionDuration)
                .SetEase(_mainSettingsHideTransitionCurve).OnComplete(() => {
                    _mainSettingsContainer.anchoredPosition = _mainSettingsOriginalPosition;
                    // The toggle was slid to y 0 by HideCheckpointToggle, so its rest position is
                    // restored before the next ShowTransition captures it.
                    _checkpointToggleTransform.anchoredPosition = _checkpointToggleOriginalAnchoredPosition;
                    _endFlagPreviewContainer.SetActive(false);
                    foreach (var vfx in _endFlagPreviews)
                    {
                        vfx.SetActive(false);
                    }
                    _currentStoryEndFlagData = null;
                    _currentStoryTextData = null;
                    // The working objects are nulled before the save callback runs.
                    _saveCallback?.Invoke();
                });
            // Runs alongside the container's hide tween.
            HideCheckpointToggle();
        }

        public override void Hide()
        {
            // With the input bubble open, this call only closes it and lightens the panels, and
            // the listener writes the text back; a later call applies changes and hides the popup.
            if (_inputBubble.gameObject.activeSelf)
            {
                _inputBubble.Hide(_inputTransitionDuration);
                PlayDarkPanelTransparencyTransition(0.7f, 0, _inputTransitionDuration);
            }
            else
            {
                ApplyChanges();
                base.Hide();
            }
        }

        /// <summary>
        /// When fading in (target not 0), the images are enabled and set to the start alpha first.
        /// When fading to 0, they stay enabled until the tween completes and are then disabled,
        /// e.g. 0.7 to 0 ramps down and then disables them.
        /// </summary>
        private void PlayDarkPanelTransparencyTransition(float alpha, float targetAlpha, float transitionDuration)
        {
            _panelDarkeningTween?.Kill();

            bool willCompleteFade = Mathf.Approximately(targetAlpha, 0);

            if (!willCompleteFade)
            {
                foreach (Image image in PanelsToDarkenForInput)
                {
                    image.enabled = true;
                    image.SetAlpha(alpha);
                }
            }

            // The tween drives the captured alpha parameter, and OnUpdate copies it to every
            // panel.
            _panelDarkeningTween = DOTween.To(() => alpha, (float x) => alpha = x, targetAlpha, transitionDuration)
                .OnUpdate(() =>
                {
                    foreach (Image image in PanelsToDarkenForInput)
                    {
                        image.SetAlpha(alpha);
                    }
                });

            if (willCompleteFade)
            {
                _panelDarkeningTween.OnComplete(() =>
                {
                    foreach (Image image in PanelsToDarkenForInput)
                    {
                        image.enabled = false;
                        image.SetAlpha(targetAlpha);
                    }
                });
            }
        }
    }
}
