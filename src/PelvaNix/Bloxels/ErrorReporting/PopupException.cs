/*
 * Error popup that stays loaded across scene changes and lets the user switch between a primary
 * panel, a requirements panel and an error detail panel, or quit. Only one copy is kept: a second
 * instance destroys its own GameObject. Init writes the log, the stack trace, the current
 * ExceptionHandler.ExceptionId and the app version into the text fields.
 */
using UnityEngine;
using TMPro;

namespace PelvaNix.Bloxels.ErrorReporting
{
    public class PopupException : PelvaNix.Utilities.SingletonComponent<PopupException>
    {
        [Space, Header("Text")]
        public TextMeshProUGUI uiTextLog;
        public TextMeshProUGUI uiTextStack;
        [SerializeField] private TextMeshProUGUI _exceptionId;

        [Space, Header("Buttons")]
        [SerializeField] private UIInteractable _reqsButton;
        [SerializeField] private UIInteractable _showErrorButton;
        [SerializeField] private UIInteractable[] _quitButtons;
        [SerializeField] private UIInteractable[] _backButtons;

        [Space, Header("Containers")]
        [SerializeField] private GameObject _primaryContainer;
        [SerializeField] private GameObject _reqsContainer;
        [SerializeField] private GameObject _errorContainer;
        [SerializeField] private GameObject[] _allContainers;

        protected override void AwakeInit()
        {
            DontDestroyOnLoad(gameObject);
        }

        protected override void HandleMultipleInstances()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Handlers are added here and removed in OnDisable using the same arrays, so a disabled
        /// popup holds no button subscriptions.
        /// </summary>
        private void OnEnable()
        {
            _reqsButton.OnClick += HandleReqsButton;
            _showErrorButton.OnClick += HandleShowErrorButton;

            foreach (var b in _quitButtons) b.OnClick += HandleQuitButton;
            foreach (var b in _backButtons) b.OnClick += HandleBackButton;
        }

        private void OnDisable()
        {
            _reqsButton.OnClick -= HandleReqsButton;
            _showErrorButton.OnClick -= HandleShowErrorButton;

            foreach (var b in _quitButtons) b.OnClick -= HandleQuitButton;
            foreach (var b in _backButtons) b.OnClick -= HandleBackButton;
        }

        public void Init(string log, string stackTrace, LogType logType)
        {
            // For example, ID 12345 with the log "Boom" shows as "ID : 12345 - Boom".
            uiTextLog.SetText(string.Format("ID : {0} - {1}", ExceptionHandler.ExceptionId, log));
            uiTextStack.SetText(stackTrace);

            _exceptionId.SetText(string.Format("Error ID : {0} | Version {1}", ExceptionHandler.ExceptionId, AppStateManager.Version));
        }

        /// <summary>
        /// Each panel handler hides every container in this array before showing its own, so a
        /// panel missing from the array would stay visible next to the new one.
        /// </summary>
        void HideAllContainers()
        {
            foreach(var c in _allContainers)
            {
                c.SetActive(false);
            }
        }

        void HandleBackButton()
        {
            HideAllContainers();
            _primaryContainer.SetActive(true);
        }

        void HandleReqsButton()
        {
            HideAllContainers();
            _reqsContainer.SetActive(true);
        }

        void HandleShowErrorButton()
        {
            HideAllContainers();
            _errorContainer.SetActive(true);
        }

        void HandleQuitButton()
        {
            // Application.Quit has no effect in the editor.
            Application.Quit();
        }
    }
}
