/*
 * A music-change trigger keeps its settings in a Params struct that is excluded from Unity
 * serialization and round-trips through JSON in the inherited triggerMeta string. The string
 * constructor parses that JSON, and the value constructor builds Params and writes the JSON at
 * once. SetOneTimeUse changes only Params, so SerializeParams must run before triggerMeta is saved
 * again.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    [System.Serializable]
    public class ChangeMusicTriggerData : TriggerData
    {
        /// <summary>
        /// JSON struct used to serialize data in triggerMeta
        /// </summary>
        [System.Serializable]
        public struct Parameters
        {
            public byte musicChoice;
            /// <summary>
            /// Stored as a byte, 1 for true and 0 for false; IsOneTimeUse treats only 1 as true.
            /// </summary>
            public byte isOneTimeUse;
        }

        [System.NonSerialized]
        public Parameters Params;

        public bool IsOneTimeUse => Params.isOneTimeUse == 1;

        public ChangeMusicTriggerData
            (string metaData) : base(TriggerType.ChangeMusic, metaData) {
            Params = JsonUtility.FromJson<Parameters>(metaData);
        }

        public ChangeMusicTriggerData
            (byte musicChoice, bool isOneTimeUseBool = false) : base(TriggerType.ChangeMusic, string.Empty) {
            Params = new Parameters {
                musicChoice = musicChoice,
                isOneTimeUse = isOneTimeUseBool ? (byte) 0x01 : (byte) 0x00
            };

            triggerMeta = JsonUtility.ToJson(Params);
        }

        public void SetOneTimeUse(bool isOn) {
            Params.isOneTimeUse = isOn ? (byte) 0x01 : (byte) 0x00;
        }

        public override TriggerData Clone() {
            // Rebuilds from Params, so the copy's triggerMeta reflects the current values even if
            // this instance's JSON has not been refreshed.
            return new ChangeMusicTriggerData(Params.musicChoice, Params.isOneTimeUse == 1);
        }

        public override bool Equals(TriggerData other) {
            return DeepEquals(other);
        }

        /// <summary>
        /// Compares only the parsed parameters, not triggerMeta, so two triggers are equal even
        /// when one has changes not yet written to its JSON string.
        /// </summary>
        public override bool DeepEquals(TriggerData other) {
            return other != null &&
                   other is ChangeMusicTriggerData &&
                   ((ChangeMusicTriggerData) other).Params.musicChoice == Params.musicChoice &&
                   ((ChangeMusicTriggerData) other).Params.isOneTimeUse == Params.isOneTimeUse;
        }

        public override void SerializeParams() {
            triggerMeta = JsonUtility.ToJson(Params);
        }
    }
}
