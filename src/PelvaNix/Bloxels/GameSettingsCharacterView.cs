/*
 * Settings tile for a character asset, drawn from pose 0 only. Pose 0's width and height size the
 * sprite, and BuildView copies pose 0's raw pixels through the shared buffer into the texture and
 * sets the title. A pointer click passes the metadata to OnSelect.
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
    public sealed class GameSettingsCharacterView : GameSettingsAssetView<Character, CharacterMetaData>, IPointerClickHandler
    {
        protected override Sprite CreateSprite()
        {
            // Both the sprite size here and the pixels in GetRawTextureData come from pose 0, so
            // the buffer matches the texture.
            Frame frame = _metaData.asset.GetPose(0);
            return CreateSprite(frame.width, frame.height);
        }

        protected override void BuildView()
        {
            GetRawTextureData(primaryPixelDataBuffer);
            Texture2D displayTexture = DisplaySprite.texture;
            displayTexture.LoadRawTextureData(primaryPixelDataBuffer);
            displayTexture.Apply();
            uiTitleText.SetText(_metaData.DisplayTitle, sync: true);

        }

        protected override void GetRawTextureData(byte[] buffer)
        {
            _metaData.asset.GetPose(0).GetRawTextureData(buffer);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnSelect?.Invoke(_metaData);
        }
    }
}
