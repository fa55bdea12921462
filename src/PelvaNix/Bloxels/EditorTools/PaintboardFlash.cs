/*
 * Fades a fill image from transparent to opaque over 0.2 seconds, killing any fade still running,
 * and returns the tween so that callers can act when it completes.
 */
using UnityEngine;
using DG.Tweening;
using PelvaNix.UI;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public class PaintboardFlash : MonoBehaviour
    {
        [SerializeField]
        private Image _fill;

        private Tweener _tween;

        void Awake()
        {
            _fill.SetAlpha(0);
        }

        public Tweener Play()
        {
            if (_tween != null)
            {
                _tween.Kill();
            }

            _tween = _fill.DOFade(1, 0.2f).SetLoops(1, LoopType.Yoyo);

            return _tween;

        }

    }
}
