/*
 * Shows a confirmation message naming the user's classroom after an asset is shared, and hides
 * itself when its button is clicked.
 */
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels {
    public class ShareSuccessPanel : MonoBehaviour {
        [SerializeField] TextMeshProUGUI _shareText;
        [SerializeField] UIInteractable _button;

        void OnEnable() {
            _button.OnClick += HandleClose;
        }

        void OnDisable() {
            _button.OnClick -= HandleClose;
        }

        public void Initialize() {
            // If Classroom is null, the ?. operator yields null, and string concatenation treats
            // it as empty.
            _shareText.SetText("Shared to the " + UserSessionPrefs.Classroom?.classname + " class library!");
        }

        #region Actions

        private void HandleClose() {
            gameObject.SetActive(false);
        }
        #endregion
    }
}
