/*
 * Runs a gameplay scene whose game comes from the server. A pause button shows or hides a loader
 * panel, and the panel reports which game id to play. Picking a game stops any game already
 * running, then requests that game from the data service. On success the meta data is passed to
 * the gameplay controller and the music starts, and the loader closes if it is open. A failed
 * request shows a notification with the server's message. Event handlers are attached in OnEnable
 * and removed in OnDisable.
 */
using UnityEngine;

using PelvaNix;
using PelvaNix.Utilities;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Platformer2D;

namespace PelvaNix.Bloxels
{
    public class GameplaySceneController : MonoBehaviour, IHandleServerError
    {
        [SerializeField]
        private UIServerGameLoader _uiLoader;
        [SerializeField]
        private UIInteractable _pause;
        [SerializeField]
        private GameplayController _gameplay;
        [SerializeField]
        private float _gameplayOrthoSize;

        private string _gameId;
        private AssetManager _assetManager;
        private Game _currentGame;
        /// <summary>
        /// Paused here means the loader panel is visible. HandlePause is the only place that flips
        /// this flag.
        /// </summary>
        private bool _isPaused;

        public NotificationCenter Notifications { get { return NotificationCenter.Instance; } }

        private void Awake()
        {
            _assetManager = AssetManager.Instance;
        }

        private void OnEnable()
        {
            _pause.OnClick += HandlePause;
            _uiLoader.OnGameSelected += HandleGameSelected;
        }

        private void OnDisable()
        {
            _pause.OnClick -= HandlePause;
            _uiLoader.OnGameSelected -= HandleGameSelected;
        }

        private void Start()
        {
            // Starts with _isPaused false, so this first toggle pauses and opens the loader to
            // pick a game.
            HandlePause();
        }

        private void HandleGameSelected(string id)
        {
            _gameId = id;

            // A game already running is stopped first: music and looping sounds end, the player is
            // snapped to the nearest tile, and gameplay stops.
            if (_currentGame != null)
            {
                SoundManager.Instance.StopMusic();
                SoundManager.Instance.StopLoopingSound();
                _gameplay.SetPlayerPositionToNearestTile();
                _gameplay.Stop();
            }

            // The response arrives in a callback. The Game object from Split is not used;
            // InitializeGame takes the meta data cast to GameMetaData.
            ServicesManager.Instance.DataService.GetGameById(_gameId, (ServerGame serverGame) =>
            {
                AssetMetaData<Game> metaData;
                Game game;
                serverGame.Split(out metaData, out game);
                InitializeGame(metaData as GameMetaData);
            }, (ServerError error) =>
            {
                HandleServerErrorWithMessage(error, "Something went wrong, please try again or restart the app if it continues. \nError : " + error.message);
            });
        }

        private void InitializeGame(GameMetaData gameMeta)
        {
            // Keeping the current game makes the next selection stop it first.
            _currentGame = gameMeta.asset;

            // The ortho size is set before Play so the game starts with the configured camera
            // zoom.
            _gameplay.Camera.orthographicSize = _gameplayOrthoSize; 
            _gameplay.Play(gameMeta, null, null);

            _gameplay.ShowHUD(HUD.ElementType.GroupTopDownAll);

            SoundManager.Instance.PlayMusic(gameMeta.settings.GlobalMusic);

            // Closes the loader if it is still open so play can begin. When the loader is already
            // closed, the pause state is left alone.
            if (_isPaused) HandlePause();
        }

        private void HandlePause()
        {
            _isPaused = !_isPaused;
            _uiLoader.gameObject.SetActive(_isPaused);
        }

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
