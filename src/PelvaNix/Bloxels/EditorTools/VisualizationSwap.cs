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
        /// Shows exactly one preview: all three are hidden first, then only the one matching the
        /// metadata type is turned on.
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
                    var da = assetMetaData as DecorationMetaData;
                    Decoration decoration = da.asset as Decoration;
                    _uiDecoration.Initialize(decoration.GetDecorationView(), true);
                    return;

                // Characters share the decoration preview, using the character's own decoration
                // view.
                case CharacterMetaData data:
                    _uiDecoration.gameObject.SetActive(true);
                    var ca = assetMetaData as CharacterMetaData;
                    Character character = ca.asset as Character;
                    _uiDecoration.Initialize(character.GetDecorationView(), true);
                    return;

                case BackgroundMetaData data:
                    _uiBackground.gameObject.SetActive(true);
                    var ba = assetMetaData as BackgroundMetaData;
                    _uiBackground.Initialize(ba.asset);
                    return;

                // Games are previewed as a cartridge built from the metadata.
                case GameMetaData data:
                    _uiCartridge.gameObject.SetActive(true);
                    var ga = assetMetaData as GameMetaData;
                    CartridgeOptions options = new CartridgeOptions(ga);
                    _uiCartridge.Initialize(options);
                    return;

                // Unknown metadata types log an error and leave every preview hidden.
                default:
                    Debug.LogError("This should throw an exception");
                    return;
            }

        }
    }
}
