/*
 * Debounces the search box: each edit restarts a timer, and only when the timer runs out is the
 * current text read and reported to the header listener.
 */
using PelvaNix.Utilities.Time;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    [RequireComponent(typeof(TMP_InputField))]
    public class UISearchField : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private FixedUpdateTimer _timer;

        private IHeaderListener _controller;

        public void Init(IHeaderListener listener)
        {
            _controller = listener;
        }

        void OnEnable()
        {
            _inputField.onValueChanged.AddListener(HandleSearchString);
            _timer.onTimerEnded += HandleTimerDing;
        }

        void OnDisable()
        {
            _inputField.onValueChanged.RemoveListener(HandleSearchString);
            _timer.onTimerEnded -= HandleTimerDing;
        }

        private void HandleSearchString(string s)
        {
            // Restarting on every keystroke means typing "cat" quickly gives one search when the
            // timer ends, not three.
            _timer.Restart(-1f);
        }

        private void HandleTimerDing()
        {
            string text = _inputField.text;
            // An empty box reports a cleared search rather than a search for nothing.
            if (string.IsNullOrEmpty(text))
            {
                _controller.OnSearchCleared();
                return;
            }
            int gameCode = -1;
            // Text that parses as an int goes to the numeric overload: "1234" calls
            // OnSearchChange(1234), and so does " 1234", since surrounding whitespace is accepted.
            // "12ab" falls through as text.
            if (int.TryParse(text, out gameCode))
            {
                _controller.OnSearchChange(gameCode);
                return;
            }
            _controller.OnSearchChange(text);
        }
    }
}
