/*
 * Shared base for the grid color classifiers: it splits a square warped board image into 13x13 LAB
 * cell views, thresholds lightness, and smooths each cell's predicted color over a buffer of
 * recent frames. InitAll must be called with the grid mat before any classifying; it creates the
 * model, resets the buffers and builds the cell views, which stay tied to one LAB mat. Each
 * subclass's ClassifyAllBlocks runs PreClassification, fills the cells, and ends with
 * PostClassification. That last step advances the frame index, queues events for the main thread,
 * and resets everything once a full buffer of frames has passed.
 */
using System;
using PelvaNix.Bloxels.Capture.Bloxels2.Classification.Algorithms;
using PelvaNix.Bloxels.Capture.Events;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.Classification
{
    public abstract class Bloxels2ColorClassifierV2 : MonoBehaviour, IClassify
    {
        /// <summary>
        /// Core.mean yields four values; for three-channel LAB the fourth is unused, hence
        /// _meanNoAlphaLength of 3.
        /// </summary>
        protected const int MEAN_CHANNELS = 4;
        protected const int SQ_NUM_CELLS = 13;


        [SerializeField]
        protected string modelFileName = "svm_data.dat";
        [SerializeField]
        protected ClassificationAlgorithm _classificationAlgorithm;

        /// <summary>
        /// Number of recent labels voted on per cell, and also the number of passes before
        /// ClassificationComplete is queued.
        /// </summary>
        [SerializeField]
        protected int _frameBufferLength = 8;

        /// <summary>
        /// Lightness cutoff: a pixel whose LAB L value is above this becomes _threshMax in the
        /// threshold mat, otherwise 0.
        /// </summary>
        [Range(0, 255)]
        [SerializeField]
        protected int _threshMin = 75;
        [Range(0, 255)]
        [SerializeField]
        protected int _threshMax = 255;

        protected Mat _gridMat;
        protected Mat _gridMatLab;

        protected Mat[,] _gridSubmats;
        protected Mat _gridSubmatMask;

        protected Mat _gridThreshLowsMat;
        protected Mat _gridThreshHighsMat;
        protected Mat[,] _gridThreshLowsSubmats;
        protected Mat[,] _gridThreshHighsSubmats;

        protected double[] _filteredSubmatMean = new double[MEAN_CHANNELS];
        protected double[] _trueSubmatMean = new double[MEAN_CHANNELS];
        /// <summary>
        /// Until ColorBalanceValue is set, _cbLength is 0 and no balance values are appended to the
        /// features.
        /// </summary>
        protected double[] _colorBalanceValue;

        protected int _meanNoAlphaLength = MEAN_CHANNELS - 1;
        protected int _cbLength;

        protected BlockColor[,] _blockColors = new BlockColor[SQ_NUM_CELLS, SQ_NUM_CELLS];
        
        protected double[,][] _colorResults = new double[SQ_NUM_CELLS, SQ_NUM_CELLS][];

        /// <summary>
        /// Per cell, the last _frameBufferLength labels, with the slot for the current pass chosen
        /// by _currentFrameIndex.
        /// </summary>
        protected byte[,][] _resultsBuffer = new byte[SQ_NUM_CELLS, SQ_NUM_CELLS][];

        protected int _currentFrameIndex = 0;

        protected bool _classificationComplete = false;

        protected IPredictColor _machineLearningAlgorithm;

        public abstract bool ClassifyAllBlocks(BlockColor[,] classifiedColors, double[,][] colorResults, bool processROI, int bufferStartIndex = 0);

        public abstract bool ClassifyBlockAtLocation(int col, int row, bool processROI, int bufferStartIndex = 0);

        public double[] ColorBalanceValue
        {
            get { return _colorBalanceValue; }
            set
            {
                _colorBalanceValue = value;
                // Caches the length the feature loops use; assigning null throws here.
                _cbLength = _colorBalanceValue.Length;
            }
        }

        private void SetAlgorithm()
        {
            if(_classificationAlgorithm == ClassificationAlgorithm.SVM)
            {
                _machineLearningAlgorithm = new SVMClassificationAlgorithm(modelFileName);
            }
            else
            {
                _machineLearningAlgorithm = new SVMClassificationAlgorithm(modelFileName);
            }
        }
        
        public void InitAll(Mat gridMat)
        {
            // The model is created once and kept across later InitAll calls.
            if(_machineLearningAlgorithm == null)
            {
                SetAlgorithm();
            }

            ResetVars();
            InitGrid(gridMat);
        }
        
        protected virtual void ResetVars()
        {
            _filteredSubmatMean = new double[MEAN_CHANNELS];
            _trueSubmatMean = new double[MEAN_CHANNELS];
            _blockColors = new BlockColor[SQ_NUM_CELLS, SQ_NUM_CELLS];
            _colorResults = new double[SQ_NUM_CELLS, SQ_NUM_CELLS][];
            _resultsBuffer = new byte[SQ_NUM_CELLS, SQ_NUM_CELLS][];
            _currentFrameIndex = 0;
            _classificationComplete = false;

            // First reset the values
            for (int row = 0, index = 0; row < SQ_NUM_CELLS; row++)
            {
                for (int col = 0; col < SQ_NUM_CELLS; col++, index++)
                {
                    _blockColors[col, row] = BlockColor.Blank;
                    // Each buffer starts as all zero bytes until passes overwrite its slots.
                    _resultsBuffer[col, row] = new byte[_frameBufferLength];
                }
            }
        }

        private void InitGrid(Mat gridMat)
        {
            // Ensure the grid mat is a perfect square
            Size gridSize = gridMat.size();

            // Cells are square, so a non-square grid throws instead of being classified.
            if ((int)gridSize.width != (int)gridSize.height)
            {
                throw new Exception("Grid matrix width must be equal to its height");
            }

            // The inset is 1/34 of the grid width: a 442-pixel grid gives a 13-pixel inset,
            // 34-pixel cells and an 8-pixel square sampled in the middle of each cell.
            maskInsetSize = (int)gridSize.width / 34;
            _gridMat = gridMat;
            _gridMatLab = new Mat(gridSize, CvType.CV_8UC3);

            _gridThreshLowsMat = new Mat(gridSize, CvType.CV_8UC1);
            _gridThreshHighsMat = new Mat(gridSize, CvType.CV_8UC1);

            ConvertGridColor();

            // Calculate submat size
            int midCellWidthPx = (int)gridSize.width / SQ_NUM_CELLS;
            // Integer division drops leftover pixels: a 450-pixel grid gives 34-pixel cells
            // covering 442 pixels, leaving the last 8 rows and columns unsampled.
            _gridSubmats = new Mat[SQ_NUM_CELLS, SQ_NUM_CELLS];
            _gridThreshLowsSubmats = new Mat[SQ_NUM_CELLS, SQ_NUM_CELLS];
            _gridThreshHighsSubmats = new Mat[SQ_NUM_CELLS, SQ_NUM_CELLS];

            for (int row = 0, index = 0; row < SQ_NUM_CELLS; row++)
            {
                for (int col = 0; col < SQ_NUM_CELLS; col++, index++)
                {
                    // Submats are views into the LAB and threshold mats, so recomputing those mats
                    // each frame updates every cell without rebuilding the views, as long as they
                    // keep the same size and type.
                    _gridSubmats[col, row] = _gridMatLab.submat(row * midCellWidthPx, (row + 1) * midCellWidthPx, col * midCellWidthPx, (col + 1) * midCellWidthPx);
                    _gridThreshLowsSubmats[col, row] = _gridThreshLowsMat.submat(row * midCellWidthPx, (row + 1) * midCellWidthPx, col * midCellWidthPx, (col + 1) * midCellWidthPx);
                    _gridThreshHighsSubmats[col, row] = _gridThreshHighsMat.submat(row * midCellWidthPx, (row + 1) * midCellWidthPx, col * midCellWidthPx, (col + 1) * midCellWidthPx);
                }
            }

            // Create a submat mask
            CreateSubmatMask(midCellWidthPx, maskInsetSize, out _gridSubmatMask);
        }

        private int maskInsetSize;

        private void CreateSubmatMask(int submatSize, int inset, out Mat mask)
        {
            // Example: 34-pixel cells with a 13-pixel inset leave an 8x8 mask, while an inset of
            // 17 or more leaves nothing and throws.
            int calculatedWidthAndHeight = submatSize - (2 * inset);

            if (calculatedWidthAndHeight <= 0)
            {
                throw new Exception(String.Format("Mask inset [{0}] must be less than half the width of the area being masked [{1:0.0}]", inset, submatSize * 0.5f));
            }

            mask = Mat.zeros(submatSize, submatSize, CvType.CV_8U);
            // Only the centered square is 255; a border as wide as the inset stays 0, so pixels
            // near cell edges are excluded from the means.
            mask.submat(inset, inset + calculatedWidthAndHeight, inset, inset + calculatedWidthAndHeight).setTo(new Scalar(255));
        }

        protected void ConvertGridColor()
        {
            // Reads from the stored grid mat reference each time, so whatever the caller has
            // written into that mat since InitAll is what gets classified.
            Imgproc.cvtColor(_gridMat, _gridMatLab, Imgproc.COLOR_RGB2Lab);

            System.Collections.Generic.List<Mat> labChannels = new System.Collections.Generic.List<Mat>();
            Core.split(_gridMatLab, labChannels);
            // Only the L channel is kept, copied into both threshold mats; the split channel mats
            // are disposed right after.
            labChannels[0].copyTo(_gridThreshLowsMat);
            labChannels[0].copyTo(_gridThreshHighsMat);
            foreach (Mat channel in labChannels)
            {
                channel.Dispose();
            }
        }

        protected void ThresholdGridMat()
        {
            // Thresholds in place, so it has to follow ConvertGridColor on each frame; otherwise
            // it would re-threshold an already binary image.
            Imgproc.threshold(_gridThreshLowsMat, _gridThreshLowsMat, _threshMin, _threshMax, Imgproc.THRESH_BINARY);
        }

        protected bool isClassificationComplete(int frameIndex)
        {
            // True once the index reaches the buffer length, which is after 8 passes with the
            // default length.
            return (frameIndex == _frameBufferLength);
        }


        protected byte GetModeOfByteArray(byte[] byteArray)
        {
            byte modeByte = 0;
            int maxCount = 0;
            int currentCount = 0;
            byte sameNumber = 0;

            // Make a copy of the array so as to not mess with the original array items order
            byte[] byteArrayCopy = new byte[byteArray.Length];
            byteArray.CopyTo(byteArrayCopy, 0);

            // Sorting groups equal labels into runs; the longest run wins, and because only a
            // strictly longer run replaces it, ties go to the smaller value. Example: 5,1,2,5,2
            // sorts to 1,2,2,5,5 and gives 2.
            Array.Sort(byteArrayCopy);
            // Reads the first element, so the array must not be empty.
            sameNumber = byteArrayCopy[0];

            for (int i = 0; i < byteArray.Length; i++)
            {
                if (byteArrayCopy[i] != sameNumber)
                {
                    currentCount = 0;
                    sameNumber = byteArrayCopy[i];
                }

                currentCount++;

                if (currentCount > maxCount)
                {
                    maxCount = currentCount;
                    modeByte = byteArrayCopy[i];
                }
            }

            return modeByte;
        }

        public virtual void PreClassification()
        {
            ConvertGridColor();
            ThresholdGridMat();
        }

        public virtual void PostClassification()
        {
            // Advancing here makes the next pass write the next buffer slot.
            _currentFrameIndex++;

            // Every pass queues a ProcessPass event onto the main-thread queue instead of raising
            // it here.
            Bloxels2DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
            {
                UnityCaptureEventManager.instance.TriggerEvent(CaptureEvent.ProcessPass);
            });

            // Assigns and tests at once; after a full buffer, ClassificationComplete is queued and
            // ResetVars clears colors and buffers, so the next run starts from Blank.
            if (_classificationComplete = isClassificationComplete(_currentFrameIndex))
            {
                Bloxels2DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
                {
                    UnityCaptureEventManager.instance.TriggerEvent(CaptureEvent.ClassificationComplete);
                });
                _currentFrameIndex = 0;
                ResetVars();
            }
        }
    }
}
