/*
 * Runs two separate pipelines, one for frame updates and one for fixed steps, each with its own
 * list of known groups, its own pending add and remove lists and its own reusable buffer; the only
 * state they share is the set of disabled groups. Each pass first applies that pipeline's pending
 * changes to the groups. It then walks the known groups in the order they became known, skips
 * disabled ones and calls each member through a copy in the buffer. Pausing only marks groups as
 * disabled, so their members stay in place and pending changes to them are still applied.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Utilities.Time
{
    /// <summary>
    /// The central loop: each frame it calls ManagedUpdate, and each fixed step ManagedFixedUpdate,
    /// on the members of every group it knows (the serialized ones and any group a listener was
    /// added to) that is not disabled. Listeners join and leave through the delayed calls, which
    /// take effect before the next pass, so a listener may leave from inside its own update. The
    /// gameplay and story-text groups can be paused as a whole.
    /// </summary>
    public sealed class UpdateManager : SingletonComponent<UpdateManager>
    {
        /// <summary>
        /// AwakeInit registers these as known, so they run from the first pass even if no listener
        /// is ever added through this class.
        /// </summary>
        [SerializeField] private HashSetIUpdate[] _updateGroups = new HashSetIUpdate[0];
        [SerializeField] private HashSetIFixedUpdate[] _fixedUpdateGroups = new HashSetIFixedUpdate[0];

        /// <summary>
        /// The pausable arrays are never registered as known on their own; they only name the
        /// groups the pause calls act on. A group listed here runs only if it is also in the arrays
        /// above or has received a listener through AddListenerDelayed.
        /// </summary>
        [Header("Pausable groups")]
        [SerializeField] private HashSetIUpdate[] _gameplayUpdateGroups = new HashSetIUpdate[0];
        [SerializeField] private HashSetIFixedUpdate[] _gameplayFixedUpdateGroups = new HashSetIFixedUpdate[0];
        [SerializeField] private HashSetIUpdate[] _storyTextUpdateGroups = new HashSetIUpdate[0];
        [SerializeField] private HashSetIFixedUpdate[] _storyTextFixedUpdateGroups = new HashSetIFixedUpdate[0];

        /// <summary>
        /// Raised with false when the gameplay groups are paused and true when they resume.
        /// </summary>
        public readonly UnityEvent<bool> OnGameplayGroupActive = new UnityEvent<bool>();

        /// <summary>
        /// Groups are updated each pass in the order they were registered here, and Know adds each
        /// group at most once.
        /// </summary>
        private readonly List<HashSetIUpdate> _knownUpdateGroups = new List<HashSetIUpdate>();
        private readonly List<HashSetIFixedUpdate> _knownFixedUpdateGroups = new List<HashSetIFixedUpdate>();
        /// <summary>
        /// Holds groups of both kinds, keyed by the group object; the loops skip a group in this
        /// set, but its members stay in it.
        /// </summary>
        private readonly HashSet<object> _disabledGroups = new HashSet<object>();

        /// <summary>
        /// Each entry pairs a group with one listener. Update drains the update lists and
        /// FixedUpdate drains the fixed lists, so a change to a fixed group waits for the next
        /// fixed step rather than the next frame.
        /// </summary>
        private readonly List<KeyValuePair<HashSetIUpdate, IUpdate>> _pendingUpdateAdds = new List<KeyValuePair<HashSetIUpdate, IUpdate>>();
        private readonly List<KeyValuePair<HashSetIUpdate, IUpdate>> _pendingUpdateRemoves = new List<KeyValuePair<HashSetIUpdate, IUpdate>>();
        private readonly List<KeyValuePair<HashSetIFixedUpdate, IFixedUpdate>> _pendingFixedAdds = new List<KeyValuePair<HashSetIFixedUpdate, IFixedUpdate>>();
        private readonly List<KeyValuePair<HashSetIFixedUpdate, IFixedUpdate>> _pendingFixedRemoves = new List<KeyValuePair<HashSetIFixedUpdate, IFixedUpdate>>();

        /// <summary>
        /// Reused on every pass so no array is allocated per pass; it is replaced only when a group
        /// has more members than it can hold.
        /// </summary>
        private IUpdate[] _updateBuffer = new IUpdate[64];
        private IFixedUpdate[] _fixedUpdateBuffer = new IFixedUpdate[64];

        protected override void AwakeInit()
        {
            foreach (var group in _updateGroups) { Know(group); }
            foreach (var group in _fixedUpdateGroups) { Know(group); }
        }

        #region listeners
        /// <summary>
        /// A null group is ignored. An add and a remove of the same listener before the next pass
        /// cancel each other, so the last call wins (a script enabled and disabled in one frame
        /// stays out of its group).
        /// </summary>
        public void AddListenerDelayed(HashSetIUpdate group, IUpdate listener)
        {
            if (group == null) { return; }
            // Registering the group here is what makes a group outside the serialized arrays start
            // running.
            Know(group);
            var change = new KeyValuePair<HashSetIUpdate, IUpdate>(group, listener);
            // Example: a remove of (G, L) is pending when an add of (G, L) arrives; the remove is
            // taken out and nothing is queued, so L stays in whatever state it was in within G.
            if (!_pendingUpdateRemoves.Remove(change)) { _pendingUpdateAdds.Add(change); }
        }

        public void RemoveListenerDelayed(HashSetIUpdate group, IUpdate listener)
        {
            if (group == null) { return; }
            var change = new KeyValuePair<HashSetIUpdate, IUpdate>(group, listener);
            if (!_pendingUpdateAdds.Remove(change)) { _pendingUpdateRemoves.Add(change); }
        }

        public void AddListenerDelayed(HashSetIFixedUpdate group, IFixedUpdate listener)
        {
            if (group == null) { return; }
            Know(group);
            var change = new KeyValuePair<HashSetIFixedUpdate, IFixedUpdate>(group, listener);
            if (!_pendingFixedRemoves.Remove(change)) { _pendingFixedAdds.Add(change); }
        }

        public void RemoveListenerDelayed(HashSetIFixedUpdate group, IFixedUpdate listener)
        {
            if (group == null) { return; }
            var change = new KeyValuePair<HashSetIFixedUpdate, IFixedUpdate>(group, listener);
            if (!_pendingFixedAdds.Remove(change)) { _pendingFixedRemoves.Add(change); }
        }
        #endregion

        #region groups
        public void EnableGroup(HashSetIFixedUpdate[] groups)
        {
            // Enabling a group that is not disabled changes nothing.
            foreach (var group in groups) { _disabledGroups.Remove(group); }
        }

        public void DisableGroup(HashSetIFixedUpdate[] groups)
        {
            // Null entries are skipped, and disabling a group that is already disabled changes
            // nothing.
            foreach (var group in groups) { if (group != null) { _disabledGroups.Add(group); } }
        }

        public void EnableGroup(HashSetIUpdate[] groups)
        {
            foreach (var group in groups) { _disabledGroups.Remove(group); }
        }

        public void DisableGroup(HashSetIUpdate[] groups)
        {
            foreach (var group in groups) { if (group != null) { _disabledGroups.Add(group); } }
        }

        public void EnableGameplayGroup()
        {
            EnableGroup(_gameplayUpdateGroups);
            EnableGroup(_gameplayFixedUpdateGroups);
            // Raised on every call, even when the groups were already active; the story-text calls
            // raise no event.
            OnGameplayGroupActive.Invoke(true);
        }

        public void DisableGameplayGroup()
        {
            DisableGroup(_gameplayUpdateGroups);
            DisableGroup(_gameplayFixedUpdateGroups);
            OnGameplayGroupActive.Invoke(false);
        }

        public void EnableStoryTextGroup()
        {
            EnableGroup(_storyTextUpdateGroups);
            EnableGroup(_storyTextFixedUpdateGroups);
        }

        public void DisableStoryTextGroup()
        {
            DisableGroup(_storyTextUpdateGroups);
            DisableGroup(_storyTextFixedUpdateGroups);
        }
        #endregion

        #region loop
        private void Update()
        {
            // Removes are applied before adds. Queueing a change takes out its opposite, so the
            // same pair is never in both lists. Changes to disabled groups are applied here as
            // well.
            foreach (var kvp in _pendingUpdateRemoves) { kvp.Key.Values.Remove(kvp.Value); }
            foreach (var kvp in _pendingUpdateAdds) { kvp.Key.Values.Add(kvp.Value); }
            _pendingUpdateRemoves.Clear();
            _pendingUpdateAdds.Clear();

            for (int g = 0; g < _knownUpdateGroups.Count; g++)
            {
                var group = _knownUpdateGroups[g];
                // Only the calls are skipped for a disabled group; its membership was already
                // brought up to date above.
                if (group == null || _disabledGroups.Contains(group)) { continue; }

                int count = group.Values.Count;
                // Example: with 70 members and a 64-slot buffer, a new 140-slot buffer replaces
                // the old one and is kept for later passes.
                if (_updateBuffer.Length < count) { _updateBuffer = new IUpdate[count * 2]; }
                // Members are called through this copy, so a change to the group's membership
                // during the calls cannot disturb the loop.
                group.Values.CopyTo(_updateBuffer);
                for (int i = 0; i < count; i++) { _updateBuffer[i].ManagedUpdate(); }
                // Clearing the used slots drops the references, so the buffer does not keep
                // listeners alive after they leave their group.
                System.Array.Clear(_updateBuffer, 0, count);
            }
        }

        /// <summary>
        /// Follows the same steps as Update, using the fixed groups, their own pending lists and
        /// their own buffer.
        /// </summary>
        private void FixedUpdate()
        {
            foreach (var kvp in _pendingFixedRemoves) { kvp.Key.Values.Remove(kvp.Value); }
            foreach (var kvp in _pendingFixedAdds) { kvp.Key.Values.Add(kvp.Value); }
            _pendingFixedRemoves.Clear();
            _pendingFixedAdds.Clear();

            for (int g = 0; g < _knownFixedUpdateGroups.Count; g++)
            {
                var group = _knownFixedUpdateGroups[g];
                if (group == null || _disabledGroups.Contains(group)) { continue; }

                int count = group.Values.Count;
                if (_fixedUpdateBuffer.Length < count) { _fixedUpdateBuffer = new IFixedUpdate[count * 2]; }
                group.Values.CopyTo(_fixedUpdateBuffer);
                for (int i = 0; i < count; i++) { _fixedUpdateBuffer[i].ManagedFixedUpdate(); }
                System.Array.Clear(_fixedUpdateBuffer, 0, count);
            }
        }

        private void Know(HashSetIUpdate group)
        {
            // Keeps a group from running twice in one pass when it is both serialized and passed
            // to AddListenerDelayed.
            if (group != null && !_knownUpdateGroups.Contains(group)) { _knownUpdateGroups.Add(group); }
        }

        private void Know(HashSetIFixedUpdate group)
        {
            if (group != null && !_knownFixedUpdateGroups.Contains(group)) { _knownFixedUpdateGroups.Add(group); }
        }
        #endregion
    }
}
