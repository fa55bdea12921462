/*
 * Drives one button in a choice set: clicks from the base interactable are re-raised as
 * OnButtonClick, carrying this button. Activate and DeActivate switch how the button looks.
 * Activate tweens the graphic to the active color and adds a short scale punch, while DeActivate
 * snaps straight to the inactive color. Both first kill the running tweens, so a new state never
 * competes with an old one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    public class ActivationButton : UIInteractable
    {
        public delegate void HandleButtonClick(ActivationButton btn);
        public event HandleButtonClick OnButtonClick;

        [SerializeField] private float _colorDuration = 0.1f;
        [SerializeField] private float _pulseDuration = 0.2f;
        [SerializeField] private Ease _pulseEase = Ease.InOutExpo;
        [SerializeField] private Vector3 _pulseScale = new Vector3(0.01f, 0.01f, 0.01f);
        [SerializeField] private Graphic _colorizedGraphic;
        [SerializeField] private RectTransform _pulseTransform;
        [SerializeField] private Color _activeColor;
        [SerializeField] private Color _inActiveColor;
        /// <summary>
        /// -1 means unset, and Awake then takes the sibling index instead, so the third child of
        /// its parent gets Id 2.
        /// </summary>
        [SerializeField] private int _id = -1;

        public int Id { get => _id; }

        private Tweener _colorTween;
        private Tweener _pulseTween;

        protected override void Awake()
        {
            base.Awake();

            if (_id == -1)
            {
                _id = transform.GetSiblingIndex();
            }
        }
        void OnEnable()
        {
            OnClick += HandleClickInteraction;
        }

        void OnDisable()
        {
            OnClick -= HandleClickInteraction;
        }

        public void Activate()
        {
            KillTweens();

            _colorTween = _colorizedGraphic.DOColor(_activeColor, _colorDuration);
            // The punch uses vibrato 2 and elasticity 0.5, and _pulseScale is an offset added on
            // top of the current scale rather than an absolute size.
            _pulseTween = _pulseTransform.DOPunchScale(_pulseScale, _pulseDuration, 2, 0.5f);
        }

        public void DeActivate()
        {
            KillTweens();

            // Set directly with no tween, so deactivation is instant.
            _colorizedGraphic.color = _inActiveColor;
        }

        private void HandleClickInteraction()
        {
            OnButtonClick?.Invoke(this);
        }

        private void KillTweens()
        {
            if (_colorTween != null) _colorTween.Kill();
            if (_pulseTween != null) _pulseTween.Kill();
        }
    }
}
