/*
 * Base for tweens built once and replayed many times. A subclass assigns a paused main tween that
 * lasts one unit of time, then calls FinishTweenInitialization to hook the play and complete
 * callbacks and turn auto-kill off. Replay sets the playback speed from the wanted duration and
 * restarts the tween. ReplayDelayed first runs a second one-unit tween as a timer. While the main
 * tween plays, input can be blocked through the input-blocking manager, with this object as the
 * key.
 */
using DG.Tweening;
using PelvaNix.Utilities.UI;

namespace PelvaNix.Utilities.Tweening
{
    public abstract class RecyclableTween
    {
        public delegate void HandleStart();
        public event HandleStart OnStart;

        public delegate void HandleComplete();
        public event HandleComplete OnComplete;

        protected TweenCallback handleStart;
        protected TweenCallback handleComplete;
        protected TweenCallback handleDelayComplete;

        protected Tweener tween;

        Tweener _delayTween;

        float _currentTranistionDuration;
        bool _blockInputWhilePlaying;

        protected RecyclableTween(bool blockInputWhilePlaying)
        {
            _blockInputWhilePlaying = blockInputWhilePlaying;

            handleDelayComplete = DelayComplete;

            float delay = 0;
            // The delay timer tweens a throwaway local value. Auto-kill is off so the timer can be
            // rewound and reused for every delayed replay.
            _delayTween = DOTween
                .To(() => delay,
                    x => delay = x,
                    1, 1)
                .OnComplete(handleDelayComplete)
                .SetAutoKill(false)
                .Pause();
        }

        public float TransitionDuration => tween.Duration(includeLoops: true);

        protected void FinishTweenInitialization()
        {
            handleStart = TweenStart;
            handleComplete = TweenComplete;

            tween.timeScale = 1;
            tween.OnPlay(handleStart).OnComplete(handleComplete).SetAutoKill(false);
        }

        private void TweenStart()
        {
            if (_blockInputWhilePlaying)
                InputBlockingManager.Instance.RegisterBlock(this);

            OnStart?.Invoke();
        }
        private void TweenComplete()
        {
            if (_blockInputWhilePlaying)
                InputBlockingManager.Instance.UnregisterBlock(this);

            OnComplete?.Invoke();
        }

        public Tweener Replay(float transitionDuration)
        {
            // A zero duration would make the time scale infinite, so the tween jumps to its end
            // state and the start and complete handlers are invoked directly. Otherwise a 0.25
            // second duration gives a time scale of 4.
            if (transitionDuration.ApproximatelyEqual(0))
            {
                tween.timeScale = 1;
                tween.Rewind();
                tween.Play().Complete();

                handleStart?.Invoke();
                handleComplete?.Invoke();
            }
            else
            {
                /* We refresh the TimeScale every time instead of manipulating the duration,
                 * so that the tween can easily accept duration changes during play. */
                tween.timeScale = 1 / transitionDuration;
                tween.Rewind();
                tween.Play();
            }

            return tween;
        }

        public void ReplayDelayed(float transitionDuration, float delay)
        {
            if (delay.ApproximatelyEqual(0))
            {
                Replay(transitionDuration);
                return;
            }
            else
            {
                _currentTranistionDuration = transitionDuration;
                // A delay of 0.2 gives a time scale of 5, so the one-unit timer ends after 0.2
                // seconds and DelayComplete replays with the stored duration. Calling this again
                // before then overwrites the duration and restarts the wait.
                _delayTween.timeScale = 1 / delay;
                _delayTween.Rewind();
                _delayTween.Play();
            }
        }

        void DelayComplete() => Replay(_currentTranistionDuration);

        public void Stop(bool complete = true)
        {
            if (_blockInputWhilePlaying)
                InputBlockingManager.Instance.UnregisterBlock(this);

            tween.Pause();

            if (complete)
                tween.Complete();

            // Rewinding the delay timer cancels any pending delayed replay.
            _delayTween.Rewind();
        }
    }
}
