/*
 * Wraps a REST backend behind IDataInterface. Each operation builds a request from one shared
 * HttpRequestHandler, whose base URL the constructor picks from the protocol and environment. The
 * callback methods hand that request to the HttpRequestQueue with success and error callbacks and
 * return the int the queue gives back. The methods in the async region instead await the handler
 * directly and wrap the outcome in a ServerResponse. The login and session-recovery methods set
 * the handler's Authenticator, so every later request goes out through whatever authenticator was
 * installed last. Session state (role, active user, class code, stored key) lives in
 * UserSessionPrefs, which several methods read and the login, logout and verification paths write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelvaNix;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.Bloxels.Library;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine;
using UnityEngine.Networking;

namespace PelvaNix.Bloxels.EduWebservice
{
    /// <summary>
    /// Keeps one handler and one queue for its whole life. Every callback-style method returns
    /// whatever int the queue's Enqueue gives back, and CancelJob forwards an int id to that same
    /// queue.
    /// </summary>
    [System.Serializable]
    public sealed class WebDataService : IDataInterface
    {
        private Protocol _protocol;
        /// <summary>
        /// Read only in the constructor, where it selects which host, with its "/v3" suffix, the
        /// handler is built for.
        /// </summary>
        private Environment _environment;
        /// <summary>
        /// Supplied by the caller rather than created here, so it may hold jobs added elsewhere.
        /// Job counts, pausing, clearing and cancelling are all delegated to it.
        /// </summary>
        private HttpRequestQueue _httpRequestQueue;
        /// <summary>
        /// Created once in the constructor and used by every request. RecoverSession, LoginStudent
        /// and LoginEmailAndPassword replace its Authenticator, so a later login changes the
        /// credentials used by all requests that follow.
        /// </summary>
        private HttpRequestHandler _handler;

        /// <summary>
        /// Returns the queue's own Count, so it reflects everything currently in the queue, not
        /// only jobs added through this class.
        /// </summary>
        public int JobCount
        {
            get
            {
                return _httpRequestQueue.Count;
            }
        }

        public WebDataService(Protocol protocol, Environment environment, HttpRequestQueue queue)
        {
            _protocol = protocol;
            _environment = environment;
            _httpRequestQueue = queue;
            // Default scheme, replaced only when the protocol is HTTPS.
            string protocolString = "http://";
            if (_protocol == Protocol.HTTPS)
                protocolString = "https://";

            switch (_environment)
            {
                case Environment.LOCAL:
                    _handler = new HttpRequestHandler(protocolString + "localhost:8080/v3", "application/json");
                    break;
                case Environment.STAGE:
                    _handler = new HttpRequestHandler(protocolString + "dev.learnplatform.example/v3", "application/json");
                    break;
                case Environment.PRODUCTION:
                    _handler = new HttpRequestHandler(protocolString + "api.learnplatform.example/v3", "application/json");
                    break;
                case Environment.ROBLOCAL:
                    _handler = new HttpRequestHandler(protocolString + "devmachine.example:8080/v3", "application/json");
                    break;
                default:
                    break;
            }

            // Passes the handler to the queue so that later Enqueue calls have something to send
            // through. This has to follow the switch, which is where the handler is chosen.
            _httpRequestQueue.Init(_handler);
        }

        /// <summary>
        /// PauseJobs, UnPauseJobs, ClearJobs and IsPaused forward straight to the queue, so they
        /// act on its whole contents.
        /// </summary>
        public void PauseJobs()
        {
            _httpRequestQueue.Pause();
        }

        public void UnPauseJobs()
        {
            _httpRequestQueue.UnPause();
        }

        public void ClearJobs()
        {
            _httpRequestQueue.Clear();
        }

        public bool IsPaused
        {
            get
            {
                return _httpRequestQueue.IsPaused;
            }
        }

        /// <summary>
        /// Takes an id such as the int returned by any of the Enqueue-based methods below and
        /// passes it to the queue unchanged.
        /// </summary>
        public void CancelJob(int jobId)
        {
            _httpRequestQueue.CancelJob(jobId);
        }

        /// <summary>
        /// Restores authentication from stored session values without sending a login, then decides
        /// validity by role. An educator succeeds once the classroom loads. A student succeeds only
        /// if their id is among the classroom's students. A consumer succeeds at once. Any other
        /// role, or no active session, reports false. The verdict always arrives through onSuccess;
        /// onError fires only when the classroom request fails.
        /// </summary>
        public void RecoverSession(
            Action<bool> onSuccess,
            Action<ServerError> onError)
        {
            if (UserSessionPrefs.HasActiveSession())
            {
                var userId = UserSessionPrefs.ActiveUser._id;
                // Installed before the classroom request is queued, so GetClassroomByCode goes out
                // with the restored credentials.
                _handler.Authenticator = Auth.CreateRestoredAuth(userId, UserSessionPrefs.SecretKey);
                if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Educator)
                {
                    // For educators the classroom content is ignored; any successful fetch counts
                    // as a valid session.
                    GetClassroomByCode(
                        UserSessionPrefs.ClassCode,
                        classroom => onSuccess?.Invoke(true),
                        onError);
                }
                else if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Student)
                {
                    GetClassroomByCode(
                        UserSessionPrefs.ClassCode,
                        classroom =>
                        {
                            // Collects the classroom's student ids so membership can be tested.
                            // For example, students "a" and "b" with a stored user "b" yields
                            // true, while a stored user "c" yields false. The classroom's students
                            // array is read without a null check.
                            var studentArray = classroom.students;
                            var studentIds = new List<string>(studentArray.Length);
                            foreach (var student in studentArray)
                            {
                                studentIds.Add(student._id);
                            }

                            onSuccess?.Invoke(studentIds.Contains(userId));
                        },
                        onError);
                }
                else if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Consumer)
                {
                    // Consumers need no classroom, so no request is queued and the result is
                    // immediate.
                    onSuccess?.Invoke(true);
                }
                else
                {
                    onSuccess?.Invoke(false);
                }
            }
            else
            {
                onSuccess?.Invoke(false);
            }
        }

        /// <summary>
        /// Queues a GET on "health" relative to the handler's base URL; the parsed HealthResponse
        /// goes to onSuccess.
        /// </summary>
        public int HealthPing(
            Action<HealthResponse> onSuccess,
            Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Get("health"),
                onSuccess,
                onError);
        }

        /// <summary>
        /// Chains two requests: the session check first, then CheckUserSubscription from inside its
        /// success callback. The caller's onSuccess gets the health response only after the
        /// subscription has also loaded and is not expired. A failure of either request goes to
        /// onError. Only the first request's id is returned; the id of the subscription request is
        /// discarded.
        /// </summary>
        public int VerifySession(
            Action<HealthResponse> onSuccess,
            Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue<HealthResponse>(
                _handler.Post("user/verifySession"),
                healthResponse =>
                {
                    CheckUserSubscription(
                        subscription =>
                        {
                            // Stored on the active user before the expiry test, so an expired
                            // subscription is recorded as well.
                            UserSessionPrefs.ActiveUser.Subscription = subscription;
                            if (subscription.isExpired)
                            {
                                // When expired, the caller's onSuccess is never called. Instead
                                // the notification is shown, and the action passed to it removes
                                // every input-blocking registration, logs the session out and
                                // forces the scene manager home, in that order.
                                SingletonComponent<NotificationCenter>.Instance.ShowSubscriptionExpiredMessage(() =>
                                {
                                    InputBlockingManager.Instance.UnregisterAll();
                                    UserSessionPrefs.Logout();
                                    SingletonComponent<BloxelsSceneManager>.Instance.ForceGoHome();
                                });
                            }
                            else
                            {
                                // Only the non-expired branch reports success, with the health
                                // response captured from the first request.
                                onSuccess(healthResponse);
                            }
                        },
                        onError);
                },
                onError);
        }

        public int CheckConsumerActivationCode(
            string code,
            Action<GluCode> onSuccess,
            Action<ServerError> onError)
        {
            // The code becomes the path segment after "code/"; a recognised code comes back as a
            // GluCode.
            return _httpRequestQueue.Enqueue(_handler.Get("code/" + code), onSuccess, onError);
        }

        /// <summary>
        /// Picks the endpoint by role. Students read their classroom's subscription through
        /// UserSessionPrefs.Classroom, and every other role reads the active user's own
        /// subscription. ActiveUser._id is read before the branch, so an active user is needed even
        /// on the student path.
        /// </summary>
        public int CheckUserSubscription(
            Action<Subscription> onSuccess,
            Action<ServerError> onError)
        {
            var userId = UserSessionPrefs.ActiveUser._id;
            if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Student)
            {
                return _httpRequestQueue.Enqueue(
                    _handler.Get("classroom/" + UserSessionPrefs.Classroom._id + "/subscription"),
                    onSuccess,
                    onError);
            }
            else
            {
                return _httpRequestQueue.Enqueue(
                    _handler.Get("user/" + userId + "/subscription"),
                    onSuccess,
                    onError);
            }
        }

        public int GetGlobalNotifications(string type, Action<ServerGlobalAlert[]> onSuccess, Action<ServerError> onError)
        {
            // The type string becomes the final path segment under "alert/", and the response
            // parses as an array of alerts.
            return _httpRequestQueue.Enqueue(_handler.Get("alert/" + type), onSuccess, onError);
        }

        /// <summary>
        /// GetOldMessages and GetNewMessages build the same user path and differ only in the last
        /// segment, "read" versus "new".
        /// </summary>
        public int GetOldMessages(string userId, Action<UserMessage[]> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Get("user/" + userId + "/message/read"),
                onSuccess,
                onError);
        }

        public int GetNewMessages(string userId, Action<UserMessage[]> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Get("user/" + userId + "/message/new"),
                onSuccess,
                onError);
        }

        /// <summary>
        /// Sends a fixed JSON body setting status to "read" with a PUT to the message path.
        /// onSuccess takes no payload, so the response body is not handed back.
        /// </summary>
        public int MarkMessageRead(string messageId, Action onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Put("message/" + messageId, "{\"status\": \"read\"}"),
                onSuccess,
                onError);
        }

        public int GetFeaturedGames(string fromId, int limit, Action<SharedGameMeta[]> onSuccess, Action<ServerError> onError)
        {
            // With fromId "x1" and limit 20, the path is
            // "playandshare/featuredgames?from=x1&limit=20"; an empty fromId leaves "from=" blank.
            return _httpRequestQueue.Enqueue(_handler.Get(string.Format("playandshare/featuredgames?from={0}&limit={1}", fromId, limit)), onSuccess, onError);
        }

        public int GetFullGameById(string id, Action<ServerGame> onSuccess, Action<ServerError> onError)
        {
            // Same path as the async GetFullGameById below, but response headers are not passed on
            // here.
            return _httpRequestQueue.Enqueue(_handler.Get("playandshare/games/" + id), onSuccess, onError);
        }

        /// <summary>
        /// Lowercases the email and wraps it in a one-field JSON filter, then escapes the whole
        /// JSON with Uri.EscapeDataString as the q parameter. Any mix of upper and lower case is
        /// sent in lowercase, and the result is an array of users.
        /// </summary>
        public int FindUserByEmail(string email, Action<User[]> onSuccess, Action<ServerError> onError)
        {
            var json = "{\"email\":\"" + email.ToLower() + "\"}";
            return _httpRequestQueue.Enqueue(_handler.Get("user?q=" + Uri.EscapeDataString(json)), onSuccess, onError);
        }

        /// <summary>
        /// Same query shape as FindUserByEmail but filters on username_lower. A username "Sam" is
        /// sent as {"username_lower":"sam"} before escaping.
        /// </summary>
        public int FindUserByUsername(string username, Action<User[]> onSuccess, Action<ServerError> onError)
        {
            var json = "{\"username_lower\":\"" + username.ToLower() + "\"}";
            return _httpRequestQueue.Enqueue(_handler.Get("user?q=" + Uri.EscapeDataString(json)), onSuccess, onError);
        }

        /// <summary>
        /// Both RegisterUser overloads post to "consumer" through RegistrationRequest.Json with -1
        /// as the last argument. This one forwards the activation code; the overload below passes
        /// string.Empty in its place.
        /// </summary>
        public int RegisterUser(string username, string email, string password, string activationCode, Action<User> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Post("consumer",
                RegistrationRequest.Json(username, email, password, activationCode, -1)),
                onSuccess,
                onError);
        }

        public int RegisterUser(string username, string email, string password, Action<User> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Post("consumer",
                RegistrationRequest.Json(username, email, password, string.Empty, -1)),
                onSuccess,
                onError);
        }

        public int FetchTransaction(string transactionId, Action<Transaction> onSuccess, Action<ServerError> onError)
        {

            // The transaction id becomes the path segment after "transaction/".
            return _httpRequestQueue.Enqueue(_handler.Get("transaction/" + transactionId), onSuccess, onError);
        }

        public int SaveTransaction(string store, string transactionId, string productId, Action<Transaction> onSuccess, Action<ServerError> onError)
        {
            // Posts store, transaction id and product id to "transaction". BindTransaction then
            // PUTs a user id onto "transaction/{id}", and FetchTransaction reads the same path.
            return _httpRequestQueue.Enqueue(_handler.Post("transaction", SaveTransactionRequest.Json(store, transactionId, productId)), onSuccess, onError);
        }

        public int BindTransaction(string transactionId, string userId, Action<Transaction> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(_handler.Put("transaction/" + transactionId, BindTransactionRequest.Json(userId)), onSuccess, onError);
        }

        /// <summary>
        /// Installs a login authenticator built from the username and password before queuing, so
        /// the login request carries those credentials; the class code and logoutOthers flag go in
        /// the body. On success, the authenticator receives the returned security info, the role
        /// becomes Student, the token is stored through SerializeSecretKey, and the caller gets a
        /// LoginResponse marked successful. On failure, the role is reset to None before onError
        /// runs.
        /// </summary>
        public int LoginStudent(string username, string password, string classCode, bool logoutOthers, Action<LoginResponse> onSuccess, Action<ServerError> onError)
        {

            _handler.Authenticator = Auth.CreateLoginAuth(username, password);

            return _httpRequestQueue.Enqueue(_handler.Post("student/login", LoginRequest.Json(classCode, logoutOthers)),
                (SecurityInfo securityInfo) =>
                {
                    // The authenticator is updated first, ahead of the session-prefs writes and
                    // the caller's callback.
                    _handler.Authenticator.OnLogin(securityInfo);
                    UserSessionPrefs.Role = UserSessionPrefs.UserRole.Student;
                    UserSessionPrefs.SerializeSecretKey(securityInfo.token);
                    onSuccess?.Invoke(new LoginResponse()
                    {
                        success = true,
                        securityInfo = securityInfo,
                        serverError = null
                    });
                },
                (ServerError error) =>
                {
                    // Resets the role so that a failed student login does not leave a role in
                    // place from this attempt.
                    UserSessionPrefs.Role = UserSessionPrefs.UserRole.None;
                    onError?.Invoke(error);
                });
        }

        /// <summary>
        /// Sends no body; the credentials travel only through the authenticator set just before.
        /// Unlike LoginStudent, it neither sets a role nor stores the token, leaving both to the
        /// caller.
        /// </summary>
        public int LoginEmailAndPassword(string login, string password, Action<SecurityInfo> onSuccess, Action<ServerError> onError)
        {
            _handler.Authenticator = Auth.CreateLoginAuth(login, password);

            return _httpRequestQueue.Enqueue(_handler.Post("user/login"),
                (SecurityInfo securityInfo) =>
                {
                    _handler.Authenticator.OnLogin(securityInfo);
                    onSuccess?.Invoke(securityInfo);
                },
                onError);
        }

        //fallback to local logout in case of error
        public int LogoutUser(string classCode, Action onSuccess, Action<ServerError> onError)
        {
            // Logged with the role as it stands now, before either request is queued and before
            // any Logout call in the callbacks.
            AnalyticsManager.LogoutEvent(UserSessionPrefs.Role);

            // Students go through LogoutStudent, which also sends the class code; every other
            // role, including None, goes through LogoutEducatorOrConsumer.
            if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Student)
            {
                Debug.Log("logging out student");
                return LogoutStudent(classCode,
                    () =>
                    {
                        // UserSessionPrefs.Logout runs on both the success and the error path, so
                        // local session state is cleared whatever the server answers.
                        UserSessionPrefs.Logout();
                        onSuccess?.Invoke();
                    },
                    (ServerError error) =>
                    {
                        UserSessionPrefs.Logout();
                        onError?.Invoke(error);
                    });
            }
            else
            {
                Debug.Log("logging out educator/consumer");
                return LogoutEducatorOrConsumer(
                    () =>
                    {
                        UserSessionPrefs.Logout();
                        onSuccess?.Invoke();
                    },
                    (ServerError error) =>
                    {
                        UserSessionPrefs.Logout();
                        onError?.Invoke(error);
                    });
            }
        }

        /// <summary>
        /// Posts to "user/logout" with no body. On success it calls the authenticator's OnLogout
        /// before the caller's callback; on error the authenticator is left untouched here.
        /// </summary>
        public int LogoutEducatorOrConsumer(Action onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(_handler.Post("user/logout"),
                () =>
                {
                    _handler.Authenticator.OnLogout();
                    onSuccess?.Invoke();
                },
                onError);
        }

        /// <summary>
        /// Same endpoint and success handling as LogoutEducatorOrConsumer, but with a body built
        /// from the class code.
        /// </summary>
        public int LogoutStudent(string classCode, Action onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(_handler.Post("user/logout", LogoutRequest.Json(classCode)),
                () =>
                {
                    _handler.Authenticator.OnLogout();
                    onSuccess?.Invoke();
                },
                onError);
        }

        public int RequestResetPassword(string email, Action onSuccess, Action<ServerError> onError)
        {
            // Callback form with no payload; the async overload of the same request further down
            // reports the outcome as a bool.
            return _httpRequestQueue.Enqueue(_handler.Post("requestPasswordReset", PasswordResetRequest.Json(email)), onSuccess, onError);
        }

        public int GetClassroomByCode(string classCode, Action<Classroom> onSuccess, Action<ServerError> onError)
        {
            // The class code is used directly as the path segment. RecoverSession depends on this
            // call for both its educator and student checks.
            return _httpRequestQueue.Enqueue(_handler.Get("classroom/" + classCode), onSuccess, onError);
        }

        public int GetBadgesForClassroom(string classCode, Action<Badge[]> onSuccess, Action<ServerError> onError)
        {
            // Badges for a whole classroom; GetBadgesForUser narrows the same path to one user
            // inside that classroom.
            return _httpRequestQueue.Enqueue(
                _handler.Get("classroom/" + classCode + "/badges"),
                onSuccess,
                onError);
        }

        public int GetBadgesForUser(string classCode, string userId, Action<Badge[]> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Get("classroom/" + classCode + "/user/" + userId + "/badges"),
                onSuccess,
                onError);
        }

        public int GetUserById(string userId, Action<User> onSuccess, Action<ServerError> onError)
        {
            // Plain GET on "user/{id}". The same path also takes PUTs from UpdateUserById and
            // SaveAvatar.
            return _httpRequestQueue.Enqueue(_handler.Get("user/" + userId), onSuccess, onError);
        }

        public int UpdateUserById(string userId, string email, string username, Action<User> onSuccess, Action<ServerError> onError)
        {
            // PUTs email and username to the user path. SaveAvatar PUTs to the identical path with
            // an avatar body instead.
            return _httpRequestQueue.Enqueue(
                _handler.Put("user/" + userId, UpdateAccountInfoRequest.Json(email, username)),
                onSuccess,
                onError);
        }

        public int GetDecorationById(string id, Action<ServerDecoration> onSuccess, Action<ServerError> onError)
        {
            // GetDecorationById, GetCharacterById, GetBackgroundById and GetGameById follow one
            // pattern: the asset type names the collection and the id is appended.
            return _httpRequestQueue.Enqueue(
                _handler.Get("decoration/" + id),
                onSuccess,
                onError);
        }

        public int GetCharacterById(string id, Action<ServerCharacter> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Get("character/" + id),
                onSuccess,
                onError);
        }

        public int GetBackgroundById(string id, Action<ServerBackground> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Get("background/" + id),
                onSuccess,
                onError);
        }

        /// <summary>
        /// A null or empty class code selects the user-scoped random background. Any other value
        /// nests the same request under "classroom/{code}/user/{id}".
        /// </summary>
        public int GetRandomBackgroundForUser(string userId, string classCode, Action<ServerBackground> onSuccess, Action<ServerError> onError)
        {
            if (String.IsNullOrEmpty(classCode))
            {
                return _httpRequestQueue.Enqueue(
                    _handler.Get("user/" + userId + "/background/random"),
                    onSuccess,
                    onError);
            }
            else
            {
                return _httpRequestQueue.Enqueue(
                    _handler.Get("classroom/" + classCode + "/user/" + userId + "/background/random"),
                    onSuccess,
                    onError);
            }

        }

        public int GetGameById(string id, Action<ServerGame> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Get("game/" + id),
                onSuccess,
                onError);
        }

        public int GetAssetPacks(Action<ServerAssetPack[]> onSuccess, Action<ServerError> onError)
        {
            // Returns full asset pack objects; GetAllAssetPackIds queries "assetpacklist" and
            // yields only a string array.
            return _httpRequestQueue.Enqueue(
                _handler.Get("assetpack"),
                onSuccess,
                onError);
        }

        public int GetAllAssetPackIds(Action<string[]> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Get("assetpacklist"),
                onSuccess,
                onError);
        }

        public int GetClassroomAssetPackIds(string classCode, Action<AvailablePacksResponse> onSuccess, Action<ServerError> onError)
        {
            // Reads a classroom's library, returning an AvailablePacksResponse.
            return _httpRequestQueue.Enqueue(
                _handler.Get("classroom/" + classCode + "/library"),
                onSuccess,
                onError);
        }

        /// <summary>
        /// The pack id from the request data goes into the path, and the whole request object is
        /// also serialized with JsonUtility as the POST body.
        /// </summary>
        public int GetLibraryIdsForAssetPack(PackInitRequest requestData, Action<LibraryInitResponse> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Post("assetpack/" + requestData.packId + "/query/load", JsonUtility.ToJson(requestData)),
                onSuccess,
                onError);
        }

        /// <summary>
        /// Same "library/query/load" pattern as the asset pack query, scoped to a classroom; the
        /// user version below differs only in the "user/{id}" prefix.
        /// </summary>
        public int GetLibraryIdsForClassroom(string classroomId, LibraryInitRequest requestData, Action<LibraryInitResponse> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Post("classroom/" + classroomId + "/library/query/load", JsonUtility.ToJson(requestData)),
                onSuccess,
                onError);
        }

        public int GetLibraryIdsForUser(string userId, LibraryInitRequest requestData, Action<LibraryInitResponse> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Post("user/" + userId + "/library/query/load", JsonUtility.ToJson(requestData)),
                onSuccess,
                onError);
        }

        /// <summary>
        /// Posts the serialized query to "library/query". The three load methods above return
        /// LibraryInitResponse, while this one returns LibraryQueryResponse.
        /// </summary>
        public int GetLibraryDisplayMetaForIds(LibraryQueryRequest requestData, Action<LibraryQueryResponse> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Post("library/query", JsonUtility.ToJson(requestData)),
                onSuccess,
                onError);
        }

        public int GetUserSecurityStatus(string userId, Action<SecurityStatusResponse> onSuccess, Action<ServerError> onError)
        {
            // GET on the user's "securitystatus" path, parsed as SecurityStatusResponse.
            return _httpRequestQueue.Enqueue(
                _handler.Get("user/" + userId + "/securitystatus"),
                onSuccess,
                onError);
        }

        public int SetStudentPassword(string userId, string newPassword, Action onSuccess, Action<ServerError> onError)
        {
            // Posts the new password to "validatePassword/" followed by the user id, using the
            // body built by SetStudentPasswordRequest.Json.
            return _httpRequestQueue.Enqueue(
                _handler.Post("validatePassword/" + userId, SetStudentPasswordRequest.Json(newPassword)),
                onSuccess,
                onError);
        }

        public int SaveAvatar(string userId, Frame frame, Action onSuccess, Action<ServerError> onError)
        {
            // ServerAvatar.Json turns the frame into the body. onSuccess takes no payload, unlike
            // UpdateUserById, which hands back a User.
            return _httpRequestQueue.Enqueue(
                _handler.Put("user/" + userId, ServerAvatar.Json(frame)),
                onSuccess,
                onError);
        }

        public int PutDecoration(ServerDecoration decoration, Action<ServerDecoration> onSuccess, Action<ServerError> onError)
        {
            // The Put methods PUT the JsonUtility-serialized asset to the bare collection path,
            // with no id in the URL. Each Simple variant sends the same body under a "sop/" prefix
            // instead.
            return _httpRequestQueue.Enqueue(
                _handler.Put("decoration", JsonUtility.ToJson(decoration)),
                onSuccess,
                onError);
        }

        public int SimplePutDecoration(ServerDecoration decoration, Action<ServerDecoration> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Put("sop/decoration", JsonUtility.ToJson(decoration)),
                onSuccess,
                onError);
        }

        public int PutCharacter(ServerCharacter character, Action<ServerCharacter> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Put("character", JsonUtility.ToJson(character)),
                onSuccess,
                onError);
        }

        public int SimplePutCharacter(ServerCharacter character, Action<ServerCharacter> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Put("sop/character", JsonUtility.ToJson(character)),
                onSuccess,
                onError);
        }

        public int PutBackground(ServerBackground background, Action<ServerBackground> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Put("background", JsonUtility.ToJson(background)),
                onSuccess,
                onError);
        }

        public int SimplePutBackground(ServerBackground background, Action<ServerBackground> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Put("sop/background", JsonUtility.ToJson(background)),
                onSuccess,
                onError);
        }

        public int PutGame(ServerGame game, Action<ServerGame> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Put("game", JsonUtility.ToJson(game)),
                onSuccess,
                onError);
        }

        public int SimplePutGame(ServerGame game, Action<ServerGame> onSuccess, Action<ServerError> onError)
        {
            return _httpRequestQueue.Enqueue(
                _handler.Put("sop/game", JsonUtility.ToJson(game)),
                onSuccess,
                onError);
        }

        /// <summary>
        /// Throws before anything is queued when classCode is null or empty, so no job id is
        /// returned in that case. The enum value's name is lowercased into the path, and the id is
        /// appended only when present. For example, class code "ab12", a type named Game and id "x"
        /// give "classroom/ab12/library/game/x", while an empty id stops at ".../library/game". The
        /// POST body is empty.
        /// </summary>
        public int PublishEmptyAsset(string classCode, string id, AssetType type, Action onSuccess, Action<ServerError> onError)
        {
            if (String.IsNullOrEmpty(classCode))
            {
                throw new Exception("Cannot publish asset without class code");
            }
            var assetTypeString = type.ToString().ToLower();
            var urlString = "classroom/" + classCode + "/library/" + assetTypeString;
            if (!String.IsNullOrEmpty(id))
            {
                urlString += "/" + id;
            }
            Debug.Log("PUBLISHING TO " + urlString);
            return _httpRequestQueue.Enqueue(_handler.Post(urlString, string.Empty), onSuccess, onError);
        }

        /// <summary>
        /// Same URL rule as the enum overload, but the segment comes from TAsset's class name,
        /// lowercased. A TAsset class named Background yields ".../library/background".
        /// </summary>
        public int PublishEmptyAsset<TAsset>(string classCode, string id, Action onSuccess, Action<ServerError> onError) where TAsset : Asset
        {
            if (String.IsNullOrEmpty(classCode))
            {
                throw new Exception("Cannot publish asset without class code");
            }

            var assetTypeString = typeof(TAsset).Name.ToLower();
            var urlString = "classroom/" + classCode + "/library/" + assetTypeString;
            if (!String.IsNullOrEmpty(id))
            {
                urlString += "/" + id;
            }
            Debug.Log("PUBLISHING TO " + urlString);
            return _httpRequestQueue.Enqueue(_handler.Post(urlString, string.Empty), onSuccess, onError);
        }

        public int DeleteAsset(string id, AssetType type, Action onSuccess, Action<ServerError> onError)
        {
            // An empty id would leave the DELETE pointing at the bare type path, so it throws
            // before queuing.
            if (String.IsNullOrEmpty(id))
            {
                throw new Exception("Cannot delete asset without Id");
            }
            var typeString = type.ToString().ToLower();
            // Path is the lowercased type name followed by the id, sent as a DELETE.
            return _httpRequestQueue.Enqueue(_handler.Delete(typeString + "/" + id), onSuccess, onError);
        }

        public int GetGamesPaged(int limit, int skip, Action<GameInfo[]> onSuccess, Action<ServerError> onError)
        {
            // Paging is by offset: limit 10 and skip 30 give "game?limit=10&skip=30".
            var endpoint = "game?limit=" + limit.ToString() + "&skip=" + skip.ToString();
            return _httpRequestQueue.Enqueue(_handler.Get(endpoint), onSuccess, onError);
        }

        #region Async/Await
        /// <summary>
        /// Awaits the handler directly instead of going through the queue, so there is no job id.
        /// Nothing is caught here, so any exception from HandleRequest reaches the caller, unlike
        /// the methods below that catch ServerError.
        /// </summary>
        public async Task<HealthResponse> HealthPing()
        {
            var request = _handler.Get("health");
            string responseText = await _handler.HandleRequest(request);

            return JsonUtility.FromJson<HealthResponse>(responseText);
        }

        public async Task<bool> RequestResetPassword(string email)
        {
            // A ServerError becomes false; exceptions of any other type are not caught and still
            // propagate.
            try
            {
                var request = _handler.Post("requestPasswordReset", PasswordResetRequest.Json(email));
                await _handler.HandleRequest(request);
                return true;
            }
            catch (ServerError)
            {
                return false;
            }
        }

        /// <summary>
        /// Uses HandleRequestWithHeaders so the response headers travel with the parsed game. On a
        /// ServerError it returns a response carrying the error, with null data and null headers,
        /// instead of throwing.
        /// </summary>
        public async Task<ServerResponse<ServerGame>> GetFullGameById(string id)
        {
            var request = _handler.Get("playandshare/games/" + id);
            try
            {
                var responseAndHeaders = await _handler.HandleRequestWithHeaders(request);
                var responseString = responseAndHeaders.Item1;
                var headers = responseAndHeaders.Item2;
                var serverGame = JsonUtility.FromJson<ServerGame>(responseString);
                return new ServerResponse<ServerGame>(null, serverGame, headers);
            }
            catch (ServerError error)
            {
                return new ServerResponse<ServerGame>(error, null, null);
            }
        }

        /// <summary>
        /// Shared by every listing and search method below. It GETs the endpoint, parses a
        /// top-level JSON array through JsonUtilityExtensions.DeserializeArray, and wraps the
        /// result with the headers. A ServerError is returned inside the response rather than
        /// thrown.
        /// </summary>
        async Task<ServerResponse<SharedGameMeta[]>> GetGames(string endpoint)
        {
            var request = _handler.Get(endpoint);
            try
            {
                var responseAndHeaders = await _handler.HandleRequestWithHeaders(request);
                var responseString = responseAndHeaders.Item1;
                var headers = responseAndHeaders.Item2;
                var sharedGameMetas = JsonUtilityExtensions.DeserializeArray<SharedGameMeta>(responseString);
                return new ServerResponse<SharedGameMeta[]>(null, sharedGameMetas, headers);
            }
            catch (ServerError error)
            {
                return new ServerResponse<SharedGameMeta[]>(error, null, null);
            }
        }

        public async Task<ServerResponse<SharedGameMeta[]>> GetNewGames(string fromId = "", int limit = 20)
        {
            // With default arguments the path is "playandshare/games?sort=newest&from=&limit=20".
            var endpoint = $"playandshare/games?sort=newest&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> GetFeaturedGames(string fromId = "", int limit = 20)
        {
            // Async counterpart of the callback GetFeaturedGames, building the same query but
            // returning headers as well.
            var endpoint = $"playandshare/featuredgames?from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> GetPopularGames(string fromId = "", int limit = 20)
        {
            // Differs from GetNewGames only in sort=popular.
            var endpoint = $"playandshare/games?sort=popular&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> GetTutorialGames(string fromId = "", int limit = 20)
        {
            // Reads from the "homegames" listing instead of the main games collection.
            var endpoint = $"playandshare/homegames?from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> GetGamesBySubject(string fromId = "", int limit = 20)
        {
            // Subject listing is a tag search with the fixed tags science, history and math.
            var endpoint = $"playandshare/games/search?tags=science,history,math&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> GetEventGames(string fromId = "", int limit = 20)
        {
            // Same from/limit paging applied to the "eventgames" listing.
            var endpoint = $"playandshare/eventgames?from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> GetUserGames(string userId, string fromId = "", int limit = 20)
        {
            // The user id is passed as the author filter on the games listing.
            var endpoint = $"playandshare/games?author={userId}&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> GetUserFavoriteGames(string userId, string fromId = "", int limit = 20)
        {
            // populated=true makes the favorites parse as game metas here. GetFavoritesList reads
            // the same path without it and parses plain id strings.
            var endpoint = $"user/{userId}/favorites?populated=true&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> GetGamesByClassCode(string classCode, string fromId = "", int limit = 20)
        {
            // The class code becomes a query filter on the shared games listing.
            var endpoint = $"playandshare/games?classCode={classCode}&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        /// <summary>
        /// The search string is escaped before it goes into the URL.
        /// </summary>
        public async Task<ServerResponse<SharedGameMeta[]>> SearchTitles(string searchString, string fromId = "", int limit = 20)
        {
            // A null search string is turned into an empty one before escaping, so the title
            // parameter is present but blank.
            var endpoint = $"playandshare/games/search?title={Uri.EscapeDataString(searchString ?? string.Empty)}&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> SearchTags(string searchString, string fromId = "", int limit = 20)
        {
            // Same null handling as SearchTitles, applied to the tags parameter.
            var endpoint = $"playandshare/games/search?tags={Uri.EscapeDataString(searchString ?? string.Empty)}&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> SearchTerm(string searchString, string fromId = "", int limit = 20)
        {
            // Same null handling, applied to the term parameter.
            var endpoint = $"playandshare/games/search?term={Uri.EscapeDataString(searchString ?? string.Empty)}&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<SharedGameMeta[]>> SearchByCoordinate(int coordinate, string fromId = "", int limit = 20)
        {
            // The integer goes into the coord parameter as is, needing no escaping.
            var endpoint = $"playandshare/games/search?coord={coordinate}&from={fromId}&limit={limit}";
            return await GetGames(endpoint);
        }

        public async Task<ServerResponse<bool>> Report(string sharedGameMetaId, ReportGameRequest reportRequest)
        {
            // Posts the serialized report under the shared game's path. Success returns true with
            // headers, without reading the response body; failure returns false with the error.
            var request = _handler.Post("playandshare/games/" + sharedGameMetaId + "/report", JsonUtility.ToJson(reportRequest));
            try
            {
                var responseAndHeaders = await _handler.HandleRequestWithHeaders(request);
                var headers = responseAndHeaders.Item2;
                return new ServerResponse<bool>(null, true, headers);
            }
            catch (ServerError error)
            {
                return new ServerResponse<bool>(error, false, null);
            }
        }

        public async Task<ServerResponse<SharedGameMeta>> Share(SharedGameRequest shareRequest)
        {
            // Posts the share request to the games collection and parses the created entry from
            // the response body.
            var request = _handler.Post("playandshare/games", JsonUtility.ToJson(shareRequest));
            try
            {
                var responseAndHeaders = await _handler.HandleRequestWithHeaders(request);
                var responseString = responseAndHeaders.Item1;
                var headers = responseAndHeaders.Item2;
                var sharedGameMeta = JsonUtility.FromJson<SharedGameMeta>(responseString);
                return new ServerResponse<SharedGameMeta>(null, sharedGameMeta, headers);
            }
            catch (ServerError error)
            {
                return new ServerResponse<SharedGameMeta>(error, null, null);
            }
        }

        public async Task<ServerResponse<bool>> UnShare(string sharedGameMetaId)
        {
            // DELETE by shared-meta id, the same kind of id used by Report and Play, not a server
            // game id.
            var request = _handler.Delete("playandshare/games/" + sharedGameMetaId);
            try
            {
                var responseAndHeaders = await _handler.HandleRequestWithHeaders(request);
                var headers = responseAndHeaders.Item2;
                return new ServerResponse<bool>(null, true, headers);
            }
            catch (ServerError error)
            {
                return new ServerResponse<bool>(error, false, null);
            }
        }

        public async Task<ServerResponse<SharedGameMeta>> GetSharedGameMetaByServerGameId(string gameId)
        {
            // Maps a server game id to its shared meta through "game/{id}/shared", giving the id
            // that UnShare, Report and Play take.
            var request = _handler.Get("game/" + gameId + "/shared");
            try
            {
                var responseAndHeaders = await _handler.HandleRequestWithHeaders(request);
                var responseString = responseAndHeaders.Item1;
                var headers = responseAndHeaders.Item2;
                var sharedGameMeta = JsonUtility.FromJson<SharedGameMeta>(responseString);
                return new ServerResponse<SharedGameMeta>(null, sharedGameMeta, headers);
            }
            catch (ServerError error)
            {
                return new ServerResponse<SharedGameMeta>(error, null, null);
            }
        }

        public async Task<ServerResponse<PlayCountResponse>> Play(string sharedGameMetaId)
        {
            // A GET on the shared game's "play" path, parsed as a PlayCountResponse.
            var request = _handler.Get("playandshare/games/" + sharedGameMetaId + "/play");
            try
            {
                var responseAndHeaders = await _handler.HandleRequestWithHeaders(request);
                var responseString = responseAndHeaders.Item1;
                var headers = responseAndHeaders.Item2;
                var response = JsonUtility.FromJson<PlayCountResponse>(responseString);
                return new ServerResponse<PlayCountResponse>(null, response, headers);
            }
            catch (ServerError error)
            {
                return new ServerResponse<PlayCountResponse>(error, null, null);
            }
        }

        public async Task<ServerResponse<string[]>> GetFavoritesList(string userId)
        {
            // Without populated=true the favorites parse as a plain string array of ids.
            var request = _handler.Get("user/" + userId + "/favorites");
            try
            {
                var responseAndHeaders = await _handler.HandleRequestWithHeaders(request);
                var responseString = responseAndHeaders.Item1;
                var headers = responseAndHeaders.Item2;
                var sharedGameIds = JsonUtilityExtensions.DeserializeArray<string>(responseString);
                return new ServerResponse<string[]>(null, sharedGameIds, headers);
            }
            catch (ServerError error)
            {
                return new ServerResponse<string[]>(error, null, null);
            }
        }

        public async Task<ServerResponse<UpdateFavoritesResponse>> AddFavorite(string userId, string gameId)
        {
            // The game id appears twice: as the last path segment and inside the body built by
            // AddFavoriteRequest.Json.
            var request = _handler.Put("user/" + userId + "/favorites/" + gameId, AddFavoriteRequest.Json(gameId));
            try
            {
                var responseAndHeaders = await _handler.HandleRequestWithHeaders(request);
                var responseString = responseAndHeaders.Item1;
                var headers = responseAndHeaders.Item2;
                var response = JsonUtility.FromJson<UpdateFavoritesResponse>(responseString);
                return new ServerResponse<UpdateFavoritesResponse>(null, response, headers);
            }
            catch (ServerError error)
            {
                return new ServerResponse<UpdateFavoritesResponse>(error, null, null);
            }

        }

        public async Task<ServerResponse<bool>> RemoveFavorite(string userId, string gameId)
        {
            // Uses HandleRequest rather than the headers variant, so a successful result carries
            // null headers.
            var request = _handler.Delete("user/" + userId + "/favorites/" + gameId);
            try
            {
                await _handler.HandleRequest(request);
                return new ServerResponse<bool>(null, true, null);
            }
            catch (ServerError error)
            {
                return new ServerResponse<bool>(error, false, null);
            }

        }



        #endregion

    }
}
