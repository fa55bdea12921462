/*
 * Undoable block paste: it stores cloned blocks keyed by point for the area before and after the
 * paste, plus the bottom-left coordinate. It replays either set through the action with that same
 * coordinate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class PasteBlocksCommand : ICommand {

        Dictionary<IntPoint2D, Block> _blocksBefore;
        Dictionary<IntPoint2D, Block> _blocksAfter;
        IntPoint2D _bottomLeftCoordinate;

        Action<Dictionary<IntPoint2D, Block>, IntPoint2D> _action;

        public PasteBlocksCommand(
            Action<Dictionary<IntPoint2D, Block>, IntPoint2D> action,
            Dictionary<IntPoint2D, Block> blocksBefore,
            Dictionary<IntPoint2D, Block> blocksAfter,
            IntPoint2D bottomLeftCoordinate) {

            _action = action;
            // Each block is cloned, so edits to the live blocks after this point leave the stored
            // states unchanged, while the keys are reused as they are. Every value must be
            // non-null, because Clone is called on each one.
            _blocksBefore = new Dictionary<IntPoint2D, Block>(blocksBefore.Count);
            _blocksAfter = new Dictionary<IntPoint2D, Block>(blocksAfter.Count);

            Dictionary<IntPoint2D, Block>.Enumerator enumBefore = blocksBefore.GetEnumerator();
            while (enumBefore.MoveNext()) {
                _blocksBefore.Add(enumBefore.Current.Key, enumBefore.Current.Value.Clone());
            }

            Dictionary<IntPoint2D, Block>.Enumerator enumAfter = blocksAfter.GetEnumerator();
            while (enumAfter.MoveNext()) {
                _blocksAfter.Add(enumAfter.Current.Key, enumAfter.Current.Value.Clone());
            }

            // One coordinate serves both directions, so undo restores the region at the same spot
            // the paste went to.
            _bottomLeftCoordinate = bottomLeftCoordinate;
        }

        public void Execute() {
            _action(_blocksAfter, _bottomLeftCoordinate);
        }

        public void UnExecute() {
            _action(_blocksBefore, _bottomLeftCoordinate);
        }
    }
}
