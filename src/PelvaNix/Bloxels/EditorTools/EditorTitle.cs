/*
 * Editable title field: a finished edit is forwarded to an ITitleListener, and the layout is
 * rebuilt on every change so the field resizes with its text. Initialize stores the listener and
 * sets the starting text. It then either hides the share button or wires it to the listener,
 * depending on _hideShareButton. Input listeners are attached in OnEnable and removed in
 * OnDisable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public class EditorTitle : MonoBehaviour
    {
        [SerializeField] private InputField _inputField = null;
        [SerializeField] private Button _shareButton = null;
        /// <summary>
        /// Starts true, so Initialize hides the share button and OnDisable skips removing the share
        /// listener.
        /// </summary>
        private bool _hideShareButton = true;

        ITitleListener _controller;

        void OnEnable()
        {
            _inputField.onEndEdit.AddListener(HandleEditTitle);
            _inputField.onValueChanged.AddListener(HandleTitleChange);
        }

        void OnDisable()
        {
            _inputField.onEndEdit.RemoveListener(HandleEditTitle);
            _inputField.onValueChanged.RemoveListener(HandleTitleChange);

            if (_hideShareButton)
                return;

            if (_controller != null && _shareButton != null)
                _shareButton.onClick.RemoveListener(_controller.OnShare);
        }

        public void Initialize(ITitleListener listener, string title)
        {
            _controller = listener;
            // Writing the text directly does not raise onEndEdit, so the listener's OnEditTitle is
            // not called for the starting title.
            SetTitleWithoutUpdate(title);

            if (_hideShareButton)
                _shareButton.gameObject.SetActive(false);
            else
                _shareButton.onClick.AddListener(HandleShare);
        }

        void HandleTitleChange(string s)
        {
            // Rebuilds at once so the field's size follows the new text in the same frame, not on
            // the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_inputField.transform as RectTransform);
        }

        /// <summary>
        /// onEndEdit fires when the user leaves the field or submits, so the listener gets only the
        /// final string rather than each keystroke.
        /// </summary>
        void HandleEditTitle(string s) => _controller.OnEditTitle(s);
        void HandleShare() => _controller.OnShare();

        public void SetTitleWithoutUpdate(string s) => _inputField.text = s;
    }
}
