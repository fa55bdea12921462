/*
 * Adds a game-tool icon to a color register bay and reports the bay's activation to its
 * GameColorTools controller as the active tool. The hidden fields are filled by Init while the
 * controller builds the tools in the editor, and are kept through serialization. Enabling shows
 * the icon at full scale and listens for activation; disabling shrinks it to zero and stops
 * listening.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools {
    [RequireComponent(typeof(ColorRegisterBay))]
    public class GameColorTool : MonoBehaviour {
        ColorRegisterBay _colorRegisterBay;

        [SerializeField]
        [HideInInspector]
        GameColorTools _controller;

        [SerializeField]
        [HideInInspector]
        Image _image;

        [SerializeField]
        [HideInInspector]
        Sprite _icon;

        [SerializeField]
        [HideInInspector]
        Color32 _iconColor;

        public byte blockColorId {
            get { return _colorRegisterBay.blockColorId; }
        }

        private void Awake() {
            _colorRegisterBay = GetComponent<ColorRegisterBay>();
        }

        private void OnEnable() {
            _image.transform.localScale = Vector3.one;
            _colorRegisterBay.OnActivate += HandleActivate;
        }

        private void OnDisable() {
            _image.transform.localScale = Vector3.zero;
            _colorRegisterBay.OnActivate -= HandleActivate;
        }

        /// <summary>
        /// Puts the configured icon back on the image, replacing any sprite set through SetIcon.
        /// </summary>
        private void OnDestroy() {
            _image.sprite = _icon;
        }

        public void Init(GameColorTools controller, Image image, Sprite icon, Color32 iconColor) {
            _controller = controller;
            _image = image;
            _icon = icon;
            _iconColor = iconColor;

            _image.sprite = _icon;
            _image.color = _iconColor;
            // With raycasts off, pointer hits pass the icon by instead of stopping on it.
            _image.raycastTarget = false;
        }

        public void SetIcon(Sprite sprite) {
            _image.sprite = sprite;
        }

        private void HandleActivate(ColorRegisterBay bay) {
            _controller.SetActiveTool(this);
        }
    }
}
