/*
 * Shows a map of the current game, with a hero image at the player's position and one marker per
 * end flag, and buttons that move the map's view. Initialize converts block coordinates to
 * anchored UI positions by dividing by 169 and scaling by the parent rect's size. It then sets the
 * title, initializes the InteractiveMap, sets up the share button only in the Gameplay scene, and
 * activates the object. The start and end-flag buttons replace the map's position function. Hide
 * deactivates the object and can also release the decorations and destroy the markers.
 */
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public class MapMenu : MonoBehaviour
    {
        [Space]
        [Header("Hero")]
        [SerializeField] private UIDecorationDisplay _startPositionHeroImage = default;
        [SerializeField] private UIDecorationDisplay _decorationDisplay = default;

        [Space]
        [Header("Buttons")]
        [SerializeField] private UIInteractable _startPointButton = default;
        [SerializeField] private UIInteractable _endFlagButton = default;
        [SerializeField] private PlayInfoButton _shareButton = default;
        [SerializeField] private CanvasGroupFadeTweenComponent _endFlagButtonFader = default;
        [SerializeField] private UINegativeShake _negativeFeedback = default;

        [Space]
        [Header("Map")]
        [SerializeField] private TextMeshProUGUI _gameTitle = default;
        [SerializeField] private InteractiveMap _map = default;
        [SerializeField] private GameObject _dopplerPrefab = default;
        [SerializeField] private RectTransform _dopplerContainer = default;

        private NotificationCenter Notifications => SingletonComponent<NotificationCenter>.Instance;
        private AppStateManager AppState => SingletonComponent<AppStateManager>.Instance;

        /// <summary>
        /// Filled in the order the end-flag dictionary enumerates, and this order sets the cycle
        /// order of the end-flag button.
        /// </summary>
        private IntPoint2D[] _endFlagPositions = default;
        /// <summary>
        /// Grows by one on each end-flag press, and is used modulo the array length.
        /// </summary>
        private int _currentEndFlagIndex = default;

        private Vector2 _currentPlayerPosition = default;

        private List<GameObject> _dopplerObjects = default;

        void OnEnable()
        {
            // Subscribed here and removed in OnDisable, so clicks only reach the handlers while
            // the component is enabled.
            _startPointButton.OnClick += HandleStartPositionButton;
            _endFlagButton.OnClick += HandleEndFlagButton;
        }

        void OnDisable()
        {
            _startPointButton.OnClick -= HandleStartPositionButton;
            _endFlagButton.OnClick -= HandleEndFlagButton;
        }

        public void Initialize(GameMetaData gameMeta, Character character, IntPoint2D currentPlayerCoordinate, System.Func<Vector2> getViewNormalizedPositionFunc)
        {
            Game game = gameMeta.asset;

            // Only x is offset by half a block: coordinate (3,7) becomes (3.5,7).
            _currentPlayerPosition = new Vector2(currentPlayerCoordinate.x + 0.5f, currentPlayerCoordinate.y);
            SetupEndFlagData(game.GetEndFlags());
            SetupHeroPlacement(character);
            _gameTitle.SetText(gameMeta.title, true);

            _map.Initialize(game, getViewNormalizedPositionFunc, SpriteProvider.Instance.SpawnGameMapSpriteObfuscated);
            // Re-enabling the component lets OnEnable attach the button handlers again if it had
            // been disabled.
            enabled = true;

            if(BloxelsSceneManager.CurrentScene == SceneName.Gameplay)
            {
                SharedGameMeta shareMeta = AppState.GetMetaForPlay();
                // The share metadata is read once here, and the lambda captures it for later
                // clicks.
                _shareButton.Init(() => Notifications.ShareGame(shareMeta.CoordinateString, shareMeta.title, Share.Type.GameplayPause));
            }
            else
            {
                _shareButton.gameObject.SetActive(false);
            }

            Show();
        }

        private void SetupEndFlagData(Dictionary<IntPoint2D, Block> endFlags)
        {
            _endFlagButtonFader.Initialize();
            _endFlagPositions = new IntPoint2D[endFlags.Count];

            // With no end flags, the negative shake is wired to the sound manager and the end-flag
            // button fades out; otherwise the button fades in.
            if (_endFlagPositions.Length == 0)
            {
                _negativeFeedback.Initialize(SingletonComponent<SoundManager>.Instance.PlaySound);
                _endFlagButtonFader.FadeOut(0.2f, 0f);
            }
            else
            {
                _endFlagButtonFader.FadeIn(0.2f, 0f);
            }

            Vector2 rect = _dopplerContainer.rect.size;
            _dopplerObjects = new List<GameObject>(_endFlagPositions.Length);
            
            int i = 0;
            foreach (KeyValuePair<IntPoint2D, Block> kvp in endFlags)
            {
                IntPoint2D blockLocation = kvp.Key;
                _endFlagPositions[i] = blockLocation;

                // Markers are offset by a quarter block down and left of the flag's coordinate,
                // while the view target in HandleEndFlagButton uses the block centre.
                Vector2 doppler = new Vector2(blockLocation.x - 0.25f, blockLocation.y - 0.25f);
                GameObject dopplerObject = Instantiate(_dopplerPrefab, _dopplerContainer);
                // Scale and position are reset after parenting, before the anchored position is
                // set below.
                dopplerObject.transform.localScale = Vector3.one;
                dopplerObject.transform.localPosition = Vector3.zero;
                _dopplerObjects.Add(dopplerObject);

                // Example: a flag at (20,40) becomes (19.75,39.75)/169, and each axis is then
                // multiplied by the container's width or height.
                Vector2 lerpToScreen = doppler / 169;
                lerpToScreen.Scale(rect);
                ((RectTransform)dopplerObject.transform).anchoredPosition = lerpToScreen;
                i++;
            }

            // Starts cycling from the first flag after each setup.
            _currentEndFlagIndex = 0;
        }

        private void SetupHeroPlacement(Character character)
        {
            // If the character has no non-empty state, the default character's first state is
            // shown instead.
            if(!character.GetFirstNonemptyState(out Decoration decoration, out Character.AnimationStates _))
            {
                DefaultAssets.Instance.DefaultCharacter.GetFirstNonemptyState(out decoration, out Character.AnimationStates _);
            }

            _decorationDisplay.Initialize(decoration, true);
            _startPositionHeroImage.Initialize(decoration, true);

            RectTransform parent = (RectTransform)_decorationDisplay.transform.parent;
            // Uses the same /169 scaling as the markers, relative to the hero display's parent
            // rect.
            Vector2 lerpToScreen = _currentPlayerPosition / 169;
            lerpToScreen.Scale(parent.rect.size);
            ((RectTransform)_decorationDisplay.transform).anchoredPosition = lerpToScreen;
        }

        public void Show()
        {
            gameObject.SetActive(true);;
        }

        public void Hide(bool clearSpritePool = true)
        {
            gameObject.SetActive(false);

            // Passing false keeps the decorations and markers alive, so a later Show displays them
            // unchanged.
            if(clearSpritePool)
            {
                _startPositionHeroImage.UnInitialize();
                _decorationDisplay.UnInitialize();
                foreach(GameObject dopplerObject in _dopplerObjects)
                {
                    Destroy(dopplerObject);
                }
            }
        }

        private void HandleStartPositionButton()
        {
            // Points the map at a fixed player position instead of the view function passed to
            // Initialize.
            _map.SetNormalizedPositionFunction(() => _currentPlayerPosition / 169f);
        }

        private void HandleEndFlagButton()
        {
            // Gives shake feedback when there are no flags to jump to.
            if(_endFlagPositions == null || _endFlagPositions.Length == 0)
            {
                _negativeFeedback.Play();
                return;
            }

            // Post-increment with modulo cycles through the flags: with 3 flags, presses pick
            // indices 0, 1, 2, 0, and so on.
            IntPoint2D nextFlag = _endFlagPositions[_currentEndFlagIndex++ % _endFlagPositions.Length];
            _map.SetNormalizedPositionFunction(() =>
            {
                // Adds half a block on both axes to centre the view on the flag block.
                return new Vector2(nextFlag.x + 0.5f, nextFlag.y + 0.5f) / 169;
            });
        }
    }
}
