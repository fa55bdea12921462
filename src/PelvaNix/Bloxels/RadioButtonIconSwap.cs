/*
 * Keeps a sprite animation in step with one radio button. Whenever the controller reports any
 * choice, the animator gets the active sprite set if that button is selected, or the inactive set
 * if not.
 */
namespace PelvaNix.Bloxels {
    using UnityEngine;

    using PelvaNix.UI;
    using PelvaNix.Utilities.UI;

    public class RadioButtonIconSwap : MonoBehaviour {

        [SerializeField] private UISimpleSpriteAnimator _animator = null;
        [SerializeField] private PixelArtRadioButtonWithText _radioBtn = null;
        [SerializeField] private RadioButtonController _radioController = null;

        [SerializeField] private Sprite[] _inactiveSprites = null;
        [SerializeField] private Sprite[] _activeSprites = null;

        void OnEnable() {
            // Subscribed only while enabled, so selections made while this component is disabled
            // are not shown until the next one.
            _radioController.OnChoiceSelected += HandleRadioButtonSelected;
        }

        void OnDisable() {
            _radioController.OnChoiceSelected -= HandleRadioButtonSelected;
        }

        private void HandleRadioButtonSelected(int index) {
            Sprite[] chosenSprites = _radioBtn.IsSelected ? _activeSprites : _inactiveSprites;
            _animator.SetSprites(chosenSprites);
        }
    }
}
