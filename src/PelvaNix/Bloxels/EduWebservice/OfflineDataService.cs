/*
 * Serves the application's data-service interface without a network. The asset calls for
 * backgrounds, characters, decorations and games read, write and delete JSON records through one
 * shared DiskSerializerUtility. Account, classroom, messaging, sharing and store calls either log
 * a warning and answer with null or empty data, or report an offline or invalid-guest error.
 * Sign-in accepts a single fixed guest login, and later session checks read UserSessionPrefs for
 * an active guest session. Callbacks run inside the call before it returns, the Task-returning
 * methods hand back already-completed tasks, and no work is ever queued, so the job counters stay
 * at zero.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.DataStructures.Serialization;
using PelvaNix.Bloxels.Library;
using PelvaNix.Bloxels.PlayAndShare;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace PelvaNix.Bloxels.EduWebservice
{
    /// <summary>
    /// Of the int-returning methods, GetLibraryIdsForUser returns 1 and all others return 0. None
    /// of them starts background work, so each return value is a constant for that method.
    /// </summary>
    public class OfflineDataService : IDataInterface
    {
        /// <summary>
        /// Created once in the constructor and reused by every disk-backed call, so all reads,
        /// writes, deletes and folder listings go through the same instance and its DecorationPath,
        /// CharacterPath, BackgroundPath and GamePath.
        /// </summary>
        private DiskSerializerUtility _disk;

        /// <summary>
        /// Nothing is ever queued, so the count is fixed at 0 and IsPaused at false. PauseJobs and
        /// UnPauseJobs below only log and change neither value.
        /// </summary>
        public int JobCount => 0;
        public bool IsPaused => false;

        public OfflineDataService()
        {
            _disk = new DiskSerializerUtility();
        }

        /// <summary>
        /// Does nothing: there are no jobs to cancel, so any jobId is accepted and ignored.
        /// </summary>
        public void CancelJob(int jobId)
        {
        }

        /// <summary>
        /// Many members below follow the same pattern: log a warning naming the method, then report
        /// success with null or an empty array instead of server data. Callers therefore continue
        /// as if the server returned nothing, and must handle a null GluCode here.
        /// </summary>
        public int CheckConsumerActivationCode(string code, Action<GluCode> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::CheckConsumerActivationCode()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// Reports success with a null Subscription rather than an error, so callers receive no
        /// subscription object.
        /// </summary>
        public int CheckUserSubscription(Action<Subscription> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::CheckUserSubscription()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// The boolean from DeleteAssetById picks the callback. True calls onSuccess; false sends a
        /// 404 NOT_FOUND error built with the AssetType overload. Both callbacks are invoked
        /// without a null check, so both must be supplied.
        /// </summary>
        public int DeleteAsset(string id, AssetType type, Action onSuccess, Action<ServerError> onError)
        {

            if (_disk.DeleteAssetById(id, type))
            {
                onSuccess();
            }
            else
            {
                onError(AssetNotFoundError(type, id));
            }

            return 0;
        }

        /// <summary>
        /// Offline there are no asset packs, so this and GetAssetPacks answer with empty arrays
        /// rather than null.
        /// </summary>
        public int GetAllAssetPackIds(Action<string[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetAllAssetPackIds()");
            onSuccess?.Invoke(new string[] { });

            return 0;
        }

        public int GetAssetPacks(Action<ServerAssetPack[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetAssetPacks()");
            onSuccess?.Invoke(new ServerAssetPack[] { });

            return 0;
        }

        /// <summary>
        /// Same lookup shape as the character, decoration and game getters: a null from the disk
        /// means not found and is reported as a 404 NOT_FOUND error. For example, a missing id
        /// "abc" yields the full type name of Background followed by " abc not found on disk".
        /// </summary>
        public int GetBackgroundById(string id, Action<ServerBackground> onSuccess, Action<ServerError> onError)
        {
            var result = _disk.GetBackgroundById(id);

            if (result != null)
            {
                onSuccess(result);
            }
            else
            {
                onError(AssetNotFoundError(typeof(Background), id));
            }

            return 0;
        }

        /// <summary>
        /// userId and classCode are ignored. The background chosen by the disk utility is passed
        /// straight to onSuccess, with no null check and no not-found error, unlike
        /// GetBackgroundById.
        /// </summary>
        public int GetRandomBackgroundForUser(string userId, string classCode, Action<ServerBackground> onSuccess, Action<ServerError> onError)
        {
            var result = _disk.GetRandomBackground();

            onSuccess?.Invoke(result);
            return 0;
        }

        /// <summary>
        /// Classroom badges are an empty list offline, reported through the usual
        /// warning-and-success stub.
        /// </summary>
        public int GetBadgesForClassroom(string classCode, Action<Badge[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetBadgesForClassroom()");
            onSuccess?.Invoke(new Badge[] { });

            return 0;
        }

        /// <summary>
        /// Unlike GetBadgesForClassroom, this logs no warning and calls onSuccess directly, so
        /// onSuccess must be non-null. The user has zero badges offline.
        /// </summary>
        public int GetBadgesForUser(string classCode, string userId, Action<Badge[]> onSuccess, Action<ServerError> onError)
        {

            onSuccess(new Badge[] { });

            return 0;
        }

        public int GetCharacterById(string id, Action<ServerCharacter> onSuccess, Action<ServerError> onError)
        {
            var result = _disk.GetCharacterById(id);

            if (result != null)
            {
                onSuccess(result);
            }
            else
            {
                onError(AssetNotFoundError(typeof(Character), id));
            }

            return 0;
        }

        /// <summary>
        /// Reports an empty pack id array rather than null, so the caller receives a usable empty
        /// list. onSuccess is called directly and must be non-null.
        /// </summary>
        public int GetClassroomAssetPackIds(string classCode, Action<AvailablePacksResponse> onSuccess, Action<ServerError> onError)
        {
            onSuccess(new AvailablePacksResponse()
            {
                assetpacks = new string[] { }
            });

            return 0;
        }

        /// <summary>
        /// Classroom sign-in is refused outright with HTTP status 503 and NETWORK_UNREACHABLE,
        /// whatever classCode is given; onSuccess is never called.
        /// </summary>
        public int GetClassroomByCode(string classCode, Action<Classroom> onSuccess, Action<ServerError> onError)
        {
            onError(new ServerError
            {
                message = "Cannot login to classroom while offline",
                error = new ServerError.ErrorDetails()
                {
                    httpStatusCode = 503,
                    type = ServerError.NETWORK_UNREACHABLE
                }
            });

            return 0;
        }

        /// <summary>
        /// Decoration lookup follows the GetBackgroundById pattern, with typeof(Decoration) in the
        /// not-found message.
        /// </summary>
        public int GetDecorationById(string id, Action<ServerDecoration> onSuccess, Action<ServerError> onError)
        {
            var result = _disk.GetDecorationById(id);

            if (result != null)
            {
                onSuccess(result);
            }
            else
            {
                onError(AssetNotFoundError(typeof(Decoration), id));
            }

            return 0;
        }

        /// <summary>
        /// Game lookup reads the disk, unlike GetFullGameById below; a missing game gives the 404
        /// error with typeof(Game) in the message.
        /// </summary>
        public int GetGameById(string id, Action<ServerGame> onSuccess, Action<ServerError> onError)
        {
            var result = _disk.GetGameById(id);

            if (result != null)
            {
                onSuccess(result);
            }
            else
            {
                onError(AssetNotFoundError(typeof(Game), id));
            }

            return 0;
        }

        /// <summary>
        /// Builds the 404 NOT_FOUND error used by the getters. The message is the type's ToString
        /// text, a space, the id, and " not found on disk". This overload takes a System.Type,
        /// whose ToString gives the full type name.
        /// </summary>
        private ServerError AssetNotFoundError(Type type, string id)
        {
            return new ServerError
            {
                message = type.ToString() + " " + id + " not found on disk",
                error = new ServerError.ErrorDetails()
                {
                    httpStatusCode = 404,
                    type = ServerError.NOT_FOUND
                }
            };
        }

        /// <summary>
        /// Produces the same error as the Type overload, but the message starts with the AssetType
        /// value's ToString text. DeleteAsset is the only caller.
        /// </summary>
        private ServerError AssetNotFoundError(AssetType type, string id)
        {
            return new ServerError
            {
                message = type.ToString() + " " + id + " not found on disk",
                error = new ServerError.ErrorDetails()
                {
                    httpStatusCode = 404,
                    type = ServerError.NOT_FOUND
                }
            };
        }

        /// <summary>
        /// Paged game listings come back empty offline, whatever limit and skip are given.
        /// </summary>
        public int GetGamesPaged(int limit, int skip, Action<GameInfo[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetGamesPaged()");
            onSuccess?.Invoke(new GameInfo[] { });

            return 0;
        }

        /// <summary>
        /// The type filter is ignored, and no global alerts exist offline.
        /// </summary>
        public int GetGlobalNotifications(string type, Action<ServerGlobalAlert[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetGlobalNotifications()");
            onSuccess?.Invoke(new ServerGlobalAlert[] { });

            return 0;
        }

        /// <summary>
        /// Both message queries answer with empty arrays, so offline the user has neither old nor
        /// new messages.
        /// </summary>
        public int GetOldMessages(string userId, Action<UserMessage[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetOldMessages()");
            onSuccess?.Invoke(new UserMessage[] { });

            return 0;
        }

        public int GetNewMessages(string userId, Action<UserMessage[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetNewMessages()");
            onSuccess?.Invoke(new UserMessage[] { });

            return 0;
        }

        /// <summary>
        /// Acknowledges the read mark without storing anything.
        /// </summary>
        public int MarkMessageRead(string messageId, Action onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::MarkMessageRead()");
            onSuccess?.Invoke();

            return 0;
        }

        /// <summary>
        /// Callback form of featured games. Like the Task overload further down, it yields an empty
        /// list.
        /// </summary>
        public int GetFeaturedGames(string fromId, int limit, Action<SharedGameMeta[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetFeaturedGames()");
            onSuccess?.Invoke(new SharedGameMeta[] { });

            return 0;
        }


        /// <summary>
        /// Unlike GetGameById, this does not read the disk and always yields a null game through
        /// onSuccess.
        /// </summary>
        public int GetFullGameById(string id, Action<ServerGame> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetFullGameById()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// Builds display metadata for the requested ids in four passes, one per asset kind. Each
        /// output array is sized to its request list and filled by index, so
        /// response.decorations[i] describes requestData.decorations[i] and request order is kept.
        /// All four request lists are read through Count, so none of them may be null.
        /// </summary>
        public int GetLibraryDisplayMetaForIds(LibraryQueryRequest requestData, Action<LibraryQueryResponse> onSuccess, Action<ServerError> onError)
        {
            LibraryQueryResponse response = new LibraryQueryResponse();
            response.games = new LibraryQueryResponseGame[requestData.games.Count];
            response.backgrounds = new LibraryQueryResponseBackground[requestData.backgrounds.Count];
            response.decorations = new LibraryQueryResponseDecoration[requestData.decorations.Count];
            response.characters = new LibraryQueryResponseCharacter[requestData.characters.Count];

            // Each decoration record loaded from disk must be present, because its serverId, title
            // and Asset are read directly. The preview frame is the decoration's first frame, so
            // it needs at least one.
            for (int i = 0; i < requestData.decorations.Count; i++)
            {
                var dec = _disk.GetDecorationFromDisk(requestData.decorations[i]);
                var resDec = new LibraryQueryResponseDecoration
                {
                    _id = dec.serverId,
                    ownerName = "Guest",
                    title = dec.title,
                    frame = (dec.Asset as Decoration).Frames[0]
                };

                response.decorations[i] = resDec;
            }

            // The character preview is frame 0 of its first state, so each requested character
            // needs at least one state holding at least one frame.
            for (int i = 0; i < requestData.characters.Count; i++)
            {
                var chr = _disk.GetCharacterFromDisk(requestData.characters[i]);

                var resChar = new LibraryQueryResponseCharacter
                {
                    _id = chr.serverId,
                    ownerName = "Guest",
                    title = chr.title,
                    frame = (chr.Asset as Character).States[0].Frames[0],
                };

                response.characters[i] = resChar;
            }

            // Backgrounds supply no ready frame here, so one is built from the background's
            // BlockColors and PaletteLookup plus fixed numeric arguments. The Asset cast is
            // repeated for each argument.
            for (int i = 0; i < requestData.backgrounds.Count; i++)
            {
                var bg = _disk.GetBackgroundFromDisk(requestData.backgrounds[i]);

                var resBack = new LibraryQueryResponseBackground
                {
                    _id = bg.serverId,
                    ownerName = "Guest",
                    title = bg.title,
                    frame = new Frame(
                            (bg.Asset as Background).BlockColors,
                            (bg.Asset as Background).PaletteLookup,
                            169, 169,
                            0.5f, 0.5f)
                };

                response.backgrounds[i] = resBack;
            }

            // Besides id, owner and title, each game entry carries the cartridge and fill color
            // from the game's settings. Its frame is the character pose named by
            // settings.CartridgePose.
            for (int i = 0; i < requestData.games.Count; i++)
            {
                var g = _disk.GetGameFromDisk(requestData.games[i]);

                // Like every asset kind, games are listed under the owner name "Guest", the guest's
                // username, so the details panel offers Open on them.
                var resGame = new LibraryQueryResponseGame
                {
                    _id = g.serverId,
                    ownerName = "Guest",
                    title = g.title,
                    cartridge = g.settings.Cartridge,
                    color = g.settings.CartridgeFillColor,
                    frame = g.character.GetPose(g.settings.CartridgePose)
                };

                response.games[i] = resGame;
            }

            // A single callback delivers all four arrays after every pass finishes. An exception
            // while loading any item leaves the method before onSuccess runs.
            onSuccess(response);

            return 0;
        }

        /// <summary>
        /// Asset-pack and classroom libraries yield a null response, unlike GetLibraryIdsForUser,
        /// which lists local files.
        /// </summary>
        public int GetLibraryIdsForAssetPack(PackInitRequest requestData, Action<LibraryInitResponse> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetLibraryIdsForAssetPack()");
            onSuccess?.Invoke(null);

            return 0;
        }

        public int GetLibraryIdsForClassroom(string classroomId, LibraryInitRequest requestData, Action<LibraryInitResponse> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetLibraryIdsForClassroom()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// Builds the library id lists from the JSON files found in the four asset folders. userId
        /// and requestData are ignored, so every local asset is listed for any user.
        /// Directory.GetFiles throws when a folder does not exist, so all four folders must already
        /// be present.
        /// </summary>
        public int GetLibraryIdsForUser(string userId, LibraryInitRequest requestData, Action<LibraryInitResponse> onSuccess, Action<ServerError> onError)
        {
            LibraryInitResponse response = new LibraryInitResponse();

            var dec = System.IO.Directory.GetFiles(_disk.DecorationPath, "*.json");
            var chr = System.IO.Directory.GetFiles(_disk.CharacterPath, "*.json");
            var bck = System.IO.Directory.GetFiles(_disk.BackgroundPath, "*.json");
            var gam = System.IO.Directory.GetFiles(_disk.GamePath, "*.json");

            // Each list is created with capacity equal to its file count and assigned to the
            // response field in the same expression that passes it. PopulateListFromFilePath
            // therefore fills the response's own list.
            _disk.PopulateListFromFilePath(dec, response.decorations = new List<string>(dec.Length));
            _disk.PopulateListFromFilePath(chr, response.characters = new List<string>(chr.Length));
            _disk.PopulateListFromFilePath(bck, response.backgrounds = new List<string>(bck.Length));
            _disk.PopulateListFromFilePath(gam, response.games = new List<string>(gam.Length));


            onSuccess(response);
            // Returns 1, where every other int-returning method in this class returns 0.
            return 1;
        }

        /// <summary>
        /// User lookup succeeds with a null User; no user record is read.
        /// </summary>
        public int GetUserById(string userId, Action<User> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetUserById()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// The email and username are dropped, and success is reported with a null User.
        /// </summary>
        public int UpdateUserById(string userId, string email, string username, Action<User> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::UpdateUserById()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// Security status is reported as a null response rather than an error.
        /// </summary>
        public int GetUserSecurityStatus(string userId, Action<SecurityStatusResponse> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::GetUserSecurityStatus()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// The callback health check always fails, with HTTP status 500 and NETWORK_UNREACHABLE,
        /// which tells callers the device is offline. onSuccess is never called, and onError is
        /// checked for null first.
        /// </summary>
        public int HealthPing(Action<HealthResponse> onSuccess, Action<ServerError> onError)
        {
            if (onError != null)
                onError(new ServerError
                {
                    message = "You appear to be offline",
                    error = new ServerError.ErrorDetails()
                    {
                        httpStatusCode = 500,
                        type = ServerError.NETWORK_UNREACHABLE
                    }
                });

            return 0;
        }

        /// <summary>
        /// The Task overload differs: it completes with a default HealthResponse, that is, a
        /// success result, after logging a warning.
        /// </summary>
        public Task<HealthResponse> HealthPing()
        {
            Debug.LogWarning("OfflineDataService::HealthPing()");
            return Task.FromResult<HealthResponse>(new HealthResponse());
        }

        /// <summary>
        /// Searches by email and by username find nobody offline and return empty arrays.
        /// </summary>
        public int FindUserByEmail(string email, Action<User[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::FindUserByEmail()");
            onSuccess?.Invoke(new User[] { });

            return 0;
        }

        public int FindUserByUsername(string username, Action<User[]> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::FindUserByUsername()");
            onSuccess?.Invoke(new User[] { });

            return 0;
        }

        /// <summary>
        /// Both registration overloads report success with a null User. No account is created, and
        /// the activation code in this overload is ignored.
        /// </summary>
        public int RegisterUser(string username, string email, string password, string activationCode, Action<User> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::RegisterUser()");
            onSuccess?.Invoke(null);

            return 0;
        }

        public int RegisterUser(string username, string email, string password, Action<User> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::RegisterUser()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// Store transactions are not fetched, saved or bound offline; each of these three calls
        /// succeeds with a null Transaction.
        /// </summary>
        public int FetchTransaction(string transactionId, Action<Transaction> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::FetchTransaction()");
            onSuccess?.Invoke(null);

            return 0;
        }

        public int SaveTransaction(string store, string transactionId, string productId, Action<Transaction> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::SaveTransaction()");
            onSuccess?.Invoke(null);

            return 0;
        }

        public int BindTransaction(string transactionId, string userId, Action<Transaction> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::BindTransaction()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// Only one exact login and password pair is accepted, compared with case-sensitive string
        /// equality. On a match a guest SecurityInfo is built with role "guest", status "active",
        /// token "guest" and a freshly generated user id, so each guest login gets a different user
        /// id. Any other pair, including null values, gets INVALID_GUEST with HTTP status 101.
        /// </summary>
        public int LoginEmailAndPassword(string login, string password, Action<SecurityInfo> onSuccess, Action<ServerError> onError)
        {
            if (login == "guest@school.example" && password == "<GUEST_PASSWORD>")
            {
                SecurityInfo si = new SecurityInfo
                {
                    role = "guest",
                    status = "active",
                    user = ID.Generate().ToString(),
                    token = "guest"
                };

                onSuccess(si);
                return 0;
            }

            onError(new ServerError
            {
                message = "Invalid Guest Credentials",
                error = new ServerError.ErrorDetails
                {
                    httpStatusCode = 101,
                    type = ServerError.INVALID_GUEST
                }
            });

            return 0;
        }

        /// <summary>
        /// Student login succeeds with a null LoginResponse; classCode and logoutOthers have no
        /// effect.
        /// </summary>
        public int LoginStudent(string username, string password, string classCode, bool logoutOthers, Action<LoginResponse> onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::LoginStudent()");
            onSuccess?.Invoke(null);

            return 0;
        }

        /// <summary>
        /// Ends the session through UserSessionPrefs.Logout before reporting success; classCode is
        /// not used.
        /// </summary>
        public int LogoutUser(string classCode, Action onSuccess, Action<ServerError> onError)
        {
            UserSessionPrefs.Logout();
            onSuccess?.Invoke();

            return 0;
        }

        /// <summary>
        /// Only logs, because there are no jobs to pause, and IsPaused stays false.
        /// </summary>
        public void PauseJobs()
        {
            Debug.Log("You are not online");
        }

        /// <summary>
        /// Both overloads report the empty asset as published without writing anything to disk.
        /// </summary>
        public int PublishEmptyAsset(string classCode, string id, AssetType type, Action onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::PublishEmptyAsset()");
            onSuccess?.Invoke();

            return 0;
        }

        public int PublishEmptyAsset<TAsset>(string classCode, string id, Action onSuccess, Action<ServerError> onError) where TAsset : Asset
        {
            Debug.LogWarning("OfflineDataService::PublishEmptyAsset()");
            onSuccess?.Invoke();

            return 0;
        }

        /// <summary>
        /// Passes the arguments unchanged to PutBackground, so the simple and full put calls behave
        /// the same offline; the other Simple methods do likewise.
        /// </summary>
        public int SimplePutBackground(ServerBackground background, Action<ServerBackground> onSuccess, Action<ServerError> onError)
        {
            return PutBackground(background, onSuccess, onError);
        }

        /// <summary>
        /// An asset whose _id is null or empty gets one made of "new-" plus the text of
        /// ID.Generate(); an existing id is kept. The record is serialized with JsonUtility and
        /// saved under ServerId. The same object, now carrying its id, is passed to onSuccess, so
        /// callers learn the assigned id from the callback.
        /// </summary>
        public int PutBackground(ServerBackground background, Action<ServerBackground> onSuccess, Action<ServerError> onError)
        {
            if (string.IsNullOrEmpty(background._id))
                background._id = String.Format("new-{0}", ID.Generate());

            _disk.SaveBackgroundLocal(background.ServerId, JsonUtility.ToJson(background));
            onSuccess(background);

            return 0;
        }

        public int SimplePutCharacter(ServerCharacter character, Action<ServerCharacter> onSuccess, Action<ServerError> onError)
        {
            return PutCharacter(character, onSuccess, onError);

        }

        /// <summary>
        /// Uses the same id-assignment and save steps as PutBackground, writing through
        /// SaveCharacterLocal.
        /// </summary>
        public int PutCharacter(ServerCharacter character, Action<ServerCharacter> onSuccess, Action<ServerError> onError)
        {
            if (string.IsNullOrEmpty(character._id))
                character._id = String.Format("new-{0}", ID.Generate());

            _disk.SaveCharacterLocal(character.ServerId, JsonUtility.ToJson(character));
            onSuccess(character);

            return 0;
        }

        public int SimplePutDecoration(ServerDecoration decoration, Action<ServerDecoration> onSuccess, Action<ServerError> onError)
        {
            return PutDecoration(decoration, onSuccess, onError);
        }

        /// <summary>
        /// Uses the same id-assignment and save steps as PutBackground, writing through
        /// SaveDecorationLocal.
        /// </summary>
        public int PutDecoration(ServerDecoration decoration, Action<ServerDecoration> onSuccess, Action<ServerError> onError)
        {
            if (string.IsNullOrEmpty(decoration._id))
                decoration._id = String.Format("new-{0}", ID.Generate());

            _disk.SaveDecorationLocal(decoration.ServerId, JsonUtility.ToJson(decoration));
            onSuccess(decoration);
            return 0;
        }

        public int SimplePutGame(ServerGame game, Action<ServerGame> onSuccess, Action<ServerError> onError)
        {
            return PutGame(game, onSuccess, onError);
        }

        /// <summary>
        /// Uses the same id-assignment and save steps as PutBackground, writing through
        /// SaveGameLocal.
        /// </summary>
        public int PutGame(ServerGame game, Action<ServerGame> onSuccess, Action<ServerError> onError)
        {
            if (string.IsNullOrEmpty(game._id))
                game._id = String.Format("new-{0}", ID.Generate());

            _disk.SaveGameLocal(game.ServerId, JsonUtility.ToJson(game));
            onSuccess(game);
            return 0;
        }

        /// <summary>
        /// A session is recovered only when UserSessionPrefs reports an active session and its Role
        /// is Guest. Anything else, including an active non-guest session, gets INVALID_GUEST with
        /// HTTP status 101. Both callbacks are invoked directly, so both must be supplied.
        /// </summary>
        public void RecoverSession(Action<bool> onSuccess, Action<ServerError> onError)
        {
            if (UserSessionPrefs.HasActiveSession() &&
                UserSessionPrefs.Role == UserSessionPrefs.UserRole.Guest)
            {
                Debug.Log("<color=orange>Recovering Guest Session</color>");
                onSuccess(true);
            }
            else
            {
                onError(new ServerError
                {
                    message = "Invalid Guest Credentials",
                    error = new ServerError.ErrorDetails
                    {
                        httpStatusCode = 101,
                        type = ServerError.INVALID_GUEST
                    }
                });
            }
        }

        /// <summary>
        /// Neither callback is invoked; the call only writes a log line and returns.
        /// </summary>
        public int RequestResetPassword(string email, Action onSuccess, Action<ServerError> onError)
        {
            Debug.Log("You are not online");
            return 0;
        }

        /// <summary>
        /// Completes with false, so the reset request reads as not sent.
        /// </summary>
        public Task<bool> RequestResetPassword(string email)
        {
            Debug.Log("You are not online");
            return Task.FromResult(false);
        }

        /// <summary>
        /// Does not store the avatar frame and calls neither callback.
        /// </summary>
        public int SaveAvatar(string userId, Frame frame, Action onSuccess, Action<ServerError> onError)
        {
            Debug.Log("You are not online");
            return 0;
        }

        /// <summary>
        /// Reports the password change as done, though nothing is stored.
        /// </summary>
        public int SetStudentPassword(string userId, string newPassword, Action onSuccess, Action<ServerError> onError)
        {
            Debug.LogWarning("OfflineDataService::SetStudentPassword()");
            onSuccess?.Invoke();

            return 0;
        }

        /// <summary>
        /// Only logs, the counterpart of PauseJobs.
        /// </summary>
        public void UnPauseJobs()
        {
            Debug.Log("You are not online");
        }

        /// <summary>
        /// Does nothing, because there is no job queue to clear.
        /// </summary>
        public void ClearJobs()
        {
        }

        /// <summary>
        /// Checks the same active-session condition as RecoverSession, but tests
        /// UserSessionPrefs.IsGuest instead of comparing Role. On success the HealthResponse
        /// message is "Active Guest Session".
        /// </summary>
        public int VerifySession(Action<HealthResponse> onSuccess, Action<ServerError> onError)
        {
            if (UserSessionPrefs.HasActiveSession() && UserSessionPrefs.IsGuest)
            {
                onSuccess(new HealthResponse
                {
                    message = "Active Guest Session"
                });
            }
            else
            {
                onError(new ServerError
                {
                    message = "Invalid Guest Credentials",
                    error = new ServerError.ErrorDetails
                    {
                        httpStatusCode = 101,
                        type = ServerError.INVALID_GUEST
                    }
                });
            }


            return 0;
        }

        /// <summary>
        /// Completes with a null response, not a ServerResponse wrapping null, so awaiting callers
        /// must check the result itself for null. Share and GetSharedGameMetaByServerGameId behave
        /// the same way.
        /// </summary>
        public Task<ServerResponse<ServerGame>> GetFullGameById(string id)
        {
            Debug.LogWarning("OfflineDataService::GetFullGameById()");
            return Task.FromResult<ServerResponse<ServerGame>>(null);
        }

        /// <summary>
        /// All the game-listing and search tasks from here to SearchByCoordinate complete with a
        /// ServerResponse built from null, an empty SharedGameMeta array and an empty dictionary.
        /// Every offline listing is therefore empty, and fromId, limit and search inputs are
        /// ignored.
        /// </summary>
        public Task<ServerResponse<SharedGameMeta[]>> GetNewGames(string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::GetNewGames()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> GetFeaturedGames(string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::GetFeaturedGames()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> GetPopularGames(string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::GetPopularGames()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> GetTutorialGames(string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::GetTutorialGames()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> GetGamesBySubject(string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::GetGamesBySubject()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> GetEventGames(string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::GetEventGames()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> GetUserGames(string userId, string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::GetUserGames()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> GetUserFavoriteGames(string userId, string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::GetUserFavoriteGames()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> GetGamesByClassCode(string classCode, string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::GetGamesByClassCode()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> SearchTitles(string searchString, string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::SearchTitles()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> SearchTags(string searchString, string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::SearchTags()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> SearchTerm(string searchString, string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::SearchTerm()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta[]>> SearchByCoordinate(int coordinate, string fromId, int limit)
        {
            Debug.LogWarning("OfflineDataService::SearchByCoordinate()");
            return Task.FromResult(new ServerResponse<SharedGameMeta[]>(null, new SharedGameMeta[] { }, new Dictionary<string, string>()));
        }

        /// <summary>
        /// Report, UnShare and RemoveFavorite each answer false inside a ServerResponse, with no
        /// request made.
        /// </summary>
        public Task<ServerResponse<bool>> Report(string sharedGameMetaId, ReportGameRequest reportRequest)
        {
            Debug.LogWarning("OfflineDataService::Report()");
            return Task.FromResult(new ServerResponse<bool>(null, false, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta>> Share(SharedGameRequest shareRequest)
        {
            Debug.LogWarning("OfflineDataService::Share()");
            return Task.FromResult<ServerResponse<SharedGameMeta>>(null);
        }

        public Task<ServerResponse<bool>> UnShare(string sharedGameMetaId)
        {
            Debug.LogWarning("OfflineDataService::UnShare()");
            return Task.FromResult(new ServerResponse<bool>(null, false, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<SharedGameMeta>> GetSharedGameMetaByServerGameId(string gameId)
        {
            Debug.LogWarning("OfflineDataService::GetSharedGameMetaByServerGameId()");
            return Task.FromResult<ServerResponse<SharedGameMeta>>(null);
        }

        /// <summary>
        /// The play count is reported as 0, and no play is recorded.
        /// </summary>
        public Task<ServerResponse<PlayCountResponse>> Play(string sharedGameMetaId)
        {
            Debug.LogWarning("OfflineDataService::Play()");
            return Task.FromResult(new ServerResponse<PlayCountResponse>(null, new PlayCountResponse { playCount = 0 }, new Dictionary<string, string>()));
        }

        /// <summary>
        /// Favorites are not kept offline. The list is empty, and AddFavorite below returns an
        /// empty favorites array even after an add.
        /// </summary>
        public Task<ServerResponse<string[]>> GetFavoritesList(string userId)
        {
            Debug.LogWarning("OfflineDataService::GetFavoritesList()");
            return Task.FromResult(new ServerResponse<string[]>(null, new string[] { }, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<UpdateFavoritesResponse>> AddFavorite(string userId, string gameId)
        {
            Debug.LogWarning("OfflineDataService::AddFavorite()");

            var favorites = new UpdateFavoritesResponse();
            favorites.favorites = new string[] { };

            return Task.FromResult(new ServerResponse<UpdateFavoritesResponse>(null, favorites, new Dictionary<string, string>()));
        }

        public Task<ServerResponse<bool>> RemoveFavorite(string userId, string gameId)
        {
            Debug.LogWarning("OfflineDataService::RemoveFavorite()");
            return Task.FromResult(new ServerResponse<bool>(null, false, new Dictionary<string, string>()));
        }
    }
}
