using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools {
    /// <summary>
    /// Same snapshot pattern as PaintBackgroundCommand, used for the paint board's colour array.
    /// </summary>
    public sealed class UpdatePaintBoardCommand : ICommand {
        byte[] _blockColorsBefore;
        byte[] _blockColorsAfter;

        Action<byte[]> _action;

        public UpdatePaintBoardCommand(Action<byte[]> action, byte[] blockColorsBefore, byte[] blockColorsAfter) {
            _action = action;
            // Copies so later strokes on the caller's buffers do not change the stored history.
            _blockColorsBefore = new byte[blockColorsBefore.Length];
            _blockColorsAfter = new byte[blockColorsAfter.Length];

            blockColorsBefore.CopyTo(_blockColorsBefore, 0);
            blockColorsAfter.CopyTo(_blockColorsAfter, 0);
        }

        // The action is handed copies too: PixelEditorPaintBoard keeps the array it is given and
        // paints into it, which would change the stored history.
        public void Execute() {
            _action((byte[])_blockColorsAfter.Clone());
        }

        public void UnExecute() {
            _action((byte[])_blockColorsBefore.Clone());
        }
    }
}
