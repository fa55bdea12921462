/*
 * Classifies the 13x13 grid one cell at a time, calling the model separately for each cell. The
 * features used for a cell come only from pixels inside the inset mask whose thresholded LAB
 * lightness is set, and a cell with no such pixel is labeled Blank. Each label is pushed into the
 * cell's frame buffer and the mode of that buffer is reported, so ClassifyAllBlocks returns true
 * when any cell's smoothed color changed this frame.
 */
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.Classification
{
    public class Bloxels2ColorClassifierPredictEach : Bloxels2ColorClassifierV2
    {
        public override bool ClassifyAllBlocks(BlockColor[,] classifiedColors, double[,][] colorResults, bool processROI, int bufferStartIndex = 0)
        {
            PreClassification();

            bool anyChanges = false;
            int row = 0;
            int convertedRow = SQ_NUM_CELLS - 1;
            while (row < SQ_NUM_CELLS)
            {
                for (int col = 0; col < SQ_NUM_CELLS; col++)
                {
                    if (ClassifyBlockAtLocation(col, row, processROI, bufferStartIndex))
                    {
                        anyChanges = true;
                    }

                    // Output rows are flipped vertically, so grid row 0 is written to output row
                    // 12.
                    classifiedColors[col, convertedRow] = _blockColors[col, row];
                    colorResults[col, convertedRow] = _colorResults[col, row];
                }

                row++;
                convertedRow--;
            }


            PostClassification();

            return anyChanges;
        }

        public override bool ClassifyBlockAtLocation(int col, int row, bool processROI, int bufferStartIndex = 0)
        {
            BlockColor prevColor = _blockColors[col, row];
            BlockColor currentColor = BlockColor.Blank;


            Mat subMat = _gridSubmats[col, row];
            // This unfiltered mean over the inset mask is what gets reported in colorResults
            // below, not the filtered mean used for prediction.
            Core.meanNonAlloc(subMat, _gridSubmatMask, _trueSubmatMean);

            // Filter the result
            Mat gridSubLabThreshLowsFiltered = _gridThreshLowsSubmats[col, row];
            Mat gridSubLabThreshHighsFiltered = new Mat(_gridSubmatMask.size(), _gridSubmatMask.type());
            // Keeps only pixels inside the inset mask whose lightness passed ThresholdGridMat,
            // which PreClassification runs before the cell loop.
            Core.bitwise_and(_gridSubmatMask, gridSubLabThreshLowsFiltered, gridSubLabThreshHighsFiltered);

            // Average submask results if they aren't all zero
            if (Core.countNonZero(gridSubLabThreshHighsFiltered) > 0)
            {
                Core.meanNonAlloc(subMat, gridSubLabThreshHighsFiltered, _filteredSubmatMean);

                // Feature vector: the three LAB means scaled to 0..1 by dividing by 255, followed
                // by the color-balance values.
                double[] means = new double[_meanNoAlphaLength + _cbLength];

                for (int i = 0; i < _meanNoAlphaLength; i++)
                {
                    means[i] = _filteredSubmatMean[i] / 255d;
                }

                for (int i = 0; i < _cbLength; i++)
                {
                    means[_meanNoAlphaLength + i] = _colorBalanceValue[i];
                }
                // Predict the color at the current submat location
                currentColor = _machineLearningAlgorithm.Predict(means);
            }
            // This combined mask is allocated for every cell on every frame, so it is disposed
            // here.
            gridSubLabThreshHighsFiltered.Dispose();

            // A cell with no passing pixels still records Blank in its slot, pulling its mode
            // toward Blank.
            _resultsBuffer[col, row][_currentFrameIndex] = (byte)currentColor;

            currentColor = (BlockColor)GetModeOfByteArray(_resultsBuffer[col, row]);

            _blockColors[col, row] = currentColor;
            // A fresh array replaces the previous one, so a reference handed out through
            // colorResults on an earlier frame keeps its old values.
            _colorResults[col, row] = new double[_meanNoAlphaLength + _cbLength];

            for (int i = 0; i < _meanNoAlphaLength; i++)
            {
                _colorResults[col, row][i] = _trueSubmatMean[i] / 255d;
            }

            for (int i = 0; i < _cbLength; i++)
            {
                _colorResults[col, row][_meanNoAlphaLength + i] = _colorBalanceValue[i];
            }

            // return if the current value alters what's already there
            return prevColor != currentColor;
        }
    }
}
