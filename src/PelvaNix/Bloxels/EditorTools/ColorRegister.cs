/*
 * Manages a column of register bays found among its child objects. On Awake each bay gets its
 * position as its id and the register listens for its color changes. A grid click selects the bay
 * in the clicked row, which moves and tints the indicator, activates the bay and raises
 * OnRegisterSelected. PopulateBays stores a palette in the editor state and loads it into the
 * bays, skipping element 0, then raises OnPaletteUpdate. Only a color change on the active bay is
 * written to the editor's current palette and raised as OnBayColorChange.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    [RequireComponent(typeof(GridInputReceiver))]
    public class ColorRegister : MonoBehaviour, IColorRegister
    {
        public delegate void HandlePaletteUpdate(byte[] palette);
        public event HandleRegisterSelected OnRegisterSelected;
        public event HandleBayColorChange OnBayColorChange;
        public event HandlePaletteUpdate OnPaletteUpdate;

        public ColorRegisterBay[] colorRegisterBays { get; private set; }
        public RectTransform indicator;
        public GridInputReceiver inputReceiver { get; private set; }
        public ColorRegisterBay activeBay { get; private set; }

        private Image _indicatorImage;

        private void Awake()
        {
            inputReceiver = GetComponent<GridInputReceiver>();
            // Hierarchy order of the children sets each bay's id, so bay i gets bayId i and block
            // color id i + 1.
            colorRegisterBays = GetComponentsInChildren<ColorRegisterBay>();
            _indicatorImage = indicator.GetComponent<Image>();
            for (int i = 0; i < colorRegisterBays.Length; i++)
            {
                ColorRegisterBay bay = colorRegisterBays[i];
                bay.Init((byte)i);
                bay.OnColorChange += HandleBayColor;
            }
            // At least one child bay is required, or this indexing throws.
            activeBay = colorRegisterBays[0];
        }

        private void OnDestroy()
        {
            foreach(ColorRegisterBay bay in colorRegisterBays)
            {
                bay.OnColorChange -= HandleBayColor;
            }
        }

        private void OnEnable()
        {
            // The click subscription follows the enabled state, so clicks while disabled select
            // nothing.
            inputReceiver.OnGridCellPointerClick += HandlePointerEvent;
        }

        private void OnDisable()
        {
            inputReceiver.OnGridCellPointerClick -= HandlePointerEvent;
        }

        public void PopulateBays(byte[] palette)
        {
            //first is always null/erase (0)
            EditorState.Instance.SetCurrentColorPalette(palette);

            // Element 0 is skipped, so palette element i goes to bay i - 1; a 9-entry palette
            // fills bays 0 to 7. The palette may hold at most one more entry than there are bays.
            byte bayIdx = 0;
            for (byte i = 1; i < palette.Length; i++)
            {
                byte color = palette[i];
                colorRegisterBays[bayIdx].SetColor(color);
                bayIdx++;
            }

            OnPaletteUpdate?.Invoke(palette);
        }

        public void SetActiveBay(ColorRegisterBay register)
        {
            activeBay = register;
            AdjustForActiveBay();
        }

        public void SetActiveBay(int index)
        {
            activeBay = colorRegisterBays[index];
            AdjustForActiveBay();
        }

        /// <summary>
        /// The indicator moves before the bay is activated and before listeners hear of the
        /// selection, so they see the final indicator state.
        /// </summary>
        private void AdjustForActiveBay()
        {
            MoveIndicator(activeBay);
            activeBay.Activate();
            OnRegisterSelected?.Invoke(activeBay);
        }

        /// <summary>
        /// Showing and hiding work through scale, leaving the indicator object active.
        /// </summary>
        public void ShowIndicator()
        {
            indicator.localScale = Vector3.one;
        }

        public void HideIndicator()
        {
            indicator.localScale = Vector3.zero;
        }

        public void DeActivate()
        {
            HideIndicator();
        }

        public void MoveIndicator(ColorRegisterBay bay)
        {
            ShowIndicator();
            indicator.anchoredPosition = ((RectTransform)bay.transform).anchoredPosition;
            // The tint follows the active bay's palette color, while the position follows the
            // passed bay.
            Color32 selectedColor = ColorUtilities.AllPaletteColors[activeBay.paletteIndex];

            // Near-white colors, with every channel above 240, get a black indicator for contrast;
            // (250, 250, 250) gives black, but (250, 250, 200) gives white.
            if (selectedColor.r > 240 && selectedColor.g > 240 && selectedColor.b > 240)
            {
                _indicatorImage.color = Color.black;
            }
            else
            {
                _indicatorImage.color = Color.white;
            }
        }

        private void HandleBayColor(ColorRegisterBay bay)
        {
            // During PopulateBays every bay raises a change, but only the active one passes this
            // check.
            if (bay != activeBay)
            {
                return;
            }
            
            // The slot is the bay's block color id, one above its bay id, since slot 0 of the
            // palette is the erase entry.
            EditorState.Instance.CurrentColorPalette[bay.blockColorId] = bay.paletteIndex;

            OnBayColorChange?.Invoke(bay);
        }

        private void HandlePointerEvent(int c, int r)
        {
            // Only the row picks the bay, so the grid needs one row per bay; the column is
            // ignored.
            SetActiveBay(colorRegisterBays[r]);
        }
    }
}
