/*
 * Defines the serializable base for editable assets: an integer id, a last-modified stamp, an
 * in-memory dirty flag and a change event. Subclasses supply emptiness, cloning and deep
 * comparison, while SetDirty and SetClean track pending changes. BlastUpdate is the only place the
 * change event is raised.
 */
using System;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    [Serializable]
    public abstract class Asset : IUniqueLocalId, IDeepEquatable<Asset>
    {
        [SerializeField]
        protected int internalId = 0;

        [SerializeField]
        private int timeLastModified;

        public abstract bool IsEmpty();
        public abstract Asset CloneAsset();
        public abstract bool DeepEquals(Asset other);

        public delegate void HandleAssetModified();
        public event HandleAssetModified OnAssetModified;
        /// <summary>
        /// Raises OnAssetModified; does nothing when there are no subscribers.
        /// </summary>
        public void BlastUpdate()
        {
            OnAssetModified?.Invoke();
        }

        ///////////////////////////////////
        // Properties
        ///////////////////////////////////
        [SerializeField]
        public int InternalId
        {
            get
            {
                return this.internalId;
            }
            internal set
            {
                this.internalId = value;
            }
        }

        public int TimeLastModified
        {
            get
            {
                return this.timeLastModified;
            }
            internal set
            {
                this.timeLastModified = value;
            }
        }

        public bool IsDirty { get; private set; }

        /// <summary>
        /// Refreshes the timestamp on every call, but returns true only on the clean-to-dirty
        /// transition, so callers can react once per batch of edits.
        /// </summary>
        public bool SetDirty()
        {
            this.TimeLastModified = TimeStamp.Generate();

            bool wasClean = !this.IsDirty;
            this.IsDirty = true;

            return wasClean;
        }

        /// <summary>
        /// Returns true only if the asset was dirty, so a second call returns false.
        /// </summary>
        public bool SetClean()
        {
            bool wasDirty = this.IsDirty;
            this.IsDirty = false;

            return wasDirty;
        }
    }
}
