/*
 * Undoable background paint stroke: it keeps private copies of the block colors before and after,
 * and hands one or the other to the supplied action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class PaintBackgroundCommand : ICommand {
        byte[] _blockColorsBefore;
        byte[] _blockColorsAfter;

        Action<byte[]> _action;

        public PaintBackgroundCommand(Action<byte[]> action, byte[] blockColorsBefore, byte[] blockColorsAfter) {
            _action = action;
            // Copies are made so later changes to the caller's arrays don't alter this history
            // entry. The action, though, receives the stored arrays themselves, not fresh copies.
            _blockColorsBefore = new byte[blockColorsBefore.Length];
            _blockColorsAfter = new byte[blockColorsAfter.Length];

            blockColorsBefore.CopyTo(_blockColorsBefore, 0);
            blockColorsAfter.CopyTo(_blockColorsAfter, 0);
        }

        public void Execute() {
            _action(_blockColorsAfter);
        }

        public void UnExecute() {
            _action(_blockColorsBefore);
        }
    }
}
