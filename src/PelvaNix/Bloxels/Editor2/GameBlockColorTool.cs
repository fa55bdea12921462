/*
 * A toolbar button for one block color. Initialize stores the listener and config and shows the
 * config's icon. While the object is enabled, each click passes this instance to the listener,
 * which can then read BlockColor, ConfigType and IsEraser from it.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using PelvaNix.UI;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class GameBlockColorTool : MonoBehaviour
    {
        [Serializable]
        public struct Config
        {
            public BlockColor blockColor;
            public ConfigData.Type configType;
            public Sprite icon;
        }

        public BlockColor BlockColor => _configData.blockColor;
        public ConfigData.Type ConfigType => _configData.configType;
        /// <summary>
        /// Only SetAsEraser sets this to true, and nothing here sets it back to false.
        /// </summary>
        public bool IsEraser { get; private set; }

        [SerializeField] private Button _button;
        [SerializeField] private Image _displayImage;

        private IGameBlockColorToolsListener _controller;
        private Config _configData;

        /// <summary>
        /// The handler is added on enable and removed on disable, so repeated enable cycles never
        /// stack duplicate click handlers.
        /// </summary>
        private void OnEnable () => _button.onClick.AddListener(GameBlockColorTool_HandleClick);
        private void OnDisable () => _button.onClick.RemoveListener(GameBlockColorTool_HandleClick);

        /// <summary>
        /// Call this before the button can be clicked, because the click handler uses the listener
        /// stored here.
        /// </summary>
        public void Initialize(IGameBlockColorToolsListener controller, Config configData, int defaultIndex = 0)
        {
            _controller = controller;
            _configData = configData;

            _displayImage.sprite = _configData.icon;
        }

        public void SetAsEraser()
        {
            // At zero alpha with raycastTarget off, the image is invisible and no longer blocks
            // pointer raycasts.
            _displayImage.SetAlpha(0f);
            _displayImage.raycastTarget = false;

            IsEraser = true;
        }

        private void GameBlockColorTool_HandleClick() => _controller.NotifyGameBlockColorToolSelected(this);
        public void HandleSelected()
        {
        }
    }
}
