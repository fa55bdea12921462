/*
 * Undoable palette switch: Execute passes the new palette byte to the action and UnExecute passes
 * the old one. Both are plain bytes, so nothing needs copying.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class PaletteChangeCommand : ICommand {
        byte _before;
        byte _after;

        Action<byte> _action;

        public PaletteChangeCommand(Action<byte> action, byte before, byte after) {
            _action = action;
            _before = before;
            _after = after;
        }

        public void Execute() {
            _action(_after);
        }

        public void UnExecute() {
            _action(_before);
        }
    }
}
