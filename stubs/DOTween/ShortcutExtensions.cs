// Stand-in for DOTween's shortcut extensions (namespace DG.Tweening): the DO* calls the scripts
// make on Transform, RectTransform, Graphic, CanvasGroup, Camera, SpriteRenderer and AudioSource.
// Each makes a tween with the component as its target (so DOKill and DOTween.Kill find it).
// Punch and shake move away from the start and settle back on it at the end.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static T On<T>(this T tween, object target) where T : Tween
        {
            tween.target = target;
            return tween;
        }

        // Transform

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).On(target);

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<float> DOScaleX(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.localScale.x, x => target.localScale = new Vector3(x, target.localScale.y, target.localScale.z), endValue, duration).On(target);

        public static TweenerCore<float> DOScaleY(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration).On(target);

        public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.localPosition, x => target.localPosition = Snap(x, snapping), endValue, duration).On(target);

        public static TweenerCore<float> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.localPosition.x, x => target.localPosition = Snap(new Vector3(x, target.localPosition.y, target.localPosition.z), snapping), endValue, duration).On(target);

        public static TweenerCore<float> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.localPosition.y, y => target.localPosition = Snap(new Vector3(target.localPosition.x, y, target.localPosition.z), snapping), endValue, duration).On(target);

        public static TweenerCore<Vector3> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.To(() => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, EulerInterpolation(mode)).On(target);

        public static TweenerCore<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.To(() => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, EulerInterpolation(mode)).On(target);

        /// <summary>Scales out by punch and back, vibrato times; elasticity scales the swings past the start.</summary>
        public static TweenerCore<Vector3> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            DOTween.To(() => target.localScale, x => target.localScale = x, punch, duration, PunchInterpolation(vibrato, elasticity)).SetEase(Ease.Linear).On(target);

        /// <summary>
        /// The randomness argument is ignored here; DOTween uses it to limit how far each new shake
        /// direction may turn from the last one.
        /// </summary>
        public static TweenerCore<Vector3> DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            DOTween.To(() => target.localEulerAngles, x => target.localEulerAngles = x, new Vector3(0f, 0f, strength), duration, ShakeInterpolation(duration, vibrato, fadeOut, true)).SetEase(Ease.Linear).On(target);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // RectTransform

        public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = Snap(x, snapping), endValue, duration).On(target);

        public static TweenerCore<float> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.anchoredPosition.y, y => target.anchoredPosition = Snap(new Vector2(target.anchoredPosition.x, y), snapping), endValue, duration).On(target);

        public static TweenerCore<Vector2> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.sizeDelta, x => target.sizeDelta = Snap(x, snapping), endValue, duration).On(target);

        /// <summary>
        /// As in DOShakeRotation, randomness is ignored here, while DOTween uses it to limit how
        /// far each shake direction turns from the last.
        /// </summary>
        public static TweenerCore<Vector2> DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            System.Func<Vector3, Vector3, float, Vector3> shake = ShakeInterpolation(duration, vibrato, fadeOut, false);
            return DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = Snap(x, snapping), new Vector2(strength, strength), duration,
                (start, strengths, t) => (Vector2)shake(start, strengths, t)).SetEase(Ease.Linear).On(target);
        }

        // Graphic, CanvasGroup, SpriteRenderer, Camera, AudioSource

        public static TweenerCore<Color> DOColor(this Graphic target, Color endValue, float duration) =>
            DOTween.To(() => target.color, x => target.color = x, endValue, duration).On(target);

        public static TweenerCore<float> DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.To(() => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration).On(target);

        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration).On(target);

        public static TweenerCore<Color> DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            DOTween.To(() => target.color, x => target.color = x, endValue, duration).On(target);

        public static TweenerCore<float> DOFade(this SpriteRenderer target, float endValue, float duration) =>
            DOTween.To(() => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration).On(target);

        public static TweenerCore<float> DOOrthoSize(this Camera target, float endValue, float duration) =>
            DOTween.To(() => target.orthographicSize, x => target.orthographicSize = x, endValue, duration).On(target);

        public static TweenerCore<float> DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.To(() => target.volume, x => target.volume = x, Mathf.Clamp01(endValue), duration).On(target);

        // Helpers

        private static Color WithAlpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        private static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

        private static Vector2 Snap(Vector2 v, bool snapping) => snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v;

        /// <summary>Fast turns each axis the short way round; the other modes go the whole way given.</summary>
        private static System.Func<Vector3, Vector3, float, Vector3> EulerInterpolation(RotateMode mode) => (start, end, t) =>
        {
            Vector3 delta = end - start;
            // WorldAxisAdd and LocalAxisAdd go straight from the start angles to the given angles
            // here; in DOTween they add the given rotation around the world or local axes instead.
            if (mode == RotateMode.Fast)
                delta = new Vector3(Mathf.DeltaAngle(start.x, end.x), Mathf.DeltaAngle(start.y, end.y), Mathf.DeltaAngle(start.z, end.z));
            return start + delta * t;
        };

        /// <summary>
        /// A decaying sine here; DOTween punches through a set of points worked out from vibrato
        /// and elasticity, so the swings differ in shape, though both settle back on the start
        /// value.
        /// </summary>
        private static System.Func<Vector3, Vector3, float, Vector3> PunchInterpolation(int vibrato, float elasticity) => (start, punch, t) =>
        {
            if (t >= 1f)
                return start;
            float swing = Mathf.Sin(t * Mathf.Max(1, vibrato) * Mathf.PI);
            if (swing < 0f)
                swing *= elasticity;
            return start + punch * (swing * (1f - t));
        };

        /// <summary>Random offsets up to the strengths, one per vibrato step, eased between and fading out when asked.</summary>
        private static System.Func<Vector3, Vector3, float, Vector3> ShakeInterpolation(float duration, int vibrato, bool fadeOut, bool zOnly)
        {
            int steps = Mathf.Max(1, Mathf.RoundToInt(vibrato * Mathf.Max(duration, 0.01f)));
            var offsets = new Vector3[steps + 1];
            for (int i = 0; i < steps; i++)
            {
                Vector2 direction = Random.insideUnitCircle.normalized;
                offsets[i] = zOnly ? new Vector3(0f, 0f, direction.x) : new Vector3(direction.x, direction.y, 0f);
            }
            offsets[steps] = Vector3.zero;
            return (start, strengths, t) =>
            {
                if (t >= 1f)
                    return start;
                float at = t * steps;
                int index = Mathf.Min((int)at, steps - 1);
                Vector3 offset = Vector3.Lerp(offsets[index], offsets[index + 1], at - index);
                float fade = fadeOut ? 1f - t : 1f;
                return start + Vector3.Scale(offset, zOnly ? new Vector3(0f, 0f, strengths.z) : new Vector3(strengths.x, strengths.y, 0f)) * fade;
            };
        }
    }
}
