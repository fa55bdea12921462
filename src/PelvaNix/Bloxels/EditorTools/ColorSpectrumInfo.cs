namespace PelvaNix.Bloxels.EditorTools
{
    /// <summary>
    /// The colour picked in the palette: its palette index, the hue column it sits in (the colour
    /// set, as the hue selector shows it) and its shade inside that column (the position in set,
    /// as the brightness selector shows it). spectrum holds the palette indices of the column's
    /// shades, dark to light; it is the buffer handed in, so the brightness selector reads it.
    /// </summary>
    public sealed class ColorSpectrumInfo
    {
        public readonly byte[] spectrum;
        public byte paletteChoice;
        public byte colorSetIndex;
        public byte positionInSet;

        public ColorSpectrumInfo(byte[] spectrumBuffer)
        {
            spectrum = spectrumBuffer;
        }

        public void UpdateForPaletteChoice(byte paletteChoice)
        {
            this.paletteChoice = paletteChoice;
            ColorUtilities.GetHueAndShadeIndices(paletteChoice, out colorSetIndex, out positionInSet);
            FillSpectrum();
        }

        public void UpdateForPositionInSet(byte positionInSet)
        {
            this.positionInSet = positionInSet;
            paletteChoice = spectrum[positionInSet];
        }

        public void UpdateForColorSet(byte colorSetIndex)
        {
            this.colorSetIndex = colorSetIndex;
            FillSpectrum();
            paletteChoice = spectrum[positionInSet];
        }

        private void FillSpectrum()
        {
            int first = ColorUtilities.FIRST_HUE_INDEX + colorSetIndex * ColorUtilities.SHADE_COUNT;
            for (int i = 0; i < spectrum.Length; i++)
            {
                spectrum[i] = (byte)(first + UnityEngine.Mathf.Min(i, ColorUtilities.SHADE_COUNT - 1));
            }
        }
    }
}
