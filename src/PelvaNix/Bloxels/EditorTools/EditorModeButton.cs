/*
 * A selectable button that stands for one editor mode. Clicks from the required UIInteractable on
 * the same object and calls to ManualSelect both raise OnSelect with the button itself, so
 * listeners can read its Mode. Press and release helpers scale the rect over 0.2 seconds toward
 * the press or release scale.
 */
using DG.Tweening;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    [RequireComponent(typeof(UIInteractable))]
    public class EditorModeButton : MonoBehaviour
    {
        [Header("Wires")]
        [SerializeField]
        private UIInteractable _interactable;
        [SerializeField]
        private Shadow _shadow;
        [SerializeField]
        private RectTransform _selfRect;
        [Space]
        [Header("Data")]
        [SerializeField]
        private EditorState.Mode _mode;
        [Space]
        [Header("Interaction Settings")]
        [SerializeField]
        private Vector3 _pressScale;
        [SerializeField]
        private Vector3 _releaseScale;
        private Tweener _pressTween;
        private Tweener _releaseTween;
        /// <summary>
        /// Callers toggle this shadow to mark which mode is selected.
        /// </summary>
        public Shadow Shadow { get { return _shadow; } }
        public RectTransform RectTransform { get { return _selfRect; } }
        public EditorState.Mode Mode { get { return _mode; } }
        public event HandleSelect OnSelect;
        public delegate void HandleSelect(EditorModeButton btn);

        private void OnEnable()
        {
            // Subscribed only while enabled, so a disabled button raises no selections.
            _interactable.OnClick += HandlePointerClick;
        }

        private void OnDisable()
        {
            _interactable.OnClick -= HandlePointerClick;
        }

        private void KillTweens()
        {
            // Only tweens that are still playing are killed, so a new press or release scale never
            // runs against an older one.
            if (_pressTween != null && _pressTween.IsPlaying())
            {
                _pressTween.Kill();
            }
            if (_releaseTween != null && _releaseTween.IsPlaying())
            {
                _releaseTween.Kill();
            }
        }

        private void HandlePress()
        {
            KillTweens();
            _pressTween = _selfRect.DOScale(_pressScale, 0.2f);
        }

        private void HandleRelease()
        {
            KillTweens();
            _releaseTween = _selfRect.DOScale(_releaseScale, 0.2f);
        }

        private void HandlePointerClick()
        {
            OnSelect?.Invoke(this);
        }

        /// <summary>
        /// Lets code select a mode as if the button had been clicked.
        /// </summary>
        public void ManualSelect()
        {
            OnSelect?.Invoke(this);
        }
    }
}
