/*
 * Draws a palette-index background onto sprite renderers that share one Alpha8 sprite, and tweens
 * their tint and the alpha of two side renderers. Initialize hides the object for a missing or
 * empty background, rebuilds the sprite only when the size changes, and otherwise reloads pixels
 * into the existing texture, so every renderer updates at once.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Rendering;
using PelvaNix.Utilities.Variables;
using DG.Tweening;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public class BackgroundRenderer : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer[] _renderers = default;

        [SerializeField]
        private ByteArray _pixelBuffer = default;

        public Sprite Sprite { get; private set; }

        private Tweener _leftFadeTween;
        private Tweener _rightFadeTween;
        private Tweener _tintTween;

        public void Initialize(Background background)
        {
            if (null == background || background.IsEmpty())
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            // Reusing the texture while width and height match avoids a new sprite per background;
            // a size change replaces it on every renderer.
            if (null == Sprite || Sprite.texture.width != background.Width || Sprite.texture.height != background.Height)
            {
                InitializeSprite(background);
            }

            var texture = Sprite.texture;

            // The buffer holds one palette index a pixel (Width x Height), as the Alpha8 texture
            // takes it.
            background.GetRawTextureData(_pixelBuffer);
            texture.LoadRawTextureData(_pixelBuffer);
            texture.Apply();
        }

        public void Tint(Color toColor, float transitionDuration)
        {
            // A running tint is killed first so two tweens never write the colours together; the
            // new tint starts from whatever colour renderer 0 has reached.
            if (_tintTween != null)
            {
                _tintTween.Kill();
                _tintTween = null;
            }

            float tweenProgress = 0;
            var fromColor = _renderers[0].color;

            // Tweens a 0 to 1 progress value and lerps the whole colour, alpha included, onto
            // every renderer; halfway through a 0.5 s tint each shows the colour midway between
            // start and target, and OnComplete sets the exact target.
            _tintTween = DOTween.To(() => tweenProgress, x => tweenProgress = x, 1, transitionDuration).OnUpdate(() =>
            {
                var color = Color.Lerp(fromColor, toColor, tweenProgress);
                for (int i = 0; i < _renderers.Length; i++) _renderers[i].color = color;
            }).OnComplete(() =>
            {
                for (int i = 0; i < _renderers.Length; i++) _renderers[i].color = toColor;
            });
        }

        public void FadeSides(float alpha, float transitionDuration)
        {
            _leftFadeTween?.Kill();
            _rightFadeTween?.Kill();

            _leftFadeTween = null;
            _rightFadeTween = null;

            // Indices 0 and 2 are the side renderers, so the array needs at least three entries;
            // the others keep their alpha.
            var leftSpriteRenderer = _renderers[0];
            var rightSpriteRenderer = _renderers[2];

            // A zero duration applies the alpha at once and leaves no tween behind.
            if (Mathf.Approximately(transitionDuration, 0))
            {
                leftSpriteRenderer.color = leftSpriteRenderer.color.AlphaOverride(alpha);
                rightSpriteRenderer.color = rightSpriteRenderer.color.AlphaOverride(alpha);
                return;
            }

            _leftFadeTween = leftSpriteRenderer.DOFade(alpha, transitionDuration);
            _rightFadeTween = rightSpriteRenderer.DOFade(alpha, transitionDuration);
        }

        private void InitializeSprite(Background background)
        {
            var output = new Texture2D(background.Width, background.Height, TextureFormat.Alpha8, false);
            output.filterMode = FilterMode.Point;
            output.wrapMode = TextureWrapMode.Clamp;

            // Pixels per unit equals the height, so the sprite is one world unit tall; a 128 by 64
            // background would be two units wide and one tall, pivoted at its centre.
            Sprite = Sprite.Create(output, new Rect(0, 0, output.width, output.height), new Vector2(0.5f, 0.5f), background.Height);

            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].sprite = Sprite;
            }
        }
    }
}
