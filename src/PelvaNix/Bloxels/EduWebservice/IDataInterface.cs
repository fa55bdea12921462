/*
 * Declares the client-side data service. It has a job queue that can be paused, resumed, cleared
 * or cancelled one job at a time, plus requests for sessions, accounts, purchases, classrooms,
 * badges, assets, asset packs, library data, messages and shared games. Most requests use a
 * callback form: they take success and error handlers and return an int, the same type CancelJob
 * accepts as a job id. A later group returns Tasks instead, mostly wrapping results in
 * ServerResponse. HealthPing, RequestResetPassword, GetFeaturedGames and GetFullGameById exist in
 * both forms, so the caller picks the style by overload.
 */
using System;
using System.Threading.Tasks;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.Bloxels.Library;
using Random = UnityEngine.Random;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.EduWebservice
{
    public interface IDataInterface
    {
        /// <summary>
        /// Read-only view of the job queue: how many jobs it holds and whether it is paused.
        /// </summary>
        int JobCount { get; }
        bool IsPaused { get; }
        /// <summary>
        /// Takes a job id as an int; most callback-style requests below return an int that matches
        /// this parameter.
        /// </summary>
        void CancelJob(int jobId);
        void PauseJobs();
        void UnPauseJobs();
        void ClearJobs();
        /// <summary>
        /// RecoverSession is the one callback request that returns void, so it hands back nothing
        /// to pass to CancelJob. Its success handler gets a bool rather than a response object.
        /// </summary>
        void RecoverSession(Action<bool> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// HealthPing and VerifySession share the HealthResponse result type, so one success
        /// handler can serve both.
        /// </summary>
        int HealthPing(Action<HealthResponse> onSuccess, Action<ServerError> onError);
        int VerifySession(Action<HealthResponse> onSuccess, Action<ServerError> onError);
        int CheckConsumerActivationCode(string code, Action<GluCode> onSuccess, Action<ServerError> onError);
        int CheckUserSubscription(Action<Subscription> onSuccess, Action<ServerError> onError);
        int GetGlobalNotifications(string type, Action<ServerGlobalAlert[]> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Student login is the only login here that takes a class code and a logoutOthers flag.
        /// LoginEmailAndPassword takes just a login and a password and yields SecurityInfo instead
        /// of LoginResponse.
        /// </summary>
        int LoginStudent(string username, string password, string classCode, bool logoutOthers, Action<LoginResponse> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Both finders hand back an array of users rather than a single user.
        /// </summary>
        int FindUserByEmail(string email, Action<User[]> onSuccess, Action<ServerError> onError);
        int FindUserByUsername(string username, Action<User[]> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// The two RegisterUser overloads differ only in the activationCode parameter.
        /// </summary>
        int RegisterUser(string username, string email, string password, string activationCode, Action<User> onSuccess, Action<ServerError> onError);
        int RegisterUser(string username, string email, string password, Action<User> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// The transaction calls fetch by id, save with store and product ids, and bind to a user
        /// id; all three yield a Transaction.
        /// </summary>
        int FetchTransaction(string transactionId, Action<Transaction> onSuccess, Action<ServerError> onError);
        int SaveTransaction(string store, string transactionId, string productId, Action<Transaction> onSuccess, Action<ServerError> onError);
        int BindTransaction(string transactionId, string userId, Action<Transaction> onSuccess, Action<ServerError> onError);
        int LoginEmailAndPassword(string login, string password, Action<SecurityInfo> onSuccess, Action<ServerError> onError);
        int LogoutUser(string classCode, Action onSuccess, Action<ServerError> onError);
        int RequestResetPassword(string email, Action onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Classroom and badge lookups are keyed by class code, and user badges also need a user
        /// id.
        /// </summary>
        int GetClassroomByCode(string classCode, Action<Classroom> onSuccess, Action<ServerError> onError);
        int GetBadgesForClassroom(string classCode, Action<Badge[]> onSuccess, Action<ServerError> onError);
        int GetBadgesForUser(string classCode, string userId, Action<Badge[]> onSuccess, Action<ServerError> onError);
        int GetUserById(string userId, Action<User> onSuccess, Action<ServerError> onError);
        int UpdateUserById(string userId, string email, string username, Action<User> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// The three asset getters and GetGameById each fetch one server object by string id.
        /// </summary>
        int GetDecorationById(string id, Action<ServerDecoration> onSuccess, Action<ServerError> onError);
        int GetCharacterById(string id, Action<ServerCharacter> onSuccess, Action<ServerError> onError);
        int GetBackgroundById(string id, Action<ServerBackground> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Takes both a user id and a class code, unlike the id-based getters above.
        /// </summary>
        int GetRandomBackgroundForUser(string userId, string classCode, Action<ServerBackground> onSuccess, Action<ServerError> onError);
        int GetGameById(string id, Action<ServerGame> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Asset packs can be fetched whole, as a list of all ids, or as the ids available to one
        /// class code.
        /// </summary>
        int GetAssetPacks(Action<ServerAssetPack[]> onSuccess, Action<ServerError> onError);
        int GetAllAssetPackIds(Action<string[]> onSuccess, Action<ServerError> onError);
        int GetClassroomAssetPackIds(string classCode, Action<AvailablePacksResponse> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Library ids are requested per asset pack, per classroom id or per user id. The classroom
        /// variant takes a classroom id, while most other classroom calls here take a class code.
        /// Display data comes separately from GetLibraryDisplayMetaForIds.
        /// </summary>
        int GetLibraryIdsForAssetPack(PackInitRequest requestData, Action<LibraryInitResponse> onSuccess, Action<ServerError> onError);
        int GetLibraryIdsForClassroom(string classroomId, LibraryInitRequest requestData, Action<LibraryInitResponse> onSuccess, Action<ServerError> onError);
        int GetLibraryIdsForUser(string userId, LibraryInitRequest requestData, Action<LibraryInitResponse> onSuccess, Action<ServerError> onError);
        int GetLibraryDisplayMetaForIds(LibraryQueryRequest requestData, Action<LibraryQueryResponse> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Security status and SetStudentPassword both work by user id, and SetStudentPassword's
        /// success handler takes no arguments.
        /// </summary>
        int GetUserSecurityStatus(string userId, Action<SecurityStatusResponse> onSuccess, Action<ServerError> onError);
        int SetStudentPassword(string userId, string newPassword, Action onSuccess, Action<ServerError> onError);
        int SaveAvatar(string userId, Frame frame, Action onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Each asset kind has a Put and a SimplePut with identical signatures, so the type system
        /// does not tell a swapped call apart; choose by name.
        /// </summary>
        int PutDecoration(ServerDecoration decoration, Action<ServerDecoration> onSuccess, Action<ServerError> onError);
        int SimplePutDecoration(ServerDecoration decoration, Action<ServerDecoration> onSuccess, Action<ServerError> onError);
        int PutCharacter(ServerCharacter character, Action<ServerCharacter> onSuccess, Action<ServerError> onError);
        int SimplePutCharacter(ServerCharacter character, Action<ServerCharacter> onSuccess, Action<ServerError> onError);
        int PutBackground(ServerBackground background, Action<ServerBackground> onSuccess, Action<ServerError> onError);
        int SimplePutBackground(ServerBackground background, Action<ServerBackground> onSuccess, Action<ServerError> onError);
        int PutGame(ServerGame game, Action<ServerGame> onSuccess, Action<ServerError> onError);
        int SimplePutGame(ServerGame game, Action<ServerGame> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// PublishEmptyAsset selects the asset kind either through an AssetType argument or through
        /// a type parameter constrained to Asset.
        /// </summary>
        int PublishEmptyAsset(string classCode, string id, AssetType type, Action onSuccess, Action<ServerError> onError);
        int PublishEmptyAsset<TAsset>(string classCode, string id, Action onSuccess, Action<ServerError> onError) where TAsset : Asset;
        /// <summary>
        /// DeleteAsset needs the AssetType alongside the id.
        /// </summary>
        int DeleteAsset(string id, AssetType type, Action onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Pages by limit and skip count, for example limit 20 and skip 40 for the third block of
        /// twenty. The shared-game queries below take a fromId and a limit instead.
        /// </summary>
        int GetGamesPaged(int limit, int skip, Action<GameInfo[]> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Old and new messages are separate requests by user id, and MarkMessageRead takes a
        /// message id.
        /// </summary>
        int GetOldMessages(string userId, Action<UserMessage[]> onSuccess, Action<ServerError> onError);
        int GetNewMessages(string userId, Action<UserMessage[]> onSuccess, Action<ServerError> onError);
        int MarkMessageRead(string messageId, Action onSuccess, Action<ServerError> onError);
        /// <summary>
        /// The callback form hands SharedGameMeta[] straight to onSuccess, while the Task overload
        /// wraps the array in ServerResponse.
        /// </summary>
        int GetFeaturedGames(string fromId, int limit, Action<SharedGameMeta[]> onSuccess, Action<ServerError> onError);
        int GetFullGameById(string id, Action<ServerGame> onSuccess, Action<ServerError> onError);
        /// <summary>
        /// Task-based forms start here. The parameterless HealthPing and the single-argument
        /// RequestResetPassword differ from their callback overloads only by dropping the handlers.
        /// </summary>
        Task<HealthResponse> HealthPing();
        Task<bool> RequestResetPassword(string email);
        Task<ServerResponse<ServerGame>> GetFullGameById(string id);
        /// <summary>
        /// These listing queries all take fromId and limit and return ServerResponse of
        /// SharedGameMeta arrays. The user, favorite and class-code lists add a leading key
        /// parameter.
        /// </summary>
        Task<ServerResponse<SharedGameMeta[]>> GetNewGames(string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> GetFeaturedGames(string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> GetPopularGames(string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> GetTutorialGames(string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> GetGamesBySubject(string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> GetEventGames(string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> GetUserGames(string userId, string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> GetUserFavoriteGames(string userId, string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> GetGamesByClassCode(string classCode, string fromId, int limit);
        /// <summary>
        /// Three text searches and one search by integer coordinate follow the same
        /// fromId-and-limit pattern.
        /// </summary>
        Task<ServerResponse<SharedGameMeta[]>> SearchTitles(string searchString, string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> SearchTags(string searchString, string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> SearchTerm(string searchString, string fromId, int limit);
        Task<ServerResponse<SharedGameMeta[]>> SearchByCoordinate(int coordinate, string fromId, int limit);
        /// <summary>
        /// Report, UnShare and RemoveFavorite return a bool response, while Share returns a
        /// SharedGameMeta.
        /// </summary>
        Task<ServerResponse<bool>> Report(string sharedGameMetaId, ReportGameRequest reportRequest);
        Task<ServerResponse<SharedGameMeta>> Share(SharedGameRequest shareRequest);
        Task<ServerResponse<bool>> UnShare(string sharedGameMetaId);
        Task<ServerResponse<SharedGameMeta>> GetSharedGameMetaByServerGameId(string gameId);
        Task<ServerResponse<PlayCountResponse>> Play(string sharedGameMetaId);
        /// <summary>
        /// The favorites list is read as string ids; adding returns an update response, and
        /// removing returns a bool.
        /// </summary>
        Task<ServerResponse<string[]>> GetFavoritesList(string userId);
        Task<ServerResponse<UpdateFavoritesResponse>> AddFavorite(string userId, string gameId);
        Task<ServerResponse<bool>> RemoveFavorite(string userId, string gameId);
    }
}
