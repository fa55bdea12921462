/*
 * Locates the 13x13 game board in each camera frame and produces a top-down warped image of its
 * grid. FindBoard runs a fixed chain: the grid preprocessor builds an edge map, the center-mass
 * processor (using CLAHE) turns it into a binary image, the polygon-hull processor approximates a
 * contour, and BoardUtils checks that it is a quad and sorts its corners. From those grid corners
 * the corner processor derives the board's outer corners, and grid verification warps and checks
 * the grid. Initialize must run first, since FindBoard relies on the processors and mats it
 * creates.
 */
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using PelvaNix.Bloxels.Capture.Bloxels2.Environment;
using PelvaNix.Bloxels.Capture.Bloxels2.Classification;
using System;
using System.Collections.Generic;
using PelvaNix.Bloxels.Capture.Events;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
    public class Bloxels2BoardFinder : BoardFinder
    {

        // To resetting all findings once the board is moved out of the frame
        private bool _boardFound;
        /// <summary>
        /// The same GameBoard instance is handed to the corner processor in Initialize and to grid
        /// verification in FindBoard, so both work from one board layout.
        /// </summary>
        private GameBoard _gameBoard;
        private Mat _labMat;

        CLAHEProcessor claheProcessor;
        GridPreProcessor gridPreProcessor;
        GridCenterMassProcessor centerMassProcessor;
        PolygonHullProcessor polygonHullProcessor;
        CornerProcessor cornerProcessor;
        GridVerification gridVerification;

        /// <summary>
        /// Grid corners for the current frame, written by BoardUtils.VerifyQuadAndSortCorners and
        /// then read by the corner processor and grid verification; they are copied out only when a
        /// frame verifies.
        /// </summary>
        private OpenCVForUnity.CoreModule.Point[] _gridCorners = new OpenCVForUnity.CoreModule.Point[]
        {
            new OpenCVForUnity.CoreModule.Point(),
            new OpenCVForUnity.CoreModule.Point(),
            new OpenCVForUnity.CoreModule.Point(),
            new OpenCVForUnity.CoreModule.Point(),
        };

        /// <summary>
        /// Static, so it is shared by every instance of this finder; it is passed by ref to grid
        /// verification, which updates the padded corners there.
        /// </summary>
        private static OpenCVForUnity.CoreModule.Point[] _gridCornersWithPad = new OpenCVForUnity.CoreModule.Point[]
        {
            new OpenCVForUnity.CoreModule.Point(),
            new OpenCVForUnity.CoreModule.Point(),
            new OpenCVForUnity.CoreModule.Point(),
            new OpenCVForUnity.CoreModule.Point(),
        };

        /// <summary>
        /// Static like the padded corners; the corner processor writes the board's outer corners
        /// here, derived from the grid corners.
        /// </summary>
        private static OpenCVForUnity.CoreModule.Point[] _boardCorners = new OpenCVForUnity.CoreModule.Point[]
        {
            new OpenCVForUnity.CoreModule.Point(),
            new OpenCVForUnity.CoreModule.Point(),
            new OpenCVForUnity.CoreModule.Point(),
            new OpenCVForUnity.CoreModule.Point(),
        };


        public override void Initialize(Size previewSize)
        {
            base.Initialize(previewSize);

            _gameBoard = new GameBoard(GameBoardSize.SquareMoldFinalv1_13x13, GameBoardType.physicalBlack);
            // Three-channel 8-bit working mat at preview size, passed to grid verification on
            // every frame.
            _labMat = new Mat(previewSize, CvType.CV_8UC3);

            claheProcessor = new CLAHEProcessor();
            gridPreProcessor = new GridPreProcessor(previewSize);
            centerMassProcessor = new GridCenterMassProcessor(previewSize);
            polygonHullProcessor = new PolygonHullProcessor();
            cornerProcessor = new CornerProcessor(previewSize, _gameBoard);
            gridVerification = new GridVerification(previewSize);
        }

        // Finds and isolates the game board from it's surroundings. Will use edge points in the future, other effort needed for further accuracy
        public override bool FindBoard(Mat webcamMat)
        {
            // Reset the webcam size if the screen orientation is changed (from landscape to portrait, for example) no need to initialize since webcamMat != null
            if (_previewSize == null && webcamMat != null)
            {
                // When no preview size is known yet, the first non-null frame's size is adopted
                // and everything is initialized at that size.
                _previewSize = webcamMat.size();
                Initialize(_previewSize);
            }

            if (webcamMat == null)
            {
                return false;
            }

            Mat edgeMap = gridPreProcessor.Process(webcamMat);
            Mat binaryImage = centerMassProcessor.Process(claheProcessor, edgeMap);
            MatOfPoint2f approxPolyCurve = polygonHullProcessor.Process(binaryImage);
            // A null curve or one that fails the quad check ends the frame: the found flag is
            // cleared and false is returned, leaving the base class's gridCorners and boardCorners
            // at their last verified values.
            if (!(approxPolyCurve != null && BoardUtils.VerifyQuadAndSortCorners(_previewSize, ref approxPolyCurve, ref _gridCorners)))
            {
                if (_boardFound)
                {
                    _boardFound = false;
                }

                return false;
            }

            cornerProcessor.Process(webcamMat, ref _boardCorners, ref _gridCorners);

            bool boardVerified = gridVerification.Process(webcamMat, _gameBoard, ref _gridCornersWithPad, _gridCorners, _labMat, true, true);

            // The image with gutters is taken before the verification result is checked, so it
            // changes on every frame that passes the quad check.
            WarpedMatWithGutters = gridVerification.WarpedMatWithGutters;

            // The found flag turns true once a quad is found, even if the grid then fails
            // verification.
            if (!_boardFound)
            {
                _boardFound = true;
            }

            if (boardVerified)
            {
                // Resize and flip the mat
                Imgproc.resize(gridVerification.WarpedMat, WarpedMat, WarpedMat.size(), 0, 0, Imgproc.INTER_LINEAR);
                // Flip code 0 mirrors the resized image top to bottom, in place.
                Core.flip(WarpedMat, WarpedMat, 0);

                // Corners reach the base class's arrays only on success, so between failing frames
                // they keep describing the last verified board.
                _gridCorners.CopyTo(gridCorners, 0);
                _boardCorners.CopyTo(boardCorners, 0);

                return true;
            }

            return false;
        }

        private void DrawCorners(Mat cameraMat)
        {
            Mat back4Drawing = new Mat(cameraMat.size(), cameraMat.type());
            cameraMat.copyTo(back4Drawing);
        }

    }
}
