/*
 * Undoable change to assets placed at grid points. It keeps cloned before and after maps and
 * passes one whole map to the action on Execute or UnExecute.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class SetAssetsCommand : ICommand {
        Dictionary<IntPoint2D, Asset> _before;
        Dictionary<IntPoint2D, Asset> _after;

        Action<Dictionary<IntPoint2D, Asset>> _action;

        public SetAssetsCommand(
            Action<Dictionary<IntPoint2D, Asset>> action,
            Dictionary<IntPoint2D, Asset> before,
            Dictionary<IntPoint2D, Asset> after) {

            _action = action;
            // Each capacity is taken from its source map's count. Every asset is copied with
            // CloneAsset, so values must be non-null, and later edits to the live assets do not
            // alter the stored states. The keys are reused as they are.
            _before = new Dictionary<IntPoint2D, Asset>(before.Count);
            _after = new Dictionary<IntPoint2D, Asset>(after.Count);

            Dictionary<IntPoint2D, Asset>.Enumerator enumBefore = before.GetEnumerator();

            while (enumBefore.MoveNext()) {
                _before.Add(enumBefore.Current.Key, enumBefore.Current.Value.CloneAsset());
            }

            Dictionary<IntPoint2D, Asset>.Enumerator enumAfter = after.GetEnumerator();

            while (enumAfter.MoveNext()) {
                _after.Add(enumAfter.Current.Key, enumAfter.Current.Value.CloneAsset());
            }
        }

        public void Execute() {
            _action(_after);
        }

        public void UnExecute() {
            _action(_before);
        }
    }
}
