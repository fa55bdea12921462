// The editors' jobs as a user runs them, each through the tools that EditorMasterController builds
// and its builders' Initialize joins: grid pointer events, button clicks, sliders and radio choices.
using System;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.EditorTools.ColorTools;
using PelvaNix.Bloxels.EditorTools.DecorationTools;
using PelvaNix.UI;
using UnityEngine;
using Xunit;

namespace PelvaNix.Tests.Editors
{
    public sealed class EditorJobTests : EditorScene
    {
        static int At(int x, int y) => y * 13 + x;

        static byte Shade(int hue, int shade) => (byte)(ColorUtilities.FIRST_HUE_INDEX + hue * ColorUtilities.SHADE_COUNT + shade);

        /// <summary>The register's grid reads its rows top down: bay i is column i % 3 of row i / 3.</summary>
        void PickBay(int bay) => Tap(Tool<Register>(Containers.RightSideContainer).GetComponentInChildren<GridInputReceiver>(), bay % 3, 2 - bay / 3);

        [Fact]
        public void ArtPaintsWithTheActiveColourRecoloursABayAndUndoesAndRedoesEachStep()
        {
            var editor = Create<DecorationEditorController>(EditorState.Mode.Art, "_decorationEditor");
            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();
            Frame frame = editor.CurrentFrame;
            byte[] blank = (byte[])frame.blockColors.Clone();

            Tap(board, 1, 1);
            Drag(board, (3, 3), (4, 3), (5, 3));
            PickBay(2);
            Tap(board, 7, 7);
            Assert.Equal((byte)BlockColor.Red, frame.blockColors[At(1, 1)]);
            Assert.All(new[] { At(3, 3), At(4, 3), At(5, 3) }, i => Assert.Equal((byte)BlockColor.Red, frame.blockColors[i]));
            Assert.Equal((byte)BlockColor.Yellow, frame.blockColors[At(7, 7)]);

            Drag(Tool<HueSelector>(Containers.RightSideContainer).GetComponent<GridInputReceiver>(), (2, 0), (5, 0));
            Drag(Tool<BrightnessSelector>(Containers.RightSideContainer).GetComponent<GridInputReceiver>(), (1, 0), (6, 0));
            Assert.Equal(Shade(5, 6), frame.paletteLookup[(int)BlockColor.Yellow]);
            byte[] painted = (byte[])frame.blockColors.Clone();

            var undo = Tool<UIInteractable>(Containers.LeftSideContainer, "Undo");
            var redo = Tool<UIInteractable>(Containers.LeftSideContainer, "Redo");
            Click(undo);
            Click(undo);
            Assert.NotEqual(Shade(5, 6), frame.paletteLookup[(int)BlockColor.Yellow]);
            Click(undo);
            Assert.Equal(0, frame.blockColors[At(7, 7)]);
            Click(undo);
            Assert.Equal(0, frame.blockColors[At(4, 3)]);
            Assert.Equal((byte)BlockColor.Red, frame.blockColors[At(1, 1)]);
            Click(undo);
            Assert.Equal(blank, frame.blockColors);

            Click(redo);
            Assert.Equal((byte)BlockColor.Red, frame.blockColors[At(1, 1)]);
            Click(redo);
            Click(redo);
            Assert.Equal((byte)BlockColor.Yellow, frame.blockColors[At(7, 7)]);
            Click(redo);
            Click(redo);
            Assert.Equal(painted, frame.blockColors);
            Assert.Equal(Shade(5, 6), frame.paletteLookup[(int)BlockColor.Yellow]);
        }
    }
}
