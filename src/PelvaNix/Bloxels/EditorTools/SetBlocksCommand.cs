/*
 * Undoable block edit keyed by grid point. It keeps cloned before and after maps and passes one
 * whole map to the action: the after map on Execute and the before map on UnExecute.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class SetBlocksCommand : ICommand {

        Dictionary<IntPoint2D, Block> _blocksBefore;
        Dictionary<IntPoint2D, Block> _blocksAfter;

        Action<Dictionary<IntPoint2D, Block>> _action;

        public SetBlocksCommand(
            Action<Dictionary<IntPoint2D, Block>> action,
            Dictionary<IntPoint2D, Block> blocksBefore,
            Dictionary<IntPoint2D, Block> blocksAfter) {

            _action = action;
            _blocksBefore = new Dictionary<IntPoint2D, Block>(blocksBefore.Count);
            _blocksAfter = new Dictionary<IntPoint2D, Block>(blocksAfter.Count);

            Dictionary<IntPoint2D, Block>.Enumerator enumBefore = blocksBefore.GetEnumerator();

            while (enumBefore.MoveNext()) {
                // Null entries are kept as null rather than skipped, so the stored map has the
                // same keys as the source, and only non-null blocks are cloned. For example, a key
                // mapped to null before and to a block after stays present in both maps.
                Block blk = null;
                if (enumBefore.Current.Value != null) {
                    blk = enumBefore.Current.Value.Clone();
                }
                _blocksBefore.Add(enumBefore.Current.Key, blk);
            }

            Dictionary<IntPoint2D, Block>.Enumerator enumAfter = blocksAfter.GetEnumerator();

            while (enumAfter.MoveNext()) {
                Block blk = null;
                if (enumAfter.Current.Value != null) {
                    blk = enumAfter.Current.Value.Clone();
                }
                _blocksAfter.Add(enumAfter.Current.Key, blk);
            }
        }

        public void Execute() {
            _action(_blocksAfter);
        }

        public void UnExecute() {
            _action(_blocksBefore);
        }
    }
}
