/*
 * Shows a game's screenshots on a CRT-style renderer and cycles through them. Init creates the CRT
 * object once, collects up to five text-box block coordinates from the game asset, renders one PNG
 * per coordinate, and shows the shared game screenshot first. A timer then advances to the next
 * rendered image each time it ends, and a channel-change event from the CRT copies the current
 * Screenshot sprite onto it. Clear empties both lists and disables the CRT. Init must run before
 * CycleNextScreenshot, because that path uses the CRT and the Screenshot texture.
 */
using UnityEngine;
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using PelvaNix.Utilities.Time;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class PlayInfoScreenshots : MonoBehaviour
    {
        private const int MAX_SCREENSHOTS = 5;

        [SerializeField]
        private GameObject _crtPrefab;

        [SerializeField]
        private ByteArray _screenshotBuffer;

        [SerializeField]
        private Screenshot _screenshot;

        [SerializeField]
        private UpdateTimer _timer;

        /// <summary>
        /// Block coordinates and their rendered PNGs share indices, and both are capped at
        /// MAX_SCREENSHOTS.
        /// </summary>
        private List<IntPoint2D> _coordinateList = new List<IntPoint2D>(MAX_SCREENSHOTS);

        private List<byte[]> _pngs = new List<byte[]>(MAX_SCREENSHOTS);

        private IScreenshotListener _controller;

        private ScreenshotCrtRenderer _crt;

        private GameObject _crtObject;

        private void OnEnable()
        {
            // _crt is null until the first Init, hence the null check; Init adds the listener
            // itself in that case.
            _crt?.OnChannelChanged.AddListener(HandleChannelChange);
            _timer.onTimerEnded += HandleScreenshotTimerEnded;
        }

        private void OnDisable()
        {
            _crt?.OnChannelChanged.RemoveListener(HandleChannelChange);
            _timer.onTimerEnded -= HandleScreenshotTimerEnded;
            _timer.Stop();
        }

        public void Init(IScreenshotListener listener, GameMetaData gameMetaData, SharedGameMeta sharedGameMeta)
        {
            _controller = listener;

            // The CRT prefab is instantiated only once and is reused by later Init calls,
            // including those after Clear.
            if (_crtObject == null)
            {
                _crtObject = Instantiate(_crtPrefab);
                _crt = _crtObject.GetComponentInChildren<ScreenshotCrtRenderer>();

                // OnEnable already ran while _crt was null, so the listener has to be added here;
                // if the component is disabled, the next OnEnable adds it instead.
                if (isActiveAndEnabled)
                {
                    _crt?.OnChannelChanged.AddListener(HandleChannelChange);
                }
            }

            _crt.Enable();

            CreateScreenshotCoordinates(gameMetaData);
            CreateScreenshots(gameMetaData);

            AddInitialScreenshot(sharedGameMeta.sharedGameScreenshot.bytes);

            // Cycling starts only with at least two rendered screenshots; with zero or one the
            // timer stays idle.
            if (_pngs.Count > 1)
            {
                _timer.Restart();
            }
        }

        public void Clear()
        {
            _coordinateList.Clear();
            _pngs.Clear();

            DisableCRT();

            CancelInvoke(nameof(AutoSelectNextScreenshot));
        }

        private void CreateScreenshotCoordinates(GameMetaData gameMetaData)
        {
            _coordinateList.Clear();

            using (var enumerator = gameMetaData.asset.Blocks.GetEnumerator())
            {
                // Stops after five text boxes, taken in the enumeration order of Blocks; a game
                // with none leaves the list empty.
                while (enumerator.MoveNext() && _coordinateList.Count < MAX_SCREENSHOTS)
                {
                    var coordinate = enumerator.Current.Key;
                    var block = enumerator.Current.Value;

                    // A text box is a story block (white, 8) whose config is StoryText; other
                    // blocks are skipped.
                    var isTextBox = (block.blockColor == (byte)BlockColor.White) && block.configData is StoryText;
                    if (isTextBox)
                    {
                        _coordinateList.Add(coordinate);
                    }
                }
            }
        }

        private void CreateScreenshots(GameMetaData gameMetaData)
        {
            _pngs.Clear();

            foreach (var screenshotCenter in _coordinateList)
            {
                var png = gameMetaData.asset.CreatePlayAndShareScreenshot(_screenshotBuffer, new IntPoint2D(13, 13), screenshotCenter, null);

                _pngs.Add(png);
            }
        }

        private void AddInitialScreenshot(byte[] png8)
        {
            _screenshot.Init(_controller, png8);
            _crt.SetSprite(_screenshot.Sprite);
        }

        public void CycleNextScreenshot(int screenshotIndex)
        {
            // change the channel forward on screenshot selected
            _crt.BeginChangeChannel();

            var count = _pngs.Count;
            if (count == 0)
            {
                return;
            }

            screenshotIndex++;

            // The index is incremented but not wrapped. After Init sets index 0, the first call
            // selects _pngs[1 % count]; with three images, an index of 2 becomes 3 and selects
            // _pngs[0], while Index becomes 3.
            var png8 = _pngs[screenshotIndex % count];
            _screenshot.Set(png8, screenshotIndex);

            if (count > 1)
            {
                _timer.Restart();
            }
        }

        /// <summary>
        /// Advances one image per timer period and restarts the timer so that cycling repeats.
        /// </summary>
        private void HandleScreenshotTimerEnded()
        {
            AutoSelectNextScreenshot();
            _timer.Restart();
        }

        private void AutoSelectNextScreenshot()
        {
            CycleNextScreenshot(_screenshot.Index);
        }

        /// <summary>
        /// Raised by the CRT when the channel changes; the Screenshot sprite is built on the
        /// texture that Set reloads, so it shows the newest image.
        /// </summary>
        private void HandleChannelChange()
        {
            _crt.SetSprite(_screenshot.Sprite);
        }

        public void DisableCRT()
        {
            // Does nothing before the first Init, when no CRT exists yet.
            if (_crt != null)
            {
                _crt.Disable();
            }
        }
    }
}
