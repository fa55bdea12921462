/*
 * Reference from a server asset to its pack; these fields are copied to and from AssetMetaPackTag.
 */
using System;

namespace PelvaNix.Bloxels.EduWebservice {

    [Serializable]
    public class ServerPackTag {
        public string packId;
        public string packName;
        public int packInternalId;
    }

}
