using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace PelvaNix.Bloxels
{
    /// <summary>
    /// Base preview tile for selecting an asset; subclasses fill a lazily created sprite from the
    /// asset's pixels.
    /// </summary>
    public abstract class GameSettingsAssetView<TAsset, TAssetMetaData> : MonoBehaviour
        where TAsset : Asset
        where TAssetMetaData : AssetMetaData<TAsset>
    {
        public UnityAction<TAssetMetaData> OnSelect;
        [SerializeField] protected ByteArray primaryPixelDataBuffer;
        protected TAssetMetaData _metaData;
        public TAssetMetaData MetaData => _metaData;
        private Sprite _sprite;
        [SerializeField] private Image displayImage;
        [SerializeField] protected TextMeshProUGUI uiTitleText;
        protected Sprite DisplaySprite
        {
            get
            {
                // The sprite is created once and then reused, so it keeps the size of the first
                // asset. Reinitializing with an asset of a different size would not fit its
                // texture.
                if(_sprite == null)
                {
                    _sprite = CreateSprite();
                    displayImage.sprite = _sprite;
                }

                return _sprite;
            }
        }

        /// <summary>
        /// Override this method so it returns the sprite that you will display in the view
        /// </summary>
        protected abstract Sprite CreateSprite();

        protected virtual Sprite CreateSprite(int width, int height)
        {
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            // Point filtering and 13 pixels per unit keep pixel art crisp at grid scale.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 13);
        }

        /// <summary>
        /// Initializes the view with a meta data object that has a valid asset. Override this to do error checking, custom parameters, etc. This method prefers that "BuildView" 
        /// is the only thing that needs to be overridden.
        /// </summary>
        public void InitializeWithMetaData(TAssetMetaData metaData)
        {
            // BuildView reads _metaData, so it must be assigned first.
            _metaData = metaData;
            BuildView();
        }

        /// <summary>
        /// This is the first entry point. Override this to build your view with the data from "_metaData"
        /// </summary>
        protected abstract void BuildView();

        /// <summary>
        /// When overridded, this methods populates "buffer" with the asset raw texture data. 
        /// </summary>
        protected abstract void GetRawTextureData(byte[] buffer);
    }
}
