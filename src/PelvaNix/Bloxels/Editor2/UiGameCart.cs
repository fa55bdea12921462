/*
 * Draws a game cartridge: a cartridge sprite picked by index from a serialized list, a label
 * tinted with a palette colour, and a hero pose frame spawned as a sprite. The CartridgeOptions
 * overload unpacks those values, taking the pose from the options' character. UnInitialize and
 * SetHeroPose return the current pose sprite to SpriteProvider before it is cleared or replaced.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class UIGameCart : MonoBehaviour
    {
        [SerializeField] private SpriteArray _cartridgeArtOptions;
        [SerializeField] private Image _cartridgeDisplay;
        [SerializeField] private Image _labelDisplay;
        [SerializeField] private Image _heroPoseDisplay;

        /// <summary>
        /// SetCartridgeArtOption accepts 0 up to this count minus one.
        /// </summary>
        public int CartridgeOptionCount => _cartridgeArtOptions.Value.Length;

        public void Initialize(CartridgeOptions options)
        {
            Initialize(options.cartArt, options.fill, options.character.GetPose(options.pose));
        }

        public void Initialize(byte cartridgeArtOption, byte labelColorIndex, Frame heroPose)
        {
            SetCartridgeArtOption(cartridgeArtOption);
            SetLabelColor(labelColorIndex);
            SetHeroPose(heroPose);
        }

        public void UnInitialize()
        {
            SpriteProvider.Instance.DespawnFrame(_heroPoseDisplay);
            _heroPoseDisplay.sprite = null;
        }

        public void SetHeroPose(Frame pose)
        {
            SpriteProvider provider = SpriteProvider.Instance;
            // The old pose sprite is returned before the new one is spawned, so each call replaces
            // the shown pose instead of adding another sprite.
            provider.DespawnFrame(_heroPoseDisplay);
            _heroPoseDisplay.sprite = provider.SpawnFrame(pose);
        }

        public void SetLabelColor(byte paletteIndex)
        {
            // paletteIndex is used directly as an index into AllPaletteColors.
            _labelDisplay.color = ColorUtilities.AllPaletteColors[paletteIndex];
        }

        public void SetCartridgeArtOption(byte optionIndex)
        {
            _cartridgeDisplay.sprite = _cartridgeArtOptions[optionIndex];
        }
    }
}
