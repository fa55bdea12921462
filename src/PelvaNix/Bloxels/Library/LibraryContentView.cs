/*
 * Base for pooled library tiles of one asset type. Initialize copies the id, title and owner from
 * server data and hides the loading indicator. Despawn clears the select action and shows the
 * indicator again, so a recycled tile reads as loading until it is filled. Selection is routed
 * through the button to the action given by SetSelectAction, and the listener is rewired on enable
 * and removed on disable.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using PelvaNix.Utilities;
using System;
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Library
{
    public abstract class LibraryContentView<TAsset, TAssetMeta> : MonoBehaviour, ILibraryView, IReturnToPool where TAsset : Asset where TAssetMeta : AssetMetaData<TAsset>
    {
        public abstract AssetType Type { get; }
        public abstract GameObject DisplayContainer { get; }
        public RectTransform Rect
        {
            get { return rectTransform; }
        }
        public Color AssetTypeColor
        {
            get { return backingImage.color; }
        }
        public string ServerId
        {
            get { return serverId; }
		
        }
        public string Title
        {
            get { return title; }
        }
        public string Owner
        {
            get { return owner; }
        }
        
        /// <summary>
        /// Filled by Reset in the editor and serialized, so Rect works without a runtime lookup.
        /// </summary>
        [SerializeField, HideInInspector]
        public RectTransform rectTransform = null;

        [SerializeField]
        private Button _button = null;

        private Action<ILibraryView> _onSelectAction;
        
        protected virtual void Reset()
        {
            rectTransform = transform as RectTransform;
        }

        [SerializeField]
        protected Image backingImage = null;
        
        protected string serverId;
        protected string title;
        protected string owner;
        
        [FormerlySerializedAs("_loadedIndicator")]
        [SerializeField]
        private GameObject _loadingIndicator;

        public abstract void DownloadAsset(Action<TAssetMeta> callback);

        /// <summary>
        /// Removing on disable pairs with OnEnable re-adding, so a disabled tile never fires
        /// selection.
        /// </summary>
        protected virtual void OnDisable() => _button.onClick.RemoveListener(HandleSelect);

        /// <summary>
        /// Removing first keeps the listener from being added twice; it is only added when an
        /// action exists.
        /// </summary>
        protected virtual void OnEnable()
        {
            _button.onClick.RemoveListener(HandleSelect);
            if (_onSelectAction != null)
                _button.onClick.AddListener(HandleSelect);
        }

        /// <summary>
        /// RemoveAllListeners drops every click listener on the button, not just HandleSelect;
        /// passing null leaves the button inert.
        /// </summary>
        public void SetSelectAction(Action<ILibraryView> onSelect)
        {
            _onSelectAction = onSelect;

            _button.onClick.RemoveAllListeners();

            if (onSelect != null)
                _button.onClick.AddListener(HandleSelect);
        }

        private void HandleSelect() => _onSelectAction?.Invoke(this);

        /// <summary>
        /// Clears the action so a pooled tile cannot report selection to its previous owner.
        /// </summary>
        public virtual void Despawn()
        {
            _onSelectAction = null;
            _loadingIndicator.gameObject.SetActive(true);
        }

        public virtual void Initialize(LibraryQueryResponseData data)
        {
            serverId = data._id;
            title = data.title;
            owner = data.ownerName;
            _loadingIndicator.gameObject.SetActive(false);
        }
    }
}
