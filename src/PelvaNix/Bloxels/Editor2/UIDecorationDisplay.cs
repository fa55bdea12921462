/*
 * Plays a Decoration's frames as sprites on the Image attached to this object, stepping through
 * them in Update while the component is enabled. Initialize binds a decoration, spawns a sprite
 * for frame 0, sets the frame rate and, if asked, calls Play, which enables the component. The
 * other frames are spawned only when UpdateDisplay first needs them. Sprites come from
 * SpriteProvider and are handed back on re-initialise, UnInitialize and destroy. The insert and
 * remove handlers keep the sprite array in step with the decoration's frame list, and UpdateFrame
 * rewrites a spawned sprite's texture in place after its pixels change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    [RequireComponent(typeof(Image))]
    public sealed class UIDecorationDisplay : MonoBehaviour
    {
        public delegate void HandleFrameChanged();

        /// <summary>
        /// Raised each time Update moves to the next frame.
        /// </summary>
        public event HandleFrameChanged OnFrameChanged;

        /// <summary>
        /// Scratch buffer that UpdateFrame copies a frame's pixels into.
        /// </summary>
        [SerializeField] private ByteArray      _pixelDataBuffer;

        private UnityTimeCache _unityTime;
        private Decoration     _dataModel;
        [SerializeField, HideInInspector]
        private Image       _display;
        private Sprite[]    _frameSprites;
        private int         _frameCount;
        private int         _frameIndex;
        private float       _frameDuration;
        private float       _endTime;

        public Decoration DataModel => _dataModel;

        public Image DisplayImage => _display;

        private void Reset()
        {
            _display = GetComponent<Image>();
            // When added in the editor, the component starts disabled, so nothing animates until
            // Play enables it.
            enabled = false;
        }

        private void Awake()
        {
            _display = GetComponent<Image>();
        }

        private void OnEnable()
        {
            // Resumes in step with fixed time. At fixedTime 2.5 and 4 FPS, frame is 10, _endTime
            // is 11 × 0.25 = 2.75, and with 3 frames the index is 10 % 3 = 1.
            int frame = Mathf.FloorToInt(_unityTime.fixedTime * _dataModel.FPS);
            _endTime = (frame + 1) * _frameDuration;
            _frameIndex = frame % _frameCount;
            UpdateDisplay();
        }

        private void OnDestroy()
        {
            ReturnSpritesToPool();
        }

        private void ReturnSpritesToPool()
        {
            if (_frameSprites == null)
            {
                return;
            }

            foreach (Sprite sprite in _frameSprites)
            {
                SpriteProvider.Instance.DespawnFrame(sprite);
            }

            // Nulling the entries stops a later pass from handing the same sprites back again and
            // makes UpdateDisplay spawn fresh ones.
            Array.Clear(_frameSprites, 0, _frameSprites.Length);
        }

        public void UnInitialize()
        {
            enabled = false;
            _display.enabled = false;
            _dataModel = null;
            _display.sprite = null;
            ReturnSpritesToPool();
            _frameSprites = null;
        }

        public void Initialize(Decoration dataModel, bool play = true)
        {
            _dataModel = dataModel;
            _frameCount = _dataModel.Frames.Length;
            // Sprites from the previous decoration go back to the provider first. The array itself
            // is kept when the frame count is unchanged.
            ReturnSpritesToPool();

            if (_frameSprites == null || _frameSprites.Length != _frameCount)
            {
                _frameSprites = new Sprite[_frameCount];
            }

            _frameIndex = 0;
            // Only frame 0 gets a sprite here. UpdateDisplay fills in the rest as they are
            // reached.
            _frameSprites[_frameIndex] = SpriteProvider.Instance.SpawnFrame(_dataModel.Frames[_frameIndex]);
            _display.sprite = _frameSprites[_frameIndex];
            _display.enabled = true;
            UpdateFrameRate(_dataModel.FPS);

            if (play)
            {
                Play();
            }
        }

        public void Play()
        {
            _unityTime = UnityTimeCache.Instance;

            // Decorations with one frame or none never enable Update, so they stay still.
            if (_frameCount > 1)
            {
                _endTime = _unityTime.time + _frameDuration;
                enabled = true;
            }
        }

        public void Stop()
        {
            if (enabled == false)
            {
                return;
            }

            if (_frameCount > 0 && enabled)
            {
                enabled = false;
            }

            // Stopping shows the first frame again.
            _frameIndex = 0;
            UpdateDisplay();
        }

        private void Update()
        {
            if (_unityTime.time >= _endTime)
            {
                // The index wraps, so with 3 frames index 2 goes to 0. Only one frame moves per
                // Update call even if several durations have passed, because _endTime grows by one
                // step from its old value.
                _frameIndex = (_frameIndex + 1) % _frameCount;
                UpdateDisplay();
                _endTime += _frameDuration;
                OnFrameChanged?.Invoke();
            }
        }

        public void UpdateFrame(int index)
        {
            // Only sprites that already exist are refreshed. Frames without a sprite take their
            // current pixels when they are spawned later.
            if (_frameSprites[index] == null)
            {
                return;
            }

            Sprite sprite = _frameSprites[index];
            _dataModel.Frames[index].GetRawTextureData(_pixelDataBuffer);
            sprite.texture.LoadRawTextureData(_pixelDataBuffer);
            // Apply uploads the loaded raw data to the texture.
            sprite.texture.Apply();
        }

        private void UpdateDisplay()
        {
            if (_frameSprites[_frameIndex] == null)
            {
                _frameSprites[_frameIndex] = SpriteProvider.Instance.SpawnFrame(_dataModel.Frames[_frameIndex]);
            }

            _display.sprite = _frameSprites[_frameIndex];
        }

        public void HandleFrameInserted(int insertIndex)
        {
            List<Sprite> tempList = new List<Sprite>(_frameSprites);
            // Reads the new frame from the data model at insertIndex, so the decoration must
            // already contain that frame when this is called.
            tempList.Insert(insertIndex, SpriteProvider.Instance.SpawnFrame(_dataModel.Frames[insertIndex]));
            _frameSprites = tempList.ToArray();
            _frameCount = _frameSprites.Length;
        }

        public void HandleFrameRemoved(int removalIndex)
        {
            List<Sprite> tempList = new List<Sprite>(_frameSprites);
            tempList.RemoveAt(removalIndex);
            _frameSprites = tempList.ToArray();
            // The frame count follows the new array length.
            _frameCount = _frameSprites.Length;
        }

        public void UpdateFrameRate(byte fps)
        {
            _unityTime = UnityTimeCache.Instance;
            // An fps of 0 becomes 1 second per frame, which avoids dividing by zero. At 8 fps each
            // frame lasts 0.125 s. The next switch is also timed from now.
            _frameDuration = fps > 0 ? (1f / fps) : 1f;
            _endTime = _unityTime.time + _frameDuration;
        }
    }
}
