/*
 * Plays an animated decoration on a UI Image, like UIDecoration, but takes frame sprites from
 * SpriteProvider and gives them back instead of creating textures itself. Initialize returns any
 * held sprites, spawns frame 0, sets the frame duration from FPS and can start playback. Update
 * steps frames each time the cached clock passes _endTime and spawns sprites for frames on first
 * display. Enabling the component resynchronises the frame to global fixed time, so displays of
 * the same decoration at the same FPS pick the same frame. Sprites return to the pool on
 * UnInitialize, on re-Initialize and on destroy.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace PelvaNix.Bloxels
{
    [RequireComponent(typeof(Image))]
    public sealed class UIDecorationDisplay : MonoBehaviour
    {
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


        private void Reset()
        {
            _display = GetComponent<Image>();
            // Starts disabled, so OnEnable and Update wait for Initialize or Play.
            enabled = false;
        }

        private void Awake()
        {
            _display = GetComponent<Image>();
        }

        private void OnEnable()
        {
            // Reads _unityTime and _dataModel, so the component must be enabled only after they
            // are set. For example, at 8 FPS and a fixed time of 2.3, fpsIndex is 18, the next
            // change is due at 19 × 0.125 = 2.375, and with 4 frames frame 2 is shown.
            int fpsIndex = Mathf.FloorToInt(_unityTime.fixedTime * _dataModel.FPS);
            _endTime = (fpsIndex + 1) * _frameDuration;
            _frameIndex = fpsIndex % _frameCount;               

            UpdateDisplay();
        }

        private void OnDestroy()
        {
            ReturnSpritesToPool();
        }

        public void ReturnSpritesToPool()
        {
            // Nothing is held before the first Initialize or after UnInitialize.
            if (_frameSprites == null)
            {
                return;
            }

            foreach(Sprite sprite in _frameSprites)
            {
                SpriteProvider.Instance.DespawnFrame(sprite);
            }

            // Clearing the slots after despawning keeps the same sprites from being returned
            // twice, for example by a later OnDestroy.
            Array.Clear(_frameSprites, 0, _frameSprites.Length);                   
        }

        public void UnInitialize()
        {
            enabled = false;
            _dataModel = null;
            _display.sprite = null;
            ReturnSpritesToPool();
            _frameSprites = null;
        }

        public void Initialize(Decoration dataModel, bool play = true)
        {
            _dataModel = dataModel;
            _frameCount = _dataModel.Frames.Length;
            // Held sprites are returned before any resize, so the previous decoration's sprites go
            // back to the pool even when the array is replaced. An array of the same length is
            // reused already cleared.
            ReturnSpritesToPool();

            if (_frameSprites == null || _frameSprites.Length != _frameCount)
            {
                _frameSprites = new Sprite[_frameCount];
            }

            _frameIndex = 0;
            // Only frame 0 is spawned here, and other frames come from the pool the first time
            // they are shown.
            _frameSprites[_frameIndex] = SpriteProvider.Instance.SpawnFrame(_dataModel.Frames[_frameIndex]);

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
            // With fewer than two frames, Play neither restarts the timer nor enables Update.
            if (_frameCount > 1)
            {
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

            _frameIndex = 0;
            UpdateDisplay();
        }

        private void Update()
        {
            if (_unityTime.time >= _endTime)
            {
                _frameIndex = (_frameIndex + 1) % _frameCount;
                UpdateDisplay();
                // Advancing _endTime by one duration per step keeps timing steady, and a late
                // frame catches up over the following Updates.
                _endTime += _frameDuration;
                OnFrameChanged?.Invoke();
            }
        }
        
        public void UpdateFrame(int index)
        {
            // Indices past the end are ignored, and so are frames that have not been spawned yet.
            if (index > _frameSprites.Length - 1)
            {
                return;
            }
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
            // Spawns a frame's sprite from the pool the first time that frame is shown.
            if (_frameSprites[_frameIndex] == null)
            {
                _frameSprites[_frameIndex] = SpriteProvider.Instance.SpawnFrame(_dataModel.Frames[_frameIndex]);
            }

            _display.sprite = _frameSprites[_frameIndex];
        }

        public void HandleFrameInserted(int insertIndex)
        {
            var list = new List<Sprite>(_frameSprites);
            // Spawns the inserted frame's sprite straight away, so the data model must already
            // contain that frame at insertIndex.
            list.Insert(insertIndex, SpriteProvider.Instance.SpawnFrame(_dataModel.Frames[insertIndex]));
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
            // An FPS of 0 falls back to 1 s per frame, and 5 FPS gives 0.2 s. The timer restarts
            // from now.
            _frameDuration = fps > 0 ? (1.0f / fps) : 1.0f;
            _endTime = _unityTime.time + _frameDuration;
        }
    }
}
