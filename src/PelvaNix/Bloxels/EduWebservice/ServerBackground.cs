/*
 * Server form of a Background: its grid size, block colors, palette lookup and quick-art slots.
 * Each quick-art entry is reduced to an internal id plus an array of Decoration states. A
 * decoration becomes a single state, and a character keeps all of its states. Split rebuilds each
 * slot at the same index in a new QuickPalette, choosing the type by state count.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using System;

namespace PelvaNix.Bloxels.EduWebservice
{

    [Serializable]
    public sealed class ServerBackground : ServerAsset<Background>
    {
        /// <summary>
        /// The state count is the only marker of type, so a character with exactly one state comes
        /// back from Split as a Decoration.
        /// </summary>
        [Serializable]
        private class QuickAsset
        {
            public int internalId;
            public Decoration[] states;

            public QuickAsset(Decoration decoration) {
                internalId = decoration.InternalId;
                states = new Decoration[1] { decoration };
            }

            public QuickAsset(Character character) {
                internalId = character.InternalId;
                states = character.States;
            }
        }

        [SerializeField]
        private int width;
        [SerializeField]
        private int height;
        [SerializeField]
        private byte[] blockColors;
        [SerializeField]
        private byte[] paletteLookup;
        [SerializeField]
        private QuickAsset[] quickArt;

        public ServerBackground(BackgroundMetaData metaData, Background asset) : base(metaData) {

            if (asset != null) {

                width = asset.Width;
                height = asset.Height;
                blockColors = asset.BlockColors;
                paletteLookup = asset.PaletteLookup;
                // One entry per source slot, so slot positions survive; empty source slots stay
                // null in the array.
                quickArt = new QuickAsset[asset.quickArt.Assets.Length];

                // i holds the slot count and j walks the slots.
                for (int i = quickArt.Length, j = 0; j < i; j++) {
                    var inAsset = asset.quickArt.Assets[j];

                    if (inAsset == null)
                        continue;

                    quickArt[j] = inAsset is Decoration ? new QuickAsset(inAsset as Decoration) : new QuickAsset(inAsset as Character);
                }

            }

        }

        /// <summary>
        /// Rebuilds the palette first, because the Background constructor takes it. The metadata
        /// then gets the new asset, with a pack tag only when pack is set.
        /// </summary>
        public override void Split(out AssetMetaData<Background> metaData, out Background asset) {
            var qa = new QuickPalette();
            
            if (quickArt != null) {
                for (int i = 0; i < quickArt.Length; i++) {
                    var sqa = quickArt[i];

                    // Null or stateless entries are skipped, which leaves that palette position
                    // empty.
                    if (sqa == null || sqa.states == null || sqa.states.Length == 0)
                        continue;

                    if (sqa.states.Length == 1) {
                        // The decoration takes the frames and FPS of its only state but the slot's
                        // stored internal id.
                        var d = new Decoration(sqa.internalId, sqa.states[0].Frames, sqa.states[0].FPS);
                        qa.AddAssetAtPosition(d, i);
                    } else {
                        var c = new Character(sqa.internalId, sqa.states);
                        qa.AddAssetAtPosition(c, i);
                    }
                }
            }

            asset = new Background(width, height, blockColors, paletteLookup, qa, internalId);
            if (pack != null) {
                metaData = new BackgroundMetaData(title, owner, _id, syncVersion, status, new AssetMetaPackTag(pack.packName, pack.packId, pack.packInternalId), asset);
            } else {
                metaData = new BackgroundMetaData(title, owner, _id, syncVersion, status, asset);
            }
        }

    }

}
