/*
 * Serializable base for the server-side copies of editor assets, where T is the asset type. The
 * constructor copies the shared metadata fields and stamps the copy with the session's class code
 * and the running app version. Merge turns an asset plus its metadata into the matching concrete
 * subclass. Split is the reverse: each subclass rebuilds the asset and a metadata object from its
 * stored fields. Fields are marked SerializeField so that Unity's serializer includes the
 * protected ones as well.
 */
using PelvaNix.Bloxels.DataStructures;
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.EduWebservice {

    [Serializable]
    public abstract class ServerAsset<T> where T : Asset {

        [SerializeField]
        protected string title;
        [SerializeField]
        protected string owner;
        [SerializeField]
        public string _id;
        [SerializeField]
        protected string status;
        [SerializeField]
        protected int internalId;
        [SerializeField]
        protected int syncVersion;
        [SerializeField]
        protected string classroomCode;
        [SerializeField]
        protected ServerPackTag pack;
        [SerializeField]
        protected string builtWithVersion;

        public string Title { get { return title; } }
        public string Owner { get { return owner; } }
        public string ServerId { get { return _id; } }
        public string Status { get { return status; } }
        public int InternalId { get { return internalId; } }
        public int SyncVersion { get { return syncVersion; } }
        public string ClassroomCode { get { return classroomCode; } }
        public ServerPackTag Pack { get { return pack; } set { pack = value; } }
        public string BuiltWithVersion { get { return builtWithVersion; } }

        /// <summary>
        /// A null metaData only logs an error: every field keeps its default (null strings, zero
        /// ints, null pack), and the object is still built.
        /// </summary>
        protected ServerAsset(AssetMetaData<T> metaData) {

            if (metaData != null) {

                title = metaData.title;
                owner = metaData.owner;
                _id = metaData.serverId;
                
                // Without a pack tag, pack stays null; each Split then picks the metadata
                // constructor that takes no pack tag.
                if (metaData.PackTag != null) {
                    pack = new ServerPackTag {
                        packName = metaData.PackTag.packName,
                        packId = metaData.PackTag.packServerId,
                        packInternalId = metaData.PackTag.packInternalId
                    };
                }

                internalId = metaData.InternalId;
                syncVersion = metaData.SyncVersion;
                
                // These two values come from the current session and runtime, not from the
                // metadata, so they describe the device that builds the server copy.
                classroomCode = UserSessionPrefs.ClassCode;
                builtWithVersion = Application.version;

            } else {
                Debug.LogError("Created ServerAsset with no data.");
            }

        }

        /// <summary>
        /// The branch is chosen by typeof(T), not by the runtime type of asset. Each metadata
        /// object is cast with as, so metadata of the wrong subclass reaches the constructor as
        /// null and hits the error branch. For T = Decoration, U must be ServerDecoration or the
        /// base type.
        /// </summary>
        public static U Merge<U>(T asset, AssetMetaData<T> metaData) where U : ServerAsset<T> {
            var assetType = typeof(T);
            if (assetType == typeof(Decoration)) {
                return new ServerDecoration(metaData as DecorationMetaData, asset as Decoration) as U;
            } else if (assetType == typeof(Character)) {
                return new ServerCharacter(metaData as CharacterMetaData, asset as Character) as U;
            } else if (assetType == typeof(Background)) {
                return new ServerBackground(metaData as BackgroundMetaData, asset as Background) as U;
            } else if (assetType == typeof(Game)) {
                return new ServerGame(metaData as GameMetaData, asset as Game) as U;
            } else {
                // Any T other than the four handled asset types throws here.
                throw new NotImplementedException("Merge not implemented for type of T.");
            }
        }

        /// <summary>
        /// Returns the asset and its metadata together, so each subclass can pass the rebuilt asset
        /// into the metadata constructor.
        /// </summary>
        public abstract void Split(out AssetMetaData<T> metaData, out T asset);

    }

}
