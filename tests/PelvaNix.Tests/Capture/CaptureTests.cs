/*
 * Runs the Bloxels2 capture on synthetic camera pictures from BoardPhoto. Each test sets
 * WebCamTexture.devicePicture, steps the engine and checks the found, lost and completion counts,
 * the finder's corners and straightened image, and the colours stored in
 * Bloxels2CaptureManager.latest. The constructor clears the engine, the main-thread queue and the
 * flip flag, and subscribes to three events; Dispose unsubscribes and clears them again, so state
 * on the shared event manager does not carry from one test to the next.
 */
using System;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding;
using PelvaNix.Bloxels.Capture.Bloxels2.Classification;
using PelvaNix.Bloxels.Capture.Bloxels2.Environment;
using PelvaNix.Bloxels.Capture.Events;
using PelvaNix.Bloxels.Capture.UI;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using Xunit;

namespace PelvaNix.Tests.Capture
{
    /// <summary>
    /// The capture as its screen drives it: Show starts the camera, each frame the manager finds the
    /// board and classifies it, and on ClassificationComplete the screen holds the result
    /// (ResetOnProcessComplete) and reads it through the capture controller.
    /// </summary>
    public class CaptureTests : IDisposable
    {
        private readonly Bloxels2CaptureManager _capture;
        private readonly Bloxels2BoardFinder _finder;
        /// <summary>
        /// Filled by OnComplete from the capture controller; 13 by 13, as in the board photos.
        /// </summary>
        private readonly BlockColor[,] _shown = new BlockColor[13, 13];
        /// <summary>
        /// Counters the event handlers increment; tests assert their exact values.
        /// </summary>
        private int _found, _lost, _complete;

        public CaptureTests()
        {
            UnityEngine.Engine.Reset();
            DoOnMainThread.ExecuteOnMainThread.Clear();
            ProcessorEnvironment.FlipCamera = false;
            // Built as the capture prefab is: board finder, colour classifier and the manager.
            var gameObject = new GameObject("Capture");
            _finder = gameObject.AddComponent<Bloxels2BoardFinder>();
            gameObject.AddComponent<Bloxels2ColorClassifierPredictEach>();
            _capture = gameObject.AddComponent<Bloxels2CaptureManager>();
            // Subscribed as method groups, which Dispose removes with the same methods.
            UnityCaptureEventManager.instance.StartListening(CaptureEvent.BoardFound, OnFound);
            UnityCaptureEventManager.instance.StartListening(CaptureEvent.BoardLost, OnLost);
            UnityCaptureEventManager.instance.StartListening(CaptureEvent.ClassificationComplete, OnComplete);
        }

        public void Dispose()
        {
            UnityCaptureEventManager.instance.StopListening(CaptureEvent.BoardFound, OnFound);
            UnityCaptureEventManager.instance.StopListening(CaptureEvent.BoardLost, OnLost);
            UnityCaptureEventManager.instance.StopListening(CaptureEvent.ClassificationComplete, OnComplete);
            ProcessorEnvironment.FlipCamera = false;
            WebCamTexture.devicePicture = null;
            UnityEngine.Engine.Reset();
        }

        private void OnFound() => _found++;
        private void OnLost() => _lost++;

        private void OnComplete()
        {
            _complete++;
            _capture.ResetOnProcessComplete();
            // A fresh controller reads the same colours the manager stored, so the copy does not
            // depend on any particular instance.
            new Bloxels2CaptureController().CopyLatestColors(_shown);
        }

        /// <summary>
        /// RunUntil's result is not checked; the assertion after it fails if no completion came
        /// within the 20 steps.
        /// </summary>
        private void Capture(BlockColor[,] board, double degrees)
        {
            WebCamTexture.devicePicture = BoardPhoto.Make(board, degrees);
            _capture.Show();
            UnityEngine.Engine.RunUntil(() => _complete > 0, 20);
            Assert.Equal(1, _complete);
        }

        [Fact]
        public void FindsTheBoardOrdersItsCornersAndStraightensTheGrid()
        {
            BlockColor[,] board = BoardPhoto.RandomBoard(1);
            WebCamTexture.devicePicture = BoardPhoto.Make(board, 4);
            _capture.Show();
            // One frame is enough to find a board.
            UnityEngine.Engine.Step(1);

            Assert.Equal(1, _found);
            // Top left, top right, bottom right, bottom left in the camera image's own rows.
            int[,] corners = { { -1, -1 }, { 1, -1 }, { 1, 1 }, { -1, 1 } };
            for (int i = 0; i < 4; i++)
            {
                Vector2 expected = BoardPhoto.GridCorner(corners[i, 0], corners[i, 1], 4);
                // Each corner must land within 4 pixels of where BoardPhoto put it.
                Assert.InRange(_finder.gridCorners[i].x, expected.x - 4, expected.x + 4);
                Assert.InRange(_finder.gridCorners[i].y, expected.y - 4, expected.y + 4);
            }

            // The straightened grid fills the image, top row first: each cell's centre shows its block.
            Assert.Equal(480, _finder.WarpedMat.cols());
            Assert.Equal(480, _finder.WarpedMat.rows());
            for (int row = 0; row < 13; row++)
            {
                for (int col = 0; col < 13; col++)
                {
                    // Mat.get takes row then column. Board row 0 is the bottom, so its cell centre
                    // sits at image row (12.5 - 0) * 480 / 13 = 461; column 0 sits at 0.5 * 480 /
                    // 13 = 18.
                    double[] pixel = _finder.WarpedMat.get((int)((12.5 - row) * 480 / 13), (int)((col + 0.5) * 480 / 13));
                    // Blank cells show the hole shade BoardPhoto draws, (12, 12, 12). Every
                    // channel may differ by up to 40.
                    Color32 color = board[col, row] == BlockColor.Blank ? new Color32(12, 12, 12, 255) : ColorUtilities.blockRGB32[board[col, row]];
                    Assert.InRange(pixel[0], color.r - 40, color.r + 40);
                    Assert.InRange(pixel[1], color.g - 40, color.g + 40);
                    Assert.InRange(pixel[2], color.b - 40, color.b + 40);
                }
            }

            // A picture of the bare table. Two frames later the board counts as lost once, and
            // found stays at 1.
            WebCamTexture.devicePicture = BoardPhoto.Make(null, 0);
            UnityEngine.Engine.Step(2);
            Assert.Equal(1, _lost);
            Assert.Equal(1, _found);
        }

        [Fact]
        public void ReadsTheColoursAndHandsThemToTheEditorOnConfirm()
        {
            BlockColor[,] board = BoardPhoto.RandomBoard(2);
            var editor = new Editor();
            // Registers the editor stub as listener, whose OnCaptureComplete copies the colours
            // into its frame.
            _capture.Init(editor);
            Capture(board, -3);

            Assert.Equal(board, Bloxels2CaptureManager.latest);
            Assert.Equal(board, _shown);

            // The user keeps the capture on the results panel.
            var popup = new GameObject("Capture popup");
            popup.SetActive(false);
            // The popup is inactive, so Unity runs none of its Awake or Start; only
            // CaptureComplete is called.
            popup.AddComponent<UIPopupCapture>().CaptureComplete();
            // The frame keeps colours as a byte per cell, converted back to 13 by 13 to compare.
            Assert.Equal(board, ArrayUtilities.CreateBlockColorArrayFromBytes(editor.frame.blockColors, 13, 13));
        }

        /// <summary>
        /// Takes the capture into its frame when told it is confirmed, as the editors do.
        /// </summary>
        private sealed class Editor : ICaptureModeListener
        {
            /// <summary>
            /// 169 zeroed bytes, one per cell of a 13 by 13 frame.
            /// </summary>
            public readonly Frame frame = new Frame(new byte[169], Frame.DefaultPaletteLookup, 13, 13, 0.5f, 0.5f);

            public void OnCapturePressed()
            {
            }

            public void OnCaptureComplete()
            {
                Bloxels2CaptureManager.instance.CopyLatestColors(frame.blockColors);
            }
        }

        [Fact]
        public void RejectsABoardTurnedPastTheStraightnessLimit()
        {
            // Turned 12 degrees, the board is not found within 3 frames, while the other tests'
            // turns of -3 to 4 degrees are found.
            WebCamTexture.devicePicture = BoardPhoto.Make(BoardPhoto.RandomBoard(3), 12);
            _capture.Show();
            UnityEngine.Engine.Step(3);
            Assert.Equal(0, _found);
        }

        [Fact]
        public void AFlippedCameraReadsTheBoardTurnedHalfRound()
        {
            BlockColor[,] board = BoardPhoto.RandomBoard(4);
            _capture.ToggleCaptureFlip(true);
            Capture(board, 2);
            for (int row = 0; row < 13; row++)
            {
                for (int col = 0; col < 13; col++)
                {
                    // A half turn: latest[0, 0] must equal board[12, 12], and latest[12, 0] equal
                    // board[0, 12].
                    Assert.Equal(board[12 - col, 12 - row], Bloxels2CaptureManager.latest[col, row]);
                }
            }
        }

        [Fact]
        public void AColourMisreadInTheLastFrameIsOutvoted()
        {
            BlockColor[,] board = BoardPhoto.RandomBoard(5);
            WebCamTexture.devicePicture = BoardPhoto.Make(board, 1);
            _capture.Show();
            // Seven frames of the true board, then a different board for the frames up to
            // completion; the result still matches the first board.
            UnityEngine.Engine.Step(7);
            WebCamTexture.devicePicture = BoardPhoto.Make(BoardPhoto.RandomBoard(6), 1);
            UnityEngine.Engine.RunUntil(() => _complete > 0, 5);

            Assert.Equal(board, Bloxels2CaptureManager.latest);
        }

        [Fact]
        public void ACompletedCaptureIsHeldUntilTheUserRetakes()
        {
            BlockColor[,] first = BoardPhoto.RandomBoard(7);
            Capture(first, 0);
            BlockColor[,] second = BoardPhoto.RandomBoard(8);
            WebCamTexture.devicePicture = BoardPhoto.Make(second, 0);
            // Ten frames showing a new board leave the held result unchanged.
            UnityEngine.Engine.Step(10);
            Assert.Equal(first, Bloxels2CaptureManager.latest);

            // Only after this does a second completion come, carrying the new board.
            _capture.ResumeBoardFinding();
            UnityEngine.Engine.RunUntil(() => _complete > 1, 20);
            Assert.Equal(second, Bloxels2CaptureManager.latest);
        }
    }
}
