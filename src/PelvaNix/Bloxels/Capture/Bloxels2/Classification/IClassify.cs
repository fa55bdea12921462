/*
 * Contract for classifying block colors, for a whole grid or for a single column and row cell,
 * with hooks before and after.
 */
namespace PelvaNix.Bloxels.Capture.Bloxels2.Classification
{
	public interface IClassify
	{
		void PreClassification();

		void PostClassification();

		bool ClassifyAllBlocks(BlockColor[,] classifiedColors, double[,][] colorResults, bool processROI, int bufferStartIndex = 0);

		bool ClassifyBlockAtLocation(int col, int row, bool processROI, int bufferStartIndex = 0);
  }
}
