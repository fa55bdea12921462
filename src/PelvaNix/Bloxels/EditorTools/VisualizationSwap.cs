/*
 * Shows one of three previews for an asset's metadata. All three previews are hidden first, then
 * the one that matches the metadata's concrete type is shown and initialized.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public class VisualizationSwap : MonoBehaviour
    {
        [SerializeField]
        private UIDecoration _uiDecoration;
        [SerializeField]
        private UIBackground _uiBackground;
        [SerializeField]
        private UICartridge _uiCartridge;

        /// <summary>
        /// The generic constraints only tie the metadata to its asset type; the preview is chosen
        /// by the type switch on the metadata.
        /// </summary>
        public void Initialize<TAsset, TAssetMetaData>(TAssetMetaData assetMetaData)
            where TAsset : Asset
            where TAssetMetaData : AssetMetaData<TAsset>
        {
            _uiDecoration.gameObject.SetActive(false);
            _uiBackground.gameObject.SetActive(false);
            _uiCartridge.gameObject.SetActive(false);

            switch (assetMetaData)
            {
                case DecorationMetaData data:
                    _uiDecoration.gameObject.SetActive(true);
                    Decoration decoration = data.asset;
                    _uiDecoration.Initialize(decoration.GetDecorationView(), true);
                    return;

                // Characters reuse the decoration preview, which is built from the character's
                // decoration view.
                case CharacterMetaData data:
                    _uiDecoration.gameObject.SetActive(true);
                    Character character = data.asset;
                    _uiDecoration.Initialize(character.GetDecorationView(), true);
                    return;

                case BackgroundMetaData data:
                    _uiBackground.gameObject.SetActive(true);
                    _uiBackground.Initialize(data.asset);
                    return;

                // Games use the cartridge preview, through CartridgeOptions built from the whole
                // metadata.
                case GameMetaData data:
                    _uiCartridge.gameObject.SetActive(true);
                    CartridgeOptions options = new CartridgeOptions(data);
                    _uiCartridge.Initialize(options);
                    return;

                // Any other metadata type only logs an error and leaves all three previews hidden.
                default:
                    Debug.LogError("This should throw an exception");
                    return;
            }

        }
    }
}
