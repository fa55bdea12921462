/*
 * Drives the blinking start prompt. Show runs a looping "Click to Start" blink. PlayEffect
 * switches the text to "Get ready!", plays a sound and runs an UpdateTimer for the clip's length.
 * When the timer ends, the text hides and OnEffectComplete is raised.
 */
using DG.Tweening;

using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Tweening;

using TMPro;

using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.PlayAndShare
{
    [RequireComponent(typeof(UpdateTimer))]
    public sealed class StartText : MonoBehaviour
    {
        [SerializeField] private TMP_Text _textComponent;
        [SerializeField] private TransformScaleCycler _blinkCycler;
        [SerializeField, HideInInspector] private UpdateTimer _timer;

        [SerializeField] private int _blinkCount;
        [SerializeField] private AudioClip _soundEffect;

        public UnityEvent OnEffectComplete;

        private void Reset()
        {
            // Fetches the required UpdateTimer into the hidden serialized field when reset in the
            // editor.
            this.GetComponentForced(ref _timer);
        }

        private void OnEnable()
        {
            // Hide is subscribed before NotifyEffectComplete, so OnEffectComplete listeners run
            // after the text is already hidden.
            _timer.onTimerEnded += Hide;
            _timer.onTimerEnded += NotifyEffectComplete;
        }

        private void OnDisable()
        {
            _timer.onTimerEnded -= Hide;
            _timer.onTimerEnded -= NotifyEffectComplete;
        }

        public void PlayEffect()
        {
            _textComponent.SetText("Get ready!");
            // The coefficient is twice the blink count over the clip length; 3 blinks over a 1.5 s
            // clip gives 4.
            float cycleCoefficient = (_blinkCount * 2) / _soundEffect.length;
            _blinkCycler.AdjustTimeScale(cycleCoefficient);
            _blinkCycler.Restart(false);
            _timer.Restart(_soundEffect.length);

            SoundManager.Instance.PlaySound(_soundEffect);
        }

        public void Show()
        {
            _textComponent.SetText("Click to Start");
            _textComponent.enabled = true;
            _blinkCycler.enabled = true;
            _blinkCycler.Restart(true);
        }

        public void Hide()
        {
            _textComponent.enabled = false;
            _blinkCycler.enabled = false;
        }

        // Internal

        private void NotifyEffectComplete()
        {
            OnEffectComplete?.Invoke();
        }
    }
}
