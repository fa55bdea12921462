/*
 * Settings tile for a background asset. The first read of DisplaySprite creates an RGBA32 sprite
 * sized to the background. BuildView copies the background's raw pixels through the shared buffer
 * into that texture and sets the title. A pointer click reports the metadata through OnSelect.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

namespace PelvaNix.Bloxels
{
    public sealed class GameSettingsBackgroundView : GameSettingsAssetView<Background, BackgroundMetaData>, IPointerClickHandler
    {
        protected override Sprite CreateSprite()
        {
            Background bg = _metaData.asset;
            return CreateSprite(bg.Width, bg.Height);
        }

        protected override void BuildView()
        {
            GetRawTextureData(primaryPixelDataBuffer);
            Texture2D displayTexture = DisplaySprite.texture;
            // The buffer must hold the texture's full byte size, width × height × 4 for RGBA32, or
            // LoadRawTextureData fails.
            displayTexture.LoadRawTextureData(primaryPixelDataBuffer);
            displayTexture.Apply();

           uiTitleText.SetText(_metaData.DisplayTitle, sync: true);

        }

        protected override void GetRawTextureData(byte[] buffer)
        {
            BackgroundExtensions.GetRawTextureData(_metaData.asset, buffer);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnSelect?.Invoke(_metaData);
        }
    }
}
