/*
 * Drives the modal popups, alerts, share sheets and connection warnings for a Unity UI from one
 * singleton component. Most popups are made by Popup, which instantiates a prefab under a
 * container and records it in _activePopup. The Show methods check or replace that field, and the
 * close handlers they hand to UINotificationAlert destroy the object and clear the field. Server
 * messages go from ProcessMessageBundle into the static unread queue and a separate message popup,
 * while connection failures pause the data and message services behind a standing warning whose
 * retry button resumes them. Share methods build body text, raise a gray overlay, and remove it in
 * the share callback after logging analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine.UI;
using TMPro;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using PelvaNix.Bloxels.Library;
using UnityEngine.SceneManagement;
using RotaryHeart.Lib.SerializableDictionary;
using PelvaNix.Bloxels.PlayAndShare;
using UnityEngine.Purchasing;

namespace PelvaNix.Bloxels {
    /// <summary>
    /// This class represents a service for dispatching alert style messages to the user. 
    /// It also provides a couple convenience methods for sharing popups.
    /// </summary>
    /// <remarks>
    /// <b>Created:</b> Sept 15, 2016
    /// </remarks>
    public sealed class NotificationCenter : SingletonComponent<NotificationCenter>
    {

        /// <summary>
        /// Maps a version string, as produced by AppStateManager.VersionAsNumber.ToString(), to the
        /// changelog prefab that TryNewInThisVersion shows once for that version; serializable so
        /// it can be filled in the inspector.
        /// </summary>
        [Serializable]
        public class ChangelogPrefabByVersion : SerializableDictionaryBase<string, GameObject>
        {
        }

        #region ConstMessages

        /// <summary>
        /// Public so other code can reuse it; DefaultServerErrorHandler appends the server's error
        /// message after it.
        /// </summary>
        public const string GENERIC_RETRY_MESSAGE = "Looks like something went wrong, you can dismiss this message and try again or restart the app if this continues to happen.";
        /// <summary>
        /// Heading for the connection warning; HandleInternetHealthCheck appends the server message
        /// below it in red rich text.
        /// </summary>
        private const string CONNECTION_RETRY_MESSAGE = "There is an issue connecting to Bloxels servers with the following message:";

        #region Guest
        private const string GUEST_TITLE = "Welcome";
        private const string GUEST_MESSAGE = "You are currently using Bloxels offline. Your work will be saved to this device only. Online features such as the Class Library, Asset Packs, and the Arcade are not available offline.";
        #endregion

        //Game Sharing
        private const string GAME_SHARE_TITLE = "Check out this Bloxels game";
        private const string GAME_SHARE_SUBJECT = "Check out this game on the Bloxels Arcade";
        /// <summary>
        /// Base for game links; the game share methods append "/" and the game id to build each
        /// game's URL.
        /// </summary>
        private const string ARCADE_WEB_URL = "https://arcade.example";
        private const string BUILDER_WEB_URL = "https://build.example";
        /// <summary>
        /// These store links close every share body built below.
        /// </summary>
        private const string APPLE_LINK = "https://apps.example/ios";
        private const string GOOGLE_LINK = "https://apps.example/android";
        private const string AMAZON_LINK = "https://apps.example/kindle";
        #endregion ConstMessages

        #region Properties
        /// <summary>
        /// Prefab behind PopupGenericRetryMessage, which backs the default server error, camera
        /// permission and logout alerts.
        /// </summary>
        [SerializeField] GameObject _genericRetryPrefab;
        [SerializeField] GameObject _notificationPrefab;
        [SerializeField] GameObject _firewallPrefab;

        /// <summary>
        /// Default parent for instantiated popups when Popup gets no container.
        /// </summary>
        [SerializeField] RectTransform _containerTransform;
        /// <summary>
        /// A scene object rather than a prefab: it is toggled active and reordered instead of
        /// instantiated, and AwakeInit wires its button to the retry path.
        /// </summary>
        [SerializeField] UINotificationAlert _uiConnectionWarning;

        [SerializeField] GameObject _alertPrefab;
        [SerializeField] GameObject _globalAlertPrefab;
        [SerializeField] GameObject _captureOnWebPrefab;
        [SerializeField] GameObject _universalLoadingPanel;
        [SerializeField] GameObject _grayOverlayPanel;
        [SerializeField] GameObject _popupJoinTodayPrefab;

        /// <summary>
        /// Reused global alert popup; HandleNotificationDestroy clears it when the popup raises
        /// onDestroy, so the next alert creates a fresh one.
        /// </summary>
        GlobalNotification _existingGlobalNotification;

        /// <summary>
        /// Static, so it outlives any one instance; AwakeInit clears it. Every message passed to
        /// ProcessSingleMessage is queued, whatever its status.
        /// </summary>
        public readonly static Queue<UserMessage> UnreadMessageQueue = new Queue<UserMessage>();

        [SerializeField] UIDownloadNotification _uiDownloadNotification;
        public UIDownloadNotification UIDownloadNotification
        {
            get { return _uiDownloadNotification; }
        }

        /// <summary>
        /// Static and kept apart from _activePopup, so Escape can close it after the tracked popup,
        /// and TryMessagesPopup uses it to avoid opening a second message popup.
        /// </summary>
        static GameObject _activeMessagesPopup;     //the popup we pop up for message notifications
        /// <summary>
        /// Set by Popup and SetActivePopup; most Show methods refuse to open while it is set, and
        /// their close handlers destroy it and set it back to null.
        /// </summary>
        GameObject _activePopup;                    //the currently active popup
        #endregion Properties

        #region Coms guest popup
        [SerializeField] GameObject _guestMenuPrefab;
        #endregion

        [SerializeField] GameObject _ratingPrefab;

        [SerializeField] ChangelogPrefabByVersion _changelogPrefabs;

        #region init

        /// <summary>
        /// Resets the shared static queue and the tracked popup on wake, then registers the
        /// connection warning's retry button to call HandleInternetHealthCheck with true, which
        /// resumes paused services and hides the warning.
        /// </summary>
        protected override void AwakeInit()
        {
            UnreadMessageQueue.Clear();
            _activePopup = null;

            //the connnection warning has a retry button, we'll register  to know when the retry button is clicked.
            _uiConnectionWarning.GetComponent<UINotificationAlert>().RegisterHandler(() => { HandleInternetHealthCheck(true, null); });
        }
        #endregion init

        #region traversal

        /// <summary>
        /// Each Escape press closes one layer, in order: the tracked popup, then the message popup.
        /// Only when neither is open does it go to the previous scene.
        /// </summary>
        void Update()
        {
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                if (_activePopup != null)
                {
                    // Library overlays and nav menus close through their own methods instead of
                    // being destroyed here; the early return also keeps this press from routing
                    // back a scene.
                    if (ActivePopupHasSpecialCases())
                        return;   // We've handled this in ActivePopupHasSpecialCases call and don't want to route to Library

                    Destroy(_activePopup);
                    _activePopup = null;
                }
                else if (_activeMessagesPopup != null)
                {
                    Destroy(_activeMessagesPopup);
                    _activeMessagesPopup = null;
                }
                else
                {
                    //route back
                    SingletonComponent<BloxelsSceneManager>.Instance.GoTo(BloxelsSceneManager.PreviousScene);
                }
            }
		}

        #endregion

        #region POP UPS
        
        /// <summary>
        /// Closes a popup that was opened or registered outside the Show methods and clears the
        /// tracked reference.
        /// </summary>
        public void DestroyActivePopup()
        {
            Destroy(_activePopup);
            _activePopup = null;
        }

        /// <summary>
        /// Lets other code register a popup it created itself so Escape and the one-popup checks
        /// see it; a popup already tracked is not destroyed.
        /// </summary>
        public void SetActivePopup(GameObject obj)
        {
            this._activePopup = obj;
        }

        /// <summary>
        /// Returns true only when the tracked popup carries a LibraryOverlay or a UINavMenu,
        /// closing it through that component and clearing the reference; otherwise Update destroys
        /// it.
        /// </summary>
        private bool ActivePopupHasSpecialCases()
        {
            LibraryOverlay overlay = _activePopup.GetComponent<LibraryOverlay>();
            if (overlay != null)
            {
                LibraryOverlay.Hide();
                _activePopup = null;
                return true;
            }

            UINavMenu navMenu = _activePopup.GetComponent<UINavMenu>();
            if(navMenu != null)
            {
                navMenu.Close();
                _activePopup = null;
                return true;
            }

            return false;

        }

        #region Share Helpers
        /// <summary>
        /// isMine picks the intro: true gives a first-person line, false a third-person one. With
        /// title "Maze" and id "42", the body holds the intro, the url, a line telling the reader
        /// to search for game id 42, then the three store links.
        /// </summary>
        private string GetArcadeShareBodyText(string url, string title, string id, bool isMine)
        {
            string intro = isMine ? "Check out my new game " + title + " on the Bloxels Arcade!" : title + " is cool on the Bloxels Arcade, check it out!";
     
            return intro 
                + "\n\nDownload the Bloxels app to play on your device, or click this link to play on the Web (desktop/laptop only):" 
                + "\n\n" + url
                + "\n\nOr, download the Bloxels app and enter game id " + id + " in the arcade search!"
                + "\n\nDownload on Apple -> " + APPLE_LINK 
                + "\nDownload on Google Play -> " + GOOGLE_LINK
                + "\nDownload for Kindle -> " + AMAZON_LINK;
        }

        /// <summary>
        /// Same layout as the arcade body but points to the builder site instead of a game link,
        /// since a map share sends an image file rather than a playable game.
        /// </summary>
        private string GetGameMapShareBodyText(string title)
        {
            return "Check out the map for my game " + title + " that I made with Bloxels!"
                + "\n\nClick this link to build on the Web (desktop/laptop only):" 
                + "\n\n" + BUILDER_WEB_URL
                + "\n\nOr, download the Bloxels app and build your own video games today!"
                + "\n\nDownload on Apple -> " + APPLE_LINK 
                + "\nDownload on Google Play -> " + GOOGLE_LINK
                + "\nDownload for Kindle -> " + AMAZON_LINK;
        }

        /// <summary>
        /// Same text as the map body, with no title.
        /// </summary>
        private string GetArtShareBodyText()
        {
            return "Check out my art that I made with Bloxels!"
                + "\n\nClick this link to build on the Web (desktop/laptop only):"
                + "\n\n" + BUILDER_WEB_URL
                + "\n\nOr, download the Bloxels app and build your own video games today!"
                + "\n\nDownload on Apple -> " + APPLE_LINK 
                + "\nDownload on Google Play -> " + GOOGLE_LINK
                + "\nDownload for Kindle -> " + AMAZON_LINK;
        }
        #endregion

        /// <summary>
        /// Used right after publishing: the text speaks as the author and the share title reads
        /// "&lt;title&gt; is Cool". The overlay shown first is removed only in the share callback,
        /// which also logs the result under the given share type.
        /// </summary>
        public void ShareFreshlyPublishedGame(string id, string title, Share.Type type)
        { 
            string customUrl = ARCADE_WEB_URL + "/" + id;
            
            ShowGrayOverlay();

            string body = GetArcadeShareBodyText(customUrl, title, id, true);
            new NativeShare().SetTitle(title + " is Cool").SetText(body).SetSubject("Play now on the Bloxels Arcade")
                .SetUrl(customUrl)
                        .SetCallback((result, shareTarget) => { AnalyticsManager.Share(type, result); RemoveGrayOverlay(); })
                        .Share();
        }

        /// <summary>
        /// Like ShareFreshlyPublishedGame but with third-person text and the fixed share title and
        /// subject.
        /// </summary>
        public void ShareGame(string id, string title, Share.Type type)
        { 
            string customUrl = ARCADE_WEB_URL + "/" + id;
            
            ShowGrayOverlay();

            string body = GetArcadeShareBodyText(customUrl, title, id, false);
            new NativeShare().SetTitle(GAME_SHARE_TITLE).SetText(body).SetSubject(GAME_SHARE_SUBJECT).SetUrl(customUrl)
                .SetCallback((result, shareTarget) => { AnalyticsManager.Share(type, result); RemoveGrayOverlay(); })
                .Share();
        }

        /// <summary>
        /// Attaches the image at filePath to the native share sheet; as with the game shares, the
        /// callback logs the result and removes the overlay.
        /// </summary>
        public void ShareArt(string filePath, Share.Type type)
        {
            ShowGrayOverlay();

            new NativeShare().SetSubject("Check out my this art I made with Bloxels!")
                             .SetText(GetArtShareBodyText())
                             .SetTitle("Check out my Bloxels art!")
                             .AddFile(filePath)
                 .SetCallback((result, shareTarget) => { AnalyticsManager.Share(type, result); RemoveGrayOverlay(); })
                 .Share();
        }

        /// <summary>
        /// Map variant of ShareArt, with the game title worked into the body text.
        /// </summary>
        public void ShareGameMap(string title, string filePath, Share.Type type)
        {
            ShowGrayOverlay();

            var body = GetGameMapShareBodyText(title);
            new NativeShare().SetSubject("Check out the Game Map I made with Bloxels!")
                             .SetText(body) 
                             .SetTitle("Check out my Bloxels Game Map!")
                             .AddFile(filePath)
                 .SetCallback((result, shareTarget) => { AnalyticsManager.Share(type, result); RemoveGrayOverlay(); })
                 .Share();
        }

        /// <summary>
        /// Goes through Popup, so the overlay becomes the tracked popup and blocks the one-popup
        /// checks of the Show methods until it is removed.
        /// </summary>
        public void ShowGrayOverlay()
        {
            _activePopup = Popup(_grayOverlayPanel);
        }

        /// <summary>
        /// First tries the tracked popup if it is a GrayOverlay, otherwise falls back to the
        /// overlay's static instance, which still finds the overlay when another popup has taken
        /// over the tracked reference during sharing.
        /// </summary>
        public void RemoveGrayOverlay()
        {
            if (_activePopup != null && _activePopup.GetComponent<GrayOverlay>() != null)
            {
                Destroy(_activePopup);
                return;
            }

            if (GrayOverlay.Instance != null)
                Destroy(GrayOverlay.Instance.gameObject);
        }

        /// <summary>
        /// Skipped in the scene named "GameInit"; elsewhere the panel becomes the tracked popup.
        /// </summary>
        public void ShowLoadingPanel()
        {
            if(SceneManager.GetActiveScene().name != "GameInit")
            {
                _activePopup = Popup(_universalLoadingPanel);
            }
        }

        /// <summary>
        /// Mirrors RemoveGrayOverlay: destroys the tracked popup if it is the loading panel,
        /// otherwise the panel's static instance if one exists.
        /// </summary>
        public void RemoveLoadingPanel()
        {
            if(_activePopup != null)
                if (_activePopup.GetComponent<UniversalLoadingPanel>() != null)
                {
                    Destroy(_activePopup);
                    return;
                }

            if (UniversalLoadingPanel.Instance != null)
                Destroy(UniversalLoadingPanel.Instance.gameObject);
        }

        /// <summary>
        /// Replaces the message cache wholesale, with no popup and no queueing.
        /// </summary>
        public void ProcessOldMessages(UserMessage[] messages)
        {
            Messages.Cache = messages;
        }

        /// <summary>
        /// Processes each message, then opens the message popup once if anything was queued; an
        /// empty array changes nothing.
        /// </summary>
        public void ProcessMessageBundle(UserMessage[] messages)
        {
            foreach(var message in messages)
            {
                ProcessSingleMessage(message);
            }

            if (UnreadMessageQueue.Count > 0)
            {
                TryMessagesPopup();
            }
        }

        /// <summary>
        /// Only messages with status "new" are appended to the cache (copied into a list and back,
        /// since the cache is an array) and refresh the user menu's scroller; every message still
        /// enters the unread queue. The list constructor throws if Messages.Cache is null.
        /// </summary>
        public void ProcessSingleMessage(UserMessage message)
        {
            if(message.status == "new")
            {
                List<UserMessage> existing = new List<UserMessage>(Messages.Cache);
                existing.Add(message);
                Messages.Cache = existing.ToArray();

                EduUserMenu.Instance.PopulateMessagesScroller();
            }

            UnreadMessageQueue.Enqueue(message);
 
        }

        /// <summary>
        /// Asks the data service for global notifications for the current user type; only the first
        /// alert returned is handled, and errors are only logged.
        /// </summary>
        public void CheckForAlerts()
        {
            
            SingletonComponent<Bloxels.EduWebservice.ServicesManager>.Instance.DataService.GetGlobalNotifications(UserSessionPrefs.GetTypeString(), alerts =>
            {
                if (alerts != null && alerts.Length != 0)
                    HandleGlobalAlert(alerts[0]);

            }, error =>
            {
                Debug.LogError(error);
            });
        }

        /// <summary>
        /// Opens at most one message popup: returns if one is open or the queue is empty. The
        /// message service is paused before the popup opens, and because Popup is used, the popup
        /// also becomes the tracked popup.
        /// </summary>
        public void TryMessagesPopup()
        {
            if (_activeMessagesPopup != null)
                return;

            if (UnreadMessageQueue.Count == 0)
                return;

            SingletonComponent<Bloxels.EduWebservice.MessageService>.Instance.Pause();

            _activeMessagesPopup = Popup(_notificationPrefab);
            _activeMessagesPopup.GetComponent<UIMessageNotification>().Initialize();
        }

        /// <summary>
        /// With false it pauses data jobs and the message service, writes the message under the
        /// heading, moves the warning to the last sibling so it draws over the other UI under that
        /// parent, and shows it; with true it resumes both, forces the input blocker to release for
        /// this component, and hides it. For message "timeout" the body is the heading, a blank
        /// line, then "timeout" in red.
        /// </summary>
        public void HandleInternetHealthCheck(bool isConnected, string message)
        {
            if (!isConnected)
            {
                Debug.Log("Show connection warning");
                //pause jobs
                SingletonComponent<Bloxels.EduWebservice.ServicesManager>.Instance.DataService.PauseJobs();

                // The message service may be null, so it is checked before pausing and again
                // before resuming.
                if(SingletonComponent<Bloxels.EduWebservice.ServicesManager>.Instance.MessageService != null)
                    SingletonComponent<Bloxels.EduWebservice.ServicesManager>.Instance.MessageService.Pause();

                //show message
                _uiConnectionWarning.SetBodyText(CONNECTION_RETRY_MESSAGE + "\n\n<color=red>" + message + "</color>");

                //bring warning forward
                _uiConnectionWarning.transform.SetAsLastSibling();
            }
            else
            {
                //resume jobs
                SingletonComponent<Bloxels.EduWebservice.ServicesManager>.Instance.DataService.UnPauseJobs();

                if(SingletonComponent<Bloxels.EduWebservice.ServicesManager>.Instance.MessageService != null)
                    SingletonComponent<Bloxels.EduWebservice.ServicesManager>.Instance.MessageService.UnPause();

                //Force unblocking of our raycast so that the warning no longer obstructs the screen
                InputBlockingManager.Instance.ManualUnBlockingOverride(this);
            }
            // Shown exactly when disconnected.
            _uiConnectionWarning.gameObject.SetActive(!isConnected);
        }

        /// <summary>
        /// Does nothing, and never calls callback, while a popup is tracked. The html argument only
        /// decides whether an error is logged; the popup shows either way. Its button destroys the
        /// popup, clears the reference, then runs callback, which must be non-null.
        /// </summary>
        public void ShowFirewallMessage(string html, System.Action callback)
        {
            if(_activePopup != null)
                return;

            if (!string.IsNullOrEmpty(html))
                if (html.Contains("<html>"))
                {
                    Debug.LogError("We received HTML but expected JSON, your connection is blocking us");
                }

            _activePopup = Popup(_firewallPrefab);
            _activePopup.GetComponent<UINotificationAlert>().Initialize("Oh no!", "We cannot reach our servers, something is in the way. This is most likely a firewall issue. Please visit our webpage about Firewalls for more information", 
                () =>
                {
                    Destroy(_activePopup);
                    _activePopup = null;
                    callback();
                });
        }

        /// <summary>
        /// Unlike most Show methods this replaces any tracked popup, and the alert gets no handler,
        /// so clicking its button does nothing and the window stays.
        /// </summary>
        public void ShowPermanentErrorWindow(string error)
        {
            if (_activePopup != null)
                Destroy(_activePopup);
            
            _activePopup = Popup(_alertPrefab);
            _activePopup.GetComponent<UINotificationAlert>().Initialize("Oh no!", error);
        }

        /// <summary>
        /// Same pattern as ShowFirewallMessage: skipped while a popup is tracked, and callback runs
        /// after the alert closes.
        /// </summary>
        public void ShowKickedMessage(System.Action callback)
        {
            if (_activePopup != null)
                return;
            
            _activePopup = Popup(_alertPrefab);
            _activePopup.GetComponent<UINotificationAlert>().Initialize("Oh no!", "You have been logged in on another device. You can only be logged in on 1 device at a time.", 
                () =>
                {
                    Destroy(_activePopup);
                    _activePopup = null;
                    callback();
                });
		}

        /// <summary>
        /// takePriority true destroys the tracked popup and shows this one; false keeps an existing
        /// popup and drops this message without calling callback. callback may be null.
        /// </summary>
        public void ShowGenericMessage(bool takePriority, string header, string body, System.Action callback)
        {
            if(_activePopup != null)
            {
                //we don't want to override existing messages
                if(takePriority)
                    Destroy(_activePopup);
                else
                    return;
            }

            _activePopup = Popup(_alertPrefab);
            _activePopup.GetComponent<UINotificationAlert>().Initialize(
                header,
                body, 
                () =>
                {
                    Destroy(_activePopup);
                    _activePopup = null;
                    callback?.Invoke();
                });
        }

        public void ShowPurchaseResultMessage(bool success, IAPManager.BloxelsProduct product, PurchaseFailureReason status, string message, System.Action callback)
        {
            // Only the account product gets a message. Results for other products produce no
            // popup and no callback.
            if (product == IAPManager.BloxelsProduct.LIFETIME_HOME_ACCOUNT)
            {
                // Both outcomes show with priority, replacing any open popup, and run callback
                // when the alert closes.
                if (success)
                    ShowGenericMessage(true, "Thank You", "Thank you for your purchase. Your account has been created! Happy building!",
                        () =>
                        {
                            callback?.Invoke();
                        });
            
                else
                {
                    // A caller-supplied message skips the switch, so even a cancelled purchase
                    // then gets a popup. With no message, UserCancelled calls back at once with no
                    // popup, each other listed reason sets a text, and an unlisted reason leaves
                    // message null.
                    if (string.IsNullOrEmpty(message))
                        switch (status)
                        {
                            case PurchaseFailureReason.UserCancelled:
                                callback?.Invoke();
                                return;
                            case PurchaseFailureReason.PurchasingUnavailable:
                                message = "Purchasing is not available.\nPlease check your device or app settings to allow in-app purchases and try again.";
                                break;
                            case PurchaseFailureReason.ExistingPurchasePending:
                                message = "A purchase was already in progress when a new was attempted.\nPlease try again later.";
                                break;
                            case PurchaseFailureReason.ProductUnavailable:
                                message = "This product is no longer available on the store.\tPlease contact support or try again later.";
                                break;
                            case PurchaseFailureReason.SignatureInvalid:
                                message = "We were unable to verify your purchase.\nPlease contact support or try again later.";
                                break;
                            case PurchaseFailureReason.PaymentDeclined:
                                message = "It seems the purchase was declined.\nCheck your payment method details and try again later.";
                                break;
                            case PurchaseFailureReason.DuplicateTransaction:
                                message = "You have already purchased an account.\nIf you have forgotten your login, please contact support.";
                                break;
                        }

                    // For PaymentDeclined with no message the declined text shows; for an unlisted
                    // reason with no message the fallback text after ?? shows.
                    ShowGenericMessage(true, "Uh oh!", message ?? "Unable to process your purchase at this time.\nPlease try again later.",
                        () =>
                        {
                            callback?.Invoke();
                        });
                }
            }
        }

        public void ShowSubscriptionExpiredMessage(System.Action callback)
        {
            var message = "Your Bloxels plan is expired. To renew, please contact Bloxels support.";

            // Roles other than Educator and Student keep the default text above.
            switch (UserSessionPrefs.Role)
            {
                case UserSessionPrefs.UserRole.Educator:
                    message = "Your Bloxels EDU subscription is expired. To renew, contact your plan administrator or email Bloxels support.";
                    break;
                case UserSessionPrefs.UserRole.Student:
                    message = "The Bloxels EDU subscription for this student account is expired. Don't worry, we'll keep your work safe until the plan is renewed.";
                    break;
            }
            
            // Shown without priority, so an open popup suppresses both this message and its
            // callback.
            ShowGenericMessage(false, "Oh no!", message, callback);
        }

        /// <summary>
        /// Does not check for an open popup; its close handler destroys the object it made but
        /// leaves _activePopup, which Popup set to it, pointing there.
        /// </summary>
        public void ShowGuestPopup()
        {
            GameObject go = Popup(_guestMenuPrefab);
            go.GetComponent<UINotificationAlert>().Initialize(GUEST_TITLE, GUEST_MESSAGE,
                    () =>
                    {
                        Destroy(go);
                    });
        }

        /// <summary>
        /// Uses RegisterHandler rather than Initialize and sets no text, so the prefab shows its
        /// own title and body.
        /// </summary>
        public void ShowCaptureOnWebMessage()
        {
            if (_activePopup != null)
                return;

            _activePopup = Popup(_captureOnWebPrefab);
            _activePopup.GetComponent<UINotificationAlert>().RegisterHandler(
                () =>
                {
                    Destroy(_activePopup);
                    _activePopup = null;
                });
        }

        /// <summary>
        /// Same shape as ShowCaptureOnWebMessage, for the rating prefab through
        /// UINotificationRating.
        /// </summary>
        public void ShowRatingPopup()
        {
            if (_activePopup != null)
                return;
            
            _activePopup = Popup(_ratingPrefab);
            _activePopup.GetComponent<UINotificationRating>().RegisterHandler(
                () =>
                {
                    Destroy(_activePopup);
                    _activePopup = null;
                });
        }

        /// <summary>
        /// Skipped while a popup is tracked or when the prefs flag for this version is set. The
        /// flag is written only in the popup's handler, so a popup closed another way, such as
        /// Escape, shows again on a later call.
        /// </summary>
        public void TryNewInThisVersion()
        {
            if (_activePopup != null)
                return;

            //have they seen this version yet?
            if (PrefsManager.Get_HasSeenPopupForVersion(AppStateManager.VersionAsNumber.ToString()) == true)
                return;

            _activePopup = Popup(_changelogPrefabs[AppStateManager.VersionAsNumber.ToString()]);
            _activePopup.GetComponent<UINotificationNewInThisVersion>().RegisterHandler(
                () =>
                {
                    PrefsManager.Set_HasSeenPopupForVersion(AppStateManager.VersionAsNumber.ToString(), true);
                    Destroy(_activePopup);
                    _activePopup = null;
                });
        }

        /// <summary>
        /// Returns the component so the caller wires its behaviour; there is no open-popup check.
        /// </summary>
        public PopupJoinToday ShowJoinTodayPopup()
        {
            return Popup(_popupJoinTodayPrefab).GetComponent<PopupJoinToday>();
        }

        #region GlobalAlerts

        /// <summary>
        /// Shows each server alert once per device: the key "alert_" plus the alert id is stored in
        /// PlayerPrefs and its presence alone suppresses repeats. An open global popup is
        /// reinitialised with the new alert rather than a second one opened.
        /// </summary>
        public void HandleGlobalAlert(ServerGlobalAlert alert)
        {
            if (alert == null)
            {
                return;
            }

            //Do not show the Alert if the device already knows it's seen it before.  It's important to add information per alert rather than per plan, as a plan may have a temp alert for a single user.
            string seenAlertKey = "alert_" + alert._id;
            if(PlayerPrefs.HasKey(seenAlertKey))
                return;

            if (_existingGlobalNotification == null)
            {
                var notification = Popup(_globalAlertPrefab);
                _existingGlobalNotification = notification.GetComponent<GlobalNotification>();
            }

            _existingGlobalNotification.Initialize(alert);

            // The stored value is not read here; HasKey above is the only check.
            PlayerPrefs.SetString(seenAlertKey, alert.ToString());

            // Lets the reference be cleared when the popup goes away, so the next alert builds a
            // new popup.
            _existingGlobalNotification.onDestroy += HandleNotificationDestroy;
        }

        /// <summary>
        /// Unsubscribes before dropping the reference so the popup no longer holds a callback into
        /// this component.
        /// </summary>
        private void HandleNotificationDestroy()
        {
            _existingGlobalNotification.onDestroy -= HandleNotificationDestroy;
            _existingGlobalNotification = null;
        }
        #endregion

        #endregion POP UPS


        /// <summary>
        /// Popups a popup modal prefab on top of the game. If a popup is already active, a sound is played and the
        /// reference to it is released before the new popup is added.
        /// </summary>
        /// <param name="prefab">A prefab containing a container to open</param>
        /// <param name="container">If this is null we will popup in the default container. Otherwise, specify another container.</param>
        /// <returns></returns>
        #region Generic provider methods
        public GameObject Popup(GameObject prefab, GameObject container = null)
        {
            // The previous popup is not destroyed: it stays in the scene, a sound plays, and only
            // the tracked reference moves to the new popup.
            if(_activePopup != null)
            {
                SoundManager.PlayOneShot(SoundManager.Instance.confirmB);
                _activePopup = null;
            }

            // worldPositionStays false keeps the prefab's local layout under the new parent; the
            // instance is both stored as the tracked popup and returned.
            return _activePopup = Instantiate(prefab, (container == null ? _containerTransform : container.transform), false);
        }


        /// <summary>
        /// Goes through Popup, so it becomes the tracked popup; callers initialise and close it
        /// themselves.
        /// </summary>
        public UINotificationAlert PopupGenericRetryMessage()
        {
            return Popup(_genericRetryPrefab).GetComponent<UINotificationAlert>();
        }
        #endregion
        
        /// <summary>
        /// Returns true when error.error.type names a connection problem it handled:
        /// "NetworkUnreachable" shows the connection warning, "FirewallError" the firewall popup,
        /// whose button opens the help page and then kicks the user. Any other type returns false
        /// and shows nothing.
        /// </summary>
        public bool TryConnectionMessaging(ServerError error)
        {
            if (error.error.type == "NetworkUnreachable")
            {
                HandleInternetHealthCheck(false, error.message);
                return true;
            }

            if (error.error.type == "FirewallError")
            {
                ShowFirewallMessage(error.message, () =>
                {
                    Application.OpenURL("http://builder.example/school-firewall-issues");
                    //may be kind of dirty to expect us to know how to push people back to login screen
                    SingletonComponent<BloxelsSceneManager>.Instance.KickUser();
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// For error message "timeout" the alert text is the retry message, a space, a newline,
        /// then "Error : timeout".
        /// </summary>
        public void DefaultServerErrorHandler(ServerError error)
        {
            DefaultServerErrorHandlerWithMessage(error, GENERIC_RETRY_MESSAGE + " \nError : " + error.message);
        }

        /// <summary>
        /// Connection errors go to the connection UI; anything else gets a retry alert whose button
        /// only destroys it.
        /// </summary>
        public void DefaultServerErrorHandlerWithMessage(ServerError error, string message)
        {
			if (!TryConnectionMessaging(error))
			{
				var alert = PopupGenericRetryMessage();
                alert.Initialize("Uh Oh", message, () => { Destroy(alert.gameObject); });
            }
        }

        /// <summary>
        /// Uses the retry prefab with its button relabelled "Close"; the button only closes the
        /// alert.
        /// </summary>
        public void NotifyUserOfCameraPermissions()
        {
            var alert = PopupGenericRetryMessage();
            alert.InitializeWithButtonText("Uh Oh", "Please allow camera permission in your device settings and restart the app!", "Close", () => { Destroy(alert.gameObject); });
        }

        /// <summary>
        /// Closing destroys the alert, logs the user out, then forces the home scene, in that
        /// order.
        /// </summary>
        public void NotifyUserLogoutAndReturnHome()
        {
            string body = "You have been logged in on another device. You can only be logged in on 1 device at a time.";
            var alert = PopupGenericRetryMessage();
            alert.Initialize("Uh Oh", body, () =>
            { 
                Destroy(alert.gameObject);
                UserSessionPrefs.Logout();
                SingletonComponent<BloxelsSceneManager>.Instance.ForceGoHome();
            });
        }

    }

}
