/*
 * A ScriptableObject asset, created from the PelvaNix/Bloxels/Triggers menu, that holds editor
 * options for each trigger type and looks them up by type.
 */
using PelvaNix.Bloxels.DataStructures;
using SubjectNerd.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels
{
    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/Triggers")]
    public sealed class TriggerOptions : ScriptableObject
    {
        [SerializeField, Reorderable]
        private EditorTriggerOptions[] _availableTriggers;

        public EditorTriggerOptions[] AvailableTriggers { get { return _availableTriggers; } }

        /// <summary>
        /// Does a linear scan and returns the first match, so any later duplicate is ignored; if
        /// nothing matches it returns EditorTriggerOptions.Invalid instead of null.
        /// </summary>
        public EditorTriggerOptions GetOptionsForType(TriggerData.TriggerType type)
        {
            foreach (var option in AvailableTriggers)
            {
                if(option.type == type) return option;
            }

            return EditorTriggerOptions.Invalid;
        }
    }
}
