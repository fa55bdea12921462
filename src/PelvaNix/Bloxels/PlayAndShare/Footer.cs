/*
 * Drives the step bar at the bottom of the share flow: six StepItems, the share button and an
 * indicator that slides under the active step. Init must run before any other call, because it
 * wires each item to its ShareFlowStep, fills _allStepItems and builds the jiggle wait.
 * ActivateStepItem marks the previous item inactive, marks the new one active and tweens the
 * indicator to it. MarkAsReadyToShare and MarkAsNotReadyToShare recolor the bar, show or hide the
 * indicator and restyle every item. JiggleInactiveItems shakes the incomplete items and uses
 * _canJiggle so only one jiggle runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class Footer : MonoBehaviour
    {
        [SerializeField]
        private Image _bg;
        [SerializeField]
        private Transform _stepIndicator;
        public StepItem gameTitleStepItem;
        public StepItem startPointStepItem;
        public StepItem endFlagStepItem;
        public StepItem settingsStepItem;
        public StepItem tagsStepItem;
        public StepItem testGameStepItem;
        public ShareButton shareButton;

        /// <summary>
        /// This stays null until the first ActivateStepItem call, and MoveIndicatorToActiveStepItem
        /// reads its transform.
        /// </summary>
        private StepItem _activeStepItem;
        /// <summary>
        /// Filled in Init in flow order, from game title to test. The ready-state methods and the
        /// jiggle walk this list.
        /// </summary>
        private List<StepItem> _allStepItems = new List<StepItem>();
        private float _jiggleDuration;
        private WaitForSeconds _jiggleWait;
        /// <summary>
        /// Cleared while a jiggle coroutine runs, so overlapping requests are dropped instead of
        /// stacking shakes.
        /// </summary>
        private bool _canJiggle = true;
        /// <summary>
        /// The distance Hide moves the footer down, in local units.
        /// </summary>
        private float _yPosHideAmount = 140f;

        public void Init(IStepItemListener controller, IShareButtonListener shareButtonController)
        {
            gameTitleStepItem.Init(controller, ShareFlowStep.GameTitle);
            startPointStepItem.Init(controller, ShareFlowStep.StartPoint);
            endFlagStepItem.Init(controller, ShareFlowStep.Endflag);
            settingsStepItem.Init(controller, ShareFlowStep.Settings);
            tagsStepItem.Init(controller, ShareFlowStep.Tags);
            testGameStepItem.Init(controller, ShareFlowStep.Test);
            shareButton.Init(shareButtonController);

            _allStepItems.Add(gameTitleStepItem);
            _allStepItems.Add(startPointStepItem);
            _allStepItems.Add(endFlagStepItem);
            _allStepItems.Add(settingsStepItem);
            _allStepItems.Add(tagsStepItem);
            _allStepItems.Add(testGameStepItem);

            _jiggleDuration = 0.25f;
            // The wait is cached so every jiggle reuses one instance. It matches the shake
            // duration, so _canJiggle comes back only when the shake has finished.
            _jiggleWait = new WaitForSeconds(_jiggleDuration);
        }

        public void ActivateStepItem(ShareFlowStep step)
        {
            // The previous item is deactivated first so that at most one item shows as active.
            DeactivateActiveStepItem();

            // ReadyToLaunch and Launched have no case. For those, the old item has already been
            // marked inactive but stays in _activeStepItem, so the indicator slides back to it.
            switch (step)
            {
                case ShareFlowStep.GameTitle:
                    gameTitleStepItem.MarkAsActive();
                    _activeStepItem = gameTitleStepItem;
                    break;
                case ShareFlowStep.StartPoint:
                    startPointStepItem.MarkAsActive();
                    _activeStepItem = startPointStepItem;
                    break;
                case ShareFlowStep.Endflag:
                    endFlagStepItem.MarkAsActive();
                    _activeStepItem = endFlagStepItem;
                    break;
                case ShareFlowStep.Settings:
                    settingsStepItem.MarkAsActive();
                    _activeStepItem = settingsStepItem;
                    break;
                case ShareFlowStep.Tags:
                    tagsStepItem.MarkAsActive();
                    _activeStepItem = tagsStepItem;
                    break;
                case ShareFlowStep.Test:
                    testGameStepItem.MarkAsActive();
                    _activeStepItem = testGameStepItem;
                    break;
            }

            MoveIndicatorToActiveStepItem();
        }

        public void CompleteStepItem(ShareFlowStep step)
        {
            switch (step)
            {
                case ShareFlowStep.GameTitle:
                    gameTitleStepItem.MarkAsComplete();
                    break;
                case ShareFlowStep.StartPoint:
                    startPointStepItem.MarkAsComplete();
                    break;
                case ShareFlowStep.Endflag:
                    endFlagStepItem.MarkAsComplete();
                    break;
                case ShareFlowStep.Settings:
                    settingsStepItem.MarkAsComplete();
                    break;
                case ShareFlowStep.Tags:
                    tagsStepItem.MarkAsComplete();
                    break;
                case ShareFlowStep.Test:
                    testGameStepItem.MarkAsComplete();
                    break;
                // These steps have no footer item, so completing them changes nothing here.
                case ShareFlowStep.ReadyToLaunch:
                case ShareFlowStep.Launched:
                    break;
            }

        }

        public void MarkAsReadyToShare()
        {
            // The ready look is a green bar with the indicator hidden. MarkAsNotReadyToShare
            // reverses both and returns every item to inactive.
            _bg.color = UIColorBank.playShareGreenMedium;
            _stepIndicator.gameObject.SetActive(false);
            shareButton.MarkAsReadyToShare();
            foreach (var item in _allStepItems) item.MarkAsReadyToShare();
        }

        public void MarkAsNotReadyToShare()
        {
            _bg.color = UIColorBank.playShareRedMedium;
            _stepIndicator.gameObject.SetActive(true);
            shareButton.MarkAsNotReadyToShare();
            foreach (var item in _allStepItems) item.MarkAsInactive();
        }

        private void DeactivateActiveStepItem()
        {
            if (_activeStepItem != null) _activeStepItem.MarkAsInactive();
        }

        private void MoveIndicatorToActiveStepItem()
        {
            // Only the x position is tweened, so the indicator stays on its own row.
            _stepIndicator.transform.DOLocalMoveX(_activeStepItem.transform.localPosition.x, UIAnimationManager.speedMedium);
        }

        public void JiggleInactiveItems()
        {
            // If a jiggle is already running, the call returns without doing anything.
            if (!_canJiggle) return;
            _canJiggle = false;
            StartCoroutine(JiggleInactiveItemsCo());
        }

        private IEnumerator JiggleInactiveItemsCo()
        {
            const float offsetAmount = 10;

            foreach (var item in _allStepItems)
            {
                if (item.isComplete == false)
                {
                    // DOTween shake with strength 10, vibrato 20 and randomness 90 over
                    // _jiggleDuration, applied only to items that are not complete.
                    item.GetComponent<RectTransform>().DOShakeAnchorPos(_jiggleDuration, offsetAmount, 20, 90);
                }
            }

            // The coroutine waits the same 0.25 s as the shake before allowing another jiggle.
            yield return _jiggleWait;
            _canJiggle = true;
        }

        public Tweener Hide()
        {
            // The move is relative to the current y, so each call drops the footer another 140
            // units (for example, 0 goes to -140). The tweener is returned so callers can chain
            // OnComplete.
            return transform.DOLocalMoveY(transform.localPosition.y - _yPosHideAmount, UIAnimationManager.speedMedium);
        }
    }
}
