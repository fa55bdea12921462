/*
 * Holds the per-colour option bytes, tool sprites and editor tile prefabs set in the inspector.
 * When the asset is enabled, it packs them into jagged lookups indexed 0 to 8 by colour slot.
 * optionLookup[c] and spriteLookup[c][option] run side by side, so an option byte selects the
 * sprite at the same colour slot. A serialized dictionary of prefabs by BlockColor is exposed
 * through a read-only wrapper.
 */
using UnityEngine;
using System.Collections.ObjectModel;
using RotaryHeart.Lib.SerializableDictionary;

namespace PelvaNix.Bloxels.EditorTools {
  /// <summary>
  /// Lets the asset be created from the Assets Create menu under this path.
  /// </summary>
  [CreateAssetMenu(menuName = "PelvaNix/ConfigOptions")]
  public class GameToolConfigOptions : ScriptableObject {

    /// <summary>
    /// Rebuilt in OnEnable as a read-only view over _editorTilePrefabs.
    /// </summary>
    public ReadOnlyDictionary<BlockColor, GameObject> EditorTilePrefabs { get; private set; }

    #region Inspector Fields
    /// <summary>
    /// A concrete, non-generic subclass gives the serializer a type it can store for
    /// _editorTilePrefabs.
    /// </summary>
    [System.Serializable]
    public class BlockColorToGameObjectDictionary : SerializableDictionaryBase<BlockColor, GameObject> { }

    // UI Options
    public byte[] blankOptions;
    /// <summary>
    /// The controller opens the flyout for a colour only when its array has more than one entry.
    /// </summary>
    public byte[] redOptions;
    public byte[] orangeOptions;
    public byte[] yellowOptions;
    public byte[] greenOptions;
    public byte[] blueOptions;
    public byte[] purpleOptions;
    public byte[] pinkOptions;
    public byte[] whiteOptions;

    // UI Tool sprites
    public Sprite[] blankSprites;
    /// <summary>
    /// Indexed by option byte, so each array needs more entries than the highest option used for
    /// that colour.
    /// </summary>
    public Sprite[] redSprites;
    public Sprite[] orangeSprites;
    public Sprite[] yellowSprites;
    public Sprite[] greenSprites;
    public Sprite[] blueSprites;
    public Sprite[] purpleSprites;
    public Sprite[] pinkSprites;
    public Sprite[] whiteSprites;

    // GameEditorTile prefabs
    public GameObject[] blankEditorTilePrefabs;
    public GameObject[] terrainEditorTilePrefabs;
    public GameObject[] coinEditorTilePrefabs;
    public GameObject[] actionBlockEditorTilePrefabs;
    public GameObject[] waterEditorTilePrefabs;
    public GameObject[] hazardEditorTilePrefabs;
    public GameObject[] powerupEditorTilePrefabs;
    public GameObject[] enemyEditorTilePrefabs;
    public GameObject[] storyEditorTilePrefabs;
    #endregion

    /// <summary>
    /// Unity does not serialize jagged arrays, so these are rebuilt on every OnEnable rather than
    /// saved.
    /// </summary>
    public byte[][] optionLookup;
    public Sprite[][] spriteLookup;
    public Color32[] iconColorLookup;
    public GameObject[][] editorTilePrefabs;

    #region Color / BlockType lookups
    [SerializeField]
    private BlockColorToGameObjectDictionary _editorTilePrefabs;
    #endregion

    #region Unity Fn

    /// <summary>
    /// The lookups hold references to the inspector arrays, not copies. Changing an element shows
    /// up at once, but assigning a new array to a field is only picked up on the next OnEnable.
    /// </summary>
    private void OnEnable() {
      optionLookup = new byte[9][];
      spriteLookup = new Sprite[9][];
      editorTilePrefabs = new GameObject[9][];
      EditorTilePrefabs = new ReadOnlyDictionary<BlockColor, GameObject>(_editorTilePrefabs);

      // Slot order runs from 0 (blank) to 8 (white) and must match the block colour ids the
      // controller passes in.
      optionLookup[0] = blankOptions;
      optionLookup[1] = redOptions;
      optionLookup[2] = orangeOptions;
      optionLookup[3] = yellowOptions;
      optionLookup[4] = greenOptions;
      optionLookup[5] = blueOptions;
      optionLookup[6] = purpleOptions;
      optionLookup[7] = pinkOptions;
      optionLookup[8] = whiteOptions;

      spriteLookup[0] = blankSprites;
      spriteLookup[1] = redSprites;
      spriteLookup[2] = orangeSprites;
      spriteLookup[3] = yellowSprites;
      spriteLookup[4] = greenSprites;
      spriteLookup[5] = blueSprites;
      spriteLookup[6] = purpleSprites;
      spriteLookup[7] = pinkSprites;
      spriteLookup[8] = whiteSprites;



      // Colour slots map to block-type prefab sets, e.g. slot 1 (red above) gets hazard prefabs
      // and slot 5 (blue) gets water prefabs.
      editorTilePrefabs[0] = terrainEditorTilePrefabs;
      editorTilePrefabs[1] = hazardEditorTilePrefabs;
      editorTilePrefabs[2] = actionBlockEditorTilePrefabs;
      editorTilePrefabs[3] = coinEditorTilePrefabs;
      editorTilePrefabs[4] = terrainEditorTilePrefabs;
      editorTilePrefabs[5] = waterEditorTilePrefabs;
      editorTilePrefabs[6] = enemyEditorTilePrefabs;
      editorTilePrefabs[7] = powerupEditorTilePrefabs;
      editorTilePrefabs[8] = storyEditorTilePrefabs;
    }
    #endregion

  }
}
