/*
 * Value key naming one animation frame; equality, the == and != operators and the hash all use the
 * same three fields, so FrameIDs built from equal values match as dictionary keys.
 */
using System;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// Names one frame of one asset: the asset's id, the character state and the frame's index.
    /// The renderer's mesh cache is keyed by it.
    /// </summary>
    public struct FrameID : IEquatable<FrameID>
    {
        public readonly int rootAssetId;
        public readonly Character.AnimationStates stateType;
        public readonly byte frameNumber;

        public FrameID(int rootAssetId, Character.AnimationStates stateType, byte frameNumber)
        {
            this.rootAssetId = rootAssetId;
            this.stateType = stateType;
            this.frameNumber = frameNumber;
        }

        public bool Equals(FrameID other)
        {
            return rootAssetId == other.rootAssetId && stateType == other.stateType && frameNumber == other.frameNumber;
        }

        public override bool Equals(object obj)
        {
            // A boxed FrameID with equal fields is equal; null or any other type gives false.
            return obj is FrameID && Equals((FrameID)obj);
        }

        public override int GetHashCode()
        {
            // Mixes the fields with multipliers 31 and 251; for id 2, state 1 and frame 3 this
            // gives (2*31+1)*251+3 = 15816.
            return (rootAssetId * 31 + (byte)stateType) * 251 + frameNumber;
        }

        public static bool operator ==(FrameID a, FrameID b) { return a.Equals(b); }
        public static bool operator !=(FrameID a, FrameID b) { return !a.Equals(b); }

        public override string ToString()
        {
            // Writes id, state name and frame joined by slashes.
            return string.Format("{0}/{1}/{2}", rootAssetId, stateType, frameNumber);
        }
    }
}
