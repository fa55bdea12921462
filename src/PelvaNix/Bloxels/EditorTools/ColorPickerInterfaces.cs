/*
 * Defines the contracts for the color tools. A register of bays raises selection and bay-color
 * events and can set its active bay. A picker exposes its position and palette indices as bytes
 * and raises a selection event. A listener receives register, spectrum and hue choices and answers
 * master-palette color lookups.
 */
namespace PelvaNix.Bloxels.EditorTools
{
    public interface IColorRegister
    {
        event HandleRegisterSelected OnRegisterSelected;
        event HandleBayColorChange OnBayColorChange;
        ColorRegisterBay activeBay { get; }
        void SetActiveBay(ColorRegisterBay bay);
    }

    public interface IColorPicker
    {
        byte PositionIndex { get; }
        byte PaletteIndex { get; }
        event HandleColorSelected OnColorSelected;
    }

    public interface IColorToolListener
    {
        void OnRegisterChoiceSelected(int registerBayPosition);
        void OnSpectrumChoiceSelected(byte positionInSet);
        void OnHueChoiceSelected(byte colorSetIndex);
        UnityEngine.Color32 GetColorFromMasterPalette(byte paletteIndex);
        byte[] SubdivideHuesIntoBytes(int divisions);
        /// <summary>
        /// Spectrum and hue adjustments come as start and end pairs, and only the end calls carry
        /// the final byte value.
        /// </summary>
        void OnSpectrumAdjustStart();
        void OnSpectrumAdjustEnd(byte positionInSet);
        void OnHueAdjustStart();
        void OnHueAdjustEnd(byte colorSetIndex);

        byte[] SpectrumBuffer { get; }
        ColorSpectrumInfo CurrentColorInfo { get; }
        byte CachedPositionInSet { get; }
        byte CachedColorSetIndex { get; }
    }
}
