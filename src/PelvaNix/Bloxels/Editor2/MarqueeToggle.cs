/*
 * Shows a pair of on/off buttons and a text label for marquee mode, and forwards each button click
 * to a controller through IMarqueeToggleListener. The controller must be set with Initialize
 * before any click or direct ToggleOn/ToggleOff call. Click listeners are attached in OnEnable and
 * removed in OnDisable, so they stay balanced across enable cycles. The RectTransform layout
 * captured in Awake is the baseline that SetupWithEraser restores and SetupWithoutEraser partly
 * overrides.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Utilities;
using TMPro;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class MarqueeToggle : MonoBehaviour
    {
        /// <summary>
        /// Captured once in Awake, before any Setup call can change the rect, so they always hold
        /// the layout as authored.
        /// </summary>
        public Vector2 RectAnchorMinInitial { get; private set; }
        public Vector2 RectAnchorMaxInitial { get; private set; }
        public Vector2 RectOffsetMinInitial { get; private set; }
        public Vector2 RectOffsetMaxInitial { get; private set; }
        public Vector2 RectAnchoredPosInitial { get; private set; }

        [SerializeField] Button _buttonToggleOn = default;
        [SerializeField] Button _buttonToggleOff = default;
        [SerializeField] TextMeshProUGUI _label = default;

        RectTransform _rect;
        /// <summary>
        /// Stays null until Initialize runs; ToggleOn and ToggleOff dereference it without a check.
        /// </summary>
        IMarqueeToggleListener _controller = null;

        void Awake()
        {
            _rect = transform as RectTransform;

            RectAnchoredPosInitial = _rect.anchoredPosition;
            RectAnchorMinInitial = _rect.anchorMin;
            RectAnchorMaxInitial = _rect.anchorMax;
            RectOffsetMinInitial = _rect.offsetMin;
            RectOffsetMaxInitial = _rect.offsetMax;
        }

        void OnEnable()
        {
            _buttonToggleOn.onClick.AddListener(HandleButtonToggleOnClicked);
            _buttonToggleOff.onClick.AddListener(HandleButtonToggleOffClicked);
        }

        void OnDisable()
        {
            _buttonToggleOn.onClick.RemoveListener(HandleButtonToggleOnClicked);
            _buttonToggleOff.onClick.RemoveListener(HandleButtonToggleOffClicked);
        }

        public void Initialize(IMarqueeToggleListener controller)
        {
            _controller = controller;
        }

        public void ToggleOn()
        {
            _controller.NotifyMarqueeToggleOn();
        }

        public void ToggleOff()
        {
            _controller.NotifyMarqueeToggleOff();
        }

        void HandleButtonToggleOnClicked()
        {
            ToggleOn();
        }

        void HandleButtonToggleOffClicked()
        {
            ToggleOff();
        }

        public void ShowText()
        {
            _label.enabled = true;
        }

        public void HideText()
        {
            _label.enabled = false;
        }

        public void SetToggleButton(bool marqueeModeIsActive)
        {
            // Exactly one of the two buttons is visible: while the mode is active only the off
            // button shows, otherwise only the on button.
            _buttonToggleOn.gameObject.SetActive(!marqueeModeIsActive);
            _buttonToggleOff.gameObject.SetActive(marqueeModeIsActive);
        }

        public void SetupWithEraser()
        {
            // Puts the left and bottom insets back to their Awake values.
            _rect.offsetMin = RectOffsetMinInitial;
        }

        public void SetupWithoutEraser()
        {
            // Zeroes only the left inset so the rect reaches its left anchor, and keeps the
            // authored bottom inset.
            _rect.offsetMin = new Vector2(0, RectOffsetMinInitial.y);
        }        
    }
}
