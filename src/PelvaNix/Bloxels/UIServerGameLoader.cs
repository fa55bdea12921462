/*
 * Fills a dropdown with the games the ServerGameLoader has fetched, each shown with a small square
 * icon of random shade. The load-more button asks the loader for another page. The load button
 * raises OnGameSelected with a game id. The id is the typed text if the input field holds any;
 * otherwise it is the dropdown choice, used as an index into the loader's game list. The error
 * reporter also records the id.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.ErrorReporting;

namespace PelvaNix.Bloxels
{
    [RequireComponent(typeof(ServerGameLoader))]
    public class UIServerGameLoader : MonoBehaviour
    {
        [SerializeField]
        private TMP_Dropdown _dropdown;
        [SerializeField]
        private UIInteractable _loadMore;
        [SerializeField]
        private UIInteractable _loadGame;
        [SerializeField]
        private TMP_InputField _inputField;
        [SerializeField]
        private ServerGameLoader _loader;
        
        public delegate void HandleGameSelected(string id);
        public event HandleGameSelected OnGameSelected;

        /// <summary>
        /// 169 bytes is 13 × 13 pixels at one byte each in Alpha8 format, the size
        /// LoadRawTextureData needs for the icons made below. One buffer is shared by every icon.
        /// </summary>
        private byte[] _byteBuffer = new byte[169];

        private void Awake()
        {
            _dropdown.ClearOptions();
        }

        private void OnEnable()
        {
            _loader.OnGamesLoaded += HandleGamesLoaded;
            _loadMore.OnClick += LoadMore;
            _loadGame.OnClick += LoadGame;
        }

        private void OnDisable()
        {
            _loader.OnGamesLoaded -= HandleGamesLoaded;
            _loadMore.OnClick -= LoadMore;
            _loadGame.OnClick -= LoadGame;
        }

        private void HandleGamesLoaded(List<GameInfo> gameInfos)
        {
            // Replaces the whole option list on each load, so the dropdown indexes stay aligned
            // with the loaded game list.
            _dropdown.ClearOptions();

            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>(gameInfos.Count);

            foreach (var info in gameInfos)
            {
                var sprite = CreateSprite(13, 13);
                // Each icon gets its own texture filled with one random value. The buffer is
                // refilled before loading, so icons can differ in shade.
                FillBytesWithColor();
                sprite.texture.LoadRawTextureData(_byteBuffer);
                sprite.texture.Apply();

                options.Add(new TMP_Dropdown.OptionData(info.title, sprite));
            }

            _dropdown.AddOptions(options);

            _dropdown.RefreshShownValue();
        }

        private void LoadMore()
        {
            // Passes a page size of 20 and the number of games already loaded, so the next fetch
            // follows on from the current list.
            _loader.Fetch(20, _loader.AvailableGames.Count);
        }

        private void LoadGame()
        {
            // Typed text wins over the dropdown; the dropdown is read only when the input field is
            // empty.
            string gameId = string.IsNullOrEmpty(_inputField.text) ?
                _loader.AvailableGames[_dropdown.value]._id : _inputField.text;

            // The id is recorded for error reports before any listener starts loading the game.
            ExceptionHandler.LastKnownGameId = gameId;

            OnGameSelected?.Invoke(gameId);
        }

        private Sprite CreateSprite(int width, int height)
        {
            // No mipmaps, point filtering and clamping keep the 13x13 icon's pixels hard-edged.
            Texture2D texture = new Texture2D(width, height, TextureFormat.Alpha8, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;

            // A pivot at the centre and 13 pixels per unit make the sprite exactly one unit wide.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 13, 0, SpriteMeshType.FullRect);
        }

        private void FillBytesWithColor()
        {
            // Random.Range with integers excludes the upper bound, so the value is 0 to 127, below
            // half of full alpha.
            byte byteColor = (byte)(Random.Range(0,128));

            for (int i = 0; i < _byteBuffer.Length; i++)
            {
                _byteBuffer[i] = byteColor;
            }
        }
    }
}
