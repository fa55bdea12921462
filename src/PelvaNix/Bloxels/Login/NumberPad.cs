/*
 * Number pad that gives its buttons values 1, 2, 3 and onward by array order, forwards each press
 * to the password listener, and slides a nub indicator between four fixed anchor positions.
 */
using UnityEngine;
using DG.Tweening;

namespace PelvaNix.Bloxels.Login
{
    public class NumberPad : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _nub = default;

        [SerializeField]
        private UINumberButton[] _buttons;

        [SerializeField]
        private UIInteractable _interaction = default;

        [SerializeField]
        private float _tweenDuration = 0.2f;

        [SerializeField]
        private Ease _tweenEase = Ease.OutCubic;

        /// <summary>
        /// One anchored position per slot; ShiftIndicator indexes this array, so valid indices are
        /// 0 to 3.
        /// </summary>
        private Vector2[] _nubPositions = new Vector2[]{

            new Vector2(-260f, -192f),
            new Vector2(-85f, -192f),
            new Vector2(85f, -192f),
            new Vector2(260f, -192f)
        };

        private Tweener _tweener;
        private IStudentPasswordListener _controller;

        /// <summary>
        /// Button wiring happens only here, and OnDisable removes it.
        /// </summary>
        public void Init(IStudentPasswordListener listener)
        {
            _controller = listener;

            InitInteractions();
        }

        private void InitInteractions()
        {
            for (int i = 0; i < _buttons.Length; i++)
            {
                UINumberButton button = _buttons[i];
                // Values follow array order, so the first button sends 1 and the inspector order
                // decides the digits.
                button.value = i + 1;
                button.OnPress += HandleNumberButtonClicked;
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < _buttons.Length; i++)
            {
                UINumberButton button = _buttons[i];
                button.value = i + 1;
                button.OnPress -= HandleNumberButtonClicked;
            }
        }

        private void HandleNumberButtonClicked(UINumberButton numberButton)
        {
            _controller.OnNumberPadInput(numberButton.value);
        }

        private void KillTweens()
        {
            if (null != _tweener) _tweener.Kill();
        }

        public void ShiftIndicator(int index)
        {
            // Killing the previous tween first keeps two DOAnchorPos tweens from pulling the nub
            // toward different positions.
            KillTweens();
            _tweener = _nub.DOAnchorPos(_nubPositions[index], _tweenDuration).SetEase(_tweenEase);
        }
    }
}
