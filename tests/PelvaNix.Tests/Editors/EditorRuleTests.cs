// Rules the editors' jobs rest on, grouped by builder: branches that the job tests do not take.
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.EditorTools.DecorationTools;
using PelvaNix.UI;
using UnityEngine;
using Xunit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Editors
{
    /// <summary>
    /// Two scenarios drive one builder each through the scene that EditorScene builds. Cells are
    /// tapped or dragged on the paint board's grid, bays are picked on the register's grid, and
    /// buttons are pressed by name. After each step the result is read back from the asset's bytes.
    /// The decoration test covers the eraser bay, deleting a lone frame and pressing capture twice.
    /// The background test covers picking a colour while stamping, then copy, delete, paste and
    /// undo.
    /// </summary>
    public sealed class EditorRuleTests : EditorScene
    {
        [Fact]
        public void ArtTheEraserBayHidesThePaletteAndErasesTheLastFrameIsClearedNotRemovedAndTheCaptureManagerIsMadeOnce()
        {
            // Create waits until the master has stored the decoration builder, so the board,
            // palette and register looked up next already exist under their containers.
            var editor = Create<DecorationEditorController>(EditorState.Mode.Art, "_decorationEditor");
            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();
            var palette = Tool<ColorPaletteGroup>(Containers.RightSideContainer);
            // Three cells in a row, at frame indices 42, 43 and 44 by At. The drag presses the
            // first cell and moves over the other two.
            Drag(board, (3, 3), (4, 3), (5, 3));

            // Bay 8 is the eraser (block colour 0), and PickBay taps it at column 2 of the bottom
            // row.
            PickBay(8);
            Assert.False(palette.gameObject.activeSelf);
            Tap(board, 4, 3);
            // Only the middle cell, index 43, went back to 0, so Painted lists 42 and 44 in
            // ascending order.
            Assert.Equal(new[] { At(3, 3), At(5, 3) }, Painted(editor.CurrentFrame));
            PickBay(1);
            Assert.True(palette.gameObject.activeSelf);

            // With a single frame, Delete keeps the frame and clears its cells.
            Click(Button("Delete"));
            Assert.Single(editor.CurrentDecoration.Frames);
            Assert.Empty(Painted(editor.CurrentFrame));

            // The first press makes the capture manager from its prefab. The second press must
            // reuse it, which both the instance check and the object count confirm.
            Click(Button("Capture"));
            var capture = Bloxels2CaptureManager.instance;
            Click(Button("Capture"));
            Assert.Same(capture, Bloxels2CaptureManager.instance);
            Assert.Single(Object.FindObjectsOfType<Bloxels2CaptureManager>());
        }

        [Fact]
        public void BackgroundAColourChosenWhileStampingPaintsWithThePencilAndAPastedBackgroundIsStillPaintedOn()
        {
            // The stamp is a blank decoration with two pink cells, (6, 6) and (7, 6), added as
            // quick art at position 0.
            var background = new Background();
            var stamp = BloxelsUtilities.CreateBlankDecoration();
            stamp.Frames[0].blockColors[At(6, 6)] = (byte)BlockColor.Pink;
            stamp.Frames[0].blockColors[At(7, 6)] = (byte)BlockColor.Pink;
            background.quickArt.AddAssetAtPosition(stamp, 0);
            Open(background);
            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();

            // Clicking the stamp selects it. Picking a colour next must switch to the pencil, so
            // the tap paints one block and places no pink anywhere.
            Click(Tool<ArtTool>(Containers.TimelineContainer));
            PickBay(4);
            Tap(board, 20, 20);
            // The test reads the background 169 blocks to a row, so block (20, 20) is index 20 *
            // 169 + 20 = 3400.
            Assert.Equal((byte)BlockColor.Blue, Blocks(background)[20 * 169 + 20]);
            Assert.DoesNotContain((byte)BlockColor.Pink, Blocks(background));

            Click(Button("Copy"));
            Click(Button("Delete"));
            // After Delete every one of the 169 * 169 = 28561 blocks is 0.
            Assert.Equal(new byte[169 * 169], Blocks(background));
            Click(Button("Paste"));
            Assert.Equal((byte)BlockColor.Blue, Blocks(background)[20 * 169 + 20]);
            Tap(board, 40, 40);
            Assert.Equal((byte)BlockColor.Blue, Blocks(background)[40 * 169 + 40]);
            // The first Undo takes back the tap at (40, 40) and the second takes back the paste,
            // which leaves the background cleared by Delete.
            Click(Button("Undo"));
            Click(Button("Undo"));
            Assert.Equal(new byte[169 * 169], Blocks(background));
        }
    }
}
