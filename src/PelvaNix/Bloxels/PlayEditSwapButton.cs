/*
 * Restyles a play/edit toggle button whenever a test gameplay controller enters or exits test
 * mode. Input is blocked through InputBlockingManager from the start of each transition until the
 * controller reports it complete. Show binds the button to a controller, replacing any earlier
 * binding, and fades it in. The fade tween's start and completion events switch the target canvas
 * group's GameObject on and off. Each restyle tweens the fill color and flips the icon around its
 * X axis, swapping sprite and size at the midpoint.
 */
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace PelvaNix.Bloxels
{
    [RequireComponent(typeof(Button))]
    public sealed class PlayEditSwapButton : MonoBehaviour
    {
        /// <summary>
        /// Assigned only by Show and null until then. Its handlers are detached only when Show
        /// replaces it with another controller.
        /// </summary>
        private ITestGameplayController _gameplayController;

        [SerializeField]
        private CanvasGroupFadeTweenComponent _fadeTween = null;

        [SerializeField]
        private StoryTextDisplay _storyTextController = null;

        [SerializeField]
        private Image Fill = null;
        [SerializeField]
        private Image Icon = null;

        [SerializeField]
        private Sprite playSprite = null;
        [SerializeField]
        private Sprite editorSprite = null;

        private Color _playColor;
        private Color _editorModeColor;
        private Color _charactersModeColor;

        private Vector2 _playIconSize;
        private Vector2 _editIconSize;

        private RectTransform _iconRect;

        private void Awake()
        {
            _playColor = UIColorBank.greenMedium;
            _editorModeColor = UIColorBank.purpleMedium;
            _charactersModeColor = UIColorBank.blueMedium;
            _iconRect = Icon.GetComponent<RectTransform>();
            // Initialize runs here in Awake, before OnEnable attaches the fade event handlers.
            _fadeTween.Initialize();
        }

        private void Start()
        {
            // The icon sizes are set in Start, after Awake has cached _iconRect. The icon starts
            // at the 35x35 play size.
            _playIconSize = new Vector2(35f, 35f);
            _editIconSize = new Vector2(40f, 40f);
            _iconRect.sizeDelta = _playIconSize;
        }

        private void OnEnable()
        {
            _fadeTween.OnFadeInStart += HandleFadeInStart;
            _fadeTween.OnFadeOutComplete += HandeFadeOutComplete;
        }

        private void OnDisable()
        {
            _fadeTween.OnFadeInStart -= HandleFadeInStart;
            _fadeTween.OnFadeOutComplete -= HandeFadeOutComplete;

            // Releasing the block here keeps input from staying blocked if the object is disabled
            // before the controller reports that a transition is complete.
            InputBlockingManager.Instance.UnregisterBlock(this);
        }

        public void EnterTest()
        {
            // The block registered here is released by
            // PlayEditSwapButton_HandleTestTransitionComplete when the controller raises
            // OnTestEnterComplete.
            InputBlockingManager.Instance.RegisterBlock(this);
            // Character mode fills with the blue bank color; every other mode uses purple.
            if (EditorState.Instance.CurrentMode == EditorState.Mode.Character)
            {
                Fill.DOColor(_charactersModeColor, UIAnimationManager.speedMedium);
            } else
            {
                Fill.DOColor(_editorModeColor, UIAnimationManager.speedMedium);
            }

            // The icon squashes to zero width over half of speedMedium and swaps its sprite and
            // size while invisible. It then widens over the other half, so the flip takes as long
            // as the fill color tween.
            Icon.transform.DOScaleX(0f, UIAnimationManager.speedMedium / 2f).OnComplete(() => {
                _iconRect.sizeDelta = _editIconSize;
                Icon.sprite = editorSprite;
                Icon.transform.DOScaleX(1f, UIAnimationManager.speedMedium / 2f);
            });
        }

        public void ExitTest()
        {
            // Mirrors EnterTest with the green color, play sprite and 35x35 size. The block is
            // released when the controller raises OnTestExitComplete.
            InputBlockingManager.Instance.RegisterBlock(this);
            Fill.DOColor(_playColor, UIAnimationManager.speedMedium);
            Icon.transform.DOScaleX(0f, UIAnimationManager.speedMedium / 2f).OnComplete(() => {
                _iconRect.sizeDelta = _playIconSize;
                Icon.sprite = playSprite;
                Icon.transform.DOScaleX(1f, UIAnimationManager.speedMedium / 2f);
            });
        }

        /// <summary>
        /// Subscribed to both OnTestEnterComplete and OnTestExitComplete, so the end of either
        /// transition releases the block.
        /// </summary>
        private void PlayEditSwapButton_HandleTestTransitionComplete()
        {
            InputBlockingManager.Instance.UnregisterBlock(this);
        }

        public void ShowImmediate()
        {
            _fadeTween.FadeIn(0f, 0f);
        }

        public void HideImmediate()
        {
            _fadeTween.FadeOut(0f, 0f);
        }

        public void Hide()
        {
            _fadeTween.FadeOut(UIAnimationManager.speedMedium, 0f);
        }

        private void SubscribeToGameplay()
        {
            _gameplayController.OnTestEnter += EnterTest;
            _gameplayController.OnTestExit += ExitTest;
            _gameplayController.OnTestEnterComplete += PlayEditSwapButton_HandleTestTransitionComplete;
            _gameplayController.OnTestExitComplete += PlayEditSwapButton_HandleTestTransitionComplete;
        }

        private void UnsunscribeFromGameplay()
        {
            _gameplayController.OnTestEnter -= EnterTest;
            _gameplayController.OnTestExit -= ExitTest;
            _gameplayController.OnTestEnterComplete -= PlayEditSwapButton_HandleTestTransitionComplete;
            _gameplayController.OnTestExitComplete -= PlayEditSwapButton_HandleTestTransitionComplete;
        }

        public void Show(ITestGameplayController gameplayController)
        {
            // Detaching from the previous controller first means repeated Show calls, with the
            // same or a different controller, leave exactly one set of handlers attached.
            if (_gameplayController != null)
                UnsunscribeFromGameplay();
            _gameplayController = gameplayController;
            SubscribeToGameplay();

            _fadeTween.FadeIn(UIAnimationManager.speedMedium, 0f);
        }

        private void HandleFadeInStart()
        {
            // Activates the target when the fade-in starts so the fade can be seen.
            // HandeFadeOutComplete deactivates it only after the fade-out has finished.
            _fadeTween.TargetCanvasGroup.gameObject.SetActive(true);
        }

        private void HandeFadeOutComplete()
        {
            _fadeTween.TargetCanvasGroup.gameObject.SetActive(false);
        }
    }
}
