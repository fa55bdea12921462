using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Speech bubble over a story block: shows the pages that StoryTextDisplayData split the
    /// block's text into, one at a time.
    /// </summary>
    public sealed class StoryTextDisplay : MonoBehaviour
    {
        [SerializeField] private StoryTextDisplayData _textData;
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Vector3 _offset = new Vector3(0f, 1f, 0f);
        private int _pageIndex;

        public int PageIndex => _pageIndex;

        /// <summary>
        /// Opens the bubble over the given position in the level with the first page.
        /// </summary>
        public void Activate(Vector3 localPosition)
        {
            transform.localPosition = localPosition + _offset;
            gameObject.SetActive(true);
            ShowPage(0);
        }

        /// <summary>
        /// Onboarding shows one fixed text outside a level.
        /// </summary>
        public void ActivateForOnboardingMenu(string text)
        {
            gameObject.SetActive(true);
            _pageIndex = 0;
            if (_text != null) _text.text = text;
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns false, leaving the last page shown, when there is no further page.
        /// </summary>
        public bool GoToNextPage()
        {
            if (_pageIndex + 1 >= _textData.PageCount)
            {
                return false;
            }
            ShowPage(_pageIndex + 1);
            return true;
        }

        private void ShowPage(int index)
        {
            _pageIndex = index;
            if (_text == null || index >= _textData.PageCount) return;
            StoryTextDisplayData.Wrapper page = _textData.Pages[index];
            _text.text = new string(page.text, 0, page.EndIndex);
        }
    }
}
