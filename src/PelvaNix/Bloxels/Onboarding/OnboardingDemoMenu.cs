/*
 * Builds the onboarding demo menu. On Start it fetches up to 20 tutorial games, creates one button
 * per game, and hides the loading overlay. A button click downloads the full game, hands its
 * metadata to the gameplay controller, and fills the subject, title and creator labels. The
 * controller's loaded and unloaded events hide and show this canvas and its camera. End demo asks
 * the controller to exit, and sign-up leaves for the onboarding or home scene.
 */
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace PelvaNix.Bloxels.Onboarding
{
    public class OnboardingDemoMenu : MonoBehaviour
    {

        [SerializeField] GridLayoutGroup _buttonGroup;

        [SerializeField] RectTransform _tutorialContainer;

        [SerializeField] GameObject _gameButtonPrefab;

        [SerializeField] Canvas _demoCanvas;

        [SerializeField] Button _endDemoButton;

        [SerializeField] Button _signUpButton;

        [SerializeField] TMP_Text _gameSubjectText;

        [SerializeField] TMP_Text _gameTitleText;

        [SerializeField] TMP_Text _gameCreatorText;

        [SerializeField] OnboardingGameplayController _gameplayController;

        PlayAndShareServices _playAndShareServices;

        [SerializeField] GameObject _loadingContainer;

        int[] _rowConstraints = new int[] { 1, 1, 1, 1, 2, 2, 3 };

        void Start()
        {
            Initialize();
        }

        void Awake()
        {
            _endDemoButton.onClick.AddListener(EndDemo);
            _signUpButton.onClick.AddListener(GoToPrevioiusScene);
        }

        void OnDestroy()
        {
            _endDemoButton.onClick.RemoveListener(EndDemo);
            _signUpButton.onClick.RemoveListener(GoToPrevioiusScene);
        }
        /// <summary>
        /// Controller events are hooked only while this component is enabled. The button listeners,
        /// by contrast, live from Awake to OnDestroy.
        /// </summary>
        void OnEnable()
        {
            _gameplayController.OnGameLoaded.AddListener(DisableCanvas);
            _gameplayController.OnGameUnloaded.AddListener(EnableCanvas);
        }

        void OnDisable()
        {
            _gameplayController.OnGameLoaded.RemoveListener(DisableCanvas);
            _gameplayController.OnGameUnloaded.RemoveListener(EnableCanvas);
        }

        async void Initialize()
        {
            _playAndShareServices = new PlayAndShareServices(SingletonComponent<ServicesManager>.Instance.DataService);
            ServerResponse<SharedGameMeta[]> serverResponse = await _playAndShareServices.Games.GetTutorialGames(string.Empty, 20);
            InitButtons(serverResponse.data);
            _loadingContainer.SetActive(false);
        }

        /// <summary>
        /// Calls the supplied request with the shared game id and returns null for a null response.
        /// Otherwise it splits the server game and returns the metadata as GameMetaData, which is
        /// null if the metadata is of another type.
        /// </summary>
        async System.Threading.Tasks.Task<DataStructures.GameMetaData> GetGame(Func<string, System.Threading.Tasks.Task<ServerResponse<ServerGame>>> requestMethod, SharedGameMeta sharedGameMeta)
        {
            ServerResponse<ServerGame> response = await requestMethod(sharedGameMeta.sharedGame);
            if (response == null) return null;
            response.data.Split(out DataStructures.AssetMetaData<DataStructures.Game> metaData, out DataStructures.Game game);
            return metaData as DataStructures.GameMetaData;
        }

        void InitButtons(SharedGameMeta[] allHomeGameData)
        {
            // The index is the game count clamped to the last entry. Zero to 3 games give 1, 4 or
            // 5 give 2, and 6 or more give 3.
            int i = Mathf.Clamp(allHomeGameData.Length, 0, _rowConstraints.Length - 1);
            _buttonGroup.constraintCount = _rowConstraints[i];
            foreach (SharedGameMeta gameData in allHomeGameData)
            {
                CreateButton(gameData);
            }
        }

        /// <summary>
        /// A game whose subject lowercases to "tutorial" goes under the tutorial container; all
        /// others go into the grid. The subject also becomes the button caption.
        /// </summary>
        void CreateButton(SharedGameMeta data)
        {
            // this logic could be moved into its own tutorial landing page. We're just keeping it here for clarity.
            Transform parent = (data.subject.ToLower() == "tutorial") ? _tutorialContainer : _buttonGroup.transform;
            GameObject button = Instantiate(_gameButtonPrefab, parent);
            GameDemoButton demoButton = button.GetComponent<GameDemoButton>();
            demoButton.Text = data.subject;
            // The lambda captures this call's data, so each button opens its own game.
            demoButton.OnClick += () => GameButtonClick(data);
        }

        /// <summary>
        /// The overlay stays up until BeginDemo hides it, or is hidden at once when no metadata
        /// comes back. The game id is recorded for error reports before the game opens.
        /// </summary>
        async void GameButtonClick(SharedGameMeta sharedMeta)
        {
            _loadingContainer.SetActive(true);
            var metaData = await GetGame(_playAndShareServices.Games.GetFullGameById, sharedMeta);
            if (metaData == null)
            {
                _loadingContainer.SetActive(false);
                return;
            }
            ErrorReporting.ExceptionHandler.LastKnownGameId = metaData.ServerId;
            BeginDemo(metaData);
            InitializeGameInfoDisplay(sharedMeta.subject, sharedMeta.title, sharedMeta.author);
        }

        void BeginDemo(DataStructures.GameMetaData metaData)
        {
            _gameplayController.OpenGame(metaData);
            _loadingContainer.SetActive(false);
        }

        void InitializeGameInfoDisplay(string subject, string title, string creator)
        {
            _gameSubjectText.SetText(subject);
            _gameTitleText.SetText("\"" + title + "\"");
            _gameCreatorText.SetText("by " + creator);
         
        }
        void EndDemo()
        {
            _gameplayController.ExitGame();
        }

        /// <summary>
        /// When a canvas camera is assigned, its object is switched along with the canvas.
        /// </summary>
        void EnableCanvas()
        {
            _demoCanvas.enabled = true;
            if(_demoCanvas.worldCamera != null)
            {
                _demoCanvas.worldCamera.gameObject.SetActive(true);
            }
        }
        void DisableCanvas()
        {
            _demoCanvas.enabled = false;
            if (_demoCanvas.worldCamera != null)
            {
                _demoCanvas.worldCamera.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Without a scene manager this only logs a warning. Otherwise it goes to Onboarding when
        /// the "hasSeenOnboarding" preference was never set, and to Home when it exists.
        /// </summary>
        void GoToPrevioiusScene()
        {
            if (BloxelsSceneManager.Instance != null)
            {
                if (!PlayerPrefs.HasKey("hasSeenOnboarding"))
                {
                    BloxelsSceneManager.Instance.GoTo(SceneName.Onboarding);
                }
                else
                {
                    BloxelsSceneManager.Instance.GoTo(SceneName.Home);
                }
            }
            else
            {
                Debug.LogWarning("Start from GameInit scene for this button to work");
            }
        }

    }
}
