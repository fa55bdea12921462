// Stand-in for TextMesh Pro's TMP_Dropdown: options, value with onValueChanged, and Show/Hide that
// build and destroy the list of items from the template as the real one does (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        protected internal partial class DropdownItem : MonoBehaviour
        {
            [SerializeField] private TMP_Text m_Text;
            [SerializeField] private Image m_Image;
            [SerializeField] private Toggle m_Toggle;

            public TMP_Text text { get => m_Text; set => m_Text = value; }
            public Image image { get => m_Image; set => m_Image = value; }
            public Toggle toggle { get => m_Toggle; set => m_Toggle = value; }
            public RectTransform rectTransform => transform as RectTransform;
        }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        private GameObject m_Dropdown;

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set
            {
                if (m_Options.Count == 0)
                    return;
                int newValue = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (newValue == m_Value)
                    return;
                m_Value = newValue;
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (m_CaptionText != null)
                m_CaptionText.text = data?.text ?? string.Empty;
            if (m_CaptionImage != null)
                m_CaptionImage.sprite = data?.image;
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>Builds the list from the template: one item per option, each made by CreateItem.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null || m_Template == null)
                return;
            DropdownItem itemTemplate = m_Template.GetComponentInChildren<DropdownItem>(true);
            // Unlike TextMesh Pro's dropdown, this stub builds no blocker behind the list, and it
            // does not size, position or fade in the list; items are only parented in option
            // order.
            m_Dropdown = CreateDropdownList(m_Template.gameObject);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);
            m_Dropdown.transform.SetParent(m_Template.parent, false);
            if (itemTemplate == null)
                return;
            for (int i = 0; i < m_Options.Count; i++)
            {
                DropdownItem item = CreateItem(itemTemplate);
                item.gameObject.SetActive(true);
                item.transform.SetParent(m_Dropdown.transform, false);
                if (item.text != null)
                    item.text.text = m_Options[i].text;
                if (item.image != null)
                    item.image.sprite = m_Options[i].image;
                if (item.toggle != null)
                {
                    int index = i;
                    item.toggle.SetIsOnWithoutNotify(i == m_Value);
                    item.toggle.onValueChanged.AddListener(isOn => OnSelectItem(index));
                }
            }
        }

        private void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        public void Hide()
        {
            if (m_Dropdown == null)
                return;
            // The list is destroyed at once here, whereas TextMesh Pro's dropdown fades it out
            // first, destroys it after a delay and also removes the blocker it placed behind the
            // list.
            DestroyDropdownList(m_Dropdown);
            m_Dropdown = null;
        }

        protected virtual GameObject CreateDropdownList(GameObject template) => Instantiate(template);

        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);

        protected virtual DropdownItem CreateItem(DropdownItem itemTemplate) => Instantiate(itemTemplate);

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
    }
}
