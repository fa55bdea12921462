/*
 * Draws an outline and a pulsing colored overlay on editor tiles that carry configuration data,
 * and shows or hides all of them at once. Each enabled tile registers itself in a static lookup,
 * and the static Show and Hide calls reach every live tile through that shared table. While the
 * indicators are shown, one endless tween ticks each frame and recomputes every tile's overlay
 * alpha from the time and the tile's grid position, so the shine sweeps across the grid as a wave.
 * Initialize must run before the first pulse so each tile has its coordinate and colors.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class ConfigurableEditorTile : EditorTile
    {
        [SerializeField]
        private FloatReference _pulseSpeed = new FloatReference(13f);

        [SerializeField]
        private SpriteRenderer _outlineSpriteRenderer;

        [SerializeField]
        private SpriteRenderer _overlaySpriteRenderer;

        [SerializeField]
        private AnimationCurveVariable _overlayOpacityCurve;

        [SerializeField]
        public ColorArray _shineColors;

        private Color _shineColor;
        private IntPoint2D _coordinate;
        /// <summary>
        /// Shared by all instances. The guards in Show and Hide turn repeated calls into no-ops,
        /// and newly enabled tiles copy this value.
        /// </summary>
        private static bool _ConfigIndicatorsAreVisible = false;
        private static Tweener _pulseTween;
        /// <summary>
        /// Keyed by Unity instance ID. OnEnable adds an entry and OnDisable removes it, so the
        /// static loops reach only tiles that are enabled.
        /// </summary>
        private static Dictionary<int, ConfigurableEditorTile> _ConfigIndicatorLookup = new Dictionary<int, ConfigurableEditorTile>(64);

        public ConfigData data { get; private set; }

        public static void HideConfigIndicators()
        {
            if (!_ConfigIndicatorsAreVisible)
            {
                return;
            }
            _ConfigIndicatorsAreVisible = false;
            StopPulsing();
            SetRenderersEnabled(false);
        }

        public static void ShowConfigIndicators()
        {
            if (_ConfigIndicatorsAreVisible)
            {
                return;
            }
            _ConfigIndicatorsAreVisible = true;
            // Renderers are switched on before pulsing starts, so the first tick paints tiles that
            // are already visible.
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
            // The tweened 0-to-1 value is only a clock: OnUpdate repaints every registered tile on
            // each step, and SetLoops(-1) repeats the tween until StopPulsing kills it.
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
            foreach (var kvPair in _ConfigIndicatorLookup)
            {
                var tile = kvPair.Value;
                tile._outlineSpriteRenderer.enabled = isEnabled;
                tile._overlaySpriteRenderer.enabled = isEnabled;
            }
        }

        private static void UpdateAllOverlayOpacities()
        {
            foreach (var kvPair in _ConfigIndicatorLookup)
            {
                kvPair.Value.SetOverlayOpactiy();
            }
        }

        private void OnEnable()
        {
            // Dictionary.Add throws on a duplicate key, so each enable must be paired with the
            // removal in OnDisable.
            _ConfigIndicatorLookup.Add(GetInstanceID(), this);
            // A tile enabled while indicators are shown appears at once, and its alpha is set on
            // the next pulse tick.
            _outlineSpriteRenderer.enabled = _ConfigIndicatorsAreVisible;
            _overlaySpriteRenderer.enabled = _ConfigIndicatorsAreVisible;
        }

        private void OnDisable()
        {
            _ConfigIndicatorLookup.Remove(GetInstanceID());
        }

        private void SetOverlayOpactiy()
        {
            // Mathf.Repeat wraps by the curve's span, so the whole-number parts drop out and each
            // step in x or y moves the phase back by 1/pulseSpeed of the span. At pulse speed 13,
            // coordinate (5,2) gives 1 - 5/13 ≈ 0.615 plus 1 - 2/13 ≈ 0.846, or 1.462. That puts
            // this tile 0.462 of a span ahead, and the pattern repeats every 13 tiles.
            var columnOffset = 1.0f - (_coordinate.x / (float)_pulseSpeed) - (Mathf.FloorToInt((_coordinate.x / (float)_pulseSpeed)));
            var rowOffset = 1.0f - (_coordinate.y / (float)_pulseSpeed) - (Mathf.FloorToInt((_coordinate.y / (float)_pulseSpeed)));
            columnOffset += rowOffset;
            var progress = Mathf.Repeat(Time.time + (columnOffset * _overlayOpacityCurve.TimeSpan), _overlayOpacityCurve.TimeSpan);
            // Only the alpha comes from the curve; the RGB stays the block's shine color.
            _overlaySpriteRenderer.color = new Color(_shineColor.r, _shineColor.g, _shineColor.b, _overlayOpacityCurve.Value.Evaluate(progress));
        }

        public override void Initialize(Block block, IntPoint2D coordinate, bool isMidground)
        {
            // The base call positions the tile and sets the backing and material color before the
            // indicator colors are set here.
            base.Initialize(block, coordinate, isMidground);
            data = block.configData;
            _coordinate = coordinate;
            // Both colors are looked up by the block's color index, so that index must be in range
            // for the shine array and the RGB table.
            _shineColor = _shineColors[block.blockColor];
            _outlineSpriteRenderer.color = ColorUtilities.blockColorArrayRGB[block.blockColor];
        }
    }
}
