// The editors' jobs as a user runs them, each through the tools that EditorMasterController builds
// and its builders' Initialize joins: grid pointer events, button clicks, sliders and radio choices.
using System;
using System.Linq;
using System.Reflection;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Capture.Events;
using PelvaNix.Bloxels.Capture.UI;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.EditorTools.CharacterTools;
using PelvaNix.Bloxels.EditorTools.ColorTools;
using PelvaNix.Bloxels.EditorTools.DecorationTools;
using PelvaNix.Bloxels.EditorTools.TimelineTools;
using PelvaNix.Tests.Capture;
using PelvaNix.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Editors
{
    /// <summary>
    /// Inherits the scene helpers used throughout, such as Create, Tool, Tap, Drag, Click, Button,
    /// PickBay, Painted, Engine, Master and AssetManager.
    /// </summary>
    public sealed class EditorJobTests : EditorScene
    {
        /// <summary>
        /// Computes the palette index of a hue and shade: hues start at FIRST_HUE_INDEX and each
        /// takes SHADE_COUNT consecutive entries, so hue 5, shade 6 is FIRST_HUE_INDEX + 5 *
        /// SHADE_COUNT + 6.
        /// </summary>
        static byte Shade(int hue, int shade) => (byte)(ColorUtilities.FIRST_HUE_INDEX + hue * ColorUtilities.SHADE_COUNT + shade);

        /// <summary>The insert buttons beside the active frame of the timeline.</summary>
        UIInteractable FramePlus(string side)
        {
            var timeline = Tool<Timeline>(Containers.TimelineContainer);
            // The buttons are looked up under the view at ActiveViewIndex, so they always belong
            // to whichever frame is active at the time of the call.
            return Tool<UIInteractable>((RectTransform)timeline.transform.Find("Active").GetChild(timeline.ActiveViewIndex), side);
        }

        [Fact]
        public void ArtPaintsWithTheActiveColourRecoloursABayAndUndoesAndRedoesEachStep()
        {
            var editor = Create<DecorationEditorController>(EditorState.Mode.Art, "_decorationEditor");
            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();
            Frame frame = editor.CurrentFrame;
            byte[] blank = (byte[])frame.blockColors.Clone();

            // Paints red at (1,1) and then a three-cell red stroke; picking bay 2 then makes the
            // tap at (7,7) yellow. Red is the colour active when the editor opens, as the asserts
            // show.
            Tap(board, 1, 1);
            Drag(board, (3, 3), (4, 3), (5, 3));
            PickBay(2);
            Tap(board, 7, 7);
            Assert.Equal((byte)BlockColor.Red, frame.blockColors[At(1, 1)]);
            Assert.All(new[] { At(3, 3), At(4, 3), At(5, 3) }, i => Assert.Equal((byte)BlockColor.Red, frame.blockColors[i]));
            Assert.Equal((byte)BlockColor.Yellow, frame.blockColors[At(7, 7)]);

            // The hue and brightness drags end on hue 5 and shade 6, and they change the Yellow
            // palette slot for the whole frame instead of any one cell.
            Drag(Tool<HueSelector>(Containers.RightSideContainer).GetComponent<GridInputReceiver>(), (2, 0), (5, 0));
            Drag(Tool<BrightnessSelector>(Containers.RightSideContainer).GetComponent<GridInputReceiver>(), (1, 0), (6, 0));
            Assert.Equal(Shade(5, 6), frame.paletteLookup[(int)BlockColor.Yellow]);
            byte[] painted = (byte[])frame.blockColors.Clone();

            var undo = Button("Undo");
            var redo = Button("Redo");
            // There are five steps, undone newest first: the brightness drag, the hue drag, the
            // yellow tap, the red stroke as a single step, and the first tap. Picking a bay is not
            // a step.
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

            // Redo replays in the original order, so after the fifth redo both the cells and the
            // palette match the snapshot taken before undoing.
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

        [Fact]
        public void AdjustNudgesFlipsCopiesPastesAndDeletesTheFrame()
        {
            var editor = Create<DecorationEditorController>(EditorState.Mode.Art, "_decorationEditor");
            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();
            Tap(board, 1, 6);
            Tap(board, 3, 6);

            // Nothing copied: paste is refused and leaves no undo step.
            Click(Button("Paste"));
            Assert.Equal(new[] { At(1, 6), At(3, 6) }, Painted(editor.CurrentFrame));
            // Undo removes the tap at (3,6) and Redo puts it back, so the nudges start from both
            // blocks.
            Click(Button("Undo"));
            Assert.Equal(new[] { At(1, 6) }, Painted(editor.CurrentFrame));
            Click(Button("Redo"));

            // Up raises the row and Right raises the column, so (1,6) and (3,6) become (2,7) and
            // (4,7).
            Click(Button("NudgeUp"));
            Click(Button("NudgeRight"));
            Assert.Equal(new[] { At(2, 7), At(4, 7) }, Painted(editor.CurrentFrame));
            // Down and two Lefts bring the blocks to (0,6) and (2,6). The third Left drops the
            // first block and shifts the other to (1,6).
            Click(Button("NudgeDown"));
            Click(Button("NudgeLeft"));
            Click(Button("NudgeLeft"));
            // At the edge the nudge goes on: the block in the first column leaves the board.
            Click(Button("NudgeLeft"));
            Assert.Equal(new[] { At(1, 6) }, Painted(editor.CurrentFrame));
            // One Undo restores the dropped block too, so the whole nudge is a single reversible
            // step.
            Click(Button("Undo"));
            Assert.Equal(new[] { At(0, 6), At(2, 6) }, Painted(editor.CurrentFrame));

            // FlipX sends x to 12 - x, so (0,6) and (2,6) become (12,6) and (10,6).
            Click(Button("FlipX"));
            Assert.Equal(new[] { At(10, 6), At(12, 6) }, Painted(editor.CurrentFrame));
            // FlipY sends row y to 12 - y, so row 6 maps to itself and nothing moves. Only after a
            // block is added at (5,0) does a flip show, sending it to (5,12).
            Click(Button("FlipY"));
            Assert.Equal(new[] { At(10, 6), At(12, 6) }, Painted(editor.CurrentFrame));
            Tap(board, 5, 0);
            Click(Button("FlipY"));
            Assert.Equal(new[] { At(10, 6), At(12, 6), At(5, 12) }, Painted(editor.CurrentFrame));

            Click(Button("Copy"));
            byte[] copied = (byte[])editor.CurrentFrame.blockColors.Clone();
            // Copy takes the whole frame. Delete clears it, Paste puts back exactly the copied
            // array, and one Undo removes the paste and leaves the cleared frame.
            Click(Button("Delete"));
            Assert.Empty(Painted(editor.CurrentFrame));
            Click(Button("Paste"));
            Assert.Equal(copied, editor.CurrentFrame.blockColors);
            Click(Button("Undo"));
            Assert.Empty(Painted(editor.CurrentFrame));
        }

        [Fact]
        public void AnimateInsertsFramesUpToTheCapDeletesOneAndKeepsTheFrameRateInItsLimits()
        {
            var editor = Create<DecorationEditorController>(EditorState.Mode.Art, "_decorationEditor");
            var timeline = Tool<Timeline>(Containers.TimelineContainer);
            var frames = timeline.transform.Find("Active");

            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();
            // Frame 0 gets (6,6). Inserting on the Right makes a copy at index 1 that then also
            // gets (7,7). Inserting on the Left copies that frame in front of it, so the active
            // index stays 1 and frame 0 keeps only (6,6).
            Tap(board, 6, 6);
            Click(FramePlus("Right"));
            Tap(board, 7, 7);
            Click(FramePlus("Left"));
            // A new frame is a copy of the active one, put beside it, and becomes the active one.
            Assert.Equal(3, editor.CurrentDecoration.Frames.Length);
            Assert.Equal(1, timeline.ActiveViewIndex);
            Assert.Same(editor.CurrentDecoration.Frames[1], editor.CurrentFrame);
            Assert.Equal(new[] { At(6, 6) }, Painted(editor.CurrentDecoration.Frames[0]));
            Assert.Equal(new[] { At(6, 6), At(7, 7) }, Painted(editor.CurrentDecoration.Frames[1]));

            while (editor.CurrentDecoration.Frames.Length < Decoration.MAX_FRAMES) Click(FramePlus("Right"));
            // At MAX_FRAMES, both insert buttons leave the frame count as it is, and the timeline
            // keeps one view child per frame.
            Click(FramePlus("Right"));
            Click(FramePlus("Left"));
            Assert.Equal(Decoration.MAX_FRAMES, editor.CurrentDecoration.Frames.Length);
            Assert.Equal(Decoration.MAX_FRAMES, frames.childCount);

            // Tapping the first view makes it active, and Delete then removes that frame instead
            // of clearing cells. The frame moving into slot 0 is the copy holding both blocks.
            Click(frames.GetChild(0));
            Assert.Equal(0, timeline.ActiveViewIndex);
            Click(Button("Delete"));
            Assert.Equal(Decoration.MAX_FRAMES - 1, editor.CurrentDecoration.Frames.Length);
            Assert.Equal(Decoration.MAX_FRAMES - 1, frames.childCount);
            Assert.Equal(new[] { At(6, 6), At(7, 7) }, Painted(editor.CurrentDecoration.Frames[0]));

            var fps = Tool<FPSController>(Containers.PreviewContainer);
            // Thirty presses each way push the rate to its bounds. FPS stops at MAX_FPS and then
            // at MIN_FPS, and the FPSController reports the same value as the decoration.
            for (int i = 0; i < 30; i++) Click(Tool<UIInteractable>(Containers.PreviewContainer, "Plus"));
            Assert.Equal(Decoration.MAX_FPS, editor.CurrentDecoration.FPS);
            for (int i = 0; i < 30; i++) Click(Tool<UIInteractable>(Containers.PreviewContainer, "Minus"));
            Assert.Equal(Decoration.MIN_FPS, editor.CurrentDecoration.FPS);
            Assert.Equal(Decoration.MIN_FPS, fps.CurrentFps);
        }

        [Fact]
        public void CharacterStatesArePaintedApartAndTheLabStoresItsOptionsInTheConfig()
        {
            var editor = Create<CharacterEditorController>(EditorState.Mode.Character, "_characterEditor");
            var character = (Character)editor.CurrentAssetMetaData.Asset;
            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();
            var states = Tool<CharacterStateController>(Containers.TimelineContainer);

            Tap(board, 2, 2);
            // Before this tap, painting goes into States[0]. Tapping the state view at Walk's
            // index switches the board to States[1], where bay 4 paints (9,9) in blue.
            Click(states.transform.GetChild((int)Character.AnimationStates.Walk));
            PickBay(4);
            Tap(board, 9, 9);
            Assert.Equal(new[] { At(2, 2) }, Painted(character.States[0].Frames[0]));
            Assert.Equal(new[] { At(9, 9) }, Painted(character.States[1].Frames[0]));
            Assert.Equal((byte)BlockColor.Blue, character.States[1].Frames[0].blockColors[At(9, 9)]);

            Assert.False(Containers.SecondaryBody.gameObject.activeSelf);
            // The lab button hides the primary body and shows the secondary one that holds the lab
            // panel.
            Click(Tool<CharacterLabActivateButton>(Containers.RightSideContainer));
            Assert.True(Containers.SecondaryBody.gameObject.activeSelf);
            Assert.False(Containers.PrimaryBody.gameObject.activeSelf);

            var lab = Tool<CharacterLabOptionsPanel>(Containers.LabOptionsPanelContainer);
            // Slide sets a named slider's value and Choose clicks a named radio button, both found
            // inside the lab panel.
            void Slide(string name, float value) => Tool<Slider>((RectTransform)lab.transform, name).value = value;
            void Choose(string name) => Click(Tool<CharacterLabRadioButton>((RectTransform)lab.transform, name));
            Slide("Speed", 2);
            Slide("Size", 1);
            Slide("Health", 10);
            Choose("JumpPower 2");
            Choose("FlyFX 1");
            Choose("AttackStyle 1");
            Choose("AttackFX 2");
            Choose("DeathFX 2");

            CharacterConfig config = character.Config;
            Assert.Equal(CharacterConfig.Speed.Fast, config.speed);
            Assert.Equal(CharacterConfig.Size.Double, config.size);
            // The Health slider at 10 is stored as 9, and the radio named FlyFX sets the jumpFX
            // field, so slider values and names do not map one to one onto the config.
            Assert.Equal(9, config.health);
            Assert.Equal(CharacterConfig.JumpPower.Flight, config.jumpPower);
            Assert.Equal(CharacterConfig.JumpFX.Dust, config.jumpFX);
            Assert.Equal(CharacterConfig.AttackStyle.Active, config.attackStyle);
            Assert.Equal(CharacterConfig.AttackFX.ShootLine, config.attackFX);
            Assert.Equal(CharacterConfig.DeathFX.Bounce, config.deathFX);
            // With the slider at 0, health is still stored as 1.
            Slide("Health", 0);
            Assert.Equal(1, config.health);

            // The back button brings the primary body back.
            Click(Tool<CharacterEditorActivateButton>(Containers.LabBackButtonContainer));
            Assert.True(Containers.PrimaryBody.gameObject.activeSelf);
        }

        [Fact]
        public void BackgroundPaintsWithEachBrushFillsStampsTheQuickArtAndUndoesEachStep()
        {
            var background = new Background();
            var stamp = BloxelsUtilities.CreateBlankDecoration();
            foreach (int i in new[] { At(5, 5), At(6, 5), At(7, 5), At(6, 6) }) stamp.Frames[0].blockColors[i] = (byte)BlockColor.Pink;
            background.quickArt.AddAssetAtPosition(stamp, 0);
            Open(background);
            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();
            // Count tallies the cells of the whole background that hold one colour.
            int Count(BlockColor color) => Blocks(background).Count(b => b == (byte)color);

            Tap(board, 10, 10);
            Click(Tool<BrushSize>(Containers.RightSideContainer, "Brush 1"));
            Tap(board, 30, 30);
            Click(Tool<BrushSize>(Containers.RightSideContainer, "Brush 2"));
            Drag(board, (50, 50), (51, 50), (52, 50));
            // The default brush paints 1 cell, Brush 1 paints 5 around (30,30), and Brush 2
            // dragged over three points paints 23, giving 29 red cells.
            Assert.Equal(1 + 5 + 23, Count(BlockColor.Red));
            // The Brush 2 stroke reaches row 50, column 54 of the 169-wide board, two columns past
            // its last point at x 52.
            Assert.Equal((byte)BlockColor.Red, Blocks(background)[50 * 169 + 54]);

            Click(Tool<PaintOption>(Containers.RightSideContainer, "Bucket"));
            PickBay(2);
            Tap(board, 100, 100);
            // The bucket from (100,100) turns every cell except the 29 red ones yellow: 169 * 169
            // - 29 = 28532.
            Assert.Equal(169 * 169 - 29, Count(BlockColor.Yellow));

            // The art tool stamps quick art slot 0, so the four pink cells appear with one of them
            // at (120,120).
            Click(Tool<ArtTool>(Containers.TimelineContainer));
            Tap(board, 120, 120);
            Assert.Equal(4, Count(BlockColor.Pink));
            Assert.Equal((byte)BlockColor.Pink, Blocks(background)[120 * 169 + 120]);
            byte[] painted = Blocks(background);

            var undo = Button("Undo");
            // Undo goes newest first: the stamp, the fill, the 23-cell stroke as one step, the
            // Brush 1 tap and the first tap. Brush and tool choices are not steps.
            Click(undo);
            Assert.Equal(0, Count(BlockColor.Pink));
            Click(undo);
            Assert.Equal(0, Count(BlockColor.Yellow));
            Click(undo);
            Assert.Equal(6, Count(BlockColor.Red));
            Click(undo);
            Assert.Equal(1, Count(BlockColor.Red));
            Click(undo);
            // After the sixth click the red count is still 0, and five redos are enough to rebuild
            // the snapshot.
            Click(undo);
            Assert.Equal(0, Count(BlockColor.Red));

            for (int i = 0; i < 5; i++) Click(Button("Redo"));
            Assert.Equal(painted, Blocks(background));
        }

        [Fact]
        public void TitleAndSaveKeepTheArtForAGuestAndReopenIt()
        {
            var editor = Create<DecorationEditorController>(EditorState.Mode.Art, "_decorationEditor");
            // Paints (4,8), inserts a copy so both frames hold it, and raises FPS by one. The
            // title is then set through the field's onEndEdit, the event the editor listens to.
            Tap(Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>(), 4, 8);
            Click(FramePlus("Right"));
            Click(Tool<UIInteractable>(Containers.PreviewContainer, "Plus"));
            var title = editor.EditorTitle.GetComponentInChildren<InputField>();
            title.text = "Rocket";
            title.onEndEdit.Invoke(title.text);

            // Leaving the builder (EditorMasterController.CleanupForCurrentMode) saves it; the asset
            // manager sends what it holds a second after the last save.
            editor.Disable();
            // Steps enough frames to cover 1.1 seconds, just past the one-second delay; at a frame
            // time of 1/60 that is 66 frames.
            Engine.Step(Mathf.CeilToInt(1.1f / Engine.FrameDeltaTime));
            var saved = (DecorationMetaData)editor.CurrentAssetMetaData;

            // Downloading by ServerId and opening the result through the details panel builds new
            // metadata, checked with NotSame, so the values below come from the saved copy.
            AssetManager.Download(saved.ServerId, AssetType.Decoration, meta => Master.OnAssetDetailsPanelOpenPressed(meta));
            var reopened = (DecorationMetaData)Builder<DecorationEditorController>("_decorationEditor").CurrentAssetMetaData;
            Assert.NotSame(saved, reopened);
            Assert.Equal("Rocket", reopened.title);
            Assert.Equal(Decoration.DEFAULT_FPS + 1, reopened.asset.FPS);
            Assert.Equal(2, reopened.asset.Frames.Length);
            Assert.All(reopened.asset.Frames, frame => Assert.Equal(new[] { At(4, 8) }, Painted(frame)));
            Assert.Equal("Rocket", Builder<DecorationEditorController>("_decorationEditor").EditorTitle.GetComponentInChildren<InputField>().text);
        }

        [Fact]
        public void TheArtIsSavedWhenTheAppIsPausedAndWhenItLosesFocus()
        {
            var editor = Create<DecorationEditorController>(EditorState.Mode.Art, "_decorationEditor");
            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();
            // The user reaches the art builder by its mode button (OnModeChange), which needs the
            // title screen and mode buttons this scene leaves out, so the mode it sets is set here.
            typeof(EditorMasterController).GetProperty(nameof(EditorMasterController.CurrentMode)).SetValue(Master, EditorState.Mode.Art);

            // When the OS sends the app to the background, Unity sends its scripts these messages,
            // which the stand-in engine never raises: the test sends them. The asset manager sends
            // the save a second later.
            Frame SavedFrameAfter(string message, bool value)
            {
                // Invokes the private handler by reflection with its bool argument, then steps 1.1
                // seconds of frames so the delayed save goes out before the download.
                typeof(EditorMasterController).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Master, new object[] { value });
                Engine.Step(Mathf.CeilToInt(1.1f / Engine.FrameDeltaTime));
                DecorationMetaData saved = null;
                // The next line reads saved, so the callback must have run by the time Download
                // returns.
                AssetManager.Download(editor.CurrentAssetMetaData.ServerId, AssetType.Decoration, meta => saved = (DecorationMetaData)meta);
                return saved.asset.Frames[0];
            }

            Tap(board, 4, 8);
            Assert.Equal(new[] { At(4, 8) }, Painted(SavedFrameAfter("OnApplicationPause", true)));
            Tap(board, 5, 8);
            // Both checks download the server copy, so the second one shows that the later tap was
            // also saved on losing focus.
            Assert.Equal(new[] { At(4, 8), At(5, 8) }, Painted(SavedFrameAfter("OnApplicationFocus", false)));
        }

        [Fact]
        public void CaptureGoesIntoTheFrameAndUndoGivesBackTheFrameFromBeforeIt()
        {
            var editor = Create<DecorationEditorController>(EditorState.Mode.Art, "_decorationEditor");
            var board = Tool<PaintBoard>(Containers.PaintBoardContainer).GetComponent<GridInputReceiver>();
            Tap(board, 0, 0);
            Tap(board, 1, 0);
            byte[] before = (byte[])editor.CurrentFrame.blockColors.Clone();

            BlockColor[,] captured = BoardPhoto.RandomBoard(9);
            // The board photo becomes the picture the camera returns; finally sets it back to null
            // so later tests see no picture.
            WebCamTexture.devicePicture = BoardPhoto.Make(captured, 2);
            int classified = 0;
            // The popup's camera panel holds the result when classification completes
            // (MenuCaptureViewport.HandleProcessComplete); the popup is not built here.
            Action onClassified = () =>
            {
                classified++;
                Bloxels2CaptureManager.instance.ResetOnProcessComplete();
            };
            // The listener counts ClassificationComplete events, and the test waits on that count
            // through Engine.RunUntil, with 30 passed as its bound.
            UnityCaptureEventManager.instance.StartListening(CaptureEvent.ClassificationComplete, onClassified);
            try
            {
                Click(Button("Capture"));
                // Capture must go through the same Bloxels2CaptureManager instance the editor
                // holds.
                Assert.Same(Bloxels2CaptureManager.instance, editor.CaptureManager);
                Assert.True(Engine.RunUntil(() => classified > 0, 30));
            }
            finally
            {
                // Unsubscribing and clearing the picture in finally also run when the wait fails.
                UnityCaptureEventManager.instance.StopListening(CaptureEvent.ClassificationComplete, onClassified);
                WebCamTexture.devicePicture = null;
            }
            // The user keeps the capture on the popup's results panel.
            var popup = new GameObject("Capture popup");
            popup.SetActive(false);
            // The popup is built inactive, and only its CaptureComplete is called, which writes
            // the captured colours into the current frame.
            popup.AddComponent<UIPopupCapture>().CaptureComplete();
            Assert.Equal(ArrayUtilities.CreateFlatArrayFromBlockColors(captured), editor.CurrentFrame.blockColors);

            // A single Undo brings back the exact array from before the capture, both taps
            // included, so the capture is one step.
            Click(Button("Undo"));
            Assert.Equal(before, editor.CurrentFrame.blockColors);
        }

        [Fact]
        public void TheOlderPixelEditorPaintsUndoesNudgesFlipsCopiesAndPastesAsItsButtonsCallIt()
        {
            var decoration = BloxelsUtilities.CreateBlankDecoration();
            var board = OpenOlderArtEditor(new DecorationMetaData(UserSessionPrefs.ActiveUser._id, decoration));
            var grid = board.GetComponentInChildren<GridInputReceiver>();
            // Press clicks a tool button under Tools beside the board. Tiles lists the indices of
            // non-Blank board tiles in ascending order, since FindAll keeps the order of the
            // range.
            void Press(string tool) => Click(board.transform.parent.Find("Tools/" + tool));
            int[] Tiles() => Array.FindAll(Enumerable.Range(0, 169).ToArray(), i => board.tiles[i].currentColor != BlockColor.Blank);

            // Tapping the first cell of the Register colour grid chooses the colour, which the
            // asserts show is red.
            Tap(board.transform.parent.Find("ColorTools/Register").GetComponent<GridInputReceiver>(), 0, 0);
            Tap(grid, 2, 3);
            Drag(grid, (5, 5), (6, 5), (7, 5));
            Assert.Equal(new[] { At(2, 3), At(5, 5), At(6, 5), At(7, 5) }, Tiles());
            // The board tiles and the decoration's first frame must agree after the edits.
            Assert.Equal(new[] { At(2, 3), At(5, 5), At(6, 5), At(7, 5) }, Painted(decoration.Frames[0]));
            Assert.Equal(BlockColor.Red, board.tiles[At(2, 3)].currentColor);

            // Two undos remove the stroke and the tap. Redo brings them back one step at a time,
            // so the three-cell drag is one step here too.
            Press("Undo");
            Press("Undo");
            Assert.Empty(Tiles());
            Press("Redo");
            Assert.Equal(new[] { At(2, 3) }, Tiles());
            Press("Redo");
            Assert.Equal(new[] { At(2, 3), At(5, 5), At(6, 5), At(7, 5) }, Tiles());

            // Right then Up moves each block by one column and one row.
            Press("NudgeRight");
            Press("NudgeUp");
            Assert.Equal(new[] { At(3, 4), At(6, 6), At(7, 6), At(8, 6) }, Tiles());
            // FlipX sends x to 12 - x: (3,4) goes to (9,4), and the row-6 run at 6 to 8 goes to 6
            // down to 4. Sorting matches Tiles' ascending order.
            Press("FlipX");
            Assert.Equal(new[] { At(9, 4), At(4, 6), At(5, 6), At(6, 6) }.OrderBy(i => i), Tiles());
            Press("Undo");
            Assert.Equal(new[] { At(3, 4), At(6, 6), At(7, 6), At(8, 6) }, Tiles());

            // Copy snapshots the frame and the tap at (0,0) changes it. Paste restores the
            // snapshot, removing the tap, and Undo returns the tap, so the paste is a step of its
            // own.
            Press("Copy");
            Tap(grid, 0, 0);
            Press("Paste");
            Assert.Equal(new[] { At(3, 4), At(6, 6), At(7, 6), At(8, 6) }, Tiles());
            Assert.Equal(new[] { At(3, 4), At(6, 6), At(7, 6), At(8, 6) }, Painted(decoration.Frames[0]));
            Press("Undo");
            Assert.Equal(new[] { At(0, 0), At(3, 4), At(6, 6), At(7, 6), At(8, 6) }, Tiles());
        }
    }
}
