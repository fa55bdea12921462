/*
 * Serializable record of an asset pack as received from the server: owner data, a cover Frame and
 * the server ids of its decorations, characters and backgrounds. After Unity deserializes it, the
 * three id arrays are exposed as read-only collections. The cover is drawn through Alpha8 textures
 * filled from Frame.GetRawTextureData. GetSprite makes a new standalone sprite, and
 * UpdateSpriteWithCover copies the cover into the rectangle that an existing sprite occupies in
 * its texture.
 */
using UnityEngine;
using System;
using System.Collections.ObjectModel;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EduWebservice {

    [Serializable]
    public sealed class ServerAssetPack : IUniqueLocalId, ISerializationCallbackReceiver {

        [SerializeField]
        private string title;
        [SerializeField]
        private string owner;
        [SerializeField]
        public string _id;
        [SerializeField]
        private int internalId;
        [SerializeField]
        private int syncVersion;
        [SerializeField]
        private string status;
        [SerializeField]
        private GameSettings.Type engineType;
        [SerializeField]
        private Frame cover;
        [SerializeField]
        private string[] decorations;
        [SerializeField]
        private string[] characters;
        [SerializeField]
        private string[] backgrounds;

        public string Title { get { return title; } }
        public string Owner { get { return owner; } }
        public string ServerId { get { return _id; } }
        public int InternalId { get { return internalId; } }
        public int SyncVersion { get { return syncVersion; } }
        public string Status { get { return status; } }
        public GameSettings.Type EngineType { get { return engineType; } }
        public Frame Cover { get { return cover; } }
        /// <summary>
        /// These three are set only in OnAfterDeserialize, and only when the matching array is
        /// present; otherwise they stay null.
        /// </summary>
        public ReadOnlyCollection<string> Decorations { get; private set; }
        public ReadOnlyCollection<string> Characters { get; private set; }
        public ReadOnlyCollection<string> Backgrounds { get; private set; }
        
        /// <summary>
        /// GetSprite fills these two fields, and each call replaces them with new objects.
        /// </summary>
        private Texture2D _coverTexture;
        private byte[] _coverPixelBuffer;

        /// <summary>
        /// Nothing to do before serialization, because the arrays themselves are the serialized
        /// form.
        /// </summary>
        public void OnBeforeSerialize() {

        }

        public void OnAfterDeserialize() {

            if (decorations != null) {
                // ReadOnlyCollection wraps the array rather than copying it.
                Decorations = new ReadOnlyCollection<string>(decorations);
            }

            if (characters != null) {
                Characters = new ReadOnlyCollection<string>(characters);
            }

            if (backgrounds != null) {
                Backgrounds = new ReadOnlyCollection<string>(backgrounds);
            }

        }

        /// <summary>
        /// Checks run in this order: buffer length, texture size, then formats, and the first
        /// mismatch throws ArgumentException. The caller provides a reusable texture and buffer
        /// sized to the cover; for a 16×8 cover, pixelBuffer must hold exactly 128 bytes and
        /// textureBuffer must be 16×8.
        /// </summary>
        public void UpdateSpriteWithCover(Sprite sprite, Texture2D textureBuffer, byte[] pixelBuffer, bool applyTextureChanges = false) {

            int spriteW = cover.width;
            int spriteH = cover.height;

            int expectedPixelCount = spriteW * spriteH;
            if (expectedPixelCount != pixelBuffer.Length) {
                throw new ArgumentException(string.Format("Asset pack cover buffer size mismatch. Buffer of length {0} is not equal to cover w*h of {1}.", pixelBuffer.Length, expectedPixelCount));
            }

            if (textureBuffer.width != spriteW || textureBuffer.height != spriteH) {
                throw new ArgumentException(string.Format("Asset pack texture buffer size mismatch. Texture of w:{0} h:{1} not equal to cover w:{2} h:{3}.", textureBuffer.width, textureBuffer.height, spriteW, spriteH));
            }

            var texture = sprite.texture;
            // Alpha8 stores one byte per pixel, which is why a buffer of width × height bytes
            // matches the texture.
            if (textureBuffer.format != TextureFormat.Alpha8 || texture.format != TextureFormat.Alpha8) {
                throw new ArgumentException(string.Format("Sprite texture and texture buffer must both be formatted as {0}.", TextureFormat.Alpha8));
            }
                
            // The cover's bytes go into the buffer, then into textureBuffer. Apply uploads them so
            // that the GPU-side copy below reads the new pixels.
            cover.GetRawTextureData(pixelBuffer);
            textureBuffer.LoadRawTextureData(pixelBuffer);
            textureBuffer.Apply();

            var rect = sprite.rect;
            // The copy is placed at the sprite's rect origin, truncated to int, so only the
            // sprite's own region of its texture is overwritten.
            Graphics.CopyTexture(textureBuffer, 0, 0, 0, 0, spriteW, spriteH, texture, 0, 0, (int) rect.min.x, (int) rect.min.y);
            // The caller chooses whether Apply is called on the sprite's texture after the copy.
            if (applyTextureChanges) {
                texture.Apply();    
            }
        }

        /// <summary>
        /// Each call builds a new texture sized to the cover, with clamp wrapping and point
        /// filtering. The sprite covers the whole texture, with its pivot at the centre and a
        /// full-rect mesh.
        /// </summary>
        public Sprite GetSprite() {

            _coverTexture = new Texture2D(cover.width, cover.height, TextureFormat.Alpha8, false) {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Point
            };

            _coverPixelBuffer = new byte[28561];
            cover.GetRawTextureData(_coverPixelBuffer);
            _coverTexture.LoadRawTextureData(_coverPixelBuffer);
            _coverTexture.Apply();

            return Sprite.Create(_coverTexture, new Rect(0, 0, _coverTexture.width, _coverTexture.height), new Vector2(0.5f, 0.5f), 169f, 0, SpriteMeshType.FullRect);
        }

    }

}
