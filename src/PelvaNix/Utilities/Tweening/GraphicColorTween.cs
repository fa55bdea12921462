/*
 * Animates a UI Graphic's color between two colors. It tweens a 0-to-1 progress value and blends
 * the colors from it on every update, while the start and complete events snap the color to the
 * exact endpoints. ChangeValues reuses the same tween with new colors.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.Tweening
{
    public class GraphicColorTween : RecyclableTween
    {
        Graphic _graphic;
        Color _startColor;
        Color _endColor;
        float _currentTweenValue;

        TweenCallback _handleUpdate;

        public GraphicColorTween(Graphic graphic, Color startValue, Color endvalue, bool blockInputWhilePlaying) : base(blockInputWhilePlaying)
        {
            _graphic = graphic;
            _startColor = startValue;
            _endColor = endvalue;

            OnStart += SetColorToStartValue;
            OnComplete += SetColorToEndValue;

            _handleUpdate = SetColorToCurrentValue;

            _currentTweenValue = 0;

            // The progress runs from 0 to 1 over one unit of time, and RecyclableTween scales
            // playback speed to the wanted duration. At progress 0.25, black to white blends to
            // (0.25, 0.25, 0.25) with alpha 1.
            tween = DOTween
                .To(() => _currentTweenValue,
                    x => _currentTweenValue = x,
                    1, 1)
                .OnUpdate(_handleUpdate)
                .Pause();

            FinishTweenInitialization();
        }

        public void ChangeValues(Color startValue, Color endvalue, bool play = false)
        {
            _startColor = startValue;
            _endColor = endvalue;
            _currentTweenValue = 0;
            // Rewinding without auto-kill puts the progress back at the start and keeps the tween
            // playable for later calls.
            tween.Rewind(autoKill: false);

            if (play)
                tween.Play();
        }

        void SetColorToStartValue() => _graphic.color = _startColor;
        void SetColorToEndValue() => _graphic.color = _endColor;
        void SetColorToCurrentValue() => _graphic.color = Color.LerpUnclamped(_startColor, _endColor, _currentTweenValue);
    }
}
