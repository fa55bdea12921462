/*
 * Runs a single persistent component that owns the web, offline and S3 data services and chooses
 * which one DataService points to. Initialize builds both data services, then picks one: guests go
 * offline, and other users go online through session recovery and verification, or through a
 * health ping when no session is recovered. GoOnline and GoOffline change that choice later, and
 * each clears both job queues and pauses or resumes messaging. Server errors from these calls go
 * to the NotificationCenter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using PelvaNix.Bloxels.Achievements;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.EduWebservice
{
    public class ServicesManager : SingletonComponent<ServicesManager>, IHandleServerError
    {
        [Header("Service Components")]
        [SerializeField]
        private WebServiceInfo _webServiceInfo;
        [SerializeField]
        private HttpRequestQueue _httpRequestQueue;
        [SerializeField]
        private NotificationCenter _notificationCenter;
        [SerializeField]
        private MessageService _messageService;
        private WebDataService _onlineService;
        private OfflineDataService _offlineService;
        [SerializeField]
        private S3DataService _s3DataService;

        public delegate void HandleClassroomBadges();
        public event HandleClassroomBadges OnClassroomBadgesLoaded;

        public delegate void HandleServiceManagerSessionRecoveryComplete();
        public event HandleServiceManagerSessionRecoveryComplete OnServiceManagerRecovery;

        public delegate void HandleServiceManagerRecoveryError(ServerError error);
        public event HandleServiceManagerRecoveryError OnServiceManagerRecoveryError;

        public delegate void HandleOnlineStatusChanged(bool isOnline);
        public event HandleOnlineStatusChanged OnHandleOnlineStatusChanged;

        public static bool IsConnected;

        public const string FIREWALL_WEBPAGE_URL = "http://firewall-help.example/school-firewall-issues";

        public WebServiceInfo WebServiceInfo { get { return _webServiceInfo; } }
        public HttpRequestQueue HttpRequestQueue { get { return _httpRequestQueue; } }
        public WebDataService OnlineService
        {
            get
            {
                return _onlineService;
            }
        }
        public OfflineDataService OfflineService
        {
            get
            {
                return _offlineService;
            }
        }
        public IDataInterface DataService { get; private set; }
        public MessageService MessageService
        {
            get
            {
                return _messageService;
            }
        }
        public S3DataService S3DataService
        {
            get
            {
                return _s3DataService;
            }
        }

        public NotificationCenter Notifications
        {
            get
            {
                return _notificationCenter;
            }
        }

        /// <summary>
        /// Keeps this object alive across scene loads so the chosen data service and its queues
        /// stay in place.
        /// </summary>
        protected override void AwakeInit()
        {
            DontDestroyOnLoad(gameObject);
        }
        /// <summary>
        /// Destroys the duplicate's whole GameObject, not just this component.
        /// </summary>
        protected override void HandleMultipleInstances()
        {
            GameObject.Destroy(gameObject);
        }

        /// <summary>
        /// Each branch below ends by calling onComplete once, whether it succeeds or fails. Music
        /// is initialised on every branch except guest mode and the failed health ping.
        /// </summary>
        public void Initialize(Action onComplete)
        {
            _onlineService = new WebDataService(_webServiceInfo.protocol, _webServiceInfo.environment, _httpRequestQueue);
            _offlineService = new OfflineDataService();

            if (UserSessionPrefs.IsGuest)
            {
                DataService = _offlineService;
                onComplete?.Invoke();
                return;
            }

            // DataService is set to online before recovery finishes, so any call made while
            // recovery is running goes to the web service.
            DataService = _onlineService;

            // If the user is marked as logged in, try to recover the session and move on after verification is complete
            _onlineService.RecoverSession((didRecover) =>
            {
                if (didRecover)
                {
                    // Only a verified session gets InitializeForSession, which relies on
                    // DataService already being online.
                    this._onlineService.VerifySession((verifyResponse) =>
                    {
                        VersionCheck(verifyResponse);
                        InitializeForSession();
                        InitMusic();
                        OnServiceManagerRecovery?.Invoke();
                        onComplete?.Invoke();
                    },
                    (ServerError error) =>
                    {
                        Debug.Log($"<color=red>{error.error.type}: {error.message}</color>");
                        UserSessionPrefs.Logout();
                        OnServiceManagerRecoveryError?.Invoke(error);
                        onComplete?.Invoke();
                        InitMusic();
                    });
                }
                else // Session recovery failed, check for server connectivity
                {
                    // With no session recovered, the health ping's outcome alone decides online or
                    // offline, and no session setup runs.
                    this._onlineService.HealthPing(
                    (res) =>
                    {
                        VersionCheck(res);
                        DataService = _onlineService;
                        InitMusic();
                        onComplete?.Invoke();
                    },
                    (error) =>
                    {
                        DataService = _offlineService;
                        onComplete?.Invoke();
                    });
                }


            },
            (ServerError error) =>
            {
                // Clear session data
                UserSessionPrefs.Logout();
                OnServiceManagerRecoveryError?.Invoke(error);
                onComplete?.Invoke();
                InitMusic();
            });
        }

        /// <summary>
        /// Runs as a coroutine on this component. The success flag is ignored, and only a non-null
        /// error is reported.
        /// </summary>
        private void InitMusic()
        {
            StartCoroutine(_s3DataService.InitializeMusic((bool success, ServerError error) =>
            {
                if (error != null)
                    HandleServerError(error);
            }));
        }

        private void VersionCheck(HealthResponse response)
        {
        }

        /// <summary>
        /// Consumer users get asset packs straight from the web service and stop there. Users with
        /// an active edu session get classroom badges and asset packs through DataService. Any
        /// other user gets only the message-service setup.
        /// </summary>
        public void InitializeForSession()
        {
            _messageService.Initialize(_onlineService);
            if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Consumer)
            {
                _onlineService.GetAssetPacks(AssetPackDisplayController.Instance.Initialize, HandleServerError);
                return;
            }

            if (UserSessionPrefs.HasActiveEduSession())
            {
                DataService.GetBadgesForClassroom(UserSessionPrefs.ClassCode, (Badge[] badges) =>
                {
                    if (badges != null && badges.Length > 0)
                    {
                        int badgeCount = badges.Length;
                        // Replaces the whole badge map rather than merging into it. Badges with
                        // the same fileName collapse into one entry, and the later one wins; for
                        // example, three badges with two distinct names give two entries.
                        UserSessionPrefs.BadgesForClassroom = new Dictionary<string, Badge>(badgeCount);

                        for (int i = 0; i < badgeCount; i++)
                        {
                            Badge badge = badges[i];
                            UserSessionPrefs.BadgesForClassroom[badge.fileName] = badge;
                        }

                        AchievementsManager.SetupBadgeSprites(UserSessionPrefs.BadgesForClassroom);
                        OnClassroomBadgesLoaded?.Invoke();
                    }
                    else
                    {
                        Debug.LogWarning($"Badges for class code {UserSessionPrefs.ClassCode} is null or empty");
                    }
                }, HandleServerError);


                // Asset packs are requested at once, alongside the badge request, not after it
                // finishes.
                DataService.GetAssetPacks(AssetPackDisplayController.Instance.Initialize, HandleServerError);
            }
        }

        public void ClearJobs()
        {
            _onlineService.ClearJobs();
            _offlineService.ClearJobs();
        }

        // Return true if the flag is changed. False if the job queue is already online
        public bool GoOnline(Action<bool> onComplete)
        {
            if (DataService == _onlineService)
                return false;

            Debug.Log($"Going online");
            ClearJobs();
            _messageService?.UnPause();
            DataService = _onlineService;
            _onlineService.RecoverSession(
                (didRecover) =>
                {
                    if (didRecover)
                    {
                        OnHandleOnlineStatusChanged?.Invoke(true);
                        onComplete?.Invoke(true);
                    }
                    else
                    {
                        onComplete?.Invoke(false);
                    }
                },
                (error) =>
                {
                    onComplete?.Invoke(false);
                });
            return true;
        }

        // Return true if the flag is changed. False if the job queue is already offline
        public bool GoOffline()
        {
            if (DataService == _offlineService)
                return false;

            Debug.Log($"Going offline");
            ClearJobs();
            _messageService?.Pause();
            DataService = _offlineService;
            OnHandleOnlineStatusChanged?.Invoke(false);

            return true;
        }

        /// <summary>
        /// Passed as the error callback to many service calls, so every error takes the
        /// notification center's default handling.
        /// </summary>
        public void HandleServerError(ServerError error)
        {
            Notifications.DefaultServerErrorHandler(error);
        }

        public void HandleServerErrorWithMessage(ServerError error, string message)
        {
            Notifications.DefaultServerErrorHandlerWithMessage(error, message);
        }
    }
}
