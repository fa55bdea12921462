/*
 * Shows a yes/no dialog that reports the player's choice through OnSelection: true from the
 * continue button or Enter, false from cancel.
 */
using UnityEngine;

namespace PelvaNix.Bloxels
{
    public class UILogoutOthersDialog : MonoBehaviour
    {
        [SerializeField] private UIButton _continueButton;
        [SerializeField] private UIButton _cancelButton;

        public event HandleSelection OnSelection;
        public delegate void HandleSelection(bool logoutOthers);

        /// <summary>
        /// Subscribing here and removing in OnDisable keeps one handler per button across repeated
        /// Show and Hide calls.
        /// </summary>
        void OnEnable()
        {
            _continueButton.OnClick += HandleContinue;
            _cancelButton.OnClick += HandleCancel;
        }

        void OnDisable()
        {
            _continueButton.OnClick -= HandleContinue;
            _cancelButton.OnClick -= HandleCancel;
        }

        /// <summary>
        /// Unity calls Update only while the object is active, so Enter counts as continue only
        /// after Show and before Hide.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                HandleContinue();
            }
        }

        /// <summary>
        /// With no subscriber, the choice is dropped.
        /// </summary>
        void HandleContinue() { OnSelection?.Invoke(true); }
        void HandleCancel() { OnSelection?.Invoke(false); }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            // Only the z coordinate changes: a button at (3, 5, 2) ends at (3, 5, 0).
            _continueButton.transform.localPosition = new Vector3(_continueButton.transform.localPosition.x, _continueButton.transform.localPosition.y, 0);
            _cancelButton.transform.localPosition = new Vector3(_cancelButton.transform.localPosition.x, _cancelButton.transform.localPosition.y, 0);
        }
    }
}
