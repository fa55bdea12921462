/*
 * A weather-effect trigger whose single weatherType byte lives in a Params struct excluded from
 * Unity serialization and mirrored as JSON in triggerMeta. The string constructor parses that
 * JSON, and the byte constructor writes it immediately. SerializeParams refreshes it after Params
 * is changed directly.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    [System.Serializable]
    public class WeatherFxTriggerData : TriggerData
    {
        /// <summary>
        /// JSON struct used to serialize data in triggerMeta
        /// </summary>
        [System.Serializable]
        public struct Parameters
        {
            public byte weatherType;
        }

        [System.NonSerialized]
        public Parameters Params;

        public WeatherFxTriggerData
            (string metaData) : base(TriggerType.WeatherFx, metaData) {
            Params = JsonUtility.FromJson<Parameters>(metaData);
        }

        public WeatherFxTriggerData
            (byte weatherType) : base(TriggerType.WeatherFx, string.Empty) {
            Params = new Parameters {
                weatherType = weatherType
            };

            triggerMeta = JsonUtility.ToJson(Params);
        }

        public override TriggerData Clone() {
            // Rebuilt from the current byte, so the clone's JSON is regenerated rather than taken
            // from this instance.
            return new WeatherFxTriggerData(Params.weatherType);
        }

        public override bool Equals(TriggerData other) {
            return DeepEquals(other);
        }

        /// <summary>
        /// Equality looks only at weatherType, not at triggerMeta.
        /// </summary>
        public override bool DeepEquals(TriggerData other) {
            return other != null &&
                   other is WeatherFxTriggerData &&
                   ((WeatherFxTriggerData) other).Params.weatherType == Params.weatherType;
        }

        public override void SerializeParams() {
            triggerMeta = JsonUtility.ToJson(Params);
        }
    }
}
