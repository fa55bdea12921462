/*
 * Runs one play session of a loaded game: it spawns the player, points the camera, loads tiles,
 * resets inventory and HUD counters, and starts the gameplay update group. Play starts a fresh
 * run, ReplayFromCheckpoint rebuilds a run from the checkpoint data held by GameState, and Stop
 * tears either one down by destroying every object added under the world wrapper since OnEnable.
 * Player death, the end flag and jetpack drops reach this class as events from the player entity
 * and from GameState. Pause and Resume freeze and restore the player's collision, the gameplay
 * update group, GameState and the HUD timer together. Because Replay and ReplayFromCheckpoint call
 * Stop before rebuilding, the previous player and runtime objects are gone before new ones are
 * made.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using UnityEngine;
using UnityEngine.Events;
using PelvaNix.Bloxels.EduWebservice;


namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class GameplayController : MonoBehaviour
    {
        public readonly UnityEvent OnQuit = new UnityEvent();

        public const float COLLIDER_SCALE_X = 0.7f;
        public const float COLLIDER_SCALE_Y = 0.85f;

        public const float DEFAULT_ORTHO_SIZE = 5.5f;

        [SerializeField] private AssetBoundsCache _boundsCache;
        [SerializeField] private GameState _gameState;
        public GameState GameState => _gameState;

        [SerializeField] private GameObject _playerPrefab;
        [SerializeField] private GameObject _topDownPlayerPrefab;
        private DynamicEntity _playerEntity;
        public DynamicEntity PlayerEntity => _playerEntity;

        private Vector3 _playerDeathPosition;
        [SerializeField] private Transform _tempCameraTarget;
        [SerializeField] private HUD _hud;
        public HUD Hud => _hud;
        public StoryTextDisplay StoryTextBubble { get; private set; }
        public StoryTextDisplayController StoryController { get; private set; }

        [SerializeField] private PauseMenu _pauseMenu;

        [SerializeField] private Camera _endFlagEffectsCamera;
        [SerializeField] private Transform _endFlagEffectsContainer;
        [SerializeField] private GameObject[] _endFlagEffectsPrefabs;
        public Transform EndFlagEffectsContainer => _endFlagEffectsContainer;

        [SerializeField] private Inventory _inventory;

        [SerializeField] private GameplayTileLoader _tileLoader;
        public GameplayTileLoader TileLoader => _tileLoader;

        [SerializeField] private BackgroundRenderer _backgroundConroller;

        [SerializeField] private ProCamera2D _gameplayCamera;
        public Camera Camera => _gameplayCamera.GameCamera;

        [SerializeField] private Transform _worldWrapper;
        private int _originalWorldWrapperChildCount;

        public EntityMeshRenderer PlayerEntityMeshRenderer { get; private set; }

        [SerializeField] private StoryTextDisplay _storyTextBubble;
        [SerializeField] private StoryTextDisplayController _storyController;
        [SerializeField] private CharacterEntityAggroSystem _aggroSystem;
        public CharacterEntityAggroSystem AggroSystem => _aggroSystem;

        private List<GameObject> _cleanupList = new List<GameObject>(64);

        private int _totalCoins;
        public int TotalCoins => _totalCoins;

        #region Events

        public delegate void PlayerDeathHandler();

        public event PlayerDeathHandler OnPlayerDeath;

        public delegate void PlayerSpawnHandler();

        public event PlayerSpawnHandler OnPlayerSpawn;

        #endregion

        /// <summary>
        /// The serialized GameState reference is replaced by the shared GameState.Instance, so
        /// every handler below reads and writes that one shared object.
        /// </summary>
        private void Awake()
        {
            _gameState = GameState.Instance;

            StoryTextBubble = _storyTextBubble;
            StoryController = _storyController;
        }

        private void OnEnable()
        {
            // Records how many children the world wrapper has before play starts;
            // ClearAllRuntimeObjects keeps that many leading children and destroys every child
            // after them.
            _originalWorldWrapperChildCount = _worldWrapper.childCount;

            // Each subscription here has a matching removal in OnDisable, so a disabled controller
            // receives no jetpack or end-screen callbacks.
            _gameState.OnJetpackStatus += JetpackStatus;
            _gameState.OnEndScreen += HandleEndFlag;
        }

        private void OnDisable()
        {
            _gameState.OnJetpackStatus -= JetpackStatus;
            _gameState.OnEndScreen -= HandleEndFlag;
        }

        /// <summary>
        /// The choice byte indexes _endFlagEffectsPrefabs directly, so a value of 2 spawns the
        /// third prefab, and a value past the array's end throws IndexOutOfRangeException before
        /// any of the teardown below runs.
        /// </summary>
        private void HandleEndFlag(byte choice)
        {
            SingletonComponent<SoundManager>.Instance.StopMusic();

            Instantiate(_endFlagEffectsPrefabs[(int) choice], _endFlagEffectsContainer);
            _endFlagEffectsCamera.gameObject.SetActive(true);
            
            HideHUD();
            // Turning off the tile loader and the player entity leaves the world frozen behind the
            // end-flag effects; a null player, for example after death, is skipped.
            _tileLoader.enabled = false;

            if (_playerEntity != null)
            {
                _playerEntity.enabled = false;
                _playerEntity.DisableCollision();
            }
        }

        public void ShowHUD()
        {
            _hud.gameObject.SetActive(true);
        }

        /// <summary>
        /// Passes the element flags to the HUD before activating it.
        /// </summary>
        public void ShowHUD(HUD.ElementType activeElements)
        {
            SetUpHUD(activeElements);
            ShowHUD();
        }

        public void SetUpHUD(HUD.ElementType activeElements)
        {
            _hud.Initialize(activeElements, this);
        }

        public void HideHUD()
        {
            _hud.gameObject.SetActive(false);
        }

        public void ShowPauseMenu()
        {
            _pauseMenu.Open(_gameState, _gameState.CurrentCheckpointData.character);
        }

        /// <summary>
        /// Converts the camera's world position into the wrapper's local space and divides both
        /// axes by the same constant 169.
        /// </summary>
        public Vector2 GetNormalizedCameraPositionInWrapper()
        {
            var localPos = _worldWrapper.InverseTransformPoint(_gameplayCamera.transform.position);
            return new Vector2(localPos.x / 169, localPos.y / 169);
        }

        public void FadeBackgroundSideTiles(float alpha, float transitionDuration)
        {
            _backgroundConroller.FadeSides(alpha, transitionDuration);
        }

        /// <summary>
        /// When either coordinate is omitted, the player start comes from the asset and the camera
        /// start falls back to the player start. Every step is ordered: the player must exist
        /// before EnableCamera adds it as the camera target, and the tile loader is set up before
        /// InitWeather reads its XSpan.
        /// </summary>
        public void Play(
            GameMetaData gameMetaData,
            IntPoint2D? playerStartCoordinate = null,
            IntPoint2D? cameraStartCoordinate = null)
        {

            // The message service paused here is unpaused again only in Quit.
            ServicesManager.Instance.MessageService.Pause();
            var assetData = gameMetaData.asset;
            var engineType = gameMetaData.settings.EngineType;

            _tileLoader.Initialize(this);

            _inventory.Reset();
            _boundsCache.Reset();

            _aggroSystem.Clear();
            _aggroSystem.Enable();

            if (playerStartCoordinate == null)
            {
                playerStartCoordinate = assetData.playerStartCoordinate;
            }

            if (cameraStartCoordinate == null)
            {
                cameraStartCoordinate = playerStartCoordinate;
            }

            // The engine type picks the prefab: Platformer2D uses _playerPrefab and every other
            // type uses the top-down prefab. The spawn point passed is the asset's own start
            // coordinate.
            InstantiatePlayer(assetData.AssetData.character, assetData.playerStartCoordinate, 
                engineType == GameSettings.Type.Platformer2D ? _playerPrefab : _topDownPlayerPrefab);

            _gameplayCamera.ExclusiveTargetPosition = null;
            _gameplayCamera.RemoveAllCameraTargets();
            _gameplayCamera.gameObject.SetActive(true);
            EnableCamera();

            // Centres the camera on the tile and raises it by a third of a tile; for a start of
            // (4, 2) the camera moves to (4.5, 2.8333).
            _gameplayCamera.MoveCameraInstantlyToPosition(
                new Vector2(cameraStartCoordinate.Value.x + 0.5f,
                    cameraStartCoordinate.Value.y + 0.5f + 0.3333333f));

            // The tile loader's Awake is called by hand so it is set up again for each new game,
            // before SetGame, unload and an immediate load fill the view.
            _tileLoader.Awake();
            _tileLoader.SetGame(gameMetaData);
            _tileLoader.UnloadAllTiles(true);
            _tileLoader.LoadTilesImmediately();
            _tileLoader.enabled = true;

            _backgroundConroller.Initialize(assetData.AssetData.background);

            _gameState.ResetForNewGame(gameMetaData);

            // The coin total is counted once from the asset's coin blocks. ReplayFromCheckpoint
            // reuses it, so it stays valid only while the same game runs.
            _totalCoins = assetData.GetBlockCount(BlockType.Item, Specif.Coin);
            _hud.SetCoinsCounter(0, _totalCoins);
            // Each counter is zeroed in the HUD and cleared in the inventory before a listener is
            // registered, so later pickups update the HUD. HUD slots 0 to 3 map to KeyA to KeyD.
            _inventory.ClearItem("Coin");
            _inventory.RegisterListener("Coin", (coins, asset) =>
            {
                _hud.SetCoinsCounter(coins, _totalCoins);
            });

            _hud.SetItemCounter(0, 0);
            _inventory.ClearItem(Inventory.ItemID.KeyA);
            _inventory.RegisterListener(Inventory.ItemID.KeyA, (count, asset) =>
            {
                _hud.SetItemCounter(0, count, asset);
            });

            _hud.SetItemCounter(1, 0);
            _inventory.ClearItem(Inventory.ItemID.KeyB);
            _inventory.RegisterListener(Inventory.ItemID.KeyB, (count, asset) =>
            {
                _hud.SetItemCounter(1, count, asset);
            });

            _hud.SetItemCounter(2, 0);
            _inventory.ClearItem(Inventory.ItemID.KeyC);
            _inventory.RegisterListener(Inventory.ItemID.KeyC, (count, asset) =>
            {
                _hud.SetItemCounter(2, count, asset);
            });

            _hud.SetItemCounter(3, 0);
            _inventory.ClearItem(Inventory.ItemID.KeyD);
            _inventory.RegisterListener(Inventory.ItemID.KeyD, (count, asset) =>
            {
                _hud.SetItemCounter(3, count, asset);
            });

            _hud.ResetTimer();
            _hud.ResumeTimer();

            StoryTextBubble.Deactivate();
            StoryController.Hide();

            ((PlayerEntity) _playerEntity).InitWeather(_tileLoader.XSpan);

            // Re-enables the gameplay update group, which a Pause before a restart may have left
            // disabled.
            RestoreUpdateLoops();
        }

        public void Replay()
        {
            // Does nothing when no game asset has been played yet; otherwise tears down and
            // restarts from the asset's start, not from a checkpoint.
            if (_gameState.CurrentMetaData.asset == null) return;
            Stop(); 
            Play(_gameState.CurrentMetaData);
        }

        /// <summary>
        /// Stop runs first, so the old player and runtime objects are destroyed before GameState is
        /// rolled back and the checkpoint's player, carried items and collected pickups are
        /// rebuilt.
        /// </summary>
        public void ReplayFromCheckpoint()
        {
            Stop();

            _gameState.ResetForLastCheckpoint();
            _boundsCache.Reset();

            _aggroSystem.Clear();
            _aggroSystem.Enable();

            var playerStartCoordinate = _gameState.CurrentCheckpointData.checkpointLocation;

            var engineType = _gameState.CurrentMetaData.settings.EngineType;
            // The checkpoint's character is spawned at the checkpoint location, not at the asset's
            // start.
            InstantiatePlayer(_gameState.CurrentCheckpointData.character, playerStartCoordinate,
                engineType == GameSettings.Type.Platformer2D ? _playerPrefab : _topDownPlayerPrefab);

            // A jetpack held at the checkpoint is recreated on the new player, and GameState is
            // told the player picked it up again.
            var jetpackBlock = _gameState.CurrentCheckpointData.jetpackBlock;
            if (jetpackBlock != null)
            {
                PrefabFactory.CreateJetpack(_playerEntity);
                _gameState.NotifyJetpackPickedUp(_playerEntity, jetpackBlock);
            }

            var carryBlock = _gameState.CurrentCheckpointData.carryBlock;
            if (carryBlock != null)
            {
                // The pickup controller is looked up including inactive children so that a carried
                // block is restored even when that child is disabled.
                _playerEntity.GetComponentInChildren<EntityPickupController>(true).TryCarry(carryBlock);
            }

            _gameplayCamera.ExclusiveTargetPosition = null;
            _gameplayCamera.RemoveAllCameraTargets();
            _gameplayCamera.AddCameraTarget(_playerEntity.transform, 1.0f, 1.0f, 0, Vector2.zero);
            _gameplayCamera.gameObject.SetActive(true);
            EnableCamera();

            _gameplayCamera.MoveCameraInstantlyToPosition(
                new Vector2(playerStartCoordinate.x + 0.5f,
                    playerStartCoordinate.y + 0.5f + 0.3333333f));

            // The inventory is rebuilt from checkpoint data: the coin count is set from the
            // collected coin locations, and each collected item id adds one unit.
            _inventory.ClearAllItems();
            _inventory.SetItemCount("Coin",
                _gameState.CurrentCheckpointData.collectedCoins.Count);
            for (int i = 0; i < _gameState.CurrentCheckpointData.collectedItemIds.Count; ++i)
            {
                _inventory.AddItem(_gameState.CurrentCheckpointData.collectedItemIds[i], 1);
            }

            _tileLoader.Awake();
            _tileLoader.UnloadAllTiles(true);
            // Collected coins and items are cleared from the loaded data after SetGame and before
            // LoadTilesImmediately, so those pickups are not loaded again.
            _tileLoader.SetGame(_gameState.CurrentMetaData);

            _tileLoader.ClearDataAndTilesAtLocations(_gameState.CurrentCheckpointData.collectedCoins);
            _tileLoader.ClearDataAndTilesAtLocations(_gameState.CurrentCheckpointData.collectedItems);
            _tileLoader.LoadTilesImmediately();
            _tileLoader.enabled = true;

            // HUD counters are read back from the rebuilt inventory instead of being zeroed, and
            // the timer resumes from the checkpoint time.
            _hud.SetCoinsCounter(_gameState.CurrentCheckpointData.collectedCoins.Count, _totalCoins);
            _hud.SetItemCounter(0, _inventory.CheckInventory(Inventory.ItemID.KeyA),
                _inventory.GetItemAsset(Inventory.ItemID.KeyA));
            _hud.SetItemCounter(1, _inventory.CheckInventory(Inventory.ItemID.KeyB),
                _inventory.GetItemAsset(Inventory.ItemID.KeyB));
            _hud.SetItemCounter(2, _inventory.CheckInventory(Inventory.ItemID.KeyC),
                _inventory.GetItemAsset(Inventory.ItemID.KeyC));
            _hud.SetItemCounter(3, _inventory.CheckInventory(Inventory.ItemID.KeyD),
                _inventory.GetItemAsset(Inventory.ItemID.KeyD));

            _hud.SetTimer(_gameState.CurrentCheckpointData.checkpointTime);
            _hud.ResumeTimer();

            StoryTextBubble.Deactivate();
            StoryController.Hide();

            ((PlayerEntity) _playerEntity).InitWeather(_tileLoader.XSpan);

            RestoreUpdateLoops();
        }

        /// <summary>
        /// Falls back to the default character when the given one is empty. OnPlayerSpawn fires
        /// before the new entity is created, so listeners still see the previous _playerEntity
        /// reference.
        /// </summary>
        private void InstantiatePlayer(Character characterAsset, IntPoint2D playerStartCoordinate, GameObject prefab)
        {
            //Set the playerEntity to a default character if the character in the map is empty.
            if (characterAsset.IsEmpty())
            {
                characterAsset = DefaultAssets.Instance.DefaultCharacter;
            }

            OnPlayerSpawn?.Invoke();

            // The tile coordinate is offset to the tile centre in wrapper space, then converted to
            // world space; tile (4, 2) spawns at local (4.5, 2.5).
            var spawnCoord = new Vector3(playerStartCoordinate.x + 0.5f, playerStartCoordinate.y + 0.5f, 0.0f);
            _playerEntity = Instantiate(prefab, /* playerPrefabToCreate */
                _worldWrapper.TransformPoint(spawnCoord), Quaternion.identity, _worldWrapper).GetComponent<DynamicEntity>();

            ((CharacterEntity) _playerEntity).Initialize(characterAsset);
            PlayerEntityMeshRenderer = _playerEntity.GetComponentInChildren<EntityMeshRenderer>(true);
            PlayerEntityMeshRenderer.SetAsset(characterAsset);
            ((IBloxelsEntity) _playerEntity).InitializeEntity(this);

            (_playerEntity.RendererComponent as DynamicEntityRenderer).Initialize(!characterAsset.States[(int)CharacterConfig.ActionState.DOUBLE_JUMP].IsEmpty());

            // Death is routed to HandlePlayerDeath, and each hit plays the hit sound.
            _playerEntity.OnKill += HandlePlayerDeath;
            _playerEntity.OnHit += SingletonComponent<SoundManager>.Instance.PlayEntityHitSound;

            // GameState gets the new player transform and the tile loader. ClearAllRuntimeObjects
            // sets both back to null.
            _gameState.SetPlayerTransform(_playerEntity.transform);
            _gameState.SetTileLoader(_tileLoader);
        }

        public void DisableCamera()
        {
            _gameplayCamera.RemoveAllCameraTargets();
            _gameplayCamera.enabled = false;
        }

        /// <summary>
        /// ResetExtensions runs before the player is added as the only target, so _playerEntity
        /// must already exist when this is called.
        /// </summary>
        public void EnableCamera()
        {
            _gameplayCamera.enabled = true;
            _gameplayCamera.ResetExtensions();
            _gameplayCamera.AddCameraTarget(_playerEntity.transform, 1.0f, 1.0f, 0, Vector2.zero);
        }

        public void SetCameraPositionRelativeToPlayer(Vector2 offset)
        {
            _gameplayCamera.MoveCameraInstantlyToPosition((Vector2) _playerEntity.transform.position + offset);
        }

        public Vector3 GetPlayerLocalPosition()
        {
            if (_playerEntity != null)
            {
                return _playerEntity.transform.localPosition;
            }
            
            return Vector3.zero;
        }

        public Vector3 GetLastGroundedPlayerPosition()
        {
            // When no player exists, for example after HandlePlayerDeath destroyed it, the last
            // death position is returned.
            var bestPosition = _playerDeathPosition;

            if (_playerEntity != null)
            {
                // Returns whichever of the current position and the last grounded position is
                // higher in y. While the player is airborne above solid ground this yields the
                // current spot; after a fall below it, the ground spot.
                bestPosition = _playerEntity.transform.localPosition.y < _playerEntity.LastGroundedPosition.y
                    ? _playerEntity.LastGroundedPosition
                    : _playerEntity.transform.localPosition;
            }

            return bestPosition;
        }

        /// <summary>
        /// Each axis is floored, so a position of (3.7, -0.2) becomes the tile (3, -1) and negative
        /// values round down, not toward zero.
        /// </summary>
        public IntPoint2D GetCurrentPlayerCoordinate()
        {
            var playerPos = GetLastGroundedPlayerPosition();
            return new IntPoint2D(Mathf.FloorToInt(playerPos.x), Mathf.FloorToInt(playerPos.y));
        }

        public void SetPlayerVisible()
        {
            _playerEntity?.RendererComponent.SetVisible();
        }

        public void SetPlayerInvisible()
        {
            _playerEntity?.RendererComponent.SetInvisible();
        }
        
        /// <summary>
        /// The entity is disabled before its local position is snapped, so it does not keep moving
        /// away from the new spot.
        /// </summary>
        public void SetPlayerPositionToNearestTile()
        {
            if (_playerEntity == null)
            {
                return;
            }
            
            _playerEntity.enabled = false;

            var pos = _playerEntity.transform.localPosition;
            pos.Floor();
            
            _playerEntity.SetPostion(pos);
        }
        
        /// <summary>
        /// Each missing dependency is reported and the method returns without pausing anything. The
        /// player's collision, the update group, GameState and the HUD timer are then paused
        /// together.
        /// </summary>
        public void Pause()
        {
            if (_playerEntity == null)
            {
                ExceptionHandler.Instance.PreemptiveReport("Gameplay pause but player entity is null");
                return;
            }

            if (_gameState == null)
            {
                ExceptionHandler.Instance.PreemptiveReport("Gameplay pause but game state is null");
                return;
            }

            if (_hud == null)
            {
                ExceptionHandler.Instance.PreemptiveReport("Gameplay pause but hud is null");
                return;
            }

            _playerEntity.DisableCollision();
            PauseUpdateLoops();

            _gameState.Pause();
            _hud.PauseTimer();
        }

        /// <summary>
        /// Resume undoes each step of Pause in the same order.
        /// </summary>
        public void Resume()
        {
            _playerEntity.EnableCollision();
            RestoreUpdateLoops();

            _gameState.UnPause();
            _hud.ResumeTimer();
        }

        private void PauseUpdateLoops()
        {
            SingletonComponent<UpdateManager>.Instance.DisableGameplayGroup();
        }

        private void RestoreUpdateLoops()
        {
            SingletonComponent<UpdateManager>.Instance.EnableGameplayGroup();
        }

        /// <summary>
        /// Resets runtime state and raises OnQuit, then unpauses the message service that Play
        /// paused.
        /// </summary>
        public void Quit()
        {
            _gameState.ResetRuntimeState();
            OnQuit?.Invoke();
            ServicesManager.Instance.MessageService.UnPause();
        }

        /// <summary>
        /// Stop runs at the start of both replays and leaves the gameplay group enabled even after
        /// a Pause. Both cameras are deactivated until the next Play or replay turns the gameplay
        /// camera back on.
        /// </summary>
        public void Stop()
        {
            _gameState.ResetRuntimeState();
            _gameState.NotifyGameStopped();

            _tileLoader.enabled = false;
            _tileLoader.Clear();

            _aggroSystem.Clear();
            _aggroSystem.Disable();

            ClearAllRuntimeObjects();

           _gameplayCamera.gameObject.SetActive(false);
           _endFlagEffectsCamera.gameObject.SetActive(false);
            
            RestoreUpdateLoops();
        }

        /// <summary>
        /// GameState loses its player and tile loader references even when the player was already
        /// destroyed.
        /// </summary>
        private void ClearAllRuntimeObjects()
        {
            if (_playerEntity != null)
            {
                Destroy(_playerEntity.gameObject);
            }
            
            _gameState.SetPlayerTransform(null);
            _gameState.SetTileLoader(null);

            foreach (Transform effectsTransform in _endFlagEffectsContainer)
            {
                Destroy(effectsTransform.gameObject);
            }

            // Children whose index reaches the count recorded in OnEnable are added at runtime;
            // for a recorded count of 3, the fourth child and every later one are destroyed. They
            // are collected into _cleanupList first and destroyed after the loop, then the list is
            // emptied for reuse.
            int count = 0;
            foreach (Transform tileTransform in _worldWrapper)
            {
                if (count++ >= _originalWorldWrapperChildCount)
                {
                    _cleanupList.Add(tileTransform.gameObject);
                }
            }

            foreach (var cleanUpTarget in _cleanupList)
            {
                Destroy(cleanUpTarget);
            }
            _cleanupList.Clear();
        }

        /// <summary>
        /// Only a player drop (isPlayer true, didPickup false) with a jetpack block recorded at the
        /// checkpoint hands that block to the tile loader. Pickups and non-player events are
        /// ignored.
        /// </summary>
        private void JetpackStatus(bool isPlayer, bool didPickup, bool hasPassive)
        {   
            if (isPlayer && !didPickup)
            {
                var jetpackBlock = _gameState.CurrentCheckpointData.jetpackBlock;
                if (jetpackBlock != null)
                {
                    _tileLoader.HandleJetpackDrop(_playerEntity, jetpackBlock);
                }
            }
        }

        /// <summary>
        /// The camera is moved onto a temporary target at the death spot so it stays there once the
        /// player object is destroyed below. The death position is stored for
        /// GetLastGroundedPlayerPosition.
        /// </summary>
        private void HandlePlayerDeath(Entity playerEntity)
        {
            _hud.PauseTimer();
			
            _gameplayCamera.RemoveAllCameraTargets();
            _tempCameraTarget.localPosition = playerEntity.transform.localPosition;
            _gameplayCamera.AddCameraTarget(_tempCameraTarget, 1.0f, 1.0f, 0, Vector2.zero);

            _playerDeathPosition = playerEntity.transform.localPosition;
            ((IBloxelsEntity) _playerEntity).UninitializeEntity();

            // OnPlayerDeath fires before Destroy, so listeners can still read the dying entity.
            OnPlayerDeath?.Invoke();

            // Looping sounds stop, and the story bubble and story controller are hidden, so
            // nothing from the dead player's run stays on screen.
            Destroy(playerEntity.gameObject);
            SingletonComponent<SoundManager>.Instance.StopLoopingSound();

            StoryTextBubble.Deactivate();
            StoryController.Hide();
        }

        /// <summary>
        /// Stops the music before playing the death jingle so the two do not overlap.
        /// </summary>
        public void PlayDeathJingle()
        {
            var audioManager = SingletonComponent<SoundManager>.Instance;
            audioManager.StopMusic();
            audioManager.PlaySound(audioManager.playerDeathJingle);
        }

        /// <summary>
        /// Does nothing without a player; otherwise stops its updates and collision without
        /// destroying it.
        /// </summary>
        public void FreezePlayer()
        {
            if (_playerEntity == null)
                return;

            _playerEntity.enabled = false;
            _playerEntity.DisableCollision();
        }
    }
}
