/*
 * Previous and next buttons for the game list. Clicks go straight to the listener set by Init, and
 * SetButtonStates disables a button by dimming its graphics and stopping raycasts on them. Init
 * has to run before the first click, because the handlers call the listener without a null check.
 */
using UnityEngine;
using PelvaNix.Utilities.Time;
using TMPro;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class Pagination : MonoBehaviour
    {
        [SerializeField] private UIInteractable _previous;
        [SerializeField] private UIInteractable _next;

        /// <summary>
        /// With these defaults, a disabled button is drawn at half opacity and an enabled one fully
        /// opaque.
        /// </summary>
        [SerializeField] private float _disabledAlpha = 0.5f;
        [SerializeField] private float _enabledAlpha = 1f;
        [SerializeField] private UnityEngine.UI.Graphic[] _previousGraphics;
        [SerializeField] private UnityEngine.UI.Graphic[] _nextGraphics;

        private IPaginationListener _controller;

        void OnEnable()
        {
            _previous.OnClick += HandlePreviousClicked;
            _next.OnClick += HandleNextClicked;
        }

        void OnDisable()
        {
            _previous.OnClick -= HandlePreviousClicked;
            _next.OnClick -= HandleNextClicked;
        }

        public void Init(IPaginationListener listener)
        {
            _controller = listener;
        }

        /// <summary>
        /// The argument order is next first, then previous; for example, SetButtonStates(true,
        /// false) leaves only the next button usable.
        /// </summary>
        public void SetButtonStates(bool enableNext, bool enablePrevious)
        {
            if (enableNext)
            {
                EnableNext();
            }
            else
            {
                DisableNext();
            }
            if (enablePrevious)
            {
                EnablePrevious();
            }
            else
            {
                DisablePrevious();
            }
        }

        public void DisablePrevious()
        {
            foreach (var graphic in _previousGraphics)
            {
                // Turning off raycasts on every graphic is what stops the clicks; the alpha change
                // only shows the state.
                graphic.raycastTarget = false;
                graphic.SetAlpha(_disabledAlpha);
            }
        }

        private void EnablePrevious()
        {
            foreach (var graphic in _previousGraphics)
            {
                graphic.raycastTarget = true;
                graphic.SetAlpha(_enabledAlpha);
            }
        }

        public void DisableNext()
        {
            foreach (var graphic in _nextGraphics)
            {
                graphic.raycastTarget = false;
                graphic.SetAlpha(_disabledAlpha);
            }
        }

        private void EnableNext()
        {
            foreach (var graphic in _nextGraphics)
            {
                graphic.raycastTarget = true;
                graphic.SetAlpha(_enabledAlpha);
            }
        }

        private void HandlePreviousClicked()
        {
            _controller.OnPrevious();
        }

        private void HandleNextClicked()
        {
            _controller.OnNext();
        }
    }
}
