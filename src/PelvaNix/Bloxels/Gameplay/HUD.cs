/*
 * Shows the configured overlay elements and keeps their counters and timer up to date. Initialize
 * has to run first: it stores the controller and the flag set, then turns each element's object on
 * or off depending on whether its type shares a bit with that set. After that, the setters only
 * write text or pass the call on to the Timer.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Gameplay overlay: touch controls, pause and map buttons, coin and key counters, the timer,
    /// health and the jetpack charge. Initialize shows only the elements of the given set.
    /// </summary>
    public sealed class HUD : MonoBehaviour
    {
        /// <summary>
        /// Flags, so each Group value is single bits joined with |, and Initialize tests each
        /// element with &amp;.
        /// </summary>
        [Flags]
        public enum ElementType
        {
            None = 0,
            Joystick = 1 << 0,
            JumpButton = 1 << 1,
            ActionButton = 1 << 2,
            PauseButton = 1 << 3,
            MapButton = 1 << 4,
            Coins = 1 << 5,
            Items = 1 << 6,
            Timer = 1 << 7,
            Health = 1 << 8,
            ChargeMeter = 1 << 9,

            GroupTopDownControls = Joystick | JumpButton | ActionButton,
            GroupTopDownAll = GroupTopDownControls | PauseButton | MapButton | Coins | Items | Timer | Health | ChargeMeter,
            GroupTopDownDemoGameplay = GroupTopDownControls | Coins | Health | ChargeMeter,
            GroupShareFlowTopDownGameplay = GroupTopDownControls | PauseButton | Coins | Items | Timer | Health | ChargeMeter,
            /// <summary>
            /// Worked value: 7 | 256 | 512 = 775, so only the three controls, health and the charge
            /// meter are shown.
            /// </summary>
            GroupCharacterTestTopDownGameplay = GroupTopDownControls | Health | ChargeMeter,
        }

        [Serializable]
        public sealed class Element
        {
            /// <summary>
            /// May hold more than one bit; the element is shown if any of its bits is in the active
            /// set.
            /// </summary>
            public ElementType type;
            public GameObject gameObject;
        }

        /// <summary>
        /// Set in the inspector; an entry with no GameObject is skipped by Initialize.
        /// </summary>
        [SerializeField] private Element[] _elements = new Element[0];
        [SerializeField] private RectTransform _hudItemContainer;
        [SerializeField] private TextMeshProUGUI _coinsText;
        [SerializeField] private TextMeshProUGUI[] _itemCountTexts = new TextMeshProUGUI[0];
        [SerializeField] private Timer _timer;

        private GameplayController _controller;

        public ElementType ActiveElements { get; private set; }
        public RectTransform HudItemContainer => _hudItemContainer;
        public GameplayController Controller => _controller;

        public void Initialize(ElementType activeElements, GameplayController controller)
        {
            _controller = controller;
            ActiveElements = activeElements;
            for (int i = 0; i < _elements.Length; i++)
            {
                if (_elements[i].gameObject != null)
                {
                    // Example: with GroupTopDownDemoGameplay, an element typed Timer gives 0 and
                    // is hidden, while one typed Coins gives 32 and is shown.
                    _elements[i].gameObject.SetActive((activeElements & _elements[i].type) != 0);
                }
            }
        }

        /// <summary>
        /// Shown as collected/total, e.g. 3/10.
        /// </summary>
        public void SetCoinsCounter(int coins, int totalCoins)
        {
            if (_coinsText != null) _coinsText.text = $"{coins}/{totalCoins}";
        }

        /// <summary>
        /// The slot of a key is hidden while none is held.
        /// </summary>
        public void SetItemCounter(int index, int count, Asset asset = null)
        {
            // An index past the configured texts, or a slot without a text, is ignored instead of
            // throwing.
            if (index < _itemCountTexts.Length && _itemCountTexts[index] != null)
            {
                _itemCountTexts[index].text = count.ToString();
                _itemCountTexts[index].gameObject.SetActive(count > 0);
            }
        }

        /// <summary>
        /// These timer methods call _timer without a null check, so it must be assigned before any
        /// of them is used.
        /// </summary>
        public void ResetTimer()
        {
            _timer.ResetTime();
        }

        public void SetTimer(float seconds)
        {
            _timer.SetTime(seconds);
        }

        public void PauseTimer()
        {
            _timer.Pause();
        }

        public void ResumeTimer()
        {
            _timer.Resume();
        }
    }
}
