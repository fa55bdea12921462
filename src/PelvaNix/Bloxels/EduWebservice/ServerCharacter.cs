/*
 * Server form of a Character: its animation states and a Config of plain bytes. The constructor
 * narrows each config enum to a byte, and Split casts the bytes back to the CharacterConfig enums.
 * If there is no config, Split uses a default CharacterConfig.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using System;

namespace PelvaNix.Bloxels.EduWebservice
{

    [Serializable]
    public sealed class ServerCharacter : ServerAsset<Character> {
        
        [SerializeField]
        private Decoration[] states;
        [SerializeField]
        private Config config;

        public ServerCharacter(CharacterMetaData metaData, Character asset) : base(metaData) {

            if (asset != null) {

                // The states array is shared by reference with the source character, not copied.
                states = asset.States;
                // Each enum is cast to byte, so an enum value above 255 would wrap. Health is
                // copied without a cast.
                config = new Config {
                    health = asset.Config.health,
                    speed = (byte) asset.Config.speed,
                    size = (byte) asset.Config.size,
                    jumpPower = (byte) asset.Config.jumpPower,
                    jumpFX = (byte) asset.Config.jumpFX,
                    attackStyle = (byte) asset.Config.attackStyle,
                    attackFX = (byte) asset.Config.attackFX,
                    deathFX = (byte) asset.Config.deathFX
                };
            }

        }

        public override void Split(out AssetMetaData<Character> metaData, out Character asset) {
            
            // A null config, for example after building with a null asset, leads to a default
            // CharacterConfig.
            CharacterConfig c = null;
            if (config != null) {
                c = new CharacterConfig {
                    health = config.health,
                    speed = (CharacterConfig.Speed) config.speed,
                    size = (CharacterConfig.Size) config.size,
                    jumpPower = (CharacterConfig.JumpPower) config.jumpPower,
                    jumpFX = (CharacterConfig.JumpFX) config.jumpFX,
                    attackStyle = (CharacterConfig.AttackStyle) config.attackStyle,
                    attackFX = (CharacterConfig.AttackFX) config.attackFX,
                    deathFX = (CharacterConfig.DeathFX) config.deathFX,
                };
            } else {
                c = new CharacterConfig();
            }

            // The rebuilt character uses the internal id stored in the base class.
            asset = new Character(internalId, states, c);
            if (pack != null) {
                metaData = new CharacterMetaData(title, owner, _id, syncVersion, status, new AssetMetaPackTag(pack.packName, pack.packId, pack.packInternalId), asset);
            } else {
                metaData = new CharacterMetaData(title, owner, _id, syncVersion, status, asset);
            }
        }

        /// <summary>
        /// Byte form of the character settings. Health starts at 6 and every other field at 0
        /// unless overwritten.
        /// </summary>
        [Serializable]
        public class Config {
            public byte health = 6;
            public byte speed;
            public byte size;
            public byte jumpPower;
            public byte jumpFX;
            public byte attackStyle;
            public byte attackFX;
            public byte deathFX;
        }
    }

}
