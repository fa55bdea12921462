/*
 * Undoable frame paste: Execute hands the after frame to the action and UnExecute hands over the
 * before frame.
 */
using System;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class PasteFrameCommand : ICommand {
        Action<Frame> _action;

        Frame _frameBefore;
        Frame _frameAfter;

        public PasteFrameCommand(Action<Frame> action, Frame frameBefore, Frame frameAfter) {
            _action = action;
            // The frames are stored as passed, without cloning, so these very objects are what the
            // action receives.
            _frameBefore = frameBefore;
            _frameAfter = frameAfter;
        }

        public void Execute() {
            _action(_frameAfter);
        }

        public void UnExecute() {
            _action(_frameBefore);
        }
    }
}
