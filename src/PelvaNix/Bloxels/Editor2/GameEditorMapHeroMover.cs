/*
 * Shows the hero marker on the editor map. Initialize turns each idle and walk frame of the game's
 * character into a sprite through the shared _frameBuffer, starts the idle animation and places
 * the marker at the player start. The run and idle methods swap between the two sprite sets and
 * their frame rates, and OnDestroy returns the sprites to the provider.
 */
using UnityEngine;
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels.Editor2
{
    public class GameEditorMapHeroMover : MonoBehaviour
    {
        [SerializeField] private UIDecoration _decorationRenderer;
        [SerializeField] private UISimpleSpriteAnimator _animator;
        [SerializeField] private RectTransform _rect;
        /// <summary>
        /// Scratch buffer reused for every frame; each frame's raw data is written here and turned
        /// into a sprite before the next frame is read.
        /// </summary>
        [SerializeField] private ByteArray _frameBuffer;
        private Character _character;
        private Sprite[] _idleSprites;
        private Sprite[] _walkSprites;
        private float _idleFps;
        private float _walkFps;
        private SpriteProvider _spriteProvider;

        private void OnDestroy()
        {
            // Returns every sprite spawned in Initialize to the provider, once the marker is gone
            // (a disabled marker keeps showing them); this relies on Initialize having run.
            foreach (Sprite sprite in _idleSprites)
            {
                _spriteProvider.DespawnFrame(sprite);
            }
            foreach (Sprite sprite in _walkSprites)
            {
                _spriteProvider.DespawnFrame(sprite);
            }
        }

        public void Initialize(Game game, SpriteProvider spriteProvider)
        {
            _character = game.AssetData.character;
            _spriteProvider = spriteProvider;
            Frame[] idleFrames = _character[Character.AnimationStates.Idle].Frames;
            Frame[] walkFrames = _character[Character.AnimationStates.Walk].Frames;
            // Frame rates are kept so that switching between idle and walk restores each
            // animation's speed.
            _idleFps = _character[Character.AnimationStates.Idle].FPS;
            _walkFps = _character[Character.AnimationStates.Walk].FPS;
            _idleSprites = new Sprite[idleFrames.Length];
            _walkSprites = new Sprite[walkFrames.Length];
            for (int i = 0; i < _idleSprites.Length; ++i)
            {
                idleFrames[i].GetRawTextureData(_frameBuffer);
                _idleSprites[i] = _spriteProvider.SpawnFrame(_frameBuffer);
            }
            for (int i = 0; i < _walkSprites.Length; ++i)
            {
                walkFrames[i].GetRawTextureData(_frameBuffer);
                _walkSprites[i] = _spriteProvider.SpawnFrame(_frameBuffer);
            }

            SetAnimatorData(_idleSprites, _idleFps);
            SetPlayerStartPosition(game.playerStartCoordinate);
        }

        private void SetAnimatorData(Sprite[] sprites, float fps)
        {
            _animator.SetSprites(sprites);
            _animator.SetFrameRate(fps);

        }

        public void SetPlayerStartPosition(Utilities.IntPoint2D playerStartCoordinate)
        {
            // Integer division by 13 happens before FloorToInt, so x 27 becomes map cell 2, 0
            // through 12 become 0, and negative values truncate toward zero.
            int playerStartMapX = playerStartCoordinate.x == 0 ? 0 : Mathf.FloorToInt(playerStartCoordinate.x / 13);
            int playerStartMapY = playerStartCoordinate.y == 0 ? 0 : Mathf.FloorToInt(playerStartCoordinate.y / 13);
            MoveAnchoredPositionToMapLocation(playerStartMapX, playerStartMapY);
        }

        public void MoveAnchoredPositionToMapLocation(int x, int y)
        {
            Vector2 gridSize = _rect.sizeDelta;
            // The marker moves by its own size per cell, e.g. a 20 by 20 marker at cell (2, 3)
            // goes to (40, 60).
            _rect.anchoredPosition = new Vector2(x * gridSize.x, y * gridSize.y);
        }

        public void ExpandArrowsAndRun()
        {
            // Switches the animator to the walk sprites and frame rate; ContractArrowsAndIdle
            // switches back.
            SetAnimatorData(_walkSprites, _walkFps);
        }

        public void ContractArrowsAndIdle()
        {
            SetAnimatorData(_idleSprites, _idleFps);
        }
    }
}
