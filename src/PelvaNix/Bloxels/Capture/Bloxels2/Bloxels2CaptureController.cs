namespace PelvaNix.Bloxels.Capture.Bloxels2
{
    /// <summary>
    /// Handed to the capture windows by Bloxels2CaptureManager; gives them the latest classified
    /// colours.
    /// </summary>
    public class Bloxels2CaptureController
    {
        /// <summary>
        /// Copies Bloxels2CaptureManager.latest, indexed [col, row] with row 0 at the bottom.
        /// </summary>
        public void CopyLatestColors(BlockColor[,] blockColors)
        {
            System.Array.Copy(Bloxels2CaptureManager.latest, blockColors, blockColors.Length);
        }
    }
}
