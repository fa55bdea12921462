/*
 * Holds a game's engine, music and cartridge look as private fields marked SerializeField, so
 * Unity's serializer writes them while callers read them through properties. They change only
 * through the Set methods, or the EngineType setter for the engine. Clone copies all five values
 * into a new instance, which is how GameMetaData.Clone gives each copied game settings of its own.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// The settings of a game beside its blocks: engine, music and the look of its cartridge.
    /// </summary>
    [Serializable]
    public sealed class GameSettings
    {
        /// <summary>
        /// The engine a game runs on. The platformer has had several names.
        /// </summary>
        public enum Type : byte
        {
            Platformer = 0,
            TopDown = 1,
            BubbleGame = 2,

            /// <summary>
            /// These aliases share the value 0 with Platformer, so they compare equal to it and
            /// serialize as 0.
            /// </summary>
            Platform = Platformer,
            Platformer2D = Platformer,
            PlatformAdventure = Platformer
        }

        [SerializeField] private byte cartridgeFillColor;
        [SerializeField] private byte cartridgePose;
        [SerializeField] private byte cartridge;
        [SerializeField] private byte globalMusic;
        [SerializeField] private Type engineType;

        /// <summary>
        /// With no arguments every byte is 0 and the engine is Platformer, as in GameMetaData's
        /// shorter constructors.
        /// </summary>
        public GameSettings(byte color = 0, byte pose = 0, byte cartridge = 0, byte music = 0, Type type = Type.Platformer)
        {
            this.cartridgeFillColor = color;
            this.cartridgePose = pose;
            this.cartridge = cartridge;
            this.globalMusic = music;
            this.engineType = type;
        }

        public Type EngineType { get { return engineType; } set { engineType = value; } }
        public byte GlobalMusic { get { return globalMusic; } }
        public byte Cartridge { get { return cartridge; } }
        public byte CartridgeFillColor { get { return cartridgeFillColor; } }
        public byte CartridgePose { get { return cartridgePose; } }

        public void SetMusic(byte music) { globalMusic = music; }
        public void SetPose(byte pose) { cartridgePose = pose; }
        public void SetFillColor(byte color) { cartridgeFillColor = color; }
        public void SetCartridge(byte cartridge) { this.cartridge = cartridge; }

        public GameSettings Clone()
        {
            // Every field is a byte or a byte enum, so the copy shares no state with the original.
            return new GameSettings(cartridgeFillColor, cartridgePose, cartridge, globalMusic, engineType);
        }
    }
}
