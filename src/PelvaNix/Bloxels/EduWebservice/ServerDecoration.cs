/*
 * Server form of a Decoration, holding only its frames and frame rate next to the shared metadata
 * fields.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using System;

namespace PelvaNix.Bloxels.EduWebservice
{

    [Serializable]
    public sealed class ServerDecoration : ServerAsset<Decoration> {

        [SerializeField]
        private Frame[] frames;
        [SerializeField]
        private byte fps;

        /// <summary>
        /// With a null asset, frames stays null and fps stays 0.
        /// </summary>
        public ServerDecoration(DecorationMetaData metaData, Decoration asset) : base(metaData) {
            if (asset != null) {
                frames = asset.Frames;
                fps = asset.FPS;
            }
        }

        /// <summary>
        /// Rebuilds the decoration from the stored internal id, frames and fps, adding a pack tag
        /// to the metadata only when pack is set.
        /// </summary>
        public override void Split(out AssetMetaData<Decoration> metaData, out Decoration asset) {
            
            asset = new Decoration(internalId, frames, fps);
            
            if (pack != null) {
                metaData = new DecorationMetaData(title, owner, _id, syncVersion, status, new AssetMetaPackTag(pack.packName, pack.packId, pack.packInternalId), asset);
            } else {
                metaData = new DecorationMetaData(title, owner, _id, syncVersion, status, asset);
            }
        }

    }

}
