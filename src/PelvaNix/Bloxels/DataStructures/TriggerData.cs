/*
 * Abstract base for level triggers. The serialized triggerType tag and triggerMeta JSON string are
 * the stored form; each subclass parses triggerMeta into its own parameters and writes them back
 * through SerializeParams.
 */
using PelvaNix.Utilities;
using System;

namespace PelvaNix.Bloxels.DataStructures
{
    [System.Serializable]
    public abstract class TriggerData : IEquatable<TriggerData>, IDeepEquatable<TriggerData>, ICloneable<TriggerData>
    {
        public enum TriggerType
        {
            None,
            ChangeMusic,
            WeatherFx,
            KeyedDoor
        }

        public TriggerType triggerType;
        public string triggerMeta;

        public abstract void SerializeParams();
        public abstract TriggerData Clone();
        public abstract bool DeepEquals(TriggerData other);
        public abstract bool Equals(TriggerData other);

        public TriggerData(TriggerType triggerType = TriggerType.None, string triggerMeta = "") {
            this.triggerType = triggerType;
            this.triggerMeta = triggerMeta;
        }

        public override int GetHashCode() {
            // Hashes by type only, so triggers of the same kind share a hash. This stays
            // consistent with subclass equality, which requires the same subclass.
            return (int) triggerType;
        }
    }
}
