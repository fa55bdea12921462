/*
 * Runs the arcade screen where players browse, page through, search, favourite, play, share and
 * report published games. The header, sidebar, content, pagination, user menu and play info
 * components call back into this controller through their listener interfaces. Category lists are
 * fetched by OnFilter and drawn by HandleServerResponse. Paging state is kept in three places:
 * _pageState, built from the last non-empty response; _pageFrom, the cursor that response was
 * fetched with; and the static PageState.PreviousIdStack of earlier cursors. AwakeInit resolves
 * singletons before initialising the components, and Start then shows loading state and awaits
 * favourites before the featured list loads.
 */
using System;
using System.Threading.Tasks;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using PelvaNix.Bloxels.Login;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.Purchasing;

namespace PelvaNix.Bloxels.PlayAndShare {
[AddComponentMenu("Bloxels/PlayAndShare/Controller")]
public sealed class Controller : SceneController
                               , IHeaderListener
                               , ISidebarListener
                               , IContentContainerListener
                               , IPaginationListener
                               , IUserMenuListener
                               , IPlayInfoListener
                               , IPurchaseListener
                               , IHandleServerError {
    #region FIELDS
    [Space][Header("Scene Components")]
    [SerializeField]
    Header _header = default;

    [SerializeField][Space]
    Sidebar _sidebar = default;
    
    [SerializeField][Space]
    ContentContainer _contentContainer = default;
    
    [SerializeField]
    Pagination _pagination = default;

    [SerializeField]
    ContentHeader _contentHeader = default;

    [SerializeField][Space][Header("User Menu")]
    GameObject _userMenuPrefab = default;

    [SerializeField]
    Transform _userMenuParent = default;

    EduUserMenu _userMenu;

    [SerializeField][Space][Header("User Menu")]
    UINavMenu _navMenuPrefab = default;

    UINavMenu _navMenu;

    [SerializeField][Space][Header("Play Info")]
    PlayInfoController _playInfo = default;
    [SerializeField][Space][Header("Buy")]
    GameObject _buyButtonContainer = default;
    [SerializeField]
    UIInteractable _buyButton = default;
    [SerializeField]
    IAPManager _iapManager = default;

    /// <summary>
    /// Resolves the singleton on every access rather than caching it.
    /// </summary>
    public NotificationCenter Notifications
    {
        get
        {
            return SingletonComponent<NotificationCenter>.Instance;
        }
    }

    public EduUserMenu UserMenu{
        get{
            return null;
        }
    }

    public GameObject IapInterstitialPrefab
    {
        get
        {
            return null;
        }
    }

    public GameObject OverlayContainer
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Header titles for text search and numeric lookup respectively.
    /// </summary>
    const string _customSearchTerm = "Custom Search";
    const string _gameLookupTerm = "Game Lookup";
    /// <summary>
    /// Set by OnSearchChange(string) and read by the CustomSearch case of OnFilter, so it must be
    /// stored before that choice is selected.
    /// </summary>
    string _searchTerm;

    InputBlockingManager _inputBlockingManager;
    SoundManager _soundManager;
    ServicesManager _servicesManager;
    AppStateManager _appStateManager;
    BloxelsSceneManager _sceneManager;
    PlayAndShareServices _playAndShareServices;
    GameCategoryFilters _categoryFilters;
    /// <summary>
    /// Rebuilt only when a response has data; OnNext reads its NextId.
    /// </summary>
    PageState _pageState;
    /// <summary>
    /// The from cursor the page shown was fetched with (null for the first page); OnNext pushes it
    /// so that OnPrevious fetches that page again.
    /// </summary>
    string _pageFrom;
    #endregion


    #region INITIALIZATION
    /// <summary>
    /// Dependencies are resolved before components are initialised because the Init calls use
    /// _userMenu and _categoryFilters.
    /// </summary>
    protected override void AwakeInit()
    {
        base.AwakeInit();

        InitializeDependencies();
        InitializeComponents();

        //has just completed a publish flow
        if (BloxelsSceneManager.PreviousScene == SceneName.ShareFlow && AppStateManager.DidJustShareGame)
        {
            // The rating prompt is offered only for the first published game and only if
            // RatingsManager allows it; setting HasPublishedGame afterwards stops it from showing
            // on later shares.
            if (RatingsManager.ShouldTryShowRatingPrompt() && !PrefsManager.HasPublishedGame) {
                SingletonComponent<NotificationCenter>.Instance.ShowRatingPopup();
            }
            
            PrefsManager.HasPublishedGame = true;
            // Cleared so that coming back from ShareFlow without a new share skips this branch.
            AppStateManager.DidJustShareGame = false;
        }
        // ValidateInFlightResponse compares against CurrentScene, so it must read PlayAndShare
        // here; the arcade visit is logged only when the scene was not already recorded as
        // current.
        if (BloxelsSceneManager.CurrentScene != SceneName.PlayAndShare)
        {
            SingletonComponent<BloxelsSceneManager>.Instance.ManuallySetCurrentScene(SceneName.PlayAndShare);
            AnalyticsManager.ArcadeVisit(UserSessionPrefs.Role);
        }
    }

    /// <summary>
    /// Pagination stays disabled until HandleServerResponse sets the button states from a response
    /// with data.
    /// </summary>
    async void Start()
    {
        _contentContainer.SetupInitialViews();
        _pagination.DisablePrevious();
        _pagination.DisableNext();
        _contentHeader.ResetToLoadingState();
        _soundManager.PlayArcadeMusic();

        await InitializeDefaultState();
    }

    void InitializeDependencies()
    {
        _inputBlockingManager = InputBlockingManager.Instance;
        _servicesManager = SingletonComponent<ServicesManager>.Instance;
        _appStateManager = SingletonComponent<AppStateManager>.Instance;
        _sceneManager = SingletonComponent<BloxelsSceneManager>.Instance;
        _soundManager = SingletonComponent<SoundManager>.Instance;
        // Both menus go under _userMenuParent, but the nav menu is created through
        // NotificationCenter.Popup while the user menu is instantiated directly.
        _userMenu = Instantiate(_userMenuPrefab, _userMenuParent).GetComponent<EduUserMenu>();
        _navMenu = Notifications.Popup(_navMenuPrefab.gameObject, _userMenuParent.gameObject).GetComponent<UINavMenu>();
        _playAndShareServices = new PlayAndShareServices(SingletonComponent<ServicesManager>.Instance.DataService);
        // Classroom filters get the class name only during an edu session; otherwise null is
        // passed.
        _categoryFilters = new GameCategoryFilters(UserSessionPrefs.HasActiveEduSession() ? UserSessionPrefs.Classroom.classname : null);
    }

    void InitializeComponents()
    {
        _userMenu.Init(this);
        _header.Init(this);
        _sidebar.Init(this, _categoryFilters);
        _contentContainer.Init(this);
        _pagination.Init(this);
        // The click handler is attached only when buying is enabled, and OnDisable detaches it
        // under the same condition.
        if (_iapManager.BuyEnabled) {
            _buyButton.OnClick += OnPurchaseButtonClicked;
        }
    }

    void OnDisable(){
        if (_buyButton != null && _iapManager.BuyEnabled) {
            _buyButton.OnClick -= OnPurchaseButtonClicked;
        }
    }


    /// <summary>
    /// Starts the lifetime home account purchase; OnFinishPurchase receives the outcome.
    /// </summary>
    public void OnPurchaseButtonClicked() {
        Debug.Log("<color=magenta>Insert cool \"You want this\" panel</color>");
        _iapManager.PurchaseLifetimeHomeAccount(OnFinishPurchase);
    }

    /// <summary>
    /// Shows the result for every outcome and passes a callback that calls TryPromptLogin, which
    /// opens the user menu when no session is active.
    /// </summary>
    public void OnFinishPurchase(bool success, PurchaseFailureReason status, string message, string email, string password) {
        Debug.Log($"<color=cyan>Buy finished with status: {success}:{status} and message: {message}</color>");

        SingletonComponent<NotificationCenter>.Instance.ShowPurchaseResultMessage(success, IAPManager.BloxelsProduct.LIFETIME_HOME_ACCOUNT, status, message, () => { 
            TryPromptLogin();
        });
    }
    #endregion // INITIALIZATION


    #region SERVER
    /// <summary>
    /// Sets the header for Featured Games first so the screen shows a loading title while
    /// favourites are fetched, then loads Featured Games as the sidebar's choice does.
    /// </summary>
    async Task InitializeDefaultState()
    {
        OnButtonToggle(_categoryFilters.GetFilterFromType(GameCategoryFilters.Type.FeaturedGames));

        // If fetching favourites throws, a plain Exception with the same message is thrown and the
        // featured list is never selected.
        try {
            await TryCacheUserFavorites();
        }
        catch(Exception e){
            throw new Exception(e.Message);
        }
        _sidebar.HandleChoiceSelected((int)GameCategoryFilters.Type.FeaturedGames);
    }

    /// <summary>
    /// True only while this scene is current, so HandleServerResponse drops responses that finish
    /// after the user has navigated away.
    /// </summary>
    bool ValidateInFlightResponse()
    {
        return BloxelsSceneManager.CurrentScene == SceneName.PlayAndShare;
    }
    
    async Task HandleServerResponse(ServerResponse<SharedGameMeta[]> response)
    {
        if(!ValidateInFlightResponse()){
            return;
        }

        // no data
        if (response == null || response.error != null
            || response.data.Length == 0)
        {
            // A null, failed or empty response shows no results and returns before _pageState and
            // the pagination buttons are touched, so both keep their previous values.
            _contentContainer.NoResults();
            return;
        }

		_pageState = new PageState(response.data);

        try{
            // Views are built against CurrentUserFavorites, which the MyFavorites case of OnFilter
            // refreshes.
            _contentContainer.BuildFromPayload(response.data, _playAndShareServices.Favorites.CurrentUserFavorites);
            _pagination.SetButtonStates(response.HasNextPageResults, response.HasPreviousPageResults);
        }
        catch(Exception e){
            throw new Exception(e.Message);
        }
    }

    /// <summary>
    /// Returns false with no session; otherwise returns true only when the list request succeeded
    /// with at least one id. Exceptions come back as a plain Exception carrying the original
    /// message.
    /// </summary>
    async Task<bool> TryCacheUserFavorites()
    {
        if (!UserSessionPrefs.HasActiveSession())
            return false;

        ServerResponse<string[]> response;
        try {
            response = await _playAndShareServices.Favorites.GetList(UserSessionPrefs.ActiveUser?._id);
        }
        catch(Exception e){
            throw new Exception(e.Message);
        }
        return response.error == null
            && response.data.Length != 0;
    }
    #endregion


    #region ISIDEBARLISTENER
    
    /// <summary>
    /// Fetches one page of a category. from is the cursor (null for the first page) and limit is
    /// the page size, 20 by default.
    /// </summary>
    public async Task OnFilter(GameCategoryFilters.Type type, string from = null, int limit = 20)
    {
        Debug.Log("OnFilter");
        // Recorded before the fetch so that OnNext can push the cursor of the page now being
        // loaded.
        _pageFrom = from;

        ServerResponse<SharedGameMeta[]> response = null;
        switch (type)
        {
            case GameCategoryFilters.Type.Latest:
                response = await _playAndShareServices.Games.GetNewGames(from, limit);
                break;
            
            case GameCategoryFilters.Type.MostPopular:
                response = await _playAndShareServices.Games.GetPopularGames(from, limit);
                break;

            case GameCategoryFilters.Type.MyGames:
                response = await _playAndShareServices.Games.GetUserGames(UserSessionPrefs.ActiveUser?._id, from, limit);
                break;

            case GameCategoryFilters.Type.MyClass:
                response = await _playAndShareServices.Games.GetGamesByClassCode(UserSessionPrefs.ClassCode, from, limit);
                break;

            case GameCategoryFilters.Type.FeaturedGames:
                response = await _playAndShareServices.Games.GetFeaturedGames(from, limit);
                break;

            case GameCategoryFilters.Type.GamesByCategory:
                response = await _playAndShareServices.Games.GetGamesBySubject(from, limit);
                break;

            case GameCategoryFilters.Type.GamesByEvent:
                response = await _playAndShareServices.Games.GetEventGames(from, limit);
                break;

            case GameCategoryFilters.Type.TutorialGames:
                response = await _playAndShareServices.Games.GetTutorialGames(from, limit);
                break;

            case GameCategoryFilters.Type.CustomSearch:
                response = await _playAndShareServices.Games.SearchTerm(_searchTerm, from, limit);
                break;

            case GameCategoryFilters.Type.MyFavorites:
                response = await _playAndShareServices.Games.GetUserFavoriteGames(UserSessionPrefs.ActiveUser?._id, from, limit);
				// Also refreshes the cached favourites from the returned games, which
				// HandleServerResponse then uses to build the views.
				_playAndShareServices.Favorites.CacheUserFavorites(response.data);
                break;

            // Types without their own case fall back to the newest games.
            default:
                response = await _playAndShareServices.Games.GetNewGames(from, limit);
                break;
        }

        //when user selects a new filter type (does not include pagination), clear the previous id stack
		if (type != _sidebar.CurrentFilterType)
            PageState.PreviousIdStack.Clear();

		await HandleServerResponse(response);
    }
    
    /// <summary>
    /// Puts the content list and header into a loading state and titles the header with the
    /// filter's primary title; no fetch happens here.
    /// </summary>
    public void OnButtonToggle(GameCategoryFilter filter)
    {
        _contentContainer.ResetToLoading();
        _contentHeader.ResetToLoadingState();
        _contentHeader.Initialize(filter.primaryTitle);
    }

    /// <summary>
    /// Leaving search restores the last category through the sidebar rather than clearing the
    /// results directly.
    /// </summary>
    public void OnSearchCleared()
    {
        _sidebar.ReSelectLastFilter();
    }

    /// <summary>
    /// Looks up a game by its numeric coordinate id. Ids that are negative or have an odd digit
    /// count show no results without a request: 1234 has four digits and is searched, while 123 has
    /// three and is rejected.
    /// </summary>
    public async Task OnSearchChange(int id)
    {
        string idString = id.ToString();
        
        _sidebar.DisableFilters();
        _contentHeader.Initialize(_gameLookupTerm);
        _contentContainer.ResetToLoading();

        if (id < 0 || idString.Length % 2 != 0)
        {
            _contentContainer.NoResults();
            return;
        }

        // Results are built without the favourites list, and neither _pageState nor the pagination
        // buttons change.
        ServerResponse<SharedGameMeta[]> response = await _playAndShareServices.Games.SearchByCoordinate(id, "", 20);

        if (response == null || response.error != null || response.data == null
            || response.data.Length == 0)   _contentContainer.NoResults();
        else                             _contentContainer.BuildFromPayload(response.data);
    }

    /// <summary>
    /// Only stores the term and switches the UI to search mode; the request itself runs through
    /// OnFilter.
    /// </summary>
    public async Task OnSearchChange(string searchString)
    {
        _searchTerm = searchString;

        _sidebar.DisableFilters();
        _contentHeader.Initialize(_customSearchTerm);
        _contentContainer.ResetToLoading();

        // Selects the custom search choice, which re-enters OnFilter and runs the search using
        // the stored term.
        _sidebar.HandleChoiceSelected((int)GameCategoryFilters.Type.CustomSearch);
    }
    #endregion // ISIDEBARLISTENER


    #region IHEADERLISTENER
    /// <summary>
    /// Opens the user menu with the header avatar's texture and the active username, which is null
    /// without a session.
    /// </summary>
    public void OnAvatarClicked()
    {
        _userMenu.Open(_header.UserAvatar.Sprite.texture, UserSessionPrefs.ActiveUser?.username);
    }

    public void OnShareGameClicked()
    {
        // Sharing needs a signed-in user; without one the user menu opens and nothing else
        // happens.
        if (!TryPromptLogin()) {
            Debug.Log("Try prompt login for user " + UserSessionPrefs.ActiveUser?._id);
            return;
        }

        // The chosen game comes back through Controller_OnGameSelected, and the overlay is
        // registered as the active popup.
        LibraryOverlay.Show(AssetType.Game, Controller_OnGameSelected, category: LibraryController.Category.MyStuff, overlayEffect: TapOverlayEffect.DarkenedGrayscale);
        Notifications.SetActivePopup(SingletonComponent<LibraryOverlay>.Instance.gameObject);
    }

    public void OnNavButtonClicked()
    {
        _navMenu.Open();
        Notifications.SetActivePopup(_navMenu.gameObject);
    }
    
    /// <summary>
    /// Accepts the coordinate only if it parses as an Int32. The first search result opens in the
    /// play info view, and an error or an empty result does nothing.
    /// </summary>
    async Task DeepLinkToGame(string coordinate)
    {
        int idCoordinate;
        bool parseSucceeded = Int32.TryParse(coordinate, out idCoordinate);

        if (parseSucceeded)
        {
            ServerResponse<SharedGameMeta[]> response = await _playAndShareServices.Games.SearchByCoordinate(idCoordinate, "", 20);

            if (response.error == null && response.data.Length != 0) {
                await _playInfo.Init(this, _playAndShareServices.Games.GetFullGameById, response.data[0], _soundManager, _playAndShareServices.Favorites.CurrentUserFavorites);
            }
        }
        else
        {
            Debug.LogError($"{coordinate} is not a valid coordinate");
        }
    }
    #endregion // IHEADERLISTENER


    #region ICONTENTCONTAINERLISTENER
    /// <summary>
    /// Shows the view's loading overlay and blocks input while the full game loads into the play
    /// info view. The finally block undoes both whether Init succeeds or throws; errors are logged
    /// and then rethrown with the same message.
    /// </summary>
    public async Task OnViewClicked(ContentView view)
    {
        view.LoadingOverlay.Show();
        _inputBlockingManager.RegisterBlock(this);

        SharedGameMeta meta = view.SharedGameMeta;

        try
        {
            await _playInfo.Init(this, _playAndShareServices.Games.GetFullGameById, meta, _soundManager, _playAndShareServices.Favorites.CurrentUserFavorites);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            throw new Exception(e.Message);
        }
        finally {
            view.LoadingOverlay.Hide();
            _inputBlockingManager.UnregisterBlock(this);
        }
    }

    /// <summary>
    /// Marks the matching view as favourited before the server call, then re-enables its toggle
    /// once Add completes. If no view matches, only the server call runs; if Add throws,
    /// interactivity is not restored.
    /// </summary>
    public async Task OnGameFavorited(string id)
    {
        if (!TryPromptLogin()) {
            Debug.Log("Try prompt login for user " + UserSessionPrefs.ActiveUser?._id);
            return;
        }
        
        ContentView view = null;
        
        foreach(ContentView currentView in _contentContainer.Views){
            if(currentView.SharedGameMeta._id == id){
                currentView.Favorite.Activate();
                view = currentView;
                break;
            }
        }

        try {
            await _playAndShareServices.Favorites.Add(UserSessionPrefs.ActiveUser?._id, id);
        }
        catch(Exception e){
            throw new Exception(e.Message);
        }
        view?.Favorite.ReEnableInteractivity();
    }

    /// <summary>
    /// Mirrors OnGameFavorited for removal, with the same login gate and the same order of steps.
    /// </summary>
    public async Task OnGameUnFavorited(string id)
    {
        if (!TryPromptLogin()) {
            return;
        }

        ContentView view = null;

        foreach (ContentView currentView in _contentContainer.Views) {
            if (currentView.SharedGameMeta._id == id) {
                currentView.Favorite.DeActivate();
                view = currentView;
                break;
            }
        }

        try {
            await _playAndShareServices.Favorites.Remove(UserSessionPrefs.ActiveUser?._id, id);
        }
        catch (Exception e) {
            throw new Exception(e.Message);
        }
        view?.Favorite.ReEnableInteractivity();
    }
    #endregion // ICONTENTCONTAINERLISTENR


    #region IPAGINATIONLISTENER
    /// <summary>
    /// Pops the cursor pushed by the last OnNext and fetches again with it. For example, page 1 is
    /// fetched with null; Next pushes null and fetches with cursor A; Next pushes A and fetches
    /// with B. Previous then pops A and shows page 2, and Previous again pops null and shows page
    /// 1.
    /// </summary>
    public async Task OnPrevious()
    {
        _contentContainer.ResetToLoading();

		string previousId = PageState.PreviousIdStack.Pop();

		try{
            await OnFilter(_sidebar.CurrentFilterType, previousId, 20);
        }
        catch(Exception e){
            throw new Exception(e.Message);
        }
    }
    
    /// <summary>
    /// Pushes the cursor the current page was fetched with (null for the first page), since from
    /// is exclusive: Previous fetches the page seen before again.
    /// </summary>
    public async Task OnNext()
    {
        _contentContainer.ResetToLoading();

        PageState.PreviousIdStack.Push(_pageFrom);

        try{
            // Fetches the following page using the NextId of the last response that had data.
            await OnFilter(_sidebar.CurrentFilterType, _pageState.NextId, 20);
        }
        catch(Exception e){
            throw new Exception(e.Message);
        }
    }
    #endregion // IPAGINATIONLISTENER


    #region ILIBRARYLISTENER
    /// <summary>
    /// Handles a pick from the library overlay opened by OnShareGameClicked. Input stays blocked
    /// until the game asset has downloaded; then its meta is stored for publishing and the
    /// ShareFlow scene opens, the scene AwakeInit checks for on return.
    /// </summary>
    public void Controller_OnGameSelected(ILibraryView view)
    {
        GameContentView gameView = view as GameContentView;
        if (gameView != null)
        {
            InputBlockingManager.Instance.RegisterBlock(this);
            gameView.DownloadAsset((meta) => {
                InputBlockingManager.Instance.UnregisterBlock(this);
                _appStateManager.SetGameToPublish(meta);
                _sceneManager.GoTo(SceneName.ShareFlow);
            });
        }
        else
        {
            // Any view type other than a game view throws.
            throw new NotImplementedException("View select not implemented for type: " + view.GetType().Name);
        }
    }
    #endregion // ILIBRARYLISTENER


    #region IUSERMENULISTENER
    /// <summary>
    /// Badges are requested only for edu sessions, keyed by class code and the active user's id.
    /// </summary>
    public void OnUserMenuOpen()
    {
        if (UserSessionPrefs.HasActiveEduSession()) {
            _servicesManager.DataService.GetBadgesForUser(UserSessionPrefs.ClassCode, UserSessionPrefs.ActiveUser._id, OnUserBadgesReceived, OnUserBadgesError);
        }
    }

    /// <summary>
    /// Only a non-empty array replaces the stored badges and persists the session; badge activation
    /// runs in every case, including null.
    /// </summary>
    public void OnUserBadgesReceived(Badge[] badges)
    {
        if (badges != null && badges.Length > 0)
        {
            UserSessionPrefs.ActiveUser.UpdateBadges(badges);
            UserSessionPrefs.SerializeUserSession(UserSessionPrefs.ActiveUser);
        }

        _userMenu.BadgeController.TryActivateBadges();
    }

    public void OnUserBadgesError(ServerError error)
    {
        HandleServerError(error);
    }

    public void OnUserMenuClose() {}

    /// <summary>
    /// The avatar resets first. Guests are logged out locally and sent home at once; other users
    /// are logged out on the server and sent home on both success and error.
    /// </summary>
    public void OnLogout()
    {
        _header.UserAvatar.SetupDefault();

        if (UserSessionPrefs.IsGuest) {
            UserSessionPrefs.Logout();
            SingletonComponent<BloxelsSceneManager>.Instance.ForceGoHome();
        }
        else
        {
            SingletonComponent<ServicesManager>.Instance.DataService.LogoutUser(UserSessionPrefs.ClassCode,
                () => {
                    Debug.Log("Logged out");
                    SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.Home);
                },
                (error) => {
                    Debug.Log("Logged out error");
                    SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.Home);
                });
        }
    }

    public void OnUpdateAccountInfo()
    {
        Debug.Log("<color=orange>This is where you'd update username if ever needed</color>");
    }

    /// <summary>
    /// The header shows the new avatar before the session check. With no active user, the user is
    /// notified and returned home. Otherwise the frame is saved to the account and stored locally
    /// only after the server accepts it.
    /// </summary>
    public void OnUpdateAvatar(Texture texture, Frame frameToSave)
    {
        _header.UserAvatar.UpdateSpriteFromTexture(texture);

        if (UserSessionPrefs.ActiveUser == null)
        {
            Notifications.NotifyUserLogoutAndReturnHome();
            return;
        }

        SingletonComponent<ServicesManager>.Instance.DataService.SaveAvatar(UserSessionPrefs.ActiveUser._id, frameToSave, () => { 
            UserSessionPrefs.SerializeAvatar(frameToSave);
        }, (error) => { 
            HandleServerErrorWithMessage(error, "There was an error saving your Avatar to your account. Please try again or logout & restart the app if the problem continues. \nError : " + error.message);
        });
    }
    #endregion // IUSERMENULISTENER

    /// <summary>
    /// Returns whether a session exists, opening the user menu as a login prompt when it does not.
    /// </summary>
    bool TryPromptLogin()
    {
        bool hasSession = UserSessionPrefs.HasActiveSession();

        if (!hasSession) {
            _userMenu.TryOpen();
        }

        return hasSession;
    }


    #region IPLAYINFOLISTENER
    public const string ARCADE_URL = "arcade.example/";
    public void OnPlayInfoDismiss()
    {
        _playInfo.Hide();
    }

    /// <summary>
    /// Remotly record a play count and begin playing game content;
    /// </summary>
    /// <param name="gameMeta"></param>
    public async Task OnGamePlay(SharedGameMeta sharedGameMeta, GameMetaData gameMeta)
    {
        // Awaited first, so if recording the play throws, neither the game state nor the scene
        // changes.
        await _playAndShareServices.Games.Play(sharedGameMeta._id);

        _appStateManager.SetGameToPlay(gameMeta, sharedGameMeta);
        _sceneManager.GoToGameplay();
        _soundManager.StopMusic();
    }

    /// <summary>
    /// Sends the report text with the active user's id, which is null without a session.
    /// </summary>
    public async Task<ServerResponse<bool>> OnGameReported(string sharedGameMetaId, string reportText)
    {
        return await _playAndShareServices.Games.Report(sharedGameMetaId, new ReportGameRequest(UserSessionPrefs.ActiveUser?._id, reportText));
    }

    /// <summary>
    /// Shares the game by its coordinate string and title.
    /// </summary>
    public void OnShare(SharedGameMeta sharedGameMeta)
    {
        Notifications.ShareGame(sharedGameMeta.CoordinateString, sharedGameMeta.title, Share.Type.ArcadeInfoScreen);
    }

    /// <summary>
    /// Hides play info and reloads the current category from its first page whatever the unshare
    /// result, then returns that result to the caller.
    /// </summary>
    public async Task<ServerResponse<bool>> OnGameUnpublished(string sharedGameMetaId)
    {
        ServerResponse<bool> response = await _playAndShareServices.Games.UnShare(sharedGameMetaId);
        _playInfo.Hide();
        
        await OnFilter(_sidebar.CurrentFilterType);
        
        return response;
    }
    #endregion // IPLAYINFOLISTENER


    #region IHANDLESERVERERROR
    /// <summary>
    /// Error display is delegated to NotificationCenter's default handlers.
    /// </summary>
    public void HandleServerError(ServerError error)
    {
        Notifications.DefaultServerErrorHandler(error);
    }

    public void HandleServerErrorWithMessage(ServerError error, string message)
    {
        Notifications.DefaultServerErrorHandlerWithMessage(error, message);
    }

    public void InstantiateUserMenu(GameObject prefab, Transform container)
    {
        Debug.LogError("Not Implemented");
    }

    public void InstantiateIapPanel(GameObject panel, GameObject container)
    {
        Debug.LogError("Not Implemented");
    }

    public void OnIapPanelDismiss()
    {
        Debug.LogError("Not Implemented");
    }

    public void OnIapPurchaseClicked()
    {
        Debug.LogError("Not Implemented");
    }

    public void OnConfirmIapPurchaseClicked()
    {
        Debug.LogError("Not Implemented");
    }


    public void OnIapMathInputComplete(string attemptString)
    {
        Debug.LogError("Not Implemented");
    }

	public void OnIAPInitError(string message)
	{
		Debug.LogError("Not Implemented");
	}

	public void OnRestorePurchasesClicked()
	{
		Debug.LogError("Not Implemented");
	}


	#endregion
}
}
