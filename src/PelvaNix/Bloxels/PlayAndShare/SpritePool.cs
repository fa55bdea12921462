/*
 * Keeps a fixed pool of sprites carved from shared Alpha8 atlas textures and refills them from PNG
 * data. AwakeInit sizes the atlas from sprite size, grid and padding, allocates two scratch
 * textures and creates the backing sprites once. BuildFromPayload decodes PNG i into sprite slot i
 * and uploads the atlases it changed; GetNextSprite hands sprites out round robin, and GetSprite
 * returns one by index.
 */
using System;
using System.Collections.Generic;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
  public class SpritePool : SingletonComponent<SpritePool>
  {
    [SerializeField] private IntPoint2D _spriteSize = new IntPoint2D(169, 169);
    [SerializeField] private IntPoint2D _colsAndRows = new IntPoint2D(4, 5);

    private IntPoint2D _spritePadding = new IntPoint2D(1, 1);
    private int _maxSprites = 20;
    private IntPoint2D _atlasDimensions;
    private List<Sprite> _sprites;
    private Texture2D _textureBuffer32;
    private Texture2D _textureBuffer8;
    public static int NextSpriteIndex;

    protected override void AwakeInit()
    {
      base.AwakeInit();
      _textureBuffer32 = new Texture2D(_spriteSize.x, _spriteSize.y, TextureFormat.Alpha8, false);
      _textureBuffer32.filterMode = FilterMode.Point;
      _textureBuffer32.wrapMode = TextureWrapMode.Clamp;

      _textureBuffer8 = new Texture2D(_textureBuffer32.width, _textureBuffer32.height, TextureFormat.Alpha8, false);
      _textureBuffer8.filterMode = FilterMode.Point;
      _textureBuffer8.wrapMode = TextureWrapMode.Clamp;

      // With the defaults, the width is 169*4 + 1*5 = 681 and the height is 169*5 + 1*6 = 851,
      // which leaves one pixel of padding around and between the cells.
      _atlasDimensions = new IntPoint2D(_spriteSize.x * _colsAndRows.x + _spritePadding.x * (_colsAndRows.x + 1),
        _spriteSize.y * _colsAndRows.y + _spritePadding.y * (_colsAndRows.y + 1));
      _sprites = CreateBackingSprites(_maxSprites, _atlasDimensions, _spriteSize, _spritePadding);
    }

    public void BuildFromPayload(byte[][] pngArray)
    {
      HashSet<Texture2D> atlasSet = new HashSet<Texture2D>();
      int pngCount = pngArray.GetLength(0);
      if (pngCount < 0 || pngCount > _maxSprites)
      {
        throw new ArgumentException(
          $"The Sprite / Atlas Pool can only accept {_maxSprites} PNGs, you passed in {pngCount}");
      }

      // Only slots 0 to pngCount-1 are overwritten; higher slots keep whatever they last held.
      for (int i = 0; i < pngCount; i++)
      {
        Sprite sprite = _sprites[i];
        byte[] png = pngArray[i];
        _textureBuffer32.LoadImage(png);

        Color32[] colors = _textureBuffer32.GetPixels32();
        _textureBuffer8.SetPixels32(colors);

        Rect spriteRect = sprite.rect;
        // Copies the decoded image into the atlas at the lower-left corner of the sprite's rect.
        Graphics.CopyTexture(_textureBuffer8, 0, 0, 0, 0, _spriteSize.x, _spriteSize.y, sprite.texture, 0, 0,
          (int) spriteRect.min.x, (int) spriteRect.min.y);
        atlasSet.Add(sprite.texture);
      }

      // The set holds each distinct atlas once, so Apply runs once per texture rather than once
      // per sprite.
      foreach (Texture2D atlas in atlasSet)
      {
        atlas.Apply();
      }
    }

    public Sprite GetNextSprite()
    {
      int index = NextSpriteIndex;
      // NextSpriteIndex is static and wraps modulo the pool size: with 20 sprites, index 19
      // returns slot 19 and sets the next index to 0, so slot 0 is handed out again.
      NextSpriteIndex = (index + 1 ) % _sprites.Count;
      return _sprites[index];
    }

    public Sprite GetSprite(int index)
    {
      if (index < 0 || index > _sprites.Count - 1)
      {
        throw new ArgumentException($"Sprite index must be between 0-{_sprites.Count - 1}");
      }

      return _sprites[index];
    }

    private List<Sprite> CreateBackingSprites(int spriteCount, IntPoint2D atlasSize, IntPoint2D spriteSize, IntPoint2D padding )
    {
      List<Sprite> sprites = new List<Sprite>(spriteCount);

      byte[] clearPixels = new byte[atlasSize.x * atlasSize.y];
      int spritesCreated = 0;
      while (spritesCreated < spriteCount)
      {
        Texture2D tex = new Texture2D(atlasSize.x, atlasSize.y, TextureFormat.Alpha8, false);
        tex.filterMode = FilterMode.Point;
        tex.LoadRawTextureData(clearPixels);

        // With the defaults, rows start at y = 0, 170, 340, 510 and 680 (each below 851-169-1 =
        // 681) and columns at x = 0, 170, 340 and 510 (below 511), so 20 sprites fill one atlas
        // and the while loop runs once.
        for (int i = 0; i < atlasSize.y - spriteSize.y - padding.y && spritesCreated < spriteCount; i += spriteSize.y + padding.y)
        {
          for (int j = 0; j < atlasSize.x - spriteSize.x - padding.x && spritesCreated < spriteCount; spritesCreated++, j += spriteSize.x + padding.x)
          {
            Sprite sprite = Sprite.Create(tex, new Rect(j, i, spriteSize.x, spriteSize.y), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
            sprites.Add(sprite);
          }
        }
      }

      return sprites;
    }
  }
}
