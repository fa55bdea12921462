/*
 * Plays an animated decoration on a UI Image and builds each frame's sprite lazily from that
 * frame's pixel data. Initialize resets the sprite array, builds frame 0, sets the frame duration
 * from the decoration's FPS and can start playback. Update then advances a frame each time the
 * cached clock passes _endTime, builds any missing sprite and raises OnFrameChanged. The
 * component's enabled flag acts as the play state, so Update runs only while playing. UpdateFrame,
 * HandleFrameInserted and HandleFrameRemoved keep the sprites in step with edits to the
 * decoration's frame list.
 */
using PelvaNix.Utilities.Variables;
using PelvaNix.Utilities.Time;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace PelvaNix.Bloxels
{
    [RequireComponent(typeof(Image))]
    public sealed class UIDecoration : MonoBehaviour
    {
        /// <summary>
        /// Shared scratch buffer that every frame's raw pixels pass through before being loaded
        /// into a texture.
        /// </summary>
        [SerializeField] private ByteArray _pixelDataBuffer;
        private UnityTimeCache _unityTime;
        public delegate void HandleFrameChanged();
        public event HandleFrameChanged OnFrameChanged;
        private Decoration _dataModel;
        public Decoration DataModel => _dataModel;
        [SerializeField, HideInInspector] private Image _display;
        public Image DisplayImage => _display;
        private Sprite[] _frameSprites;
        private int _frameCount;
        private int _frameIndex;
        private float _frameDuration;
        private float _endTime;


        /// <summary>
        /// Runs when the component is added in the editor. It caches the Image and starts disabled,
        /// so nothing animates before Initialize.
        /// </summary>
        private void Reset()
        {
            if (_display == null)
            {
                _display = GetComponent<Image>();
            }
            enabled = false;
        }

        private void Awake()
        {
            if (_display == null)
            {
                _display = GetComponent<Image>();
            }
        }

        public void UnInitialize()
        {
            enabled = false;
            _dataModel = null;
            _display.sprite = null;
            _frameSprites = null;
        }

        public void Initialize(Decoration dataModel, bool play = true)
        {
            enabled = play;
            _dataModel = dataModel;
            _frameCount = _dataModel.Frames.Length;

            // The array is reused when its length already matches the frame count. Clearing it
            // drops the old sprites, so each frame is rebuilt from the new decoration the first
            // time it is shown.
            if (_frameSprites == null || _frameSprites.Length != _frameCount)
            {
                _frameSprites = new Sprite[_frameCount];
            }
            else
            {
                Array.Clear(_frameSprites, 0, _frameCount);
            }

            _frameIndex = 0;
            // Only frame 0 is built here, and UpdateDisplay creates later frames the first time
            // they appear.
            _frameSprites[_frameIndex] = CreateSprite(_dataModel.Frames[_frameIndex]);

            _display.sprite = _frameSprites[_frameIndex];
            UpdateFrameRate(_dataModel.FPS);

            if (play)
            {
                Play();
            }
        }

        public void Play()
        {
            _unityTime = UnityTimeCache.Instance;
            
            // With fewer than two frames, Play leaves enabled as it is and does not restart the
            // timer.
            if (_frameCount > 1)
            {
                // The next frame change is due one frame duration from now, for example 0.1 s
                // later at 10 FPS.
                _endTime = _unityTime.time + _frameDuration;
                enabled = true;
            }
        }

        public void Stop()
        {
            if (!enabled)
            {
                return;
            }

            if (_frameCount > 0 && enabled)
            {
                enabled = false;
            }

            // Stopping rewinds to frame 0 and shows it.
            _frameIndex = 0;
            UpdateDisplay();
        }

        private Sprite CreateSprite(Frame frame)
        {
            int width = frame.width;
            int height = frame.height;
		
            Texture2D texture = new Texture2D(width, height, TextureFormat.Alpha8, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            frame.GetRawTextureData(_pixelDataBuffer);
            texture.LoadRawTextureData(_pixelDataBuffer);
            texture.Apply();

            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 13);
        }

        private void Update()
        {
            if (_unityTime.time >= _endTime)
            {
                // Wraps to 0 after the last frame, so with 3 frames the index runs 0, 1, 2, 0.
                _frameIndex = (_frameIndex + 1) % _frameCount;
                UpdateDisplay();
                // Adding to _endTime instead of resetting it from the current time keeps timing
                // from drifting. After a stall, later Updates catch up one frame per call.
                _endTime += _frameDuration;
                OnFrameChanged?.Invoke();
            }
        }

        public void UpdateFrame(int index)
        {
            // Frames never shown have no sprite yet and are built from current data when first
            // displayed, so only existing sprites need refreshing.
            if (_frameSprites[index] == null)
            {
                return;
            }

            var sprite = _frameSprites[index];
            _dataModel.Frames[index].GetRawTextureData(_pixelDataBuffer);
            sprite.texture.LoadRawTextureData(_pixelDataBuffer);
            sprite.texture.Apply();
        }

        private void UpdateDisplay()
        {
            // Resets to frame 0 if the index is past the end, for example after a frame was
            // removed.
            if (_frameIndex >= _frameSprites.Length)
            {
                _frameIndex = 0;
            }

            if (_frameSprites[_frameIndex] == null)
            {
                _frameSprites[_frameIndex] = CreateSprite(_dataModel.Frames[_frameIndex]);
            }

            _display.sprite = _frameSprites[_frameIndex];
        }

        public void HandleFrameInserted(int insertIndex)
        {
            var list = new List<Sprite>(_frameSprites);
            // The data model must already hold the new frame at insertIndex. Inserting into the
            // list shifts later sprites so they stay matched to their frames.
            list.Insert(insertIndex, CreateSprite(_dataModel.Frames[insertIndex]));
            _frameSprites = list.ToArray();
            _frameCount = _frameSprites.Length;
        }

        public void HandleFrameRemoved(int removalIndex)
        {
            var list = new List<Sprite>(_frameSprites);
            // Later sprites shift down one place to stay aligned with their frames.
            list.RemoveAt(removalIndex);
            _frameSprites = list.ToArray();
            _frameCount = _frameSprites.Length;
        }

        public void UpdateFrameRate(byte fps)
        {
            _unityTime = UnityTimeCache.Instance;
            // An FPS of 0 falls back to 1 s per frame, and 4 FPS gives 0.25 s. The timer restarts
            // from now.
            _frameDuration = fps > 0 ? (1.0f / fps) : 1.0f;
            _endTime = _unityTime.time + _frameDuration;
        }
    }
}
