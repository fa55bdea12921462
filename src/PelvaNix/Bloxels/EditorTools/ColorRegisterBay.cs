/*
 * One selectable color slot that keeps its position id, a block color id one higher, and the
 * master palette index it currently shows. SetColor tints its Image from that index and raises
 * OnColorChange, while Activate only raises OnActivate.
 */
using UnityEngine;
using UnityEngine.UI;
using static PelvaNix.Bloxels.EditorTools.ColorRegister;

namespace PelvaNix.Bloxels.EditorTools
{
    [RequireComponent(typeof(Image))]
    public class ColorRegisterBay : MonoBehaviour
    {
        public delegate void HandleActivate(ColorRegisterBay colorRegisterBay);
        public delegate void HandleColorChange(ColorRegisterBay bay);

        public event HandleActivate OnActivate;
        public event HandleColorChange OnColorChange;

        public byte bayId { get; private set; }/*persistent id so no conflict with register and indicator*/
        public byte blockColorId /*block color id*/
        {
            // Block color 0 is the erase entry, so bay 0 maps to block color 1.
            get { return (byte)(bayId + 1); }
        }
        public byte paletteIndex { get; private set; } /*in master color palette*/

        [SerializeField] private Image _image;

        /// <summary>
        /// The palette index starts equal to the block color id, so bay 2 starts on palette entry 3
        /// until SetColor replaces it.
        /// </summary>
        public void Init(byte idx)
        {
            bayId = idx;
            paletteIndex = blockColorId;
        }

        public void SetColor(byte colorIndex)
        {
            paletteIndex = colorIndex;
            _image.color = ColorUtilities.AllPaletteColors[paletteIndex];

            // The event fires even when the new index equals the old one.
            OnColorChange?.Invoke(this);
        }

        public void Activate()
        {
            OnActivate?.Invoke(this);
        }
    }
}
