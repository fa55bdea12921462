/*
 * A scrolling background whose palette changes on each button press. Every tile's first two child
 * images are tweened to the background and foreground colors at one randomly chosen index.
 */
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace PelvaNix.Bloxels.Onboarding
{
    public sealed class OnboardingDemoMenuBackground : ScrollingBackground
    {
        [SerializeField] float _transitionDuration = 0.5f;

        [SerializeField] Color[] _foregroundColors;

        [SerializeField] Color[] _backgroundColors;

        [SerializeField] Button _colorSwapButton;

        int _prevColorIndex = -1;

        void OnEnable()
        {
            _colorSwapButton.onClick.AddListener(SwapColors);
        }

        void OnDisable()
        {
            _colorSwapButton.onClick.RemoveListener(SwapColors);
        }

        void SwapColors()
        {
            int index = Random.Range(0, _foregroundColors.Length);
            // Avoids repeating the last pick. With 3 colors, a previous index of 2 and a roll of
            // 2, the index wraps to (2 + 1) % 3 = 0.
            if (index == _prevColorIndex)
                index = (index + 1) % _foregroundColors.Length;
            foreach (RectTransform tile in tiles)
            {
                // Inactive images are included in the lookup.
                Image[] images = tile.GetComponentsInChildren<Image>(true);
                images[0].DOColor(_backgroundColors[index], _transitionDuration);
                images[1].DOColor(_foregroundColors[index], _transitionDuration);
            }
            _prevColorIndex = index;
        }
    }
}
