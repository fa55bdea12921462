/*
 * Undoable background paste holding clones of the background before and after. Execute applies the
 * after clone through the action and UnExecute applies the before clone.
 */
using System;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class PasteBackgroundCommand : ICommand {
        Background _backgroundBefore;
        Background _backgroundAfter;

        Action<Background> _action;

        public PasteBackgroundCommand(Action<Background> action, Background backgroundBefore, Background backgroundAfter) {
            _action = action;
            // Cloned at construction so the history keeps both states as they were when the paste
            // happened.
            _backgroundBefore = backgroundBefore.Clone();
            _backgroundAfter = backgroundAfter.Clone();
        }

        public void Execute() {
            _action(_backgroundAfter);
        }

        public void UnExecute() {
            _action(_backgroundBefore);
        }
    }
}
