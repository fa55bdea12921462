/*
 * Streams tiles in and out around a target transform. Tile data waits in two dictionaries keyed by
 * grid coordinate: backing data holds a list per coordinate, and midground data holds one entry
 * per coordinate. Each Update floors the target's local position to a center. Every few frames it
 * scans loaded tiles and unloads any outside the unload span. On frames without unloading, it
 * turns data found at the search offsets around the center into tiles, up to a buffer size per
 * frame. Loading removes a data entry, and non-permanent unloading writes the data back under the
 * tile's current coordinate. Awake must run before any other member, because it builds the
 * dictionaries and buffers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
    [Serializable]
    public abstract class TileLoader<Tile, TileData> : MonoBehaviour where Tile : class, ITile<Tile> where TileData : class, ITileData<Tile>
    {
        [SerializeField]
        protected Transform loadingTargetTransform;

        public Transform LoadingTargetTransform { get { return loadingTargetTransform; } }

        [SerializeField]
        protected Transform tileWrapper;

        public Transform Wrapper { get { return tileWrapper; } }

        // The loaded tiles, sorted into coordinate chunks, where each chunk is a grid of tiles that have been created, loaded, and inactive-- using memory, CPU time, but not GPU time.
        private Dictionary<IntPoint2D, List<Tile>> _tiles;

        /// <summary>
        /// Exposes the live dictionary itself; callers that modify it bypass the loader's
        /// bookkeeping.
        /// </summary>
        public Dictionary<IntPoint2D, List<Tile>> Tiles { get { return _tiles; } }

        // we store static midgrounds IN ADDITION TO backing data
        private Dictionary<IntPoint2D, Tile> _midgroundTiles;
        public Dictionary<IntPoint2D, Tile> MidgroundTiles { get { return _midgroundTiles; } }
        /// <summary>
        /// These four fixed-size buffers are filled up to their _num counters and reused from frame
        /// to frame; entries past a counter are stale.
        /// </summary>
        private List<TileData>[] _tileDataToLoad;
        private List<Tile>[] _tilesToUnload;
        private TileData[] _midgroundTilesToLoad;
        private Tile[] _midgroundTilesToUnload;

        // Our own dictionaries refer to tile data in sections of four; when search radius requires 3x3 blocks, we must search within each of the four sections for an array of TileData
        private Dictionary<IntPoint2D, List<TileData>> _backingData;
        protected Dictionary<IntPoint2D, List<TileData>> BackingData { get { return _backingData; } }
        private Dictionary<IntPoint2D, TileData> _midgroundData;
        protected Dictionary<IntPoint2D, TileData> MidgroundData { get { return _midgroundData; } }
        /// <summary>
        /// Counts Update calls since the last unload scan.
        /// </summary>
        private int _tileUnloadFrameCounter;
        [SerializeField]
        private int _tileUnloadFrameInterval;

        private int _numTilesToLoad;
        private int _numMidgroundsToLoad;
        /// <summary>
        /// These counters hold scan results from FindTilesToUnload until UnloadOutOfRangeTiles
        /// consumes them and resets them to zero.
        /// </summary>
        private int _numCoordinatesToUnload;
        private int _numMidgroundCoordinatesToUnload;

        // If more data chunks than this in buffer, will stop searching for more.
        [SerializeField]
        private int _loadBufferSize;
        /// <summary>
        /// Both buffer sizes are read once in Awake; changing them later does not resize the
        /// buffers.
        /// </summary>
        [SerializeField]
        private int _unloadBufferSize;

        // Ideally, minimum 3x3 to accomodate loading half off-screen in different directions on the fly-- ideally 5x5 to easily allow zooming with a 2x, 4x, etc... etc.
        [SerializeField]
        private int _unloadTileSpanX;
        [SerializeField]
        private int _unloadTileSpanY;

        // An optimization, caching in order to prevent divisions during range calculations
        private float _unloadTileHalfSpanX;
        /// <summary>
        /// A coordinate is out of range when its distance from the center reaches the half span.
        /// For example, span 5 gives 2.5 and keeps offsets -2..2, while span 4 gives 2 and keeps
        /// only -1..1.
        /// </summary>
        private float _unloadTileHalfSpanY;

        // The number of tile spaces we will check, centered around our current tile coordinate, to determine which coordinates' worth of tiles need to be loaded
        [SerializeField]
        private int _tileSpanX;

        [SerializeField]
        private int _tileSpanY;

        public int XSpan { get { return _tileSpanX; } }
        public int YSpan { get { return _tileSpanY; } }

        // The minimum and maximum offsets for coordinates we will load
        private IntPoint2D _loadOffsetMin;
        /// <summary>
        /// For span 5: oddXOffsetValue is 0 and maxSearchSideX is 2, giving min -2 and max 2. For
        /// span 4: the offset is 1, giving min -1 and max 2. LoadTilesImmediately treats max as
        /// exclusive.
        /// </summary>
        private IntPoint2D _loadOffsetMax;

        // Tile Search Order
        [SerializeField]
        private int _tileSearchOffsetX;
        [SerializeField]
        private int _tileSearchOffsetY;
        /// <summary>
        /// Holds one offset per cell of the span grid: i - floor(span/2) + search offset. For
        /// example, span 3 with offset 0 gives -1, 0 and 1. The array is sorted once in Awake.
        /// </summary>
        private IntPoint2D[] _tileSearchOffsets;

        private IntPoint2D _boundsCenter;

        private bool _initialized;

        public virtual void Awake()
        {
            // Awake is public and virtual, so this guard turns repeat calls into no-ops and keeps
            // the dictionaries and buffers from being rebuilt.
            if (_initialized)
                return;

            _tiles = new Dictionary<IntPoint2D, List<Tile>>(512);
            _midgroundTiles = new Dictionary<IntPoint2D, Tile>(512);

            _backingData = new Dictionary<IntPoint2D, List<TileData>>();
            _midgroundData = new Dictionary<IntPoint2D, TileData>();

            _tileDataToLoad = new List<TileData>[_loadBufferSize];
            _midgroundTilesToLoad = new TileData[_loadBufferSize];


            int oddXOffsetValue = (_tileSpanX % 2 == 0) ? 1 : 0;
            int oddYOffsetValue = (_tileSpanY % 2 == 0) ? 1 : 0;

            int maxSearchSideX = Mathf.FloorToInt(_tileSpanX * 0.5f);
            int maxSearchSideY = Mathf.FloorToInt(_tileSpanY * 0.5f);

            _loadOffsetMin = new IntPoint2D(-maxSearchSideX + oddXOffsetValue, -maxSearchSideY + oddYOffsetValue);
            _loadOffsetMax = new IntPoint2D(maxSearchSideX, maxSearchSideY);


            _tilesToUnload = new List<Tile>[_unloadBufferSize];
            _midgroundTilesToUnload = new Tile[_unloadBufferSize];

            _unloadTileHalfSpanX = _unloadTileSpanX * 0.5f;
            _unloadTileHalfSpanY = _unloadTileSpanY * 0.5f;

            _tileSearchOffsets = new IntPoint2D[_tileSpanX * _tileSpanY];
            
            for (int j = 0, tileArrayIndex = 0; j < _tileSpanY; j++)
            {
                for (int i = 0; i < _tileSpanX; i++)
                    _tileSearchOffsets[tileArrayIndex++] = new IntPoint2D(i - Mathf.FloorToInt(_tileSpanX * 0.5f) + _tileSearchOffsetX, j - Mathf.FloorToInt(_tileSpanY * 0.5f) + _tileSearchOffsetY);
            }

            // Sorting with IntPoint2D.CompareDistanceToOriginBottomFirst fixes the order
            // FindTilesToLoad visits offsets in. That order decides which coordinates get into the
            // load buffer when it fills.
            Array.Sort(_tileSearchOffsets, (IntPoint2D s1, IntPoint2D s2) => 
            {
                return s1.CompareDistanceToOriginBottomFirst(s2);
            });

            _initialized = true;
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
            // Drops the tile references left in the shared copy buffer.
            Array.Clear(_tileListBuffer, 0, _tileListBuffer.Length);
        }

        private void Update()
        {
            CalculateBoundsCenter();

            // Unloading and loading never share a frame: a scan that finds anything spends that
            // frame unloading, and streaming waits for the next frame.
            if (FindTilesToUnload())
            {
                UnloadOutOfRangeTiles();
            } else
            {
                ProcessStreaming();
            }
        }

        private void CalculateBoundsCenter()
        {
            // Flooring rounds negative positions downward. For example, local position (2.7, -0.3)
            // gives center (2, -1).
            _boundsCenter = new IntPoint2D(Mathf.FloorToInt(LoadingTargetTransform.localPosition.x), Mathf.FloorToInt(LoadingTargetTransform.localPosition.y));
        }

        public void ProcessStreaming()
        {
            FindTilesToLoad();
            LoadAndRenderTiles();
        }

        /// <summary>
        /// Each dictionary is searched separately with its own counter, capped at _loadBufferSize.
        /// Counters are reset only by LoadAndRenderTiles, and loaded data is removed from its
        /// dictionary, so the same coordinate is not picked up again.
        /// </summary>
        private void FindTilesToLoad()
        {
            // Cycle through the search positions in order of distance to origin.
            for (int i = 0; i < _tileSearchOffsets.Length && _numMidgroundsToLoad < _loadBufferSize; i++)
            {
                IntPoint2D key = _boundsCenter + _tileSearchOffsets[i];
                if (_midgroundData.TryGetValue(key, out TileData tileData))
                    _midgroundTilesToLoad[_numMidgroundsToLoad++] = tileData;
            }

            for (int i = 0; i < _tileSearchOffsets.Length && _numTilesToLoad < _loadBufferSize; i++)
            {
                IntPoint2D key = _boundsCenter + _tileSearchOffsets[i];
                if (_backingData.TryGetValue(key, out List<TileData> tileDataList))
                    _tileDataToLoad[_numTilesToLoad++] = tileDataList;
            }
        }

        private void LoadAndRenderTiles()
        {
            // Midgrounds load before backing tiles, and both counters return to zero so the
            // buffers refill next frame.
            for (int i = 0; i < _numMidgroundsToLoad; i++)
                LoadMidgroundFromData(_midgroundTilesToLoad[i]);

            for (int i = 0; i < _numTilesToLoad; i++)
                LoadTilesFromDataList(_tileDataToLoad[i]);

            _numTilesToLoad = _numMidgroundsToLoad = 0;
        }

        private void LoadTilesFromDataList(List<TileData> dataList)
        {
            // The coordinate comes from the first entry, so the list must be non-empty. That
            // entry's LoadedCoordinate must equal the list's key in _backingData, or the Remove
            // below misses it and the data would load again.
            IntPoint2D coordinate = dataList[0].LoadedCoordinate;

            int tileArrayLength = dataList.Count;
            if (!_tiles.TryGetValue(coordinate, out List<Tile> tileList))
            {
                tileList = new List<Tile>(tileArrayLength);
                _tiles[coordinate] = tileList;
            }

            // New tiles are appended to any list already at this coordinate, such as tiles that
            // moved there. UnloadTile is handed to each tile at creation, with false here and true
            // for midgrounds.
            for (int i = 0; i < tileArrayLength; i++)
                tileList.Add(dataList[i].CreateTile(UnloadTile, false));

            _backingData.Remove(coordinate);
        }

        private void LoadMidgroundFromData(TileData midgroundData)
        {
            IntPoint2D coordinate = midgroundData.LoadedCoordinate;
            _midgroundTiles[coordinate] = midgroundData.CreateTile(UnloadTile, true);

            _midgroundData.Remove(coordinate);
        }

        // Loads tiles in our detailed grid of coorinates
        public void LoadTilesImmediately()
        {
            // Loads synchronously every backing and midground entry in the rectangle, with no
            // buffer cap. The loops exclude the maximum, so span 5 covers offsets -2..1.
            CalculateBoundsCenter();

            int startingCoordinateX = _boundsCenter.x + _loadOffsetMin.x;
            int startingCoordinateY = _boundsCenter.y + _loadOffsetMin.y;
            int endingCoordinateX = _boundsCenter.x + _loadOffsetMax.x;
            int endingCoordinateY = _boundsCenter.y + _loadOffsetMax.y;

            for (int y = startingCoordinateY; y < endingCoordinateY; y++)
            {
                for (int x = startingCoordinateX; x < endingCoordinateX; x++)
                {
                    IntPoint2D coordinate = new IntPoint2D(x, y);
                    if (_backingData.TryGetValue(coordinate, out List<TileData> dataArray))
                        LoadTilesFromDataList(dataArray);

                    // SetMidgroundReference can replace this dictionary with null, which the check
                    // here allows for.
                    if (_midgroundData != null && _midgroundData.TryGetValue(coordinate, out TileData midgroundData))
                        LoadMidgroundFromData(midgroundData);
                }
            }
        }

        private bool FindTilesToUnload()
        {
            // The post-increment makes a scan run once every interval+1 calls. With interval 10,
            // calls 1 through 10 return false and call 11 scans and resets the counter.
            if (_tileUnloadFrameCounter++ < _tileUnloadFrameInterval)
                return false;

            _tileUnloadFrameCounter = 0;

            foreach (var kv in _tiles)
            {
                // Coordinates beyond the buffer's capacity are skipped and picked up by a later
                // scan.
                if (CoordinateOutOfRange(kv.Key) && _numCoordinatesToUnload < _unloadBufferSize)
                    _tilesToUnload[_numCoordinatesToUnload++] = kv.Value;
            }

            foreach (var kv in _midgroundTiles)
            {
                if (CoordinateOutOfRange(kv.Key) && _numMidgroundCoordinatesToUnload < _unloadBufferSize)
                    _midgroundTilesToUnload[_numMidgroundCoordinatesToUnload++] = kv.Value;
            }

            return _numCoordinatesToUnload + _numMidgroundCoordinatesToUnload > 0;
        }

        private void UnloadOutOfRangeTiles()
        {
            for (int i = 0; i < _numCoordinatesToUnload; i++)
            {
                UnloadTileList(_tilesToUnload[i],false);
            }
            for (int i = 0; i < _numMidgroundCoordinatesToUnload; i++)
            {
                UnloadMidgroundTile(_midgroundTilesToUnload[i], false);
            }

            _numCoordinatesToUnload = 0;
            _numMidgroundCoordinatesToUnload = 0;
        }

        /// <summary>
        /// Permanently unloads whatever is loaded here, then replaces the backing entry with a
        /// one-item list, or removes it for null. The new data loads once streaming reaches this
        /// coordinate.
        /// </summary>
        public void UpdateData(IntPoint2D coordinate, TileData data)
        {
            TryUnloadAllTilesAtLocation(coordinate, true);

            if (data == null)
            {
                _backingData.Remove(coordinate);
                return;
            }

            List<TileData> dataList = new List<TileData>(1);
            dataList.Add(data);
            _backingData[coordinate] = dataList;
        }

        public void UpdateMidgroundData(IntPoint2D coordinate, TileData tile)
        {
            TryUnloadAllMidgroundTilesAtLocation(coordinate, true);

            if (tile == null)
            {
                _midgroundData.Remove(coordinate);
                return;
            }

            _midgroundData[coordinate] = tile;
        }

        public bool TryUnloadAllMidgroundTilesAtLocation(IntPoint2D location, bool permanent)
        {
            bool loadedTileFound = _midgroundTiles.TryGetValue(location, out Tile tile);

            if (loadedTileFound)
                UnloadMidgroundTile(tile, permanent);

            return loadedTileFound;
        }

        public bool TryUnloadAllTilesAtLocation(IntPoint2D location, bool permanent)
        {
            if (!_tiles.TryGetValue(location, out List<Tile> tileList))
                return false;

            // Returns true whenever a tile list exists at the location, even an empty one.
            UnloadTileList(tileList, permanent);
            return true;
        }

        private Tile[] _tileListBuffer = new Tile[16];

        private void UnloadTileList(List<Tile> tileList, bool permanent)
        {
            // Copying first is needed because UnloadTile removes each tile from tileList while the
            // tiles are being walked.
            int tileCount = CopyTileListToBuffer(tileList);

            for (int i = 0; i < tileCount; i++)
                UnloadTile(_tileListBuffer[i], permanent);

            tileList.Clear();
        }

        public void UnloadTile(Tile tile, bool permanent)
        {
            // The tile's loaded coordinate locates its list; the list is dropped from _tiles once
            // empty.
            IntPoint2D origin = tile.TileData.LoadedCoordinate;

            // Remove tile from list
            if (_tiles.TryGetValue(origin, out List<Tile> tileList))
            {
                tileList.Remove(tile);

                // Remove tileList if empty
                if (tileList.Count < 1)
                    _tiles.Remove(origin);
            }

            // If permanent, return
            if (permanent)
            {
                // A permanent unload stores no data, so the tile cannot be streamed back in.
                tile.Unload();
                return;
            }

            // Store data...

            // Get the destination coordinate from the tile's transform
            IntPoint2D destination = tile.CurrentCoordinate;

            // With center (3,4) and half span 2.5, a tile moved from (3,4) to (5,4) is 2 away, so
            // it stays loaded under (5,4). At (6,4) it is 3 away, so its data goes to backing data
            // and it unloads.
            if (destination != origin)
            {
                // Update (overwrite) the LoadedCoordinate data on the tile data to the new destination
                tile.TileData.LoadedCoordinate = destination;

                if (!CoordinateOutOfRange(destination))
                {
                    // Save the loaded tile on its new coordinate
                    if (!_tiles.TryGetValue(destination, out tileList))
                    {
                        tileList = new List<Tile>(1);
                        _tiles[destination] = tileList;
                    }

                    tileList.Add(tile);
                    return;
                }
            }
            
            // Reached when the tile did not move or moved out of range. Backing data appends to
            // any list already at the coordinate, while midground data below overwrites its single
            // entry.
            if (!_backingData.TryGetValue(destination, out List<TileData> dataList))
            {
                dataList = new List<TileData>(1);
                _backingData.Add(destination, dataList);
            }

            dataList.Add(tile.TileData as TileData);
            tile.Unload();
        }

        public void UnloadMidgroundTile(Tile tile, bool permanent)
        {
            IntPoint2D origin = tile.TileData.LoadedCoordinate;

            _midgroundTiles.Remove(origin);

            if (permanent)
            {
                tile.Unload();
                return;
            }

            // Store data...

            // Get the destination coordinate from the tile's transform
            IntPoint2D destination = tile.CurrentCoordinate;

            if (destination != origin)
            {
                // Update (overwrite) the LoadedCoordinate data on the tile data to the new destination
                tile.TileData.LoadedCoordinate = destination;

                if (!CoordinateOutOfRange(destination))
                {
                    // Save the loaded tile on its new coordinate
                    _midgroundTiles[destination] = tile;
                    return;
                }
            }

            _midgroundData[destination] = tile.TileData as TileData;
            tile.Unload();
        }

        public void UnloadAllTiles(bool permanent = false)
        {
            // Iterates over a copy because the unload calls remove and add entries in _tiles. The
            // same applies to the midground loop below.
            foreach (var kv in new Dictionary<IntPoint2D, List<Tile>>(_tiles))
            {
                List<Tile> tileList = kv.Value;
                UnloadTileList(tileList, permanent);
            }
            _tiles.Clear();

            foreach (var kv in new Dictionary<IntPoint2D, Tile>(_midgroundTiles))
            {
                Tile midgroundTile = kv.Value;
                UnloadMidgroundTile(midgroundTile, permanent);
            }
            _midgroundTiles.Clear();

            // Discards any pending load and unload work and restarts the unload frame count.
            Array.Clear(_tilesToUnload, 0, _tilesToUnload.Length);
            Array.Clear(_midgroundTilesToUnload, 0, _midgroundTilesToUnload.Length);
            _numCoordinatesToUnload = 0;
            _numMidgroundCoordinatesToUnload = 0;
            _tileUnloadFrameCounter = 0;

            Array.Clear(_midgroundTilesToLoad, 0, _midgroundTilesToLoad.Length);
            _numMidgroundsToLoad = 0;

            Array.Clear(_tileDataToLoad, 0, _tileDataToLoad.Length);
            _numTilesToLoad = 0;

            Array.Clear(_tileListBuffer, 0, _tileListBuffer.Length);
        }

        public bool ClearDataAndTilesAtLocations(ReadOnlyCollection<IntPoint2D> locations)
        {
            bool success = true;

            for (int i = 0, len = locations.Count; i < len; i++)
            {
                IntPoint2D location = locations[i];
                // Loaded tiles are unloaded permanently only when no backing data was removed. The
                // result becomes false for any location that had neither, or that had no midground
                // data.
                success &= _backingData.Remove(location) || TryUnloadAllTilesAtLocation(location, true);
                success &= _midgroundData.Remove(location);
            }

            return success;
        }

        public bool ClearDataAndTilesAtLocations(List<IntPoint2D> locations)
        {
            bool success = true;

            for (int i = 0, len = locations.Count; i < len; i++)
            {
                IntPoint2D location = locations[i];
                // This overload matches the ReadOnlyCollection version step for step.
                success &= _backingData.Remove(location) || TryUnloadAllTilesAtLocation(location, true);
                success &= _midgroundData.Remove(location);
            }

            return success;
        }

        public void ClearBackingData()
        {
            _backingData.Clear();
        }

        public void ClearMidgroundData()
        {
            if (_midgroundData != null)
                _midgroundData.Clear();
        }

        /// <summary>Unloads all tiles, and clears all data.</summary>
        public virtual void Clear()
        {
            // Unloading permanently first means no data is written back before the data
            // dictionaries are cleared.
            UnloadAllTiles(true);
            ClearBackingData();
            ClearMidgroundData();

            // This is kind of strange, but doing this prevents multiple enables from occuring when the droplet's gameobject is toggled in the inspector
            // Simple fix yet not ideal, no matter how you think about it
            this.enabled = false;
        }

        public void SetBackingDataReference(Dictionary<IntPoint2D, List<TileData>> backingData)
        {
            // The loader now shares the caller's dictionary, so loads remove entries from it and
            // unloads write into it. Entries left in the previous dictionary are no longer used.
            _backingData = backingData;
        }

        public void SetMidgroundReference(Dictionary<IntPoint2D, TileData> midgroundData)
        {
            _midgroundData = midgroundData;
        }

        private bool CoordinateOutOfRange(IntPoint2D coordinate)
        {
            // Uses >= against the cached half spans; see _unloadTileHalfSpanX for worked spans.
            return ((Mathf.Abs(coordinate.x - _boundsCenter.x) >= _unloadTileHalfSpanX) || (Mathf.Abs(coordinate.y - _boundsCenter.y) >= _unloadTileHalfSpanY));
        }

        private int CopyTileListToBuffer(List<Tile> tileList)
        {
            int tileCount = tileList.Count;
            // The buffer grows to the largest list seen and never shrinks; entries past tileCount
            // are stale.
            if (_tileListBuffer.Length < tileCount)
                Array.Resize(ref _tileListBuffer, tileCount);
            for (int i = 0; i < tileCount; i++)
                _tileListBuffer[i] = tileList[i];
            return tileCount;
        }

    }
}
