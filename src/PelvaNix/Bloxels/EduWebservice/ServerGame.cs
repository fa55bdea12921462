/*
 * Server form of a Game. It stores cartridge look and engine settings taken from the metadata, a
 * cover frame from the game character's pose, and every story text moved into a separate strings
 * array. The game and its asset data are stored as two JSON strings made with JsonUtility. Split
 * parses both strings, rebuilds the Game and its GameAssetData, and then puts each story text back
 * by its stored index.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.DataStructures.Serialization;
using System;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.EduWebservice
{

    [Serializable]
    public sealed class ServerGame : ServerAsset<Game>
    {
        [SerializeField]
        private byte cartridge;
        [SerializeField]
        private byte color;
        [SerializeField]
        private byte pose;
        [SerializeField]
        private byte engineType;
        [SerializeField]
        private Frame cover;
        [SerializeField]
        private byte music;
        [SerializeField]
        private string[] strings;
        [SerializeField]
        private string gameROM;
        [SerializeField]
        private string assetsROM;
        
        /// <summary>
        /// Unlike the other asset types, this constructor uses metaData and asset without a null
        /// check.
        /// </summary>
        public ServerGame(GameMetaData metaData, Game asset) : base(metaData) {
            cartridge = metaData.settings.Cartridge;
            color = metaData.settings.CartridgeFillColor;
            music = metaData.settings.GlobalMusic;
            pose = metaData.settings.CartridgePose;
            cover = asset.AssetData.character.GetPose(pose);
            engineType = (byte) metaData.settings.EngineType;

            var storyStrings = new List<string>();
            // This writes stringIndex on the source game's own StoryText configs before JsonGame
            // is built, so the JSON carries the indexes. With two story blocks, they get 0 and 1
            // in the order Blocks enumerates, and strings holds 2 entries.
            foreach (var kvp in asset.Blocks) {
                var config = kvp.Value.configData as StoryText;
                if (config != null) {
                    config.stringIndex = storyStrings.Count;
                    storyStrings.Add(config.text);
                }
            }
            strings = storyStrings.ToArray();

            var jsonGame = new JsonGame(asset);
            gameROM = JsonUtility.ToJson(jsonGame);

            var jsonAssetData = new JsonAssetData(asset.AssetData);
            assetsROM = JsonUtility.ToJson(jsonAssetData);
        }

        public override void Split(out AssetMetaData<Game> metaData, out Game asset) {
            
            var jsonGame = JsonUtility.FromJson<JsonGame>(gameROM);
            var jsonAssetData = JsonUtility.FromJson<JsonAssetData>(assetsROM);

            asset = new Game(jsonGame);
            // The version comes from the base field, which holds Application.version from when the
            // server copy was made.
            asset.builtWithVersion = builtWithVersion;
            asset.AssetData = new GameAssetData(jsonAssetData);

            foreach (var kvp in asset.Blocks) {
                var config = kvp.Value.configData as StoryText;
                if (config != null) {
                    // An index outside the array clears the text; with 2 strings, index 2 or -1
                    // gives an empty string.
                    if (config.stringIndex < 0 || config.stringIndex >= strings.Length) {
                        config.SetText(string.Empty);
                    } else {
                        config.SetText(strings[config.stringIndex]);
                    }
                }
            }

            if (pack != null) {
                // GameSettings is rebuilt from the stored bytes, and engineType is cast back to
                // its enum.
                metaData = new GameMetaData(title, owner, _id, syncVersion, status, new GameSettings(color, pose, cartridge, music, (GameSettings.Type) engineType), new AssetMetaPackTag(pack.packName, pack.packId, pack.packInternalId), asset);
            } else {
                metaData = new GameMetaData(title, owner, _id, syncVersion, status, new GameSettings(color, pose, cartridge, music, (GameSettings.Type) engineType), asset);
            }
            
        }

    }

}
