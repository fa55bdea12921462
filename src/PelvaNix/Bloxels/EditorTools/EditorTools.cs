/*
 * Carries the live tool components that one editor mode works with, passed around as a single
 * value. Each static Bundle method fills only the properties its mode uses and leaves the rest at
 * their default, which is null for every reference type here, so code reading a property must know
 * which bundle produced the value. The setters are private, so outside this struct the only way to
 * get a populated instance is through these factories. Because it is a struct, each copy holds its
 * own set of references.
 */
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.EditorTools.AdjustmentTools;
using PelvaNix.Bloxels.EditorTools.CharacterTools;
using PelvaNix.Bloxels.EditorTools.ColorTools;
using PelvaNix.Bloxels.EditorTools.TimelineTools;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Utilities.Variables;
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    /// <summary>
    /// As a struct, default(EditorTools) is also a valid value, with every property null.
    /// </summary>
    public struct EditorTools
    {
        public EditorTitle EditorTitle { get; private set; }
        public PaintBoard PaintBoard { get; private set; }
        public Register ColorRegister { get; private set; }
        public ColorPaletteGroup ColorPaletteGroup { get; private set; }
        public BrightnessSelector BrightnessSelector { get; private set; }
        public HueSelector HueSelector { get; private set; }
        public AdjustmentToolController AdjustmentTools { get; private set; }
        public Timeline Timeline { get; private set; }
        public FPSController FpsController { get; private set; }
        public EditorTestButton TestButton { get; private set; }
        public CharacterLabActivateButton CharacterLabButton { get; private set; }
        public ByteArray FrameTextureBuffer { get; private set; }
        public CharacterStateController CharacterStateController { get; private set; }
        public CharacterLabOptionsPanel CharacterLabOptionsPanel {  get; private set; }
        public CharacterEditorActivateButton CharacterEditorActivateButton { get; private set; }
        public CharacterLabTestButton CharacterLabTestButton { get; private set; }
        public CharacterLabStage CharacterLabStage { get; private set; }
        public EditorTitle CharacterLabTitle { get; private set; }
        public UIDecorationDisplay FixedTimelineDisplay { get; private set; }
        public PaintOptionToggle PaintOptionToggle { get; private set; }
        public BrushSizeSelector BrushSizeSelector { get; private set; }
        public SnapToGridToggle SnapToGridToggle { get; private set; }
        public ZoomToggle ZoomToggle { get; private set; }
        public StampsPalette StampsPalette { get; private set; }
        public FramePreview FramePreview { get; private set; }
        /// <summary>
        /// Of the container RectTransforms, only the character bundle sets the primary and
        /// secondary ones; the decoration and background bundles set just RootContainer, and the
        /// game bundle sets none.
        /// </summary>
        public RectTransform RootContainer { get; private set; }
        public RectTransform PrimaryBodyContainer { get; private set; }
        public RectTransform PrimaryFooterContainer { get; private set; }
        public RectTransform SecondaryBodyContainer { get; private set; }
        public RectTransform SecondaryFooterContainer { get; private set; }
        public GameplayController GameplayController { get; private set; }
        public GameEditor GameEditor { get; private set; }
        public Canvas CanvasRoot { get; private set; }
        public EditorModeScrollingBackground BackgroundScroller { get; private set; }
        public GameObject EndTestButtonPrefab {  get; private set; }
        public GameObject TestRoomSelectPrefab { get; private set; }
        /// <summary>
        /// This is a Func rather than a stored manager, so callers invoke it to get a
        /// Bloxels2CaptureManager; all four factories set it.
        /// </summary>
        public Func<Bloxels2CaptureManager> OnCaptureClicked { get; private set; }
        /// <summary>
        /// TimelineContainer is set only by the background bundle, which has no Timeline of its
        /// own.
        /// </summary>
        public RectTransform TimelineContainer { get; private set; }
        /// <summary>
        /// Maps its 29 parameters one-to-one onto properties, with register going to ColorRegister.
        /// On top of the shared painting tools it adds the test button, the lab pieces, the
        /// gameplay controller, the canvas, the scroller, the four body and footer containers and
        /// the two test prefabs. The brush, stamp, grid, zoom and paint-option tools stay null.
        /// </summary>
        public static EditorTools BundleForCharacterEditor(
                EditorTitle editorTitle,
                PaintBoard paintBoard,
                Register register,
                ColorPaletteGroup colorPaletteGroup,
                BrightnessSelector brightnessSelector,
                HueSelector hueSelector,
                AdjustmentToolController adjustmentToolController,
                Timeline timeline,
                FPSController fPSController,
                EditorTestButton testButton,
                ByteArray frameTextureBuffer,
                CharacterStateController characterStateController,
                CharacterLabActivateButton characterLabButton,
                CharacterLabOptionsPanel characterLabOptionsPanel,
                CharacterEditorActivateButton characterEditorActivateButton,
                CharacterLabTestButton characterLabTestButton,
                CharacterLabStage characterLabStage,
                EditorTitle characterLabTitle,
                RectTransform rootContainer,
                RectTransform primaryBodyContainer,
                RectTransform primaryFooterContainer,
                RectTransform secondaryBodyContainer,
                RectTransform secondaryFooterContainer,
                GameplayController gameplayController,
                Canvas canvasRoot,
                EditorModeScrollingBackground backgroundScroller,
                GameObject endTestButtonPrefab,
                GameObject testRoomSelectPrefab,
                Func<Bloxels2CaptureManager> onCaptureClicked)
        {
            // The object initializer can assign the private setters because it runs inside a
            // member of the struct itself.
            return new EditorTools() { 
                EditorTitle = editorTitle, 
                PaintBoard = paintBoard, 
                ColorRegister = register, 
                ColorPaletteGroup = colorPaletteGroup, 
                BrightnessSelector = brightnessSelector, 
                HueSelector = hueSelector, 
                AdjustmentTools = adjustmentToolController, 
                Timeline = timeline, 
                FpsController = fPSController, 
                TestButton = testButton, 
                FrameTextureBuffer = frameTextureBuffer, 
                CharacterStateController = characterStateController, 
                CharacterLabButton = characterLabButton, 
                CharacterLabOptionsPanel = characterLabOptionsPanel, 
                CharacterEditorActivateButton = characterEditorActivateButton, 
                CharacterLabTestButton = characterLabTestButton, 
                CharacterLabStage = characterLabStage, 
                CharacterLabTitle = characterLabTitle, 
                RootContainer = rootContainer, 
                PrimaryBodyContainer = primaryBodyContainer,
                PrimaryFooterContainer = primaryFooterContainer,
                SecondaryBodyContainer = secondaryBodyContainer,
                SecondaryFooterContainer = secondaryFooterContainer,
                GameplayController = gameplayController, 
                CanvasRoot = canvasRoot, 
                BackgroundScroller = backgroundScroller,
                EndTestButtonPrefab = endTestButtonPrefab,
                TestRoomSelectPrefab = testRoomSelectPrefab,
                OnCaptureClicked = onCaptureClicked,
            };
        }

        /// <summary>
        /// The decoration bundle keeps only the painting core: title, paint board, color tools,
        /// adjustment tools, timeline, FPS controller, frame buffer, root container and capture
        /// callback. It has no test button and no lab pieces.
        /// </summary>
        public static EditorTools BundleForDecorationEditor(
                EditorTitle editorTitle,
                PaintBoard paintBoard,
                Register register,
                ColorPaletteGroup colorPaletteGroup,
                BrightnessSelector brightnessSelector,
                HueSelector hueSelector,
                AdjustmentToolController adjustmentToolController,
                Timeline timeline,
                FPSController fPSController,
                ByteArray frameTextureBuffer,
                RectTransform rootContainer,
                Func<Bloxels2CaptureManager> onCaptureClicked)
        {
            return new EditorTools()
            {
                EditorTitle = editorTitle,
                PaintBoard = paintBoard,
                ColorRegister = register,
                ColorPaletteGroup = colorPaletteGroup,
                BrightnessSelector = brightnessSelector,
                HueSelector = hueSelector,
                AdjustmentTools = adjustmentToolController,
                Timeline = timeline,
                FpsController = fPSController,
                FrameTextureBuffer = frameTextureBuffer,
                RootContainer = rootContainer,
                OnCaptureClicked = onCaptureClicked,
            };
        }

        /// <summary>
        /// The background bundle replaces the timeline and FPS controller with brush, paint-option,
        /// snap-to-grid, zoom and stamp tools. It is the only bundle that sets BrushSizeSelector,
        /// PaintOptionToggle, SnapToGridToggle, ZoomToggle, StampsPalette and TimelineContainer.
        /// Positional callers must follow the parameter order, which differs from the property
        /// order.
        /// </summary>
        public static EditorTools BundleForBackgroundEditor(
                EditorTitle editorTitle,
                PaintBoard paintBoard,
                PaintOptionToggle paintOptionToggle,
                Register register,
                ColorPaletteGroup colorPaletteGroup, 
                BrightnessSelector brightnessSelector,
                HueSelector hueSelector,
                BrushSizeSelector brushSizeSelector,
                AdjustmentToolController adjustmentToolController,
                SnapToGridToggle snapToGridToggle,
                ZoomToggle zoomToggle,
                StampsPalette stampsPalette,
                ByteArray frameTextureBuffer,
                RectTransform rootContainer,
                Func<Bloxels2CaptureManager> onCaptureClicked,
                RectTransform timelineContainer)
        {
            return new EditorTools()
            {
                EditorTitle = editorTitle,
                PaintBoard = paintBoard,
                PaintOptionToggle = paintOptionToggle, 
                ColorRegister = register,
                ColorPaletteGroup = colorPaletteGroup,
                BrightnessSelector = brightnessSelector,
                HueSelector = hueSelector,
                BrushSizeSelector = brushSizeSelector,
                AdjustmentTools = adjustmentToolController,
                SnapToGridToggle = snapToGridToggle,
                ZoomToggle = zoomToggle,
                StampsPalette = stampsPalette,
                FrameTextureBuffer = frameTextureBuffer,
                RootContainer = rootContainer,
                OnCaptureClicked = onCaptureClicked,
                TimelineContainer = timelineContainer,
            };
        }

        /// <summary>
        /// The game bundle carries only the GameEditor and the capture callback; every painting
        /// property stays null, so shared code that reads them gets null.
        /// </summary>
        public static EditorTools BundleForGameEditor(GameEditor gameEditor, 
            Func<Bloxels2CaptureManager> onCaptureClicked)
        {
            return new EditorTools()
            {
                GameEditor = gameEditor,
                OnCaptureClicked = onCaptureClicked,
            };
        }
    }
}
