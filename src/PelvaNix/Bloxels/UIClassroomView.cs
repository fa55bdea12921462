/*
 * Shows one classroom as a clickable card with its name and student count. Pointer events from the
 * required UIInteractable drive DOTween animations: hover grows or shrinks the shadow, and press
 * or release changes the background colour. A click raises OnClassroomSelect with the classroom
 * given to Initialize.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels
{
    /// <summary>
    /// Because UIInteractable is required, GetComponent in Awake finds it, and the handlers below
    /// can subscribe without null checks.
    /// </summary>
    [RequireComponent(typeof(UIInteractable))]
    public class UIClassroomView : MonoBehaviour
    {
        public delegate void HandleClassroomSelect(Classroom classroom);
        public event HandleClassroomSelect OnClassroomSelect;

        [SerializeField]
        private TextMeshProUGUI _classNameText = null;
        [SerializeField]
        private TextMeshProUGUI _studentCountText = null;
        [SerializeField]
        private Image _background = null;
        [SerializeField]
        private Shadow _shadow = null;
        [SerializeField]
        private Color _inActiveColor;
        [SerializeField]
        private Color _activeColor;
        [SerializeField]
        private Vector2 _inactiveShadowSize = Vector2.zero;
        [SerializeField]
        private Vector2 _activeShadowSize;
        private Tweener _shadowTween;
        private Tweener _colorTween;
        private UIInteractable _uiInteractable;

        private Classroom _classroom;

        private void Awake()
        {
            _uiInteractable = GetComponent<UIInteractable>();
        }

        /// <summary>
        /// Subscribing in OnEnable and unsubscribing in OnDisable keeps handlers from being added
        /// twice when the card is re-enabled.
        /// </summary>
        private void OnEnable()
        {
            _uiInteractable.OnEnter += HandleHoverIn;
            _uiInteractable.OnExit += HandleHoverOut;
            _uiInteractable.OnDown += HandlePress;
            _uiInteractable.OnUp += HandleRelease;
            _uiInteractable.OnClick += HandleViewClick;
        }

        private void OnDisable()
        {
            _uiInteractable.OnEnter -= HandleHoverIn;
            _uiInteractable.OnExit -= HandleHoverOut;
            _uiInteractable.OnDown -= HandlePress;
            _uiInteractable.OnUp -= HandleRelease;
            _uiInteractable.OnClick -= HandleViewClick;
        }

        /// <summary>
        /// Must be called before the card is clicked, or the select event passes a null classroom.
        /// </summary>
        public void Initialize(Classroom classroom)
        {
            _classroom = classroom;

            int studentCount = _classroom.students.Length;
            string sCount = studentCount.ToString() + " student";

            // Only counts above one get the plural; for example, 1 gives "1 student" and 3 gives
            // "3 students".
            if (studentCount > 1)
                sCount += "s";

            _classNameText.SetText(_classroom.classname);
            _studentCountText.SetText(sCount);
        }

        private void HandleHoverIn()
        {
            // Stops both tweens, so a colour fade still running on hover stays at its current
            // colour.
            KillTweens();

            _shadowTween = DOTween.To(() => _shadow.effectDistance, x => _shadow.effectDistance = x, _activeShadowSize, 0.2f);
        }

        private void HandleHoverOut()
        {
            _shadowTween = DOTween.To(() => _shadow.effectDistance, x => _shadow.effectDistance = x, _inactiveShadowSize, 0.2f);
        }

        private void HandlePress()
        {
            // Stopping the shadow tween here leaves a hover animation frozen partway through when
            // the card is pressed quickly.
            KillTweens();

            _colorTween = _background.DOColor(_activeColor, 0.2f);
        }

        private void HandleRelease()
        {
            KillTweens();

            _colorTween = _background.DOColor(_inActiveColor, 0.2f);
        }

        /// <summary>
        /// Only tweens that are still playing are killed.
        /// </summary>
        private void KillTweens()
        {
            if (_shadowTween != null && _shadowTween.IsPlaying())
            {
                _shadowTween.Kill();
            }

            if (_colorTween != null && _colorTween.IsPlaying())
            {
                _colorTween.Kill();
            }
        }

        private void HandleViewClick()
        {
            OnClassroomSelect?.Invoke(_classroom);
        }
    }
}
