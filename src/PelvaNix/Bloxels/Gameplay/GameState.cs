/*
 * Holds the session state of one game being played, as a ScriptableObject loaded lazily from
 * Resources and reached through a static instance. Gameplay code reports coins, items, doors and
 * jetpack changes into a running checkpoint record. SetCheckpoint snapshots that record, and
 * ResetForLastCheckpoint restores a fresh copy of the snapshot, so a restored record never shares
 * lists with the snapshot. It also tracks story entities in range, raising events when the first
 * arrives and the last leaves, and broadcasts pause, stop, end-screen and jetpack events to
 * listeners such as the charge meter. SetTileLoader must be called before push checks.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels.Gameplay
{
  [CreateAssetMenu(menuName = "PelvaNix/Bloxels/Gameplay/GameState")]
  public sealed class GameState : ScriptableObject
  {
    public delegate void HandleStoryEntityRegistration();
    public delegate void HandleJetpack(bool isPlayer, bool didPickup, bool hasPassive);
    public delegate void HandleGameStopped();
    public delegate void HandleEndScreen(byte choiceIndex);
    public delegate void HandleGamePause(bool isPaused);
    public event HandleStoryEntityRegistration OnFirstStoryEntityRegistered;
    public event HandleStoryEntityRegistration OnLastStoryEntityUnregistered;
    public event HandleJetpack OnJetpackStatus;
    public event HandleEndScreen OnEndScreen;
    public event HandleGameStopped OnGameStopped;
    public event HandleGamePause OnPause;

    /// <summary>
    /// Snapshot of player progress. The lists start with a small capacity to limit regrowth during
    /// play.
    /// </summary>
    public sealed class CheckpointData
    {
      private const int INITIAL_COIN_CAPACITY = 16;
      private const int INITIAL_ITEM_CAPACITY = 16;
      private const int INITIAL_DOOR_CAPACITY = 16;
      public Block jetpackBlock;
      public Block carryBlock;
      public Character character;
      public IntPoint2D checkpointLocation;
      public List<IntPoint2D> collectedCoins;
      public List<IntPoint2D> collectedItems;
      public List<string> collectedItemIds;
      public List<int> unlockedDoors;
      public float checkpointTime;

      public CheckpointData()
      {
        collectedCoins = new List<IntPoint2D>(INITIAL_COIN_CAPACITY);
        collectedItems = new List<IntPoint2D>(INITIAL_ITEM_CAPACITY);
        collectedItemIds = new List<string>(INITIAL_ITEM_CAPACITY);
        unlockedDoors = new List<int>(INITIAL_DOOR_CAPACITY);
      }

      /// <summary>
      /// Copies each list element by element into new lists, so changing the copy's lists leaves
      /// the source untouched. The blocks and the character are assigned as the same object
      /// references held by the source.
      /// </summary>
      public static CheckpointData CreateFrom(CheckpointData source)
      {
        CheckpointData checkpointData = new CheckpointData();
        checkpointData.jetpackBlock = source.jetpackBlock;
        checkpointData.carryBlock = source.carryBlock;
        checkpointData.character = source.character;
        checkpointData.checkpointLocation = source.checkpointLocation;
        checkpointData.checkpointTime = source.checkpointTime;

        checkpointData.collectedCoins = new List<IntPoint2D>();
        for (int i = 0; i < source.collectedCoins.Count; i++)
        {
          checkpointData.collectedCoins.Add(source.collectedCoins[i]);
        }

        checkpointData.collectedItems = new List<IntPoint2D>();
        for (int i = 0; i < source.collectedItems.Count; i++)
        {
          checkpointData.collectedItems.Add(source.collectedItems[i]);
        }

        checkpointData.collectedItemIds = new List<string>();
        for (int i = 0; i < source.collectedItemIds.Count; i++)
        {
          checkpointData.collectedItemIds.Add(source.collectedItemIds[i]);
        }

        checkpointData.unlockedDoors = new List<int>();
        for (int i = 0; i < source.unlockedDoors.Count; i++)
        {
          checkpointData.unlockedDoors.Add(source.unlockedDoors[i]);
        }

        return checkpointData;
      }
    }

    private static GameState _instance;
    public static GameState Instance
    {
      get
      {
        // The first access loads the asset. If Resources finds nothing, the result is null and the
        // next access tries again.
        if (_instance == null)
        {
          _instance = LoadStateFromResources();
        }
        return _instance;
      }
    }


    /// <summary>
    /// Story entities currently in range. Because this is a set, a duplicate registration neither
    /// adds a second entry nor raises the first-registered event again.
    /// </summary>
    private HashSet<StoryEntity> _talkingEntities = new HashSet<StoryEntity>();
    /// <summary>
    /// Grid cells whose one-time music triggers have already fired. Cleared whenever one-time
    /// states are reset.
    /// </summary>
    private HashSet<IntPoint2D> _usedOneTimeMusicTriggers = new HashSet<IntPoint2D>();
    [SerializeField]
    private TransformVariable _playerTransform = null;

    public Game CurrentGame { get; private set; }
    public GameMetaData CurrentMetaData { get; private set; }
    public WeatherFX CurrentWeather { get; set; }
    public CheckpointData LastCheckpointData { get; private set; }
    public CheckpointData CurrentCheckpointData { get; private set; }

    private GameplayTileLoader _loader;

    private static GameState LoadStateFromResources()
    {
      return Resources.Load<GameState>("ScriptableObjects/GameState");
    }

    /// <summary>
    /// Reset runs on both enable and disable, so no game, checkpoint or handler for the cleared
    /// events carries over between loads of the asset.
    /// </summary>
    private void OnEnable()
    {
      Reset();
    }

    private void OnDisable()
    {
      Reset();
    }

    public void Pause()
    {
      OnPause?.Invoke(true);
    }

    public void UnPause()
    {
      OnPause?.Invoke(false);
    }

    /// <summary>
    /// Drops subscribers to the stop, jetpack and story events but leaves OnEndScreen and OnPause
    /// handlers attached. The checkpoint record is replaced rather than nulled, so the Set methods
    /// that dereference it keep working.
    /// </summary>
    private void Reset()
    {
      CurrentGame = null;
      CurrentMetaData = null;
      OnGameStopped = null;
      OnJetpackStatus = null;
      OnFirstStoryEntityRegistered = null;
      OnLastStoryEntityUnregistered = null;
      _talkingEntities.Clear();
      _usedOneTimeMusicTriggers.Clear();
      CurrentCheckpointData = new CheckpointData();
    }

    public void RegisterCollectedCoin(IntPoint2D location)
    {
      // The null-conditional keeps these calls harmless when no record exists.
      CurrentCheckpointData?.collectedCoins.Add(location);
    }

    public void RegisterCollectedItem(IntPoint2D location, string itemID)
    {
      CurrentCheckpointData?.collectedItems.Add(location);
      CurrentCheckpointData?.collectedItemIds.Add(itemID);
    }

    /// <summary>
    /// List.Remove takes out only the first matching id, and the item's location stays in
    /// collectedItems.
    /// </summary>
    public void RegisterConsumedItem(string itemID)
    {
      CurrentCheckpointData?.collectedItemIds.Remove(itemID);
    }

    /// <summary>
    /// Returns true only the first time a door index is added. A repeat or a missing record gives
    /// false.
    /// </summary>
    public bool RegisterUnlockedDoor(int stateIndex)
    {
      if(CurrentCheckpointData != null)
      {
        if(!CurrentCheckpointData.unlockedDoors.Contains(stateIndex))
        {
          CurrentCheckpointData.unlockedDoors.Add(stateIndex);
          return true;
        }
      }

      return false;
    }
    
    public bool IsDoorUnlocked(int stateIndex)
    {
      if (CurrentCheckpointData == null)
      {
        return false;
      }
      return CurrentCheckpointData.unlockedDoors.Contains(stateIndex);
    }

    /// <summary>
    /// The event fires only on the change from zero to one entity. A duplicate add returns false
    /// from the set and raises nothing.
    /// </summary>
    public void RegisterStoryBlock(StoryEntity entity)
    {
      if (_talkingEntities.Add(entity) && _talkingEntities.Count == 1)
      {
        OnFirstStoryEntityRegistered?.Invoke();
      }
    }

    public void UnregisterStoryBlock(StoryEntity entity)
    {
      // Fires only when an actual removal leaves the set empty. Removing an unknown entity does
      // nothing.
      if (_talkingEntities.Remove(entity) && _talkingEntities.Count == 0)
      {
        OnLastStoryEntityUnregistered?.Invoke();
      }
    }

    private void UnregisterAllStoryBlocks()
    {
      // Iterates a copy because UnregisterStoryBlock removes entries from the set. The final
      // removal raises OnLastStoryEntityUnregistered exactly once.
      List<StoryEntity> copy = new List<StoryEntity>(_talkingEntities);
      for (int i = 0; i < copy.Count; i++)
      {
        StoryEntity story = copy[i];
        UnregisterStoryBlock(story);
      }
    }

    /// <summary>
    /// A cell with no tiles is free. Any orange, green or red tile among the tiles stacked there
    /// blocks the push.
    /// </summary>
    public bool CanPushBlockMoveTo(IntPoint2D target)
    {
      if(_loader.Tiles.TryGetValue(target, out List<GameplayTileLoader.GameplayTile> tiles))
      {
        for (int i = 0; i < tiles.Count; i++)
        {
          GameplayTileLoader.GameplayTileData tileData = (GameplayTileLoader.GameplayTileData) tiles[i].TileData;
          if((BlockColor) tileData.Block.blockColor == BlockColor.Orange || 
             (BlockColor) tileData.Block.blockColor == BlockColor.Green || 
             (BlockColor) tileData.Block.blockColor == BlockColor.Red)
          {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Throws when nothing is registered. Compares squared distances between local positions, so no
    /// square root is taken; on a tie the entity enumerated first is kept. The winner is
    /// unregistered, which may raise OnLastStoryEntityUnregistered before it is returned.
    /// </summary>
    public StoryEntity GetNearestStoryEntityAndUnregister()
    {
      if(_talkingEntities.Count == 0)
      {
        throw new System.Exception("Trying to talk to a story text entity, but there aren't any active.");
      }

      StoryEntity nearStoryEntity = null;
      float nearestMagnitude = float.PositiveInfinity;
      foreach (var entity in _talkingEntities)
      {
        float sqrMagnitude = (_playerTransform.Value.localPosition - entity.transform.localPosition).sqrMagnitude;
        if (sqrMagnitude < nearestMagnitude)
        {
          nearestMagnitude = sqrMagnitude;
          nearStoryEntity = entity;
        }
      }

      UnregisterStoryBlock(nearStoryEntity);

      return nearStoryEntity;
    }

    public void SetTileLoader(GameplayTileLoader loader)
    {
      _loader = loader;
    }

    public void SetPlayerTransform(Transform playerTransform)
    {
      _playerTransform.SetValue(playerTransform);
    }

    public void NotifyJetpackPickedUp(DynamicEntity entity, Block block)
    {

      // The block is stored in the checkpoint only when the entity is the player.
      if(HandleJetpackStatus(entity, true, false))
      {
        SetJetpackBlock(block);
      }
    }

    public void NotifyJetpackDropped(DynamicEntity entity)
    {
      if(HandleJetpackStatus(entity, false, false))
      {
        SetJetpackBlock(null);
      }
    }

    public void NotifyOnPassiveJetpackAdd(DynamicEntity entity)
    {
      HandleJetpackStatus(entity, false, false);
    }

    public void NotifyOnPassiveJetpackRemove(DynamicEntity entity)
    {
      HandleJetpackStatus(entity, false, true);
    }

    //Returns whether or not this was from the player
    private bool HandleJetpackStatus(DynamicEntity entity, bool didPickup, bool droppedPassive)
    {
      // The player is found by reference equality with the tracked transform. The third event
      // argument is true when the entity carries a passive jetpack (inactive children included)
      // and the caller is not removing it. Every call other than a pickup re-enables that passive
      // jetpack.
      bool isPlayer = (entity.transform == _playerTransform.Value);
      PassiveJetpack passiveJetpack = entity.GetComponentInChildren<PassiveJetpack>(true);
      OnJetpackStatus?.Invoke(isPlayer, didPickup, passiveJetpack != null && !droppedPassive);
      if (passiveJetpack != null && !didPickup)
      {
        passiveJetpack.Enable();
      }
      return isPlayer;
    }

    public void NotifyGameStopped()
    {
      OnGameStopped?.Invoke();
    }

    public void NotifyGameEnd(byte choiceIndex)
    {
      OnEndScreen?.Invoke(choiceIndex);
    }

    /// <summary>
    /// Clears only transient runtime state; checkpoint data and the current game are left as they
    /// are.
    /// </summary>
    public void ResetRuntimeState()
    {
      UnPause();
      UnregisterAllStoryBlocks();
      ClearOneTimeUserStates();
    }

    /// <summary>
    /// Order matters here. The fresh record gets the character before SetCheckpoint, so the first
    /// snapshot includes it and ResetForLastCheckpoint has a non-null source.
    /// </summary>
    public void ResetForNewGame(GameMetaData gameMetaData)
    {
      CurrentMetaData = gameMetaData;

      LastCheckpointData = null;
      CurrentCheckpointData = new CheckpointData();
      SetCurrentCharacter(CurrentMetaData.asset.AssetData.character);
      SetCheckpoint(CurrentMetaData.asset.playerStartCoordinate);

      ClearOneTimeUserStates();
    }

    /// <summary>
    /// Needs LastCheckpointData to be set, as ResetForNewGame does. All progress since the last
    /// checkpoint is discarded.
    /// </summary>
    public void ResetForLastCheckpoint()
    {
      CurrentCheckpointData = CheckpointData.CreateFrom(LastCheckpointData);
    }

    public void SetCheckpoint(UnityEngine.Vector3 entityPosition)
    {
      // Floors each axis to a grid cell, so (3.7, -0.2) becomes (3, -1).
      IntPoint2D checkpoint = new IntPoint2D(Mathf.FloorToInt(entityPosition.x), Mathf.FloorToInt(entityPosition.y));
      SetCheckpoint(checkpoint);
    }

    public void SetCurrentCharacter(Character character)
    {
      // Stored as a clone, so later changes to the passed object don't reach the checkpoint.
      CurrentCheckpointData.character = (character != null) ? character.Clone() : null;
    }

    public void SetCarryBlock(Block blockData)
    {
      CurrentCheckpointData.carryBlock = (blockData != null) ? blockData.Clone() : null;
    }

    public void SetJetpackBlock(Block blockData)
    {
      CurrentCheckpointData.jetpackBlock = (blockData != null) ? blockData.Clone() : null;
    }

    /// <summary>
    /// Stamps the location and the time, then snapshots the whole current record into
    /// LastCheckpointData.
    /// </summary>
    public void SetCheckpoint(IntPoint2D checkpointLocation)
    {
      CurrentCheckpointData.checkpointLocation = checkpointLocation;
      CurrentCheckpointData.checkpointTime = Timer.CurrentSeconds;
      LastCheckpointData = CheckpointData.CreateFrom(CurrentCheckpointData);
    }

    public void ClearOneTimeUserStates()
    {
      _usedOneTimeMusicTriggers.Clear();
    }

    public void SetUsedOneTimeMusicTrigger(IntPoint2D location)
    {
      _usedOneTimeMusicTriggers.Add(location);
    }

    public void SetUsedOneTimeMusicTrigger(UnityEngine.Vector3 entityLocalPosition)
    {
      IntPoint2D triggerLocation = new IntPoint2D(Mathf.FloorToInt(entityLocalPosition.x), Mathf.FloorToInt(entityLocalPosition.y));
      SetUsedOneTimeMusicTrigger(triggerLocation);
    }

    /// <summary>
    /// Uses the same flooring as the setter, so any position inside a cell matches that cell.
    /// </summary>
    public bool HasUsedOneTimeMusicTriggerAtLocation(UnityEngine.Vector3 entityLocalPosition)
    {
      IntPoint2D triggerLocation = new IntPoint2D(Mathf.FloorToInt(entityLocalPosition.x), Mathf.FloorToInt(entityLocalPosition.y));
      return _usedOneTimeMusicTriggers.Contains(triggerLocation);
    }
  }
}
