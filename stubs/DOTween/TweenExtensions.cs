// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions (namespace DG.Tweening): the
// chained settings and callbacks, the controls (Play, Pause, Rewind, Restart, Complete, Goto,
// Kill) and the queries the scripts call, and Sequence.Append.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.easeType = ease;
            t.customEase = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.customEase = animCurve;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        /// <summary>An independent tween runs on unscaled time (ignores Time.timeScale).</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onPlay = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        /// <summary>Adds the tween at the end of the sequence's time line.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Insert(s.duration, t);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t.Play();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.Pause();
            return t;
        }

        /// <param name="autoKill">When given, also sets whether the tween is killed at its next completion.</param>
        public static void Rewind(this Tween t, bool includeDelay = true, bool? autoKill = null)
        {
            if (autoKill.HasValue)
                t.autoKill = autoKill.Value;
            t.Rewind(includeDelay);
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            t.Rewind(includeDelay);
            t.Play();
        }

        public static void Complete(this Tween t) => t.Complete();

        /// <summary>Jumps to a time line position (delay excluded) and plays from there when andPlay.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!t.active)
                return;
            t.elapsedDelay = t.delay;
            t.EnsureStartup();
            t.isComplete = false;
            t.GotoPosition(to);
            if (andPlay)
                t.Play();
            else
                t.Pause();
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete)
                t.Complete();
            t.Kill();
        }

        public static bool IsActive(this Tween t) => t.active;

        public static bool IsPlaying(this Tween t) => t.active && t.isPlaying;

        public static float Duration(this Tween t, bool includeLoops = true) =>
            includeLoops ? (t.loops < 0 ? Mathf.Infinity : t.FullDuration) : t.duration;
    }
}
