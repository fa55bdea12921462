/*
 * Intro panel that routes mode button presses to the header and steps aside once the title screen
 * is fully visible. Pressing a button stores it and has the header open the splash panel for that
 * button's mode. When the title screen raises its full-visibility event, the panel hides and
 * deactivates every mode button it holds.
 */
using DG.Tweening;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class EditorIntroPanel : EditorPanel
    {
        [Header("Wires")]
        [SerializeField]
        private EditorModeButton[] _modeButtons;
        [SerializeField]
        private EditorHeader _header;
        [SerializeField]
        private RectTransform _textRect;

        [SerializeField]
        private TitleScreenV2 _titleScreen;
        private bool _playedAnimation;
        private EditorModeButton _activatedButton;
        private const string ANIMATION_HASH = "EditorIntro";
        
        private void OnEnable()
        {
            foreach (var btn in _modeButtons)
            {
                btn.OnSelect += HandleModeButtonPressed;
            }
            // Removed again in OnDisable, so a disabled panel does not react to the title screen.
            _titleScreen.OnFullVisibility.AddListener(HideIntroPanel);
        }

        private void OnDisable()
        {
            foreach (var btn in _modeButtons)
            {
                btn.OnSelect -= HandleModeButtonPressed;
            }
            _titleScreen.OnFullVisibility.RemoveListener(HideIntroPanel);
        }

        private void HandleModeButtonPressed(EditorModeButton btn)
        {
            _activatedButton = btn;
            // Header.Initialize clears the canvas mode and shows the splash panel for this
            // button's mode.
            _header.Initialize(_activatedButton.Mode);
        }

        private void HideIntroPanel()
        {
            Hide();
            foreach (var btn in _modeButtons)
            {
                btn.gameObject.SetActive(false);
            }
        }
    }
}
