// Stand-in for DOTween's DOTween class (namespace DG.Tweening) and its tween manager: To and
// Sequence create tweens, Kill/Play act on tweens by target, and a hidden component on a
// DontDestroyOnLoad object advances every playing tween from the engine's frame loop (Update,
// by Time.deltaTime, or by Time.unscaledDeltaTime for independent tweens). A tween whose callback throws is logged and killed, as DOTween's safe mode does.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal const Ease DefaultEaseType = Ease.OutQuad;

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            TweenManager.Add(new TweenerCore<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b));

        public static TweenerCore<int> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            TweenManager.Add(new TweenerCore<int>(getter, setter, endValue, duration, (a, b, t) => Mathf.RoundToInt(Mathf.LerpUnclamped(a, b, t)), (a, b) => a + b));

        public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            TweenManager.Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, Vector2.LerpUnclamped, (a, b) => a + b));

        public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            TweenManager.Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b));

        public static TweenerCore<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            TweenManager.Add(new TweenerCore<Color>(getter, setter, endValue, duration, Color.LerpUnclamped, (a, b) => a + b));

        /// <summary>A tween with its own interpolation (punch, shake, rotation...).</summary>
        internal static TweenerCore<T> To<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate) =>
            TweenManager.Add(new TweenerCore<T>(getter, setter, endValue, duration, interpolate, null));

        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        /// <summary>Kills the tweens whose target is targetOrId; a tween passed here is no one's target.</summary>
        public static int Kill(object targetOrId, bool complete = false) => targetOrId == null ? 0 : KillMatching(targetOrId, complete);

        private static int KillMatching(object targetOrId, bool complete)
        {
            int killed = 0;
            foreach (Tween tween in TweenManager.Matching(targetOrId))
            {
                if (complete)
                    tween.Complete();
                if (tween.active)
                    tween.Kill();
                killed++;
            }
            return killed;
        }

        public static int Play(object targetOrId)
        {
            int played = 0;
            if (targetOrId == null)
                return 0;
            foreach (Tween tween in TweenManager.Matching(targetOrId))
            {
                if (!tween.isPlaying && !tween.isComplete)
                    played++;
                tween.Play();
            }
            return played;
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static DOTweenComponent _driver;

        internal static T Add<T>(T tween) where T : Tween
        {
            tween.easeType = tween is Sequence ? Ease.Linear : DOTween.DefaultEaseType;
            EnsureDriver();
            _tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => _tweens.Remove(tween);

        /// <summary>Top-level tweens matching: all for null, else by target.</summary>
        internal static List<Tween> Matching(object targetOrId)
        {
            var found = new List<Tween>();
            foreach (Tween tween in _tweens)
            {
                if (targetOrId == null || Equals(tween.target, targetOrId))
                    found.Add(tween);
            }
            return found;
        }

        private static void EnsureDriver()
        {
            if (_driver != null)
                return;
            var driverObject = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(driverObject);
            _driver = driverObject.AddComponent<DOTweenComponent>();
        }

        /// <summary>The driver was destroyed (the engine shut down or reset): its tweens go with it.</summary>
        internal static void DriverDestroyed(DOTweenComponent driver)
        {
            if (!ReferenceEquals(_driver, driver))
                return;
            _driver = null;
            foreach (Tween tween in _tweens.ToArray())
                tween.active = false;
            _tweens.Clear();
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!tween.active)
                    continue;
                try
                {
                    tween.Advance(tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception exception)
                {
                    Debug.LogWarning("DOTween: a tween's target or callback threw and the tween was killed: " + exception);
                    tween.Kill();
                }
            }
        }
    }

    /// <summary>The hidden component that drives the tweens from the frame loop.</summary>
    [AddComponentMenu("")]
    public sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update() => TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
        private void OnDestroy() => TweenManager.DriverDestroyed(this);
    }
}
