// Stand-in for DOTween's Tween, Tweener and Sequence (namespace DG.Tweening): tweens that really
// run on the engine's frame loop. A tween waits its delay, captures its start value when it
// starts, moves its value from start to end over its duration with its ease, loops (restart, yoyo,
// incremental), and raises OnStart, OnPlay, OnUpdate, OnComplete and OnKill. A sequence drives
// the tweens appended to it on its own time line.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        public float timeScale = 1f;
        internal object target;

        public TweenCallback onComplete;
        internal TweenCallback onPlay;
        internal TweenCallback onUpdate;
        internal TweenCallback onKill;
        internal TweenCallback onStart;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal bool autoKill = true;
        internal AnimationCurve customEase;
        internal bool isIndependentUpdate;
        internal bool isRelative;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool startupDone;
        internal bool isComplete;
        internal Sequence sequenceParent;

        /// <summary>Time spent in the delay, and the position on the time line (all loops) after it.</summary>
        internal float elapsedDelay;
        internal float position;

        private bool _startPending = true;
        private bool _playPending = true;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>Captures the start values; runs once, when the tween first starts.</summary>
        protected abstract void Startup();

        /// <summary>Shows the tween at loopPosition (0..duration, mirrored on yoyo loops) of loop loopIndex.</summary>
        protected abstract void Apply(float loopPosition, int loopIndex);

        internal void EnsureStartup()
        {
            if (startupDone)
                return;
            startupDone = true;
            Startup();
        }

        /// <summary>Called at the first moment the tween runs after a start or a rewind.</summary>
        private void BeginRun()
        {
            EnsureStartup();
            if (_startPending)
            {
                _startPending = false;
                onStart?.Invoke();
            }
            if (_playPending)
            {
                _playPending = false;
                onPlay?.Invoke();
            }
        }

        /// <summary>One frame of a tween on the manager's list (not in a sequence).</summary>
        internal void Advance(float deltaTime)
        {
            if (!active || !isPlaying || isComplete)
                return;
            deltaTime *= timeScale;
            if (elapsedDelay < delay)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                    return;
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            BeginRun();
            GotoPosition(position + deltaTime);
        }

        /// <summary>Moves to a time line position, raising the update, loop and complete callbacks.</summary>
        internal void GotoPosition(float newPosition)
        {
            float full = FullDuration;
            bool reachedEnd = newPosition >= full;
            if (reachedEnd)
                newPosition = full;
            if (newPosition < 0f)
                newPosition = 0f;
            position = newPosition;
            ApplyPosition();
            onUpdate?.Invoke();
            if (reachedEnd && active && !isComplete)
            {
                isComplete = true;
                isPlaying = false;
                onComplete?.Invoke();
                if (autoKill && sequenceParent == null && active && isComplete)
                    Kill();
            }
        }

        internal void ApplyPosition()
        {
            int loopIndex;
            float local;
            if (duration <= 0f)
            {
                loopIndex = Math.Max(loops, 1) - 1;
                local = 0f;
            }
            else if (loops > 0 && position >= FullDuration)
            {
                loopIndex = loops - 1;
                local = duration;
            }
            else
            {
                loopIndex = (int)(position / duration);
                local = position - loopIndex * duration;
            }
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
                local = duration - local;
            Apply(local, loopType == LoopType.Incremental ? loopIndex : 0);
        }

        internal void Play()
        {
            if (!active || isPlaying || isComplete)
                return;
            isPlaying = true;
            _playPending = false;
            EnsureStartup();
            onPlay?.Invoke();
        }

        internal void Pause()
        {
            _playPending = false;
            isPlaying = false;
        }

        internal void Rewind(bool includeDelay)
        {
            if (!active)
                return;
            isPlaying = false;
            isComplete = false;
            _startPending = true;
            if (includeDelay)
                elapsedDelay = 0f;
            if (startupDone)
            {
                position = 0f;
                ApplyPosition();
            }
            position = 0f;
            OnRewound();
        }

        protected virtual void OnRewound() { }

        /// <summary>Shows a tween nested in a sequence at its own local time (below 0: not reached yet).</summary>
        internal void NestedGoto(float local)
        {
            if (!active)
                return;
            if (local >= 0f)
                BeginRun();
            else if (!startupDone)
                return;
            if (local < FullDuration)
                isComplete = false;
            GotoPosition(Mathf.Min(Mathf.Max(local, 0f), FullDuration));
        }

        internal void Complete()
        {
            if (!active || isComplete || loops < 0)
                return;
            elapsedDelay = delay;
            BeginRun();
            GotoPosition(FullDuration);
        }

        internal void Kill()
        {
            if (!active)
                return;
            active = false;
            isPlaying = false;
            TweenManager.Remove(this);
            OnKilled();
            onKill?.Invoke();
        }

        protected virtual void OnKilled() { }
    }

    public abstract class Tweener : Tween
    {
        /// <summary>New start and end values (and duration, if above 0); the tween goes back to its start.</summary>
        public abstract Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f);

        /// <summary>A new end value; the start value is captured again from the target.</summary>
        public abstract Tweener ChangeEndValue(object newEndValue, float newDuration = -1f);
    }

    /// <summary>A time line of tweens; each nested tween starts when the sequence reaches it.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
        private float _lastLocal = -1f;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void Insert(float atPosition, Tween tween)
        {
            TweenManager.Remove(tween);
            tween.sequenceParent = this;
            tween.isPlaying = false;
            _items.Add(new KeyValuePair<float, Tween>(atPosition, tween));
            duration = Mathf.Max(duration, atPosition + tween.delay + (tween.loops < 0 ? tween.duration : tween.FullDuration));
        }

        protected override void Startup() { }

        protected override void Apply(float loopPosition, int loopIndex)
        {
            bool forward = loopPosition >= _lastLocal;
            for (int n = 0; n < _items.Count; n++)
            {
                KeyValuePair<float, Tween> item = _items[forward ? n : _items.Count - 1 - n];
                if (forward && item.Value.isComplete)
                    continue;
                item.Value.NestedGoto(loopPosition - item.Key - item.Value.delay);
            }
            _lastLocal = loopPosition;
        }

        protected override void OnRewound()
        {
            for (int n = _items.Count - 1; n >= 0; n--)
                _items[n].Value.Rewind(true);
            _lastLocal = -1f;
        }

        protected override void OnKilled()
        {
            foreach (KeyValuePair<float, Tween> item in _items)
                item.Value.Kill();
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>A tween of one value of type T through a getter and a setter.</summary>
    public sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _interpolate;
        private readonly Func<T, T, T> _add;
        internal T startValue;
        internal T endValue;
        private T _endSetting;

        /// <param name="interpolate">The value at an eased progress between start and end (unclamped).</param>
        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate, Func<T, T, T> add)
        {
            _getter = getter;
            _setter = setter;
            _endSetting = endValue;
            this.endValue = endValue;
            this.duration = duration;
            _interpolate = interpolate;
            _add = add;
        }

        protected override void Startup()
        {
            startValue = _getter();
            endValue = isRelative && _add != null ? _add(startValue, _endSetting) : _endSetting;
        }

        protected override void Apply(float loopPosition, int loopIndex)
        {
            float progress = duration > 0f ? loopPosition / duration : 1f;
            float eased = customEase != null ? customEase.Evaluate(progress) : EaseCurves.Evaluate(easeType, progress);
            _setter(_interpolate(startValue, endValue, eased + loopIndex));
        }

        /// <summary>A Vector2 given for a Vector3 tween (or the other way) is converted, as Unity converts them.</summary>
        private static T ValueOf(object value)
        {
            if (value is Vector2 v2 && typeof(T) == typeof(Vector3))
                return (T)(object)(Vector3)v2;
            if (value is Vector3 v3 && typeof(T) == typeof(Vector2))
                return (T)(object)(Vector2)v3;
            return (T)value;
        }

        public override Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f)
        {
            startupDone = true;
            startValue = ValueOf(newStartValue);
            _endSetting = ValueOf(newEndValue);
            endValue = _endSetting;
            if (newDuration > 0f)
                duration = newDuration;
            position = 0f;
            isComplete = false;
            return this;
        }

        public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1f)
        {
            _endSetting = ValueOf(newEndValue);
            if (newDuration > 0f)
                duration = newDuration;
            if (startupDone)
            {
                startValue = _getter();
                endValue = _endSetting;
            }
            position = 0f;
            isComplete = false;
            return this;
        }
    }
}
