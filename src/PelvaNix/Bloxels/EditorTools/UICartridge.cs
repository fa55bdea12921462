/*
 * Draws the cartridge preview: cartridge art from a fixed sprite array, a fill color from the
 * palette, and a character pose sprite spawned by SpriteProvider. Before each pose is replaced,
 * the previously spawned sprite is despawned. Initialize keeps the options and applies all three
 * at once; when the object is inactive, it also marks Start to apply them again.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Rendering;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public class UICartridge : MonoBehaviour, IUseCachedSprite
    {
        [SerializeField]
        private Image _cartridgeImage = null;
        [SerializeField]
        private Image _characterPoseImage = null;
        [SerializeField]
        private Sprite[] _cartridgeArtOptions = null;
        [SerializeField]
        private Image _fill = null;

        private bool _attemptInitOnStart;
        private CartridgeOptions _cartOptions;

        private void Start()
        {
            if(_attemptInitOnStart)
            {
                Initialize(_cartOptions);
                _attemptInitOnStart = false;
            }
        }

        public void Uninitialize()
        {
            // Releases the pose sprite and returns the cartridge art and fill to their defaults.
            DeSpawnCachedSprite();
            _cartridgeImage.sprite = _cartridgeArtOptions[0];
            _fill.color = Color.white;
        }

        public void Initialize(CartridgeOptions cartridgeOptions)
        {
            _cartOptions = cartridgeOptions;

            if (!gameObject.activeInHierarchy)
            {
                // Applied right away anyway; the flag makes Start repeat the setup with the stored
                // options once the object is active.
                _attemptInitOnStart = true;
            }
			SetFill(_cartOptions.fill);
            SetPose(_cartOptions.character, _cartOptions.pose);
			SetCartridge(_cartOptions.cartArt);
        }

		public void SetFill(byte option)
		{
            Color32 color = ColorUtilities.AllPaletteColors[option];
			_fill.color = color;
        }

        public void SetPose(Frame frame)
        {
            DeSpawnCachedSprite();
            _characterPoseImage.sprite = SpriteProvider.Instance.SpawnFrame(frame);
        }
        
        public void SetPose(Character character, byte option)
        {
            // A byte is never below zero, so only the upper clamp matters: with four frames,
            // option 9 becomes 3.
            if (option < 0 || option > _cartOptions.frames.Count - 1)
            {
                option = (byte) Mathf.Clamp(option, 0, _cartOptions.frames.Count - 1);
            }

            // The option is a flat index across all states' frames. With states of 3 and 4 frames,
            // option 5 skips the first state (currentFrame becomes 3) and picks frame 2 of the
            // second.
            Decoration[] decos = character.States;
            int decosLength = decos.Length;
            int stateIndex = 0;
            int currentFrame = 0;

            for (; stateIndex < decosLength; stateIndex++)
            {
                Decoration deco = decos[stateIndex];
                int decoFrameCount = deco.Frames.Length;
                if (option < (currentFrame + decoFrameCount))
                {
                    DeSpawnCachedSprite();
                    _characterPoseImage.sprite = SpriteProvider.Instance
                                                               .SpawnFrame(deco, option - currentFrame);
                    return;
                }
                currentFrame += decoFrameCount;
            }

            //Set the image to the idle frame if we didn't find the pose.
            DeSpawnCachedSprite();
            _characterPoseImage.sprite = SpriteProvider.Instance
                                                       .SpawnFrame(decos[0], 0);
        }
        
        public void SetCartridge(byte option)
        {
            // With eight art sprites, valid options are 0 to 7; anything higher throws.
            if (option < 0 || option > _cartridgeArtOptions.Length - 1) { throw new ArgumentException($"Option {option} must be between 0-{_cartridgeArtOptions.Length - 1}"); }
            _cartridgeImage.sprite = _cartridgeArtOptions[option];
        }

        public void DeSpawnCachedSprite()
        {
            // Returns the spawned pose sprite to SpriteProvider; call it before assigning a new
            // one so the old sprite is released.
            SpriteProvider.Instance.DespawnFrame(_characterPoseImage);
        }
    }
}
