/*
 * Draws an outline, a pulsing overlay and an animated icon on editor tiles whose blocks have
 * trigger data, and shows or hides all of them at once. Enabled tiles register in a static lookup.
 * The static Show and Hide calls and the shared pulse tween walk that lookup, so every live tile
 * is redrawn each frame while the indicators are shown. Initialize decides membership: it disables
 * tiles without trigger data, which removes them from the lookup, and loads icon sprites for the
 * trigger type of the rest. It stands alone rather than extending EditorTile, and its colors come
 * from a fixed index.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class TriggerableEditorTile : MonoBehaviour
    {
        public Block data { get; private set; }

        [SerializeField]
        private FloatReference _pulseSpeed = new FloatReference(13f);

        [SerializeField]
        private SpriteRenderer _outlineSpriteRenderer;

        [SerializeField]
        private SpriteRenderer _overlaySpriteRenderer;

        [SerializeField]
        private SpriteRenderer _iconSpriteRenderer;

        [SerializeField]
        private AnimationCurveVariable _overlayOpacityCurve;

        [SerializeField]
        public ColorArray _shineColors;

        [SerializeField]
        private TriggerOptions _triggerOptions;

        [SerializeField]
        private SimpleSpriteAnimator _animator;

        private static bool _IndicatorsAreVisible = false;
        private static Tweener _pulseTween;
        /// <summary>
        /// Keyed by instance ID. Only enabled tiles are present, which after Initialize means only
        /// tiles with trigger data.
        /// </summary>
        private static Dictionary<int, TriggerableEditorTile> _IndicatorLookup = new Dictionary<int, TriggerableEditorTile>(64);
        private Color _shineColor;
        private IntPoint2D _coordinate;

        public static void HideTriggerIndicators()
        {
            if (!_IndicatorsAreVisible)
            {
                return;
            }
            // The tween is stopped before the renderers are turned off, so no further alpha
            // updates reach hidden tiles.
            _IndicatorsAreVisible = false;
            StopPulsing();
            SetRenderersEnabled(false);
        }

        public static void ShowTriggerIndicators()
        {
            if (_IndicatorsAreVisible)
            {
                return;
            }
            _IndicatorsAreVisible = true;
            SetRenderersEnabled(true);
            StartPulsing();
        }

        private static void StartPulsing()
        {
            if (null != _pulseTween)
            {
                _pulseTween.Kill();
            }
            var tweenProgress = 0.0f;
            // The tweened value is only a clock: each update recolors every registered tile, and
            // SetLoops(-1) keeps it running until StopPulsing kills it.
            _pulseTween = DOTween.To(() => tweenProgress, x => tweenProgress = x, 1.0f, 1.0f).OnUpdate(() =>
            {
                UpdateAllOverlayOpacities();
            }).SetLoops(-1);
        }

        private static void StopPulsing()
        {
            if (null != _pulseTween)
            {
                _pulseTween.Kill();
            }
        }

        private static void SetRenderersEnabled(bool isEnabled)
        {
            foreach (var kvPair in _IndicatorLookup)
            {
                var tile = kvPair.Value;
                tile._outlineSpriteRenderer.enabled = isEnabled;
                tile._overlaySpriteRenderer.enabled = isEnabled;
                // The icon renderer is switched along with the outline and overlay.
                tile._iconSpriteRenderer.enabled = isEnabled;
            }
        }

        private static void UpdateAllOverlayOpacities()
        {
            foreach (var kvPair in _IndicatorLookup)
            {
                kvPair.Value.SetOverlayOpactiy();
            }
        }

        private void OnEnable()
        {
            // Add throws on a duplicate key, so each enable must be paired with the removal in
            // OnDisable.
            _IndicatorLookup.Add(GetInstanceID(), this);
            _outlineSpriteRenderer.enabled = _IndicatorsAreVisible;
            _overlaySpriteRenderer.enabled = _IndicatorsAreVisible;
            // A tile enabled while indicators are shown appears at once, and its overlay alpha
            // follows on the next pulse tick.
            _iconSpriteRenderer.enabled = _IndicatorsAreVisible;
        }

        private void OnDisable()
        {
            _IndicatorLookup.Remove(GetInstanceID());
        }

        private void SetOverlayOpactiy()
        {
            // Mathf.Repeat wraps by the curve's span, so the whole-number parts drop out and each
            // step in x or y moves the phase back by 1/pulseSpeed of the span. At pulse speed 13,
            // coordinate (5,2) gives 0.615 + 0.846 = 1.462, or 0.462 of a span ahead.
            var columnOffset = 1.0f - (_coordinate.x / (float)_pulseSpeed) - (Mathf.FloorToInt((_coordinate.x / (float)_pulseSpeed)));
            var rowOffset = 1.0f - (_coordinate.y / (float)_pulseSpeed) - (Mathf.FloorToInt((_coordinate.y / (float)_pulseSpeed)));
            columnOffset += rowOffset;
            var progress = Mathf.Repeat(Time.time + (columnOffset * _overlayOpacityCurve.TimeSpan), _overlayOpacityCurve.TimeSpan);
            _overlaySpriteRenderer.color = new Color(_shineColor.r, _shineColor.g, _shineColor.b, _overlayOpacityCurve.Value.Evaluate(progress));
        }

        public void Initialize(Block block, IntPoint2D coordinate)
        {
            // Setting enabled runs OnDisable or OnEnable when the state changes while the
            // GameObject is active. A tile without trigger data therefore leaves the lookup, and
            // the pulse and visibility loops skip it.
            enabled = block.triggerData != null;
            data = block;
            _coordinate = coordinate;

            // Every trigger tile uses color index 8 for its shine and outline, whatever the
            // block's own color.
            byte blockColor = 8;
            _shineColor = _shineColors[blockColor];
            _outlineSpriteRenderer.color = ColorUtilities.blockColorArrayRGB[blockColor];

            if (enabled)
            {
                // Only blocks with trigger data reach this line, so triggerData is non-null for
                // the type lookup.
                var options = _triggerOptions.GetOptionsForType(block.triggerData.triggerType);
                _animator.SetSprites(options.tileIcons);
            }
        }
    }
}
