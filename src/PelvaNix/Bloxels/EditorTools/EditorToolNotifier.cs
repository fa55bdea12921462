/*
 * Relays edits between the color register, paint board and animation timeline while the editor is
 * in neither game nor background mode. Register palette and bay color changes go into the active
 * timeline frame, with bay changes also applied to the paint board; draws and frame transforms on
 * the board update the active frame's block colors. Selecting a frame goes the other way, loading
 * its palette into the register bays, reapplying the active bay and redrawing the board.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using static PelvaNix.Bloxels.EditorTools.ColorRegister;

namespace PelvaNix.Bloxels.EditorTools
{
    public class EditorToolNotifier : MonoBehaviour
    {
        [SerializeField] private ColorRegister _colorRegister = null;
        [SerializeField] private PixelEditorPaintBoard _paintBoard = null;
        [SerializeField] private AnimationTimeline _animationTimeline = null;

        private EditorState _editorState;

        private void Awake()
        {
            _editorState = EditorState.Instance;
        }

        private void OnEnable()
        {
            _colorRegister.OnBayColorChange += HandleRegisterColorChange;
            _animationTimeline.OnFrameSelect += HandleFrameSelect;
            _paintBoard.OnDrawAtLocation += HandleDrawAtLocation;
            _paintBoard.OnFrameTransform += HandleFrameTransform;
            _colorRegister.OnPaletteUpdate += HandlePaletteUpdate;
        }

        private void OnDisable()
        {
            _colorRegister.OnBayColorChange -= HandleRegisterColorChange;
            _animationTimeline.OnFrameSelect -= HandleFrameSelect;
            _paintBoard.OnDrawAtLocation -= HandleDrawAtLocation;
            _paintBoard.OnFrameTransform -= HandleFrameTransform;
            _colorRegister.OnPaletteUpdate -= HandlePaletteUpdate;
        }

        private void HandlePaletteUpdate(byte[] palette)
        {
            if (!IsSafeMode())
            {
                return;
            }

            _animationTimeline.UpdateActiveFramePalette(palette);
        }

        private void HandleRegisterColorChange(ColorRegisterBay bay)
        {
            if (!IsSafeMode())
            {
                return;
            }

            // The bay's block color slot takes its palette index, so bay 0 set to palette entry 20
            // writes 20 into slot 1.
            _animationTimeline.UpdateActiveFramePalette(bay.blockColorId, bay.paletteIndex);
            _paintBoard.UpdatePalette(bay.blockColorId, bay.paletteIndex);
        }

        private void HandleFrameSelect(Frame frame)
        {
            if (!IsSafeMode())
            {
                return;
            }

            // PopulateBays raises OnPaletteUpdate, so the frame's palette is also passed back
            // through HandlePaletteUpdate to UpdateActiveFramePalette.
            _colorRegister.PopulateBays(frame.paletteLookup);
            _colorRegister.SetActiveBay(_colorRegister.activeBay);
            _paintBoard.UpdateDisplay(frame.blockColors);
        }

        private void HandleDrawAtLocation(byte locationIndex, byte blockColor)
        {
            if (!IsSafeMode())
            {
                return;
            }

            _animationTimeline.UpdateActiveFrameBlockColorAtLocation(locationIndex, blockColor);
        }

        private void HandleFrameTransform(byte[] blockColors)
        {
            if (!IsSafeMode())
            {
                return;
            }

            _animationTimeline.UpdateActiveFrameBlockColors(blockColors);
        }

        private bool IsSafeMode()
        {
            // True for every mode except game and background.
            return _editorState.CurrentMode != EditorState.Mode.Game && _editorState.CurrentMode != EditorState.Mode.Background;
        }
    }
}
