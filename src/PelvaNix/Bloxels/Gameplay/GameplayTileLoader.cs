/*
 * Turns a game's block and midground maps into gameplay tile data and, on request, into live
 * entities. Each prefab is chosen by block color, engine type (platformer or top-down) and a
 * per-block configuration choice. SetGame must run first, because the engine type and asset
 * version come from the loaded game. GameplayTileData holds what a tile needs to be instantiated;
 * GameplayTile wraps a spawned entity, passes its unload back to the loader's unload action and
 * forwards hits to the sound manager. Moved action blocks and dropped jetpacks are registered
 * again as new tiles at the cell where they end up, so several tiles can share one coordinate.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
  public sealed class GameplayTileLoader : TileLoader<GameplayTileLoader.GameplayTile, GameplayTileLoader.GameplayTileData>
  {
    /// <summary>
    /// Links one spawned entity to its tile data for as long as the entity exists.
    /// </summary>
    public sealed class GameplayTile : ITile<GameplayTile>
    {
      private readonly GameplayTileData _tileData;
      public Entity entity;
      private Action<GameplayTile, bool> _unloadAction;

      public ITileData<GameplayTile> TileData => _tileData;

      /// <summary>
      /// The entity's live cell, floored from its current position. It can differ from
      /// LoadedCoordinate after the entity moves.
      /// </summary>
      public IntPoint2D CurrentCoordinate
      {
        get
        {
          var pos = entity.transform.localPosition;
          return new IntPoint2D(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
        }
      }

      public void Unload()
      {
        // Saving the last position first means a recreated entity spawns where this one was, not
        // at its starting cell.
        _tileData.unloadedLocalPosition = entity.transform.localPosition;
        ((IBloxelsEntity)entity).UninitializeEntity();
        UnityEngine.Object.Destroy(entity.gameObject);
      }

      public GameplayTile(GameplayTileData tileData, Entity entity, Action<GameplayTile, bool> unloadAction)
      {
        this.entity = entity;
        _unloadAction = unloadAction;
        _tileData = tileData;
        // The constructor subscribes to the unload and hit events, and HandleEntityUnloaded
        // removes both before calling back, so later unload events no longer reach this tile.
        entity.Load(tileData.LoadedCoordinate);
        entity.OnUnload += HandleEntityUnloaded;

        var soundManager = SingletonComponent<SoundManager>.Instance;
        entity.OnHit += soundManager.PlayEntityHitSound;
      }

      private void HandleEntityUnloaded(Entity e, IntPoint2D originalCoordinate, IntPoint2D currentCoordinate, bool permanent)
      {
        entity.OnUnload -= HandleEntityUnloaded;

        var soundManager = SingletonComponent<SoundManager>.Instance;
        entity.OnHit -= soundManager.PlayEntityHitSound;

        // The permanent flag is passed to the loader's unload action unchanged.
        _unloadAction(this, permanent);
      }
    }

    /// <summary>
    /// Blueprint for one cell: prefab, block and parent transform, plus the position used the next
    /// time the tile is spawned.
    /// </summary>
    public sealed class GameplayTileData : ITileData<GameplayTile>, ICoordinate
    {
      public readonly GameplayController Controller;
      public IntPoint2D LoadedCoordinate { get; set; }
      public GameObject Prefab { get; }
      public Vector3 unloadedLocalPosition;
      public readonly Block Block;
      private readonly Transform _tileWrapper;

      public GameplayTileData(GameObject prefab, GameplayController controller, Transform tileWrapper, IntPoint2D coordinate, Block block)
      {
        LoadedCoordinate = coordinate;
        // Defaults to the cell center, so coordinate (4, 2) gives (4.5, 2.5, 0).
        unloadedLocalPosition = new Vector3(LoadedCoordinate.x + .5f, LoadedCoordinate.y + .5f, 0f);
        Prefab = prefab;
        Controller = controller;
        _tileWrapper = tileWrapper;
        Block = block;
      }

      public GameplayTile CreateTile(Action<GameplayTile, bool> unloadAction, bool isMidground)
      {
        if (isMidground)
        {
          // Midground tiles are moved to z = 1, and the change stays in the stored position.
          unloadedLocalPosition = new Vector3(unloadedLocalPosition.x, unloadedLocalPosition.y, 1f);
        }

        // The entity is spawned under the tile wrapper at the stored position. Its data is
        // initialized with the block before the entity itself is initialized with the controller.
        IBlockEntity blockEntity = UnityEngine.Object.Instantiate(Prefab, unloadedLocalPosition, Quaternion.identity, _tileWrapper).GetComponent<IBlockEntity>();
        Entity entity = blockEntity as Entity;
        blockEntity.Data.Initialize(Block, entity);
        ((IBloxelsEntity)entity).InitializeEntity(Controller);
        return new GameplayTile(this, entity, unloadAction);
      }
    }

    /// <summary>
    /// Prefab tables indexed first by block color, then by configuration choice. The top-down table
    /// may be unset.
    /// </summary>
    [SerializeField]
    private GameplayTileConfigPrefabs _tilePrefabs = null;
    [SerializeField]
    private GameplayTileConfigPrefabs _topDownPrefabs = null;
    [SerializeField]
    private EntityTracker _entityTracker = null;

    private GameplayController _controller;

    private GameMetaData _loadedGameMeta;

    public GameSettings.Type CurrentEngineType => _loadedGameMeta.settings.EngineType;
    /// <summary>
    /// Numeric version of the build the game asset was made with. Character blocks from versions
    /// below 200 are upgraded in CreateTileDataFromBlock.
    /// </summary>
    private int _versionCode;

    protected override void OnEnable()
    {
      _entityTracker.OnActionBlockMoved += HandleActionBlockMoved;
    }

    protected override void OnDisable()
    {
      _entityTracker.OnActionBlockMoved -= HandleActionBlockMoved;
    }

    public void Initialize(GameplayController controller)
    {
      _controller = controller;
    }

    public void SetGame(GameMetaData gameMetaData)
    {
      // The version and metadata are stored before any tile data is built, because
      // CreateTileDataFromBlock reads both.
      _versionCode = DataStructures.Utilities.GetVersionCode(gameMetaData.asset.builtWithVersion);
      _loadedGameMeta = gameMetaData;
      InitializeBackingData(_loadedGameMeta.asset.Blocks);
      InitializeMidgroundData(_loadedGameMeta.asset.Midground);
    }

    /// <summary>
    /// Wraps each block in a one-element list, since a coordinate can later gain more tiles from
    /// drops.
    /// </summary>
    public void InitializeBackingData(System.Collections.Generic.Dictionary<IntPoint2D, Block> blocks)
    {
      System.Collections.Generic.Dictionary<IntPoint2D, System.Collections.Generic.List<GameplayTileData>> backingData = new System.Collections.Generic.Dictionary<IntPoint2D, System.Collections.Generic.List<GameplayTileData>>(blocks.Count);
      System.Collections.Generic.Dictionary<IntPoint2D, Block>.Enumerator enumerator = blocks.GetEnumerator();
      while (enumerator.MoveNext())
      {
        IntPoint2D key = enumerator.Current.Key;
        Block value = enumerator.Current.Value;

        System.Collections.Generic.List<GameplayTileData> list = new System.Collections.Generic.List<GameplayTileData>(1);
        list.Add(CreateTileDataFromBlock(key, value));
        backingData.Add(key, list);
      }
      SetBackingDataReference(backingData);
    }

    private GameplayTileData CreateTileDataFromBlock(IntPoint2D coordinate, Block block)
    {
      BlockColor blockColor = (BlockColor)block.blockColor;
      byte configChoice = 0;

      // The highest choice index this color has in each table. A missing top-down table counts as
      // 0.
      int platformerMaxChoice = _tilePrefabs.gameplayTilePrefabs[(int) blockColor].Length -1;
      int topDownMaxChoice = _topDownPrefabs != null ? _topDownPrefabs.gameplayTilePrefabs[(int) blockColor].Length -1 : 0;
      int maxChoice = CurrentEngineType == GameSettings.Type.Platformer ? platformerMaxChoice : topDownMaxChoice;

      if (block.configData != null)
      {
        configChoice = block.configData.choice;
      }

      if (blockColor == BlockColor.Character)
      {
        // Character blocks look up their asset by internal id in the game's decoration lookup.
        if (_loadedGameMeta.asset.AssetData.DecorationLookup.Assets.TryGetValue(block.InternalId, out Asset asset))
        {
          if (_versionCode < 200)
          {
            if (asset is Decoration decoration)
            {
              asset = new Character(decoration); //Force it to cast to a character
              _loadedGameMeta.asset.AssetData.DecorationLookup.Assets[block.InternalId] = asset;
            }

            block.Asset = asset;
            //Force jumpPower to its original characteristic behavior, even though they can't be changed from the editor anymore.
            if (configChoice == 1)
            {
              ((Character)asset).Config.jumpPower = CharacterConfig.JumpPower.JetPack;
            }
            else //Otherwise it will be the "None" configData which we'll treat as the "Single Jump" option
            {
              ((Character)asset).Config.jumpPower = CharacterConfig.JumpPower.Single;
            }
            //Characters are always gonna flip at this point which was the default behavior
            ((Character)asset).Config.jumpFX = CharacterConfig.JumpFX.Flip;
            //There were no health or speed options either, always default to:
            ((Character)asset).Config.health = 1;
            ((Character)asset).Config.speed = CharacterConfig.Speed.Speed1;
          }
          //If the character has a jetpack, prefab choice 1, because they are a jetpack jumper
          if (asset is Character character && character.Config.jumpPower == CharacterConfig.JumpPower.JetPack)
          {
            configChoice = 1;
          }

        }
      }

      // For example, a color with two prefabs has a maximum choice of 1, so a stored choice of 3
      // falls back to 0.
      if (configChoice > maxChoice) //if this choice doesn't have a prefab for the current engine, default to the first choice
      {
        configChoice = 0;
      }

      return new GameplayTileData(CurrentEngineType == GameSettings.Type.Platformer ? _tilePrefabs.gameplayTilePrefabs[(int)blockColor][configChoice] : _topDownPrefabs.gameplayTilePrefabs[(int)blockColor][configChoice], _controller, tileWrapper, coordinate, block);
    }

    private void InitializeMidgroundData(System.Collections.Generic.Dictionary<IntPoint2D, MidgroundTile> midground)
    {
      // Any exception is logged by its message only. In that case this call sets no midground
      // reference, and the game loads without midground tiles.
      try
      {
        // Midground keeps one tile per coordinate rather than a list.
        System.Collections.Generic.Dictionary<IntPoint2D, GameplayTileData> backingData = new System.Collections.Generic.Dictionary<IntPoint2D, GameplayTileData>(midground.Count);
        var enumerator = midground.GetEnumerator();
        while (enumerator.MoveNext())
        {
          IntPoint2D key = enumerator.Current.Key;
          MidgroundTile value = enumerator.Current.Value;
          backingData.Add(key, CreateMidground(key, value));
        }

        SetMidgroundReference(backingData);
      }
      catch (Exception e)
      {
        Debug.LogError(e.Message);
      }
    }

    private GameplayTileData CreateMidground(IntPoint2D coordinate, MidgroundTile midGround)
    {
      // Midground always uses prefab index 1 of the midground color.
      GameObject midGroundDecalPrefab = CurrentEngineType == GameSettings.Type.Platformer ? _tilePrefabs.gameplayTilePrefabs[(int)BlockColor.Midground][1] : _topDownPrefabs.gameplayTilePrefabs[(int)BlockColor.Midground][1];
      Block newBlock;
      Character character = midGround.Asset as Character;
      // A character is reduced to the decoration of its first non-empty state before it is wrapped
      // in a midground block.
      if (character != null)
      {
        character.GetFirstNonemptyState(out Decoration decoration, out var animState);
        newBlock = new Block((byte) BlockColor.Midground, decoration, null, null);
      }
      else
      {
        newBlock = new Block((byte)BlockColor.Midground, midGround.Asset, null, null);
      }

      return new GameplayTileData(midGroundDecalPrefab, _controller, tileWrapper, coordinate, newBlock);
    }

    /// <summary>
    /// Registers the moved entity itself as a new tile at the cell it now occupies. No new object
    /// is spawned.
    /// </summary>
    private void HandleActionBlockMoved(ActionEntity entity)
    {
      IntPoint2D coordinate = new IntPoint2D(Mathf.FloorToInt(entity.transform.localPosition.x), Mathf.FloorToInt(entity.transform.localPosition.y));
      GameplayTileData tileData = CreateTileDataFromBlock(coordinate, entity.Data.block);
      CreateTileFromDrop(entity, tileData);

    }

    public void HandleJetpackDrop(DynamicEntity player, Block jetpackBlock)
    {
      // Floors the player's position to find the drop cell.
      IntPoint2D coordinate = new IntPoint2D(Mathf.FloorToInt(player.transform.localPosition.x), Mathf.FloorToInt(player.transform.localPosition.y));
      GameplayTileData tileData = CreateTileDataFromBlock(coordinate, jetpackBlock);

      // The powerup spawns at the player's exact position under the player's parent, not at a cell
      // center.
      PowerupEntity powerupEntity = UnityEngine.Object.Instantiate(tileData.Prefab, player.transform.localPosition, Quaternion.identity, player.transform.parent).GetComponent<PowerupEntity>();
      powerupEntity.Data.Initialize(jetpackBlock, powerupEntity);
      powerupEntity.PowerupDropFx.Play();
      CreateTileFromDrop(powerupEntity, tileData);
    }

    /// <summary>
    /// The GameplayTile constructor calls Load on the existing entity with the new coordinate. The
    /// tile is appended to that cell's list, and the list is created if the cell had none.
    /// </summary>
    private void CreateTileFromDrop(Entity entity, GameplayTileData tileData)
    {
      GameplayTile newTile = new GameplayTile(tileData, entity, UnloadTile);
      if (!Tiles.TryGetValue(tileData.LoadedCoordinate, out var tileList))
      {
        tileList = new System.Collections.Generic.List<GameplayTile>(1);
        Tiles.Add(tileData.LoadedCoordinate, tileList);
      }
      tileList.Add(newTile);
    }
  }
}
