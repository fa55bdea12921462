/*
 * Builds, at edit time, a background flyout holding an option indicator, and puts a disabled
 * GameConfigTool on every ColorRegisterBay under the register; afterwards it switches the flyout,
 * this script and the whole object off. _gameConfigFlyout and _gameConfigTools are assigned only
 * in BuildForEditor, so that build must be saved before OnEnable or OnDisable run. At runtime,
 * enabling the controller turns on the flyout component and the tools and subscribes to register
 * selection. When a bay is selected, the flyout is shown only if the active block colour has more
 * than one option. SetConfigOption records the chosen option per colour and swaps that colour's
 * tool sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Utilities;
using PelvaNix.UI;
using PelvaNix;

namespace PelvaNix.Bloxels.EditorTools {
  public class GameConfigToolController : MonoBehaviour {

    /// <summary>
    /// Chosen option per block colour id (0 to 8). Awake allocates it with 9 entries and
    /// SetConfigOption writes it.
    /// </summary>
    public byte[] configOptions { get; private set; }

    /// <summary>
    /// Filled by BuildForEditor with one tool per bay, in the order GetComponentsInChildren
    /// returned the bays.
    /// </summary>
    [SerializeField, HideInInspector]
    private GameConfigTool[] _gameConfigTools;

    /// <summary>
    /// Not serialized, so Awake fetches it again at runtime.
    /// </summary>
    private ColorToolsController _baseController;
    public GameToolConfigOptions options;

    [SerializeField, HideInInspector]
    private GameConfigFlyout _gameConfigFlyout;
    /// <summary>
    /// These layout fields are read only by BuildForEditor.
    /// </summary>
    [SerializeField]
    private Vector2 _flyoutPosition;
    [SerializeField]
    private Vector2 _flyoutSize;

    [SerializeField]
    private Color32 _flyoutBackgroundColor;
    [SerializeField]
    private Sprite _flyoutBackgroundSprite;
    [SerializeField]
    private Vector2 _flyoutToolPadding;
    [SerializeField]
    private float _flyoutToolSpacing;

    /// <summary>
    /// Can be run again: an existing flyout child and existing tools are destroyed with
    /// DestroyImmediate before new ones are made, so repeated builds do not pile up duplicates.
    /// </summary>
    public void BuildForEditor() {
      // Needs to be enabled to build items.
      gameObject.SetActive(true);
      _baseController = GetComponent<ColorToolsController>();

      ColorRegisterBay[] bays = _baseController.register.GetComponentsInChildren<ColorRegisterBay>();
      _gameConfigTools = new GameConfigTool[bays.Length];

      // Build flyout
      string flyoutName = "Game Config Flyout";
      if (transform.Find(flyoutName) != null)
        DestroyImmediate(transform.Find(flyoutName).gameObject);

      GameObject flyout = new GameObject(flyoutName);
      flyout.transform.SetParent(transform);
      // Later siblings draw on top in Unity UI, so the flyout renders over the other children.
      flyout.transform.SetAsLastSibling();

      RectTransform rect = flyout.AddComponent<RectTransform>();
      rect.localScale = Vector3.one;
      rect.localPosition = Vector3.zero;
      Image image = flyout.AddComponent<Image>();
      image.sprite = _flyoutBackgroundSprite;
      image.type = Image.Type.Sliced;
      image.color = _flyoutBackgroundColor;
      // The native size is only temporary, because sizeDelta is set to _flyoutSize below.
      image.SetNativeSize();

      // A top-left anchor and pivot make _flyoutPosition an offset from the parent's top-left
      // corner.
      rect.anchorMin = new Vector2(0.0f, 1.0f);
      rect.anchorMax = new Vector2(0.0f, 1.0f);
      rect.pivot = new Vector2(0.0f, 1.0f);
      rect.sizeDelta = _flyoutSize;
      rect.anchoredPosition = _flyoutPosition;

      UIRectSizeAdjuster adjuster = flyout.AddComponent<UIRectSizeAdjuster>();
      adjuster.SetSizing(_flyoutToolPadding.x, _flyoutToolPadding.y, _flyoutToolSpacing);
      _gameConfigFlyout = flyout.AddComponent<GameConfigFlyout>();
      _gameConfigFlyout.rect = rect;
      _gameConfigFlyout.rectSizeAdjuster = adjuster;
      _gameConfigFlyout.image = image;
      _gameConfigFlyout.controller = this;

      #region Build Option Indicator
      // Kept off until OnEnable of this controller turns it on.
      _gameConfigFlyout.enabled = false;

      GameObject indicatorGO = new GameObject("Option Indicator");
      indicatorGO.transform.SetParent(rect);

      RectTransform indicatorRect = indicatorGO.AddComponent<RectTransform>();
      indicatorRect.localScale = Vector3.one;
      indicatorRect.localPosition = Vector3.zero;
      Image indicatorImage = indicatorGO.AddComponent<Image>();
      indicatorImage.sprite = _flyoutBackgroundSprite;
      indicatorImage.type = Image.Type.Sliced;
      // With no centre fill, only the sliced border draws, giving an outline frame.
      indicatorImage.fillCenter = false;
      indicatorImage.color = Color.white;
      indicatorImage.SetNativeSize();
      // Lets clicks pass through the frame to the tools beneath it.
      indicatorImage.raycastTarget = false;

      // Anchored at the top centre of the flyout with a fixed 50 by 50 size.
      indicatorRect.anchorMin = new Vector2(0.5f, 1.0f);
      indicatorRect.anchorMax = new Vector2(0.5f, 1.0f);
      indicatorRect.pivot = new Vector2(0.5f, 1.0f);
      indicatorRect.anchoredPosition = new Vector2(0, 0);
      indicatorRect.sizeDelta = new Vector2(50.0f, 50.0f);

      _gameConfigFlyout.indicatorRect = indicatorRect;
      #endregion

      for (int i = 0; i < bays.Length; i++) {
        ColorRegisterBay bay = bays[i];
        #region Build Game Color Tools
        if (bay.GetComponent<GameConfigTool>() != null)
          DestroyImmediate(bay.GetComponent<GameConfigTool>());

        // Starts disabled; OnEnable enables it together with the controller.
        GameConfigTool tool = bay.gameObject.AddComponent<GameConfigTool>();
        tool.enabled = false;
        _gameConfigTools[i] = tool;
        #endregion
      }

      // Leaves the flyout, this script and its object inactive until something enables them at
      // runtime.
      flyout.SetActive(false);
      enabled = false;
      gameObject.SetActive(false);
      Debug.Log("<color=cyan>Built tools and turned off scripts and objects as needed</color>");
    }

    /// <summary>
    /// Nine slots, the same count as the colour lookups in GameToolConfigOptions.
    /// </summary>
    private void Awake() {
      configOptions = new byte[9];
      _baseController = GetComponent<ColorToolsController>();
    }

    /// <summary>
    /// The subscription is paired with the unsubscribe in OnDisable, so repeated enable cycles
    /// never register the handler twice.
    /// </summary>
    private void OnEnable() {
      _gameConfigFlyout.enabled = true;
      _baseController.register.OnRegisterSelected += HandleRegisterSelect;
      foreach (var tool in _gameConfigTools) {
        tool.enabled = true;
      }
    }
    private void OnDisable() {
      _gameConfigFlyout.enabled = false;
      // Also deactivates the flyout object, so it is hidden and not only disabled.
      _gameConfigFlyout.gameObject.SetActive(false);
      _baseController.register.OnRegisterSelected -= HandleRegisterSelect;
      foreach (var tool in _gameConfigTools) {
        tool.enabled = false;
      }
    }

    #region Controller
    /// <summary>
    /// The bay argument is not read; TryFlyout uses register.activeBay instead.
    /// </summary>
    private void HandleRegisterSelect(ColorRegisterBay bay) {
      TryFlyout();
    }

    /// <summary>
    /// For example, if optionLookup[3] holds three entries, the flyout is activated, initialised
    /// and moved for colour 3, the indicator is shown and true is returned. With one entry or an
    /// empty array, the flyout and indicator are hidden. A null entry would throw.
    /// </summary>
    private bool TryFlyout() {
      bool hasFlyout = false;
      byte currentBlockColor = _baseController.register.activeBay.blockColorId;
      if (options.optionLookup[currentBlockColor].Length > 1) {
        _gameConfigFlyout.gameObject.SetActive(true);
        _gameConfigFlyout.Initialize(currentBlockColor);
        _gameConfigFlyout.Move(currentBlockColor);
        _baseController.ShowIndicator();
        hasFlyout = true;
      } else {
        _gameConfigFlyout.gameObject.SetActive(false);
        _baseController.HideIndicator();
      }

      return hasFlyout;
    }

    /// <summary>
    /// The option is an index into that colour's sprite array. For example, colour 3 with option 2
    /// stores configOptions[3] = 2 and shows yellowSprites[2]. An option at or past the sprite
    /// array length throws.
    /// </summary>
    public void SetConfigOption(byte option) {
      byte currentBlockColor = (byte)_baseController.GetCurrentBayIdAsBlockColor();
      configOptions[currentBlockColor] = option;
      _baseController.gameColorTools.SetSpriteForTool(currentBlockColor, options.spriteLookup[currentBlockColor][option]);
    }

    public void HideFlyout() {
      _gameConfigFlyout.Hide();
    }

    #endregion
  }
}
