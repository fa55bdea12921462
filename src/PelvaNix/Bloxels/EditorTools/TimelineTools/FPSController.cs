/*
 * Plays a sprite sequence at an adjustable frame rate and shows that rate as text, passing minus
 * and plus clicks to a listener. The clicks never change the rate here. It changes only when
 * SetData or UpdateDisplay is called, and Initialize must run before the first click.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools.TimelineTools
{

    public class FPSController : MonoBehaviour
    {

        [SerializeField]
        private UISimpleSpriteAnimator _animator;

        [SerializeField] 
        private UIInteractable _minusInteraction;

        [SerializeField] 
        private UIInteractable _plusInteraction;

        [SerializeField]
        private TextMeshProUGUI _label;

        private IFpsAdjustmentListener _controller;


        public float CurrentFps => _animator.CurrentFrameRate;
        
        
        private void OnEnable() {
            _minusInteraction.OnClick += HandleMinusClick;
            _plusInteraction.OnClick += HandlePlusClick;
        }

        private void OnDisable() {
            _minusInteraction.OnClick -= HandleMinusClick;
            _plusInteraction.OnClick -= HandlePlusClick;
        }

        public void Initialize(IFpsAdjustmentListener listener) {
            _controller = listener;
        }
        
        public void SetData(Sprite[] sprites, float fps) {
            _animator.SetSprites(sprites);
            _animator.SetFrameRate(fps);    

            // The label shows the raw float, so a rate of 12 shows as "12" and 12.5 as "12.5".
            _label.SetText($"{fps}");
        }

        public void UpdateDisplay(float fps) {
            _animator.SetFrameRate(fps);
            _label.SetText($"{fps}");
        }
        

        private void HandleMinusClick() {
            // A decrement is refused when one whole step would fall below Decoration.MIN_FPS. A
            // rate of MIN_FPS + 0.5 therefore cannot step down and stays above the minimum.
            if (_animator.CurrentFrameRate - 1f < Decoration.MIN_FPS) {
                return;
            }

            _controller.OnDecrementFPS();
        }

        private void HandlePlusClick() {
            // The same one-step check applies against Decoration.MAX_FPS, so a rate of MAX_FPS -
            // 0.5 cannot step up.
            if (_animator.CurrentFrameRate + 1f > Decoration.MAX_FPS) {
                return;
            }
            
            _controller.OnIncrementFPS();
        }
    }
}
