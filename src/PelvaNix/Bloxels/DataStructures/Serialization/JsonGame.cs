/*
 * Converts a Game into a flat, JSON-friendly shape and back. The constructor walks the game's
 * blocks and midground dictionaries into parallel key and value lists. It also pulls each block's
 * config and trigger into separate lists of ConfigBlob and TriggerReference records, whose
 * matching index lists point back into the blocks list. TryAddConfigData and TryAddTriggerData do
 * the reverse for a single block, rebuilding the typed object from one record.
 */
using System;
using System.Collections.Generic;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    /// <summary>
    /// One record shape serves every config kind. Fields a kind does not use hold fixed fillers
    /// such as null, -1, Fireworks and OFF, and the type field tells which fields matter.
    /// </summary>
    [Serializable]
    public struct ConfigBlob
    {
        public IntPoint2D point2D;
        public ConfigData.Type type;
        public Character character;
        /// <summary>
        /// Holds StoryBlock text and, for SpecialCollectible, the item ID.
        /// </summary>
        public string text;
        public int stringIndex;
        public StoryText.Behavior storyBehavior;
        public StoryText.Checkpoint storyCheckpoint;
        public StoryEndFlag.VFX endFlagVfx;
        public StoryEndFlag.HeroDance endFlagHeroDance;
        public byte healthRecoveryPoints;

        public ConfigBlob(IntPoint2D point2D, 
            ConfigData.Type type, 
            Character character, 
            string text,
            int stringIndex,
            StoryText.Behavior storyBlockBehavior,
            StoryText.Checkpoint storyCheckpoint,
            StoryEndFlag.VFX endFlagVfx,
            StoryEndFlag.HeroDance endFlagHeroDance,
            byte healthRecoveryPoints)
        {
            this.point2D = point2D;
            this.type = type;
            this.character = character;
            this.text = text;
            this.stringIndex = stringIndex;
            this.storyBehavior = storyBlockBehavior;
            this.storyCheckpoint = storyCheckpoint;
            this.endFlagVfx = endFlagVfx;
            this.endFlagHeroDance = endFlagHeroDance;
            this.healthRecoveryPoints = healthRecoveryPoints;
        }
    }

    /// <summary>
    /// Stores a trigger by its position, its type cast to a byte, and its triggerMeta string.
    /// </summary>
    [Serializable]
    public struct TriggerReference
    {
        public IntPoint2D point2D;
        public byte triggerType;
        public string triggerMeta; // Trigger data.

        public TriggerReference(IntPoint2D point2D, byte triggerType, string triggerMeta)
        {
            this.point2D = point2D;
            this.triggerType = triggerType;
            this.triggerMeta = triggerMeta;
        }
    }

    public class JsonGame
    {
        public int timeLastModified;
        public int internalId;

        public IntPoint2D playerStartCoordinate;
        /// <summary>
        /// These two fields copy Game's static coordinates into every record when it is
        /// constructed.
        /// </summary>
        public IntPoint2D CenterCoordinate = Game.CenterCoordinate;
        public IntPoint2D DefaultPlayerStartCoordinate = Game.DefaultPlayerStartCoordinate;
        /// <summary>
        /// blocksPoints and blocks are filled in the same loop, so index i of one pairs with index
        /// i of the other; midgroundPoints and midgroundTiles pair the same way.
        /// </summary>
        public List<IntPoint2D> blocksPoints = new List<IntPoint2D>();
        public List<Block> blocks = new List<Block>();
        public List<IntPoint2D> midgroundPoints = new List<IntPoint2D>();
        public List<MidgroundTile> midgroundTiles = new List<MidgroundTile>();
        public List<ConfigBlob> blobs = new List<ConfigBlob>(64); 
        public List<TriggerReference> triggers = new List<TriggerReference>(64);
        /// <summary>
        /// configBlockIndices[k] is the position in blocks of the block that produced blobs[k], and
        /// triggerBlockIndices does the same for triggers. For example, for blocks plain, Health,
        /// and a story block with a trigger, blobs gets two records with indices 1 and 2, and
        /// triggers gets one with index 2.
        /// </summary>
        public List<int> configBlockIndices = new List<int>();
        public List<int> triggerBlockIndices = new List<int>();

        public JsonGame(Game game)
        {
            this.timeLastModified = game.TimeLastModified;
            this.internalId = game.InternalId;
            this.playerStartCoordinate = game.playerStartCoordinate;
            // iter counts blocks in loop order and is the index each entry gets in blocks.
            int iter = 0;

            foreach (var kvp in game.Blocks)
            {
                blocksPoints.Add(kvp.Key);
                blocks.Add(kvp.Value);

                // A record and its index are added together only when the helper returns true,
                // which keeps each record list the same length as its index list.
                if (TryPopulateConfigList(kvp))
                {
                    configBlockIndices.Add(iter);
                }

                if (TryPopulateTriggerList(kvp))
                {
                    triggerBlockIndices.Add(iter);
                }

                ++iter;
            }

            foreach (var kvp in game.Midground)
            {
                midgroundPoints.Add(kvp.Key);
                midgroundTiles.Add(kvp.Value);
            }
        }

        private bool TryPopulateTriggerList(KeyValuePair<IntPoint2D, Block> kvp)
        {
            var point2D = kvp.Key;
            var block = kvp.Value;
            var trigger = block.triggerData;
            // Null triggers and TriggerType.None are left out, and the block then gets no entry in
            // triggerBlockIndices.
            if (trigger != null && trigger.triggerType != TriggerData.TriggerType.None)
            {
                // SerializeParams runs on the block's own trigger object before triggerMeta is
                // copied, so the string saved is the one present after that call.
                trigger.SerializeParams();
                triggers.Add(new TriggerReference(point2D, (byte)trigger.triggerType, trigger.triggerMeta));
                return true;
            }

            return false;
        }

        private bool TryPopulateConfigList(KeyValuePair<IntPoint2D, Block> kvp)
        {
            var point2D = kvp.Key;
            var block = kvp.Value;
            var config = block.configData;

            // Type patterns never match null, so a block without config falls to default. The
            // first matching case wins, so case order matters if one config type derives from
            // another.
            switch (config)
            {
                case PowerupHealth powerupHealth:
                    // Health is the only kind whose recovery points are stored; every other kind
                    // stores 0.
                    blobs.Add(new ConfigBlob(point2D, 
                        ConfigData.Type.Health, 
                        null,
                        null,
                        -1,
                        StoryText.Behavior.None,
                        StoryText.Checkpoint.OFF,
                        StoryEndFlag.VFX.Fireworks,
                        StoryEndFlag.HeroDance.OFF,
                        powerupHealth.recoveryPoints));
                    break;

                case PowerupJetpack powerupJetpack:
                    blobs.Add(new ConfigBlob(point2D, 
                        ConfigData.Type.Jetpack, 
                        null,
                        null,
                        -1,
                        StoryText.Behavior.None,
                        StoryText.Checkpoint.OFF,
                        StoryEndFlag.VFX.Fireworks,
                        StoryEndFlag.HeroDance.OFF,
                        0));
                    break;

                case PowerupCharacter powerupCharacter:
                    blobs.Add(new ConfigBlob(point2D, 
                        ConfigData.Type.CharacterSwap, 
                        powerupCharacter.character,
                        null,
                        -1,
                        StoryText.Behavior.None,
                        StoryText.Checkpoint.OFF,
                        StoryEndFlag.VFX.Fireworks,
                        StoryEndFlag.HeroDance.OFF,
                        0));
                    break;

                case StoryText storyText:
                    blobs.Add(new ConfigBlob(point2D, 
                        ConfigData.Type.StoryBlock, 
                        null,
                        storyText.text,
                        storyText.stringIndex,
                        storyText.behavior,
                        storyText.checkpoint,
                        StoryEndFlag.VFX.Fireworks,
                        StoryEndFlag.HeroDance.OFF,
                        0));
                    break;

                case StoryEndFlag storyEndFlag:
                    blobs.Add(new ConfigBlob(point2D, 
                        ConfigData.Type.EndFlag, 
                        null,
                        null,
                        -1,
                        StoryText.Behavior.None,
                        StoryText.Checkpoint.OFF,
                        storyEndFlag.vfx,
                        storyEndFlag.heroDance,
                        0));
                    break;

                case EnemyFlyer flyer:
                    blobs.Add(new ConfigBlob(point2D,
                        ConfigData.Type.Flyer,
                        null,
                        null,
                        -1,
                        StoryText.Behavior.None,
                        StoryText.Checkpoint.OFF,
                        StoryEndFlag.VFX.Fireworks,
                        StoryEndFlag.HeroDance.OFF,
                        0));
                    break;

                case EnemyPatroller patroller:
                    blobs.Add(new ConfigBlob(point2D,
                        ConfigData.Type.Patroller,
                        null,
                        null,
                        -1,
                        StoryText.Behavior.None,
                        StoryText.Checkpoint.OFF,
                        StoryEndFlag.VFX.Fireworks,
                        StoryEndFlag.HeroDance.OFF,
                        0));
                    break;

                case SpecialCollectibleConfig special:
                    // The item ID rides in the text field, which TryAddConfigData reads back for
                    // SpecialCollectible.
                    blobs.Add(new ConfigBlob(point2D,
                        ConfigData.Type.SpecialCollectible,
                        null,
                        special.ItemID,
                        -1,
                        StoryText.Behavior.None,
                        StoryText.Checkpoint.OFF,
                        StoryEndFlag.VFX.Fireworks,
                        StoryEndFlag.HeroDance.OFF,
                        0));
                    break;

                default:
                    // Unknown config types are dropped from the save, with no record and no index.
                    return false;
            }

            return true;
        }

        public void TryAddTriggerData(Block block, TriggerReference triggerRef)
        {
            // Inverse of TryPopulateTriggerList: the stored byte picks the trigger class, which is
            // built from the meta string and set on the block.
            switch (triggerRef.triggerType)
            {
                case (byte)TriggerData.TriggerType.ChangeMusic:
                    block.triggerData = new ChangeMusicTriggerData(triggerRef.triggerMeta);
                    break;

                case (byte)TriggerData.TriggerType.WeatherFx:
                    block.triggerData = new WeatherFxTriggerData(triggerRef.triggerMeta);
                    break;

                case (byte)TriggerData.TriggerType.KeyedDoor:
                    block.triggerData = new KeyedDoorTriggerData(triggerRef.triggerMeta);
                    break;

                // Any type byte not listed above, including None and any other non-None type that
                // TryPopulateTriggerList saved, logs an error and throws. One such record stops
                // the rebuild unless a caller catches it.
                default: 
                    Debug.LogError("From JsonGame.cs -> TryAddTriggerData switch missing stuff");
                    throw new Exception($"Unsupported trigger type {triggerRef.triggerType}");
            }
        }

        public void TryAddConfigData(Block block, ConfigBlob blob)
        {
            // Inverse of TryPopulateConfigList: each type rebuilds its config from the fields that
            // kind stored.
            switch (blob.type)
            {
                case ConfigData.Type.Health:
                    block.configData = new PowerupHealth(blob.healthRecoveryPoints);
                    break;

                case ConfigData.Type.CharacterSwap:
                    block.configData = new PowerupCharacter(blob.character);
                    break;

                case ConfigData.Type.Jetpack:
                    block.configData = new PowerupJetpack();
                    break;

                case ConfigData.Type.StoryBlock:
                    // StoryText takes the checkpoint before the behavior, the reverse of the
                    // record's field order.
                    block.configData = new StoryText(blob.text, blob.stringIndex, blob.storyCheckpoint, blob.storyBehavior);
                    break;

                case ConfigData.Type.EndFlag:
                    block.configData = new StoryEndFlag(blob.endFlagVfx, blob.endFlagHeroDance);
                    break;

                case ConfigData.Type.Patroller:
                    block.configData = new EnemyPatroller();
                    break;

                case ConfigData.Type.Flyer:
                    block.configData = new EnemyFlyer();
                    break;

                case ConfigData.Type.SpecialCollectible:
                    block.configData = new SpecialCollectibleConfig(blob.text);
                    break;

                // Unknown types leave the block's configData as it was, with no error, unlike the
                // trigger path.
                default:
                    break;
            }
        }
    }
}
