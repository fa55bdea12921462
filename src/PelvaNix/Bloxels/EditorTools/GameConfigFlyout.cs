/*
 * Shows a vertical list of option buttons for one block color and moves a highlight indicator onto
 * the chosen one. Initialize rebuilds the list from the controller's option lookup and sizes the
 * grid input to one column with a row per option. It then places the indicator on the option the
 * controller already holds for that color. A click on a grid row becomes an option index, which
 * moves the indicator and is passed back to the controller; Hide destroys the options and
 * deactivates the flyout.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using PelvaNix.UI;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.EditorTools {
    [RequireComponent(typeof(GridInputReceiver))]
    [RequireComponent(typeof(UIRectSizeAdjuster))]
    public class GameConfigFlyout : MonoBehaviour {
        [SerializeField]
        [HideInInspector]
        public RectTransform indicatorRect;

        [SerializeField]
        [HideInInspector]
        public RectTransform rect;

        [SerializeField]
        [HideInInspector]
        public UIRectSizeAdjuster rectSizeAdjuster;

        [SerializeField]
        [HideInInspector]
        public Image image;

        [SerializeField]
        [HideInInspector]
        public GameConfigToolController controller;

        /// <summary>
        /// Rebuilt on every Initialize, where each entry's list index equals its choice index and
        /// its grid row.
        /// </summary>
        private List<GameConfigOption> _gameConfigOptions = new List<GameConfigOption>(4);
        private GridInputReceiver _inputReceiver;

        private void Awake() {
            _inputReceiver = GetComponent<GridInputReceiver>();
            rectSizeAdjuster.SetSizing(15f, 1.25f, 15f);
            // The flyout's own rect serves as the click grid, so grid rows line up with the
            // options stacked inside it.
            _inputReceiver.SetGridTransform(this.rect);
        }

        private void OnEnable() {
            _inputReceiver.OnGridCellPointerClick += HandlePointerEvent;
        }

        private void OnDisable() {
            _inputReceiver.OnGridCellPointerClick -= HandlePointerEvent;
        }

        /// <summary>
        /// Only the row matters, because the grid has a single column: row 2 selects option 2.
        /// </summary>
        private void HandlePointerEvent(int c, int r) {
            SetOption((byte)r);
        }

        /// <summary>
        /// index must be below the current option count, or the list lookup throws.
        /// </summary>
        public void SetOption(byte index) {
            indicatorRect.anchoredPosition = _gameConfigOptions[index].rect.anchoredPosition;
            controller.SetConfigOption(index);
        }

        private void Clear() {
            rectSizeAdjuster.children.Clear();

            for (int i = 0; i < _gameConfigOptions.Count; i++) {
                // DestroyImmediate removes the old options at once, so Initialize can rebuild in
                // the same frame without old and new objects existing side by side.
                DestroyImmediate(_gameConfigOptions[i].gameObject);
            }

            _gameConfigOptions.Clear();
        }

        public void Hide() {
            Clear();
            this.gameObject.SetActive(false);
        }

        public void Move(int position) {
            float pos = -324f;
            // Only the vertical anchored position changes: 8 puts the flyout at -388, any other
            // value at -324, and x is kept.
            if (position == 8) { pos = -388f; }

            this.rect.anchoredPosition = new Vector2(this.rect.anchoredPosition.x, pos);
        }

        public void Initialize(byte blockColor) {
            Clear();

            // Only the length of the lookup entry is used; each option is identified by its
            // position.
            byte[] options = controller.options.optionLookup[blockColor];
            for (byte i = 0; i < options.Length; i++) {
                // create an option object
                CreateOption(i, blockColor);
            }

            _inputReceiver.SetGridSize(1, options.Length, true, false);

            // Made the last sibling so it draws over the options just created.
            this.indicatorRect.SetAsLastSibling();
            // Reads the controller's stored option for this color, which must be below the new
            // option count.
            indicatorRect.anchoredPosition = _gameConfigOptions[controller.configOptions[blockColor]].rect.anchoredPosition;
        }

        private void CreateOption(byte idx, byte blockColor) {
            GameObject go = new GameObject("Game Config Option");
            go.transform.SetParent(transform);

            RectTransform optionRect = go.AddComponent<RectTransform>();
            optionRect.localScale = Vector3.one;
            optionRect.localPosition = Vector3.zero;

            Image image = go.AddComponent<Image>();
            image.sprite = indicatorRect.GetComponent<Image>().sprite;
            image.type = Image.Type.Sliced;
            image.fillCenter = true;
            image.color = ColorUtilities.blockRGB[(BlockColor)blockColor];
            image.SetNativeSize();

            optionRect.anchorMin = new Vector2(0.5f, 1f);
            optionRect.anchorMax = new Vector2(0.5f, 1f);
            optionRect.pivot = new Vector2(0.5f, 1f);
            // Options stack down from the top anchor: 50 units per option, plus the top padding,
            // plus one spacing per earlier option. With top padding 15 and spacing 15, idx 2 gives
            // -(100 + 15 + 30) = -145.
            float y = (idx * 50f + rectSizeAdjuster.topPadding + rectSizeAdjuster.spacing * (float)idx) * -1f;
            optionRect.anchoredPosition = new Vector2(0, y);

            UILayoutChild child = go.AddComponent<UILayoutChild>();
            child.size = new Vector2(50f, 50f);

            GameConfigOption option = go.AddComponent<GameConfigOption>();
            option.Init(idx);
            option.rect = optionRect;

            GameObject iconGO = new GameObject("Option Icon");
            iconGO.transform.SetParent(optionRect);

            RectTransform iconRect = iconGO.AddComponent<RectTransform>();
            iconRect.localScale = Vector3.one;
            iconRect.localPosition = Vector3.zero;

            Image iconImage = iconGO.AddComponent<Image>();
            iconImage.sprite = controller.options.spriteLookup[blockColor][idx];
            iconImage.color = controller.options.iconColorLookup[blockColor];

            iconRect.anchorMin = new Vector2(0.5f, 0.5f);
            iconRect.anchorMax = new Vector2(0.5f, 0.5f);
            iconRect.pivot = new Vector2(0.5f, 0.5f);
            iconRect.sizeDelta = new Vector2(30f, 30f);
            iconRect.anchoredPosition = new Vector2(0, 0);

            // Change indicator color
            Color32 blockColorTest = ColorUtilities.AllPaletteColors[blockColor];
            // Near-white block colors, with all three channels above 240, get a dark grey
            // indicator and all others get white. The result depends only on blockColor, so
            // repeating this for each option sets the same color.
            if (blockColorTest.r > 240 &&
                blockColorTest.g > 240 &&
                blockColorTest.b > 240) {
                indicatorRect.GetComponent<Image>().color = new Color32(70, 78, 91, 255);
            } else {
                indicatorRect.GetComponent<Image>().color = Color.white;
            }

            _gameConfigOptions.Add(option);
        }
    }
}
