/*
 * A selectable tag chip in the tags menu: Init sets the owning menu and the text, each click
 * toggles the selection, and every change notifies the menu and swaps the fill and label colors.
 * The click handler is attached only while the object is enabled.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class SearchTag : MonoBehaviour
    {
        SearchTagsMenu _controller;
        [SerializeField]
        private TextMeshProUGUI _label;
        [SerializeField]
        private UIInteractable _uiInteractable;
        [SerializeField]
        private Image _fill;

        private bool _isSelected;
        public bool IsSelected { get { return _isSelected; } }
        private string _tagString;
        public string TagString { get { return _tagString; } }

        public void Init(SearchTagsMenu searchTagsMenu, string text)
        {
            _controller = searchTagsMenu;
            _tagString = text;
            _label.SetText(_tagString);
        }

        private void OnEnable()
        {
            _uiInteractable.OnClick += HandleClick;
        }

        private void OnDisable()
        {
            _uiInteractable.OnClick -= HandleClick;
        }

        private void HandleClick()
        {
            if (!_isSelected) MarkAsSelected();
            else MarkAsDeselected();
        }

        private void MarkAsSelected()
        {
            // The menu is notified before _isSelected becomes true. MarkAsDeselected clears the
            // flag before notifying, so the menu sees a different state in each case.
            _controller.HandleTagSelected();
            _fill.color = UIColorBank.whiteLight;
            _label.color = UIColorBank.playSharePurpleDark;
            _isSelected = true;
        }

        /// <summary>
        /// Public so the menu can clear tags. Calling it on a tag that is not selected still sends
        /// HandleTagDeselected.
        /// </summary>
        public void MarkAsDeselected()
        {
            _isSelected = false;
            _controller.HandleTagDeselected();
            _fill.color = UIColorBank.playSharePurpleDark;
            _label.color = UIColorBank.whiteLight;
        }
    }
}
