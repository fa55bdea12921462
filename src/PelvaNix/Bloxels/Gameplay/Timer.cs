using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// The level's play timer on the HUD. CurrentSeconds is what a checkpoint stores, so a respawn
    /// continues from the time it was reached.
    /// </summary>
    public sealed class Timer : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        private static float _currentSeconds;
        private bool _running;

        public static float CurrentSeconds => _currentSeconds;

        public void ResetTime()
        {
            SetTime(0f);
        }

        public void SetTime(float seconds)
        {
            _currentSeconds = seconds;
            UpdateText();
        }

        public void Pause()
        {
            _running = false;
        }

        public void Resume()
        {
            _running = true;
        }

        private void Update()
        {
            if (!_running) return;
            _currentSeconds += Time.deltaTime;
            UpdateText();
        }

        /// <summary>
        /// Shown as minutes and seconds, e.g. 75.4 s as 1:15.
        /// </summary>
        private void UpdateText()
        {
            if (_text == null) return;
            int seconds = Mathf.FloorToInt(_currentSeconds);
            _text.text = $"{seconds / 60}:{seconds % 60:00}";
        }
    }
}
