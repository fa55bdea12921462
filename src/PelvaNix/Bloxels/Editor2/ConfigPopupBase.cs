/*
 * Base for a popup that opens out of a block's on-screen rectangle. On show, the asset display
 * grows from the block's position and size to its laid-out place, the header and main panels slide
 * in, and the backing panel fades in; hide plays the reverse. Show stores the editor state, block
 * data, listener and save callback, then runs the transition, the subclass's
 * InitializeFromCurrentBlockData, the asset display setup and UI subscription in that order. Each
 * show records the panels' laid-out positions, size and alpha, and HandleHideComplete writes them
 * back after the hide so the next show records the same values.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    public abstract class ConfigPopupBase : MonoBehaviour, IConfigPopup
    {
        #region Inspector Fields

        /// <summary>
        /// FormerlySerializedAs lets values serialized under _blockTransitionDuration load into
        /// this field. This duration times every show and hide tween.
        /// </summary>
        [Header("Base Transition Configuration")]
        [Space]

        [SerializeField]
        [FormerlySerializedAs("_blockTransitionDuration")]
        protected FloatReference blockTransitionDuration;

        /// <summary>
        /// Ease curves chosen by PlayAssetDisplayPositionTransition: EaseOut when the move starts
        /// at the laid-out x position, EaseIn otherwise.
        /// </summary>
        [SerializeField]
        private AnimationCurveVariable _blockPositionEaseIn;

        [SerializeField]
        private AnimationCurveVariable _blockPositionEaseOut;

        [Header("Base Transitioning Elements")]
        [Space]

        [SerializeField]
        private RectTransform _mainPanel;

        [SerializeField]
        private RectTransform _headerPanel;

        [SerializeField]
        private RectTransform _assetDisplayContainer;

        [SerializeField]
        private Image _primaryBackingPanel;

        [Header("Asset Display")]
        [Space]

        [SerializeField]
        protected UIDecorationDisplay assetDisplay;

        [Header("Interaction")]
        [Space]

        [SerializeField]
        private Button _buttonTapOverlay;

        #endregion Inspector Fields

        #region Private Fields

        /// <summary>
        /// These four fields are set by Show before subclasses initialize, so overrides can read
        /// them.
        /// </summary>
        protected GameEditorController.State _gameEditorState;

        protected ConfigPopupTransitionData _blockData;

        protected ITransitionListener _transitionListener;

        protected Action _saveCallback;

        /// <summary>
        /// Captured in the Show methods and restored in HandleHideComplete.
        /// </summary>
        private Vector2 _assetDisplayContainerOriginalPosition;

        private Vector2 _assetDisplayContainerOriginalSize;

        private Vector2 _mainPanelOriginalPosition;
        private Vector2 _headerPanelOriginalPosition;
        private Vector2 _assetDisplayPanelOriginalPosition;
        private float _primaryBackingPanelOriginalAlpha;

        #endregion Private Fields

        #region Initializing/De-Initializing Components

        /// <summary>
        /// Called from Show after the show tweens start and before the asset display is set up.
        /// </summary>
        protected abstract void InitializeFromCurrentBlockData();

        /// <summary>
        /// Overrides that skip the base call leave the overlay without its Hide listener.
        /// </summary>
        protected virtual void SubscribeUI()
        {
            _buttonTapOverlay.onClick.AddListener(Hide);
        }

        protected virtual void UnsubscribeUI()
        {
            _buttonTapOverlay.onClick.RemoveListener(Hide);
        }

        /// <summary>
        /// Runs after the hide tween time has passed and before the popup is deactivated.
        /// </summary>
        protected virtual void Uninitialize()
        {
        }

        /// <summary>
        /// A Decoration asset is shown directly, and a Character shows the decoration of its first
        /// non-empty animation state. Any other asset logs an error and passes null to the display.
        /// </summary>
        private void InitializeAssetDisplay()
        {
            Decoration decoration = null;

            Asset asset = _blockData.block.Asset;

            switch (asset)
            {
                case Decoration d:
                    decoration = d;
                    break;

                case Character c:
                    c.GetFirstNonemptyState(out decoration, out Character.AnimationStates s);
                    break;

                default:
                    Debug.LogError("Not Implemented");
                    break;
            }

            assetDisplay.Initialize(decoration);
        }

        #endregion Initializing/De-Initializing Components

        #region IConfigPopup Implementation

        /// <summary>
        /// The asset display setup runs after InitializeFromCurrentBlockData, so a subclass that
        /// changes _blockData there changes what is displayed.
        /// </summary>
        public virtual void Show(
            GameEditorController.State gameEditorState,
            ConfigPopupTransitionData blockData,
            ITransitionListener transitionListener,
            System.Action saveCallback)
        {
            _gameEditorState = gameEditorState;
            _blockData = blockData;
            _transitionListener = transitionListener;
            _saveCallback = saveCallback;

            gameObject.SetActive(true);
            ShowTransition();
            InitializeFromCurrentBlockData();
            InitializeAssetDisplay();
            SubscribeUI();
            // The listener is told right after the tweens start, not when they finish.
            _transitionListener?.NotifyShowComplete();
        }

        /// <summary>
        /// Unsubscribing first stops further overlay taps from calling Hide again during the hide
        /// tweens.
        /// </summary>
        public virtual void Hide()
        {
            UnsubscribeUI();
            HideTransition(HandleHideComplete);
        }

        /// <summary>
        /// Deactivates the popup and puts alpha, positions and size back to the values captured on
        /// show. Without this, the next show would capture the hidden state as the originals.
        /// </summary>
        protected virtual void HandleHideComplete()
        {
            Uninitialize();
            gameObject.SetActive(false);

            //Setting transitioning elements back to default states
            _primaryBackingPanel.SetAlpha(_primaryBackingPanelOriginalAlpha);
            _headerPanel.anchoredPosition = _headerPanelOriginalPosition;
            _mainPanel.anchoredPosition = _mainPanelOriginalPosition;
            _assetDisplayContainer.anchoredPosition = _assetDisplayContainerOriginalPosition;
            _assetDisplayContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _assetDisplayContainerOriginalSize.x);
            _assetDisplayContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _assetDisplayContainerOriginalSize.y);

            _transitionListener?.NotifyHideComplete();
        }

        #endregion IConfigPopup Implementation

        #region Transition Configuration

        protected virtual void ShowTransition()
        {
            ShowTapOverlay();
            ShowHeaderPanel();
            ShowMainPanel();
            ShowAssetDisplay();
        }

        /// <summary>
        /// Starts all hide tweens. The optional callback is timed separately so that it fires after
        /// blockTransitionDuration.
        /// </summary>
        protected virtual void HideTransition(System.Action completeCallback = null)
        {
            HideTapOverlay();
            HideHeaderPanel();
            HideMainPanel();
            HideAssetDisplay();

            if (completeCallback != null)
            {
                float tweenProgress = 0.0f;
                // A throwaway 0-to-1 tween on a local float serves only as a timer for the
                // callback.
                DG.Tweening.DOTween.To(
                    () => tweenProgress,
                    (x) => tweenProgress = x,
                    1.0f,
                    blockTransitionDuration)
                .OnComplete(() => completeCallback());
            }
        }

        private void ShowTapOverlay()
        {
            // The alpha is read before it is zeroed; HandleHideComplete restores it, so the next
            // show does not read 0 here.
            _primaryBackingPanelOriginalAlpha = _primaryBackingPanel.color.a;
            _primaryBackingPanel.SetAlpha(0.0f);

            _primaryBackingPanel.DOFade(_primaryBackingPanelOriginalAlpha, blockTransitionDuration);
        }

        private void HideTapOverlay()
        {
            _primaryBackingPanel.DOFade(0.0f, blockTransitionDuration);
        }

        private void ShowHeaderPanel()
        {
            // Forces a layout update so the captured position reflects the current layout rather
            // than a stale value.
            _headerPanel.ForceUpdateRectTransforms();
            _headerPanelOriginalPosition = _headerPanel.anchoredPosition;
            // Starts at y 0 with the same x and tweens back with InOutBack, which overshoots
            // slightly at both ends.
            _headerPanel.anchoredPosition = new Vector2(_headerPanelOriginalPosition.x, 0.0f);
            _headerPanel.DOAnchorPos(_headerPanelOriginalPosition, blockTransitionDuration)
                .SetEase(Ease.InOutBack);
        }

        private void HideHeaderPanel()
        {
            _headerPanel.DOAnchorPosY(0.0f, blockTransitionDuration)
                .SetEase(Ease.OutBack);
        }

        private void ShowMainPanel()
        {
            _mainPanel.ForceUpdateRectTransforms();
            _mainPanelOriginalPosition = _mainPanel.anchoredPosition;
            _mainPanel.anchoredPosition = new Vector2(_mainPanelOriginalPosition.x, 0.0f);
            _mainPanel.DOAnchorPos(_mainPanelOriginalPosition, blockTransitionDuration)
                .SetEase(Ease.InOutBack);
        }

        private void HideMainPanel()
        {
            _mainPanel.DOAnchorPosY(0.0f, blockTransitionDuration)
                .SetEase(Ease.OutBack);
        }

        private void ShowAssetDisplay()
        {
            // Records the laid-out position and size that the grow-in tween ends at and that the
            // hide restores.
            _assetDisplayContainer.ForceUpdateRectTransforms();
            _assetDisplayContainerOriginalPosition = _assetDisplayContainer.anchoredPosition;
            _assetDisplayContainerOriginalSize = _assetDisplayContainer.rect.size;

            //transition from story/level display to fullscreen
            Vector2 anchorPosStart = _blockData.GetAnchoredPositionInRectangle(
                    _assetDisplayContainer.parent as RectTransform,
                    SingletonComponent<UIMainCamera>.Instance);

            Vector2 anchorPosEnd = _assetDisplayContainerOriginalPosition;

            Vector2 sizeStart = _blockData.screenRect.size;
            Vector2 sizeEnd = _assetDisplayContainerOriginalSize;

            PlayAssetDisplayPositionTransition(anchorPosStart, anchorPosEnd, blockTransitionDuration);
            PlayAssetDisplaySizeTransition(sizeStart, sizeEnd, blockTransitionDuration);
        }

        /// <summary>
        /// Starts from the container's current position and size, so a hide that interrupts a show
        /// begins from wherever the display is.
        /// </summary>
        private void HideAssetDisplay()
        {
            _assetDisplayContainer.ForceUpdateRectTransforms();

            //transition from fullscreen to story/level display
            Vector2 anchorPosStart = _assetDisplayContainer.anchoredPosition;

            Vector2 anchorPosEnd = _blockData.GetAnchoredPositionInRectangle(
                _assetDisplayContainer.parent as RectTransform,
                SingletonComponent<UIMainCamera>.Instance);

            Vector2 sizeStart = _assetDisplayContainer.rect.size;
            Vector2 sizeEnd = _blockData.screenRect.size;

            PlayAssetDisplayPositionTransition(anchorPosStart, anchorPosEnd, blockTransitionDuration);
            PlayAssetDisplaySizeTransition(sizeStart, sizeEnd, blockTransitionDuration);
        }

        /// <summary>
        /// Snaps to the start position before tweening. Ease example: a hide starts at the laid-out
        /// x, so it uses _blockPositionEaseOut, while a show starts at the block's x and uses
        /// _blockPositionEaseIn.
        /// </summary>
        private void PlayAssetDisplayPositionTransition(
            Vector2 anchorPosStart,
            Vector2 anchorPosEnd,
            float transitionDuration)
        {
            _assetDisplayContainer.anchoredPosition = anchorPosStart;
            _assetDisplayContainer.ForceUpdateRectTransforms();
            _assetDisplayContainer.DOAnchorPos(anchorPosEnd, transitionDuration)
                .SetEase(Mathf.Approximately(anchorPosStart.x, _assetDisplayContainerOriginalPosition.x)
                            ? _blockPositionEaseOut
                            : _blockPositionEaseIn);
        }

        /// <summary>
        /// Size cannot be tweened directly through anchors, so a 0-to-1 progress value is tweened
        /// instead and both axes are resized from it on every update.
        /// </summary>
        private void PlayAssetDisplaySizeTransition(
                Vector2 sizeStart,
                Vector2 sizeEnd,
                float transitionDuration)
        {
            float tweenProgress = 0.0f;

            _assetDisplayContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeStart.x);
            _assetDisplayContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeStart.y);

            // The ease shapes the progress value: growing uses InOutQuart and shrinking uses
            // InCubic.
            DG.Tweening.DOTween.To(
                    () => tweenProgress,
                    (x) => tweenProgress = x,
                    1.0f,
                    transitionDuration)
                .OnUpdate(() =>
                {
                    // LerpUnclamped leaves any progress outside 0–1 unclipped.
                    Vector2 size = Vector2.LerpUnclamped(sizeStart, sizeEnd, tweenProgress);
                    _assetDisplayContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
                    _assetDisplayContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
                })
                .OnComplete(() =>
                {
                    // Sets the exact final size so the display ends on sizeEnd whatever the last
                    // update's progress was.
                    _assetDisplayContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeEnd.x);
                    _assetDisplayContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeEnd.y);
                })
                .SetEase(sizeStart.x < sizeEnd.x ? Ease.InOutQuart : Ease.InCubic);
        }

        #endregion Transition Configuration
    }
}
