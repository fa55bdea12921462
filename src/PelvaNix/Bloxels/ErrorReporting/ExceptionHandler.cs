/*
 * Listens to every Unity log message and, for exceptions, logs the user out, freezes game time,
 * shows either a firewall notice or an error popup, and then sends a report. The report goes out
 * only after a health ping answers, whether it succeeds or fails, so the health result or the ping
 * error is part of the report. Awake registers the listener and sets the static Instance;
 * OnDestroy clears Instance only if it still points here.
 */
using System;
using UnityEngine;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.ErrorReporting
{
    public class ExceptionHandler : MonoBehaviour {

        [SerializeField]
        private GameObject _popupPrefab;

        public static int ExceptionId;
        private static string _refGameId;
        public static string LastKnownGameId { get { return _refGameId; } set { _refGameId = value; } }

        private const string INVALID_HEADER_STRING = "Header value contains invalid characters";

        #region Singleton
        public static ExceptionHandler Instance;

        private void Awake()
        {
            Instance = this;
            Application.logMessageReceived += logReceiver;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
            Application.logMessageReceived -= logReceiver;
        }
        #endregion

        void logReceiver(string logString, string stackTrace, LogType type)
        {
            if (type != LogType.Exception) return;

            // Range with int bounds excludes the upper bound, so IDs run from 10000 to 999998; the
            // ID is drawn before the filter below, so an ignored exception still replaces it.
            ExceptionId = UnityEngine.Random.Range(10000, 999999);

            // An exception whose stack trace contains either of these input-field or keyboard
            // calls is logged and dropped, with no logout, pause or report.
            if (stackTrace.Contains("TMP_InputField.GenerateCaret") || stackTrace.Contains("TouchScreenKeyboard.set_selection"))
            {
                Debug.LogError("Looks like we hit the TMP Exception...IGNORE");
                return;
            }

            UserSessionPrefs.Logout();

            var subject = string.Format("ID: {0} Version: {1} \n\n {2}", ExceptionHandler.ExceptionId, AppStateManager.Version, logString);

            Time.timeScale = 0;

            // A message that contains the invalid-header text gets the firewall notice instead of
            // the popup; its button opens the firewall page and kicks the user out.
            if (logString.Contains(INVALID_HEADER_STRING))
            {
                NotificationCenter.Instance.ShowFirewallMessage(string.Empty, () => {
                    Application.OpenURL(ServicesManager.FIREWALL_WEBPAGE_URL);
                    BloxelsSceneManager.Instance.KickUser();
                });
            }
            else
            {
                Instantiate(_popupPrefab).GetComponent<PopupException>().Init(subject, stackTrace, type);
            }

            ServicesManager.Instance.DataService.HealthPing((response) => {
                AlertFront(UserSessionPrefs.CachedUserForFrontMessage, response, subject, logString, stackTrace);

            }, (error) => {
                // On failure a HealthResponse is built whose message joins the HTTP status code,
                // the error type and the error message with dashes, so both outcomes report
                // through AlertFront.
                var response = new HealthResponse() { message = string.Format("{0} - {1} - {2}", error.error.httpStatusCode, error.error.type, error.message )};
                AlertFront(UserSessionPrefs.CachedUserForFrontMessage, response, subject, logString, stackTrace);

            });
        }

        public void PreemptiveReport(string message)
        {
            var runnable = FrontInterface.SendToFront(UserSessionPrefs.CachedUserForFrontMessage, _refGameId, "Preemptive Report", message);
            StartCoroutine(runnable);
        }

        void AlertFront(User user, HealthResponse health, string subject, string logString, string stackTrace)
        {
            var runnable = FrontInterface.SendToFront(user, health, subject, _refGameId, logString, stackTrace);
            StartCoroutine(runnable);
        }
    }
}
