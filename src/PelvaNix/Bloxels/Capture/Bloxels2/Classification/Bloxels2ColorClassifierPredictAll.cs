/*
 * Classifies all 169 cells with one batched model prediction per frame. ClassifyAllBlocks first
 * calls ClassifyBlockAtLocation for every cell, which writes that cell's normalized LAB mean and
 * color-balance values into _fullGridMean. The whole buffer then goes to PredictAll, each
 * predicted label is pushed into the cell's frame buffer, and the mode of that buffer becomes the
 * reported color, written with rows flipped vertically.
 */
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.Classification
{
    public class Bloxels2ColorClassifierPredictAll : Bloxels2ColorClassifierV2
    {
        protected override void ResetVars()
        {
            base.ResetVars();

            // Four values per cell, 676 doubles for the 13x13 grid, reallocated whenever the base
            // resets its per-run state.
            _fullGridMean = new double[_numColorDimensions * SQ_NUM_CELLS * SQ_NUM_CELLS];
        }

        public override bool ClassifyAllBlocks(BlockColor[,] classifiedColors, double[,][] colorResults, bool processROI, int bufferStartIndex = 0)
        {
            PreClassification();

            BlockColor[,] blockColors;
            BlockColor lastBlockColor;

            //First calc means for all cells
            int row = 0;
            int convertedRow = SQ_NUM_CELLS - 1;
            while (row < SQ_NUM_CELLS)
            {
                for (int col = 0; col < SQ_NUM_CELLS; col++)
                {
                    ClassifyBlockAtLocation(col, row, processROI, bufferStartIndex);
                }

                row++;
                convertedRow--;
            }

            // The model returns labels in the same column-major order _fullGridMean uses, so
            // blockColors[col, row] is the label for that cell.
            blockColors = _machineLearningAlgorithm.PredictAll(_fullGridMean, _numColorDimensions);
            lastBlockColor = BlockColor.Blank;
            row = 0;
            convertedRow = SQ_NUM_CELLS - 1;

            while (row < SQ_NUM_CELLS)
            {
                for (int col = 0; col < SQ_NUM_CELLS; col++)
                {
                    // Overwrites this frame's slot among the cell's recent labels; the reported
                    // color is the most frequent of them, which smooths out single-frame misreads.
                    _resultsBuffer[col, row][_currentFrameIndex] = (byte)blockColors[col, row];

                    byte mode = GetModeOfByteArray(_resultsBuffer[col, row]);

                    lastBlockColor = (BlockColor)mode;
                    _blockColors[col, row] = lastBlockColor;
                    _colorResults[col, row][0] = mode;

                    // convertedRow runs from 12 down to 0 as row runs from 0 up to 12, so grid row
                    // 0 lands in output row 12.
                    classifiedColors[col, convertedRow] = _blockColors[col, row];
                    colorResults[col, convertedRow] = _colorResults[col, row];
                }

                row++;
                convertedRow--;
            }


            PostClassification();

            // Always reports a change, unlike the per-cell classifier, which compares against the
            // previous color.
            return true;
        }

        public override bool ClassifyBlockAtLocation(int col, int row, bool processROI, int bufferStartIndex = 0)
        {
            // Averages the whole cell under the inset mask only; no lightness threshold is applied
            // to these features.
            Core.meanNonAlloc(_gridSubmats[col, row], _gridSubmatMask, _trueSubmatMean);

            double[] currentMean = new double[4];

            // Adding values beneath alpha channel
            for (int i = 0; i < 3; i++)
            {
                double currentMeanNormalized = _trueSubmatMean[i] / 255f;
                currentMean[i] = _colorResults[col, row][i] = currentMeanNormalized;
            }

            // Adding the Color Balance values
            for (int i = 0; i < _cbLength; i++)
            {
                // Balance values follow the three LAB means, starting at index 3; currentMean has
                // four slots, so it holds at most one balance value.
                int cbIndex = _meanNoAlphaLength + i;
                currentMean[cbIndex] = _colorResults[col, row][cbIndex] = _colorBalanceValue[i];
            }

            CalcTotalMean(_fullGridMean, currentMean, col, row);

            return true;
        }

        private void CalcTotalMean(double[] totalMean, double[] currentMean, int col, int row)
        {
            int numberOfDimensions = _numColorDimensions;
            int startIndex = 0;
            int endIndex = currentMean.Length;
            // Cells are laid out column-major: cell (col, row) starts at (col * 13 + row) * 4, so
            // column 1, row 2 starts at index 60.
            int indexOffset = col * SQ_NUM_CELLS + row;
            int totalMeanIndex = 0;

            for (int i = startIndex; i < endIndex; i++)
            {
                totalMeanIndex = (indexOffset * numberOfDimensions) + i;
                totalMean[totalMeanIndex] = currentMean[i];
            }
        }
        protected string modelFullName = "svm_data_with_blank.dat";
        
        private int _numColorDimensions = 4;
        private double[] _fullGridMean;
        

    }
}
