/*
 * Pools fixed-size sprites cut from atlas textures that it builds itself, and stamps raw pixel
 * data into them on request. Spawn pops a sprite from a stack. When the stack is empty it first
 * builds a new atlas of span×span padded cells. The caller's bytes are loaded into a shared stamp
 * texture and copied into that sprite's cell, and the atlas stays marked dirty until
 * UpdateDirtyAtlases applies it. The first expansion also sizes the stamp, works out bytes per
 * pixel and registers with SpriteCacheUpdater; OnEnable and OnDisable reset all runtime state.
 * SPRITE_CACHE_SAFE_MODE enables the two Conditional validation methods.
 */
#define SPRITE_CACHE_SAFE_MODE

using PelvaNix.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels
{
  [CreateAssetMenu(menuName = "PelvaNix/Bloxels/SpriteCache")]
  public sealed class SpriteCache : ScriptableObject
  {
    public IntPoint2D SpriteSize { get { return _spriteSize; } }

    /// <summary>
    /// Pixel size of every cell; raw data passed to Spawn must match it.
    /// </summary>
    [SerializeField] private IntPoint2D _spriteSize;
    /// <summary>
    /// Gap in pixels between cells and around the atlas border, on each axis.
    /// </summary>
    [SerializeField] private IntPoint2D _padding;

    [SerializeField] private TextureFormat _textureFormat;

    /// <summary>
    /// Cells per atlas row and column, so one atlas holds span*span sprites.
    /// </summary>
    [SerializeField] private int _span;
    [SerializeField] private int _pixelsPerUnit;

    /// <summary>
    /// Both stay zero until the first expansion calls CalculateBytesPerSprite.
    /// </summary>
    private int _bytesPerSprite;
    private int _bytesPerPixel;

    /// <summary>
    /// Keyed by texture instance ID so a sprite's atlas can be found from sprite.texture.
    /// </summary>
    private Dictionary<int, Texture2D> _atlases = new Dictionary<int, Texture2D>(2);
    /// <summary>
    /// Stays null until the first Spawn; reused sprites keep their old pixels until stamped again.
    /// </summary>
    private Stack<Sprite> _pool;
    private Texture2D _stampTexture;

    private HashSet<int> _dirtyAtlasIDs = new HashSet<int>();

    private bool _isDirty;
    public bool IsDirty { get { return _isDirty; } }

    /// <summary>
    /// Running byte total of all atlases, compared against the 5,000,000-byte limit after each
    /// expansion.
    /// </summary>
    private int _totalMemorySize;
    private const int _MEMORY_LIMIT = 5000000;

    private void OnEnable()
    {
      // Drops the pool, stamp and atlas references, so the next Spawn rebuilds them from the
      // serialized settings.
      Reset();
    }

    private void OnDisable()
    {
      Reset();

      SpriteCacheUpdater.UnregisterCache(this);
    }

    private void Reset()
    {
      _pool = null;
      _stampTexture = null;

      _atlases.Clear();

      _dirtyAtlasIDs.Clear();

      _bytesPerSprite = 0;
      _bytesPerPixel = 0;
      _totalMemorySize = 0;
    }

    /// <summary>
    /// Applies every atlas, whether dirty or not, and leaves the dirty set untouched.
    /// </summary>
    public void ForceUpdateAllAtlases()
    {
      using (var enumerator = _atlases.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          enumerator.Current.Value.Apply();
        }
      }
    }

    /// <summary>
    /// The set holds each atlas once, so many spawns into one atlas cost a single Apply per call.
    /// </summary>
    public void UpdateDirtyAtlases()
    {
      using (var enumerator = _dirtyAtlasIDs.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          _atlases[enumerator.Current].Apply();
        }
      }

      _dirtyAtlasIDs.Clear();
      _isDirty = false;
    }

    private Sprite Spawn()
    {
      if (_pool == null || _pool.Count == 0)
      {
        ExpandPool();
      }

      return _pool.Pop();
    }

    /// <summary>
    /// rawTextureData must hold exactly one sprite in _textureFormat's layout, e.g. 16×16 at RGBA32
    /// is 1024 bytes. The stamp is applied before the GPU copy because that copy reads the stamp's
    /// GPU side.
    /// </summary>
    public Sprite Spawn(byte[] rawTextureData)
    {
      var sprite = Spawn();

      ValidateTextureData(rawTextureData);
      _stampTexture.LoadRawTextureData(rawTextureData);
      _stampTexture.Apply();
      // Copies the stamp into the sprite's cell on the GPU and into the atlas's CPU-side copy, so
      // a later Apply keeps the new pixels.
      Graphics.CopyTexture(_stampTexture, 
                           0, 0, 
                           0, 0,
                           _spriteSize.x, _spriteSize.y,
                           sprite.texture,
                           0, 0,
                           (int)sprite.rect.xMin, (int)sprite.rect.yMin);
      sprite.texture.SetPixels((int)sprite.rect.xMin, (int)sprite.rect.yMin,
                               _spriteSize.x, _spriteSize.y,
                               _stampTexture.GetPixels());

      // Queues the atlas for UpdateDirtyAtlases.
      _dirtyAtlasIDs.Add(sprite.texture.GetInstanceID());
      _isDirty = true;

      return sprite;
    }

    /// <summary>
    /// Null is ignored. The cell is not cleared; the next Spawn of this sprite overwrites the whole
    /// cell.
    /// </summary>
    public void Despawn(Sprite sprite)
    {
      if (sprite == null)
      {
        return;
      }

      ValidateSprite(sprite);

      _pool.Push(sprite);
    }

    /// <summary>
    /// Also clears the renderer's reference, since the pooled sprite may be restamped with other
    /// pixels.
    /// </summary>
    public void Despawn(SpriteRenderer spriteRenderer)
    {
      Despawn(spriteRenderer.sprite);
      spriteRenderer.sprite = null;
    }

    public void Despawn(Image image)
    {
      Despawn(image.sprite);
      image.sprite = null;
    }

    /// <summary>
    /// Each call adds one atlas. Example: 16×16 sprites, span 4, padding 1 give 16*4 + 1*5 = 69
    /// pixels per side, 69*69*4 = 19,044 bytes at RGBA32.
    /// </summary>
    private void ExpandPool()
    {
      if (_pool == null)
      {
        // Must run before the atlas is created, because it sets _bytesPerPixel, which
        // CreateBlankBackingAtlas uses.
        InstantiatePool();
      }

      var atlasSize = new IntPoint2D(_spriteSize.x * _span + (_padding.x * (_span + 1)),
                                     _spriteSize.y * _span + (_padding.y * (_span + 1)));
      var atlas = CreateBlankBackingAtlas(atlasSize);

      int atlasInstanceID = atlas.GetInstanceID();

      _atlases.Add(atlasInstanceID, atlas);
      _totalMemorySize += (atlasSize.x * atlasSize.y * _bytesPerPixel);

      int atlasRectYOffset = _padding.y;
      // Cells are laid out from the texture's bottom-left. With the example above, the x offsets
      // are 1, 18, 35 and 52.
      for (int row = 0; row < _span; row++)
      {
        int atlasRectXOffset = _padding.x;
        for (int col = 0; col < _span; col++)
        {
          var sprite = Sprite.Create(atlas,
                                     new Rect(atlasRectXOffset, atlasRectYOffset, _spriteSize.x, _spriteSize.y),
                                     new Vector2(.5f, .5f),
                                     _pixelsPerUnit);

          _pool.Push(sprite);

          atlasRectXOffset += (_spriteSize.x + _padding.x);
        }

        atlasRectYOffset += (_spriteSize.y + _padding.y);
      }

      // Checked after the atlas is added. With the 19,044-byte atlases above, 262 stay under the
      // limit and the 263rd (5,008,572 bytes) throws out of Spawn.
      if (_totalMemorySize >= _MEMORY_LIMIT)
      {
        Debug.LogError("SpriteCache exceeded memory limit.", this);

        throw new Exception(string.Format("{0} exceeded memory limit of {1} bytes.\n" +
                                           "Byte count: {2}\n" +
                                           "Atlas count: {3}",
                                          nameof(SpriteCache), _MEMORY_LIMIT, _totalMemorySize, _atlases.Count));
      }
    }

    private void InstantiatePool()
    {
      // Starting capacity of one atlas's worth of sprites.
      _pool = new Stack<Sprite>(_span * _span);
      CreateStampTexture();

      CalculateBytesPerSprite();

      SpriteCacheUpdater.RegisterCache(this);
    }

    private Texture2D CreateBlankBackingAtlas(IntPoint2D atlasSize)
    {
      // Point filtering and clamping keep sampling inside each cell's own texels. The zero-filled
      // buffer gives every texel a defined starting value.
      var atlas = new Texture2D(atlasSize.x, atlasSize.y, _textureFormat, false);
      atlas.wrapMode = TextureWrapMode.Clamp;
      atlas.filterMode = FilterMode.Point;

      int byteCount = _bytesPerPixel * atlasSize.x * atlasSize.y;
      var rawTextureData = new byte[byteCount];
      atlas.LoadRawTextureData(rawTextureData);
      atlas.Apply();

      return atlas;
    }

    private void CreateStampTexture()
    {
      _stampTexture = new Texture2D(_spriteSize.x, _spriteSize.y, _textureFormat, false);
      _stampTexture.wrapMode = TextureWrapMode.Clamp;
      _stampTexture.filterMode = FilterMode.Point;
    }

    private void CalculateBytesPerSprite()
    {
      int pixelCount = _spriteSize.x * _spriteSize.y;
      // Alpha8 uses 1 byte per pixel and RGB24 uses 3. Any other format logs a warning and assumes
      // 4, e.g. Alpha8 at 16×16 gives 256 bytes per sprite.
      _bytesPerPixel = 4; //Default to RGBA32/ARGB32 texture format.

      switch (_textureFormat)
      {
        case TextureFormat.Alpha8:
          _bytesPerPixel = 1;
          break;
        case TextureFormat.RGB24:
          _bytesPerPixel = 3;
          break;
        default:
          Debug.LogWarning(string.Format("Bytes per pixel not specified for texture format {0}. Using default of {1}.",
                                          _textureFormat, _bytesPerPixel));
          break;
      }

      _bytesPerSprite = (pixelCount * _bytesPerPixel);
    }

    /// <summary>
    /// Calls to this are compiled out unless SPRITE_CACHE_SAFE_MODE is defined.
    /// </summary>
    [System.Diagnostics.Conditional("SPRITE_CACHE_SAFE_MODE")]
    private void ValidateTextureData(byte[] rawTextureData)
    {
      if (rawTextureData.Length != _bytesPerSprite)
      {
        throw new ArgumentException("Texture data array must match sprite size and texture format. " +
                                    string.Format("Raw data length: {0}, Format: {1}, Bytes per sprite: {2}",
                                                  rawTextureData.Length, _textureFormat, _bytesPerSprite));
      }
    }

    /// <summary>
    /// Logs on a size mismatch or an unknown atlas ID without throwing, so Despawn pushes the
    /// sprite either way.
    /// </summary>
    [System.Diagnostics.Conditional("SPRITE_CACHE_SAFE_MODE")]
    private void ValidateSprite(Sprite sprite)
    {
      if (sprite == null)
      {
        Debug.Log("Sprite is null.");
        return;
      }

      // This isnt a guarantee that the sprite came from the cache, as anyone could remove our atlas from the map, copy
      // our texture size, sneak it in to the cache, and call Despawn.

      if ((sprite.rect.size != new Vector2(_spriteSize.x, _spriteSize.y)) ||
          (!_atlases.ContainsKey(sprite.texture.GetInstanceID())))
      {
        Debug.Log("Sprite does not belong to any atlas in the cache.");
        return;
      }
    }
  }
}
