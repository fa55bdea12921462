// Stand-in for DOTween's Ease and LoopType enums and its easing (namespace DG.Tweening): the
// standard easing curves (sine, quad, cubic, quart, quint, expo, circ, elastic, back, bounce)
// evaluated on a 0..1 progress.
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    internal static class EaseCurves
    {
        /// <summary>
        /// Fixed here for every back ease; DOTween takes the overshoot per tween (SetEase with an
        /// overshoot argument), and 1.70158 is only its default.
        /// </summary>
        private const float BackOvershoot = 1.70158f;
        private const float HalfPi = Mathf.PI / 2f;

        /// <summary>The eased progress for t in 0..1 (back and elastic overshoot past 0 and 1).</summary>
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * HalfPi);
                case Ease.OutSine: return Mathf.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return Out(InPower(3), t);
                case Ease.InOutCubic: return InOut(InPower(3), t);
                case Ease.InQuart: return Mathf.Pow(t, 4);
                case Ease.OutQuart: return Out(InPower(4), t);
                case Ease.InOutQuart: return InOut(InPower(4), t);
                case Ease.InQuint: return Mathf.Pow(t, 5);
                case Ease.OutQuint: return Out(InPower(5), t);
                case Ease.InOutQuint: return InOut(InPower(5), t);
                case Ease.InExpo: return InExpo(t);
                case Ease.OutExpo: return Out(InExpo, t);
                case Ease.InOutExpo: return InOut(InExpo, t);
                case Ease.InCirc: return InCirc(t);
                case Ease.OutCirc: return Out(InCirc, t);
                case Ease.InOutCirc: return InOut(InCirc, t);
                case Ease.InElastic: return InElastic(t);
                case Ease.OutElastic: return Out(InElastic, t);
                case Ease.InOutElastic: return InOut(InElastic, t);
                case Ease.InBack: return InBack(t);
                case Ease.OutBack: return Out(InBack, t);
                case Ease.InOutBack: return InOut(InBack, t);
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) * 0.5f : OutBounce(2f * t - 1f) * 0.5f + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                // The Flash, InFlash, OutFlash and InOutFlash eases fall through to this out-quad
                // curve here, while DOTween runs a flashing curve for them.
                default: return Out(InPower(2), t);
            }
        }

        private static System.Func<float, float> InPower(int power) => x => Mathf.Pow(x, power);

        private static float Out(System.Func<float, float> easeIn, float t) => 1f - easeIn(1f - t);

        private static float InOut(System.Func<float, float> easeIn, float t) =>
            t < 0.5f ? easeIn(2f * t) * 0.5f : 1f - easeIn(2f - 2f * t) * 0.5f;

        private static float InExpo(float t) => t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));

        private static float InCirc(float t) => 1f - Mathf.Sqrt(Mathf.Max(0f, 1f - t * t));

        private static float InBack(float t) => t * t * ((BackOvershoot + 1f) * t - BackOvershoot);

        private static float InElastic(float t)
        {
            if (t <= 0f || t >= 1f)
                return t <= 0f ? 0f : 1f;
            const float period = 0.3f;
            return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1f - period / 4f) * (2f * Mathf.PI) / period);
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f)
                return 7.5625f * t * t;
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
