/*
 * A keyed-door trigger stores which key item opens it, whether the key is consumed, and an
 * internal id set through SetDecorationCoverInternalId. These live in a Params struct kept out of
 * Unity serialization and written as JSON to triggerMeta by SerializeParams. A static counter
 * gives every new instance, and every SerializeParams call, a new stateIndex.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    [System.Serializable]
    public sealed class KeyedDoorTriggerData : TriggerData
    {
        /// <summary>
        /// Starts at 1, only increases, and is shared by all instances.
        /// </summary>
        private static int _StateIndexGenerator = 1;

        /// <summary>
        /// JSON struct used to serialize data in triggerMeta
        /// </summary>
        [System.Serializable]
        public struct Parameters
        {
            public string keyItemID;
            public bool consumesKey;
            public int internalId;
            public int stateIndex;
        }

        [System.NonSerialized]
        public Parameters Params;

        public KeyedDoorTriggerData
            (string metaData) : base(TriggerType.KeyedDoor, metaData) {
            Params = JsonUtility.FromJson<Parameters>(metaData);
            // Any stateIndex in the parsed JSON is replaced, so a loaded door never keeps its
            // saved index.
            Params.stateIndex = _StateIndexGenerator++;
        }

        public KeyedDoorTriggerData
            (string itemID, bool consumesKey, int internalId) : base(TriggerType.KeyedDoor, "") {
            // The base gets the KeyedDoor type, so JsonGame keeps a door made here when it saves.
            Params = new Parameters {
                keyItemID = itemID,
                consumesKey = consumesKey,
                internalId = internalId,
                stateIndex = _StateIndexGenerator++
            };
        }

        public void SetKeyChoice(string keyItemID) {
            Params.keyItemID = keyItemID;
        }

        public void SetDoesConsumeKey(bool consumesKey) {
            Params.consumesKey = consumesKey;
        }

        public void SetDecorationCoverInternalId(int internalId) {
            Params.internalId = internalId;
        }

        public override TriggerData Clone() {
            // Round-trips Params through JSON into the string constructor, which gives the clone a
            // new stateIndex. DeepEquals ignores stateIndex, so the clone still equals the source.
            return new KeyedDoorTriggerData(JsonUtility.ToJson(Params));
        }

        public override bool Equals(TriggerData other) {
            return DeepEquals(other);
        }

        public override bool DeepEquals(TriggerData other) {
            return other != null &&
                   other is KeyedDoorTriggerData &&
                   ((KeyedDoorTriggerData) other).Params.keyItemID == Params.keyItemID &&
                   ((KeyedDoorTriggerData) other).Params.consumesKey == Params.consumesKey &&
                   ((KeyedDoorTriggerData) other).Params.internalId == Params.internalId;
        }

        public override void SerializeParams() {
            // Takes a fresh stateIndex before writing, so each call produces different JSON even
            // when nothing else changed.
            Params.stateIndex = _StateIndexGenerator++;
            triggerMeta = JsonUtility.ToJson(Params);
        }
    }
}
