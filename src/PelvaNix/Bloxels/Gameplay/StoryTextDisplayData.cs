/*
 * Holds the current story text split into at most four fixed-size pages. SetFromEntity reads the
 * entity's StoryText, splits it on a delimiter, records PageCount and raises OnTextSet for
 * listeners such as the display controller. Reset keeps four Wrappers, each with a 129-char
 * buffer, whenever the asset is enabled or disabled.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/StoryTextDisplayData")]
    public class StoryTextDisplayData : ScriptableObject
    {
        /// <summary>
        /// A reusable page: text is a fixed buffer and _endIndex counts the valid chars in it, so a
        /// value of 0 means the page is empty.
        /// </summary>
        [Serializable]
        public class Wrapper
        {
            public char[] text;

            [SerializeField]
            private short _endIndex;
            public int EndIndex => _endIndex;

            public bool Empty => _endIndex == 0;
            public bool NonEmpty => _endIndex > 0;

            public Wrapper(short length = 129)
            {
                text = new char[length];

                _endIndex = 0;
            }
            
            public void SetText(string str, int startIndex, int endIndex)
            {
                // remember endIndex is inclusive
                var actualLength = endIndex - startIndex + 1;

                // Anything longer than 129 is cut to 129 so that it fits the default buffer, and
                // the remaining chars are dropped.
                if (actualLength > 129)
                {
                    Debug.LogWarning(
                        $"How? Story text block is longer than the limit of {(short)129}. Actual length: {actualLength}");

                    actualLength = 129;
                }

                str.CopyTo(startIndex, text, 0, actualLength);
                _endIndex = (short) actualLength;

            }
        }

        public delegate void HandleTextSet();
        public event HandleTextSet OnTextSet;

        [SerializeField]
        private Wrapper[] _pages;
        public Wrapper[] Pages => _pages;

        private int _pageCount;
        public int PageCount => _pageCount;

        private void OnEnable()
        {
            Reset();
        }

        private void OnDisable()
        {
            Reset();
        }

        private void Reset()
        {
            if (_pages == null || _pages.Length != 4)
            {
                _pages = new Wrapper[4];
            }

            for (var i = 0; i < _pages.Length; i++)
            {
                // Wrappers that exist and have the right buffer size are kept as they are; only
                // missing or wrongly sized ones are replaced.
                if (_pages[i] == null || _pages[i].text.Length != 129)
                {
                    _pages[i] = new Wrapper();
                }
            }
        }
        
        public void SetFromEntity(StoryEntity entity, char delimeter = '|')
        {
            var text = (entity.Data.block.configData as Bloxels.DataStructures.StoryText).text;
            
            text = Bloxels.DataStructures.StoryText.EnforceCharacterLimits(text);
            
            if(String.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Text for story text display can't be empty or null.");
            }
            
            // Example with '|': "Hi|there" finds the delimiter at 2, giving page 0 = "Hi" (0..1).
            // With no further delimiter, index becomes 8, giving page 1 = "there" (3..7).
            // currentIndex is then 9, past the end, so the loop stops with PageCount 2.
            var currentIndex = 0;
            var textLength = text.Length;
            _pageCount = 0;
            var maxPageCount = _pages.Length;
            while (true)
            {
                var index = text.IndexOf(delimeter, currentIndex);
                if (index < 0)
                {
                    index = textLength;
                }

                // Empty segments are skipped, so a leading delimiter or "a||b" makes no blank
                // page.
                if (index > 0 && index - currentIndex > 0)
                {
                    // Remember: set text takes inclusive end index hence the -1
                    _pages[_pageCount++].SetText(text, currentIndex, index - 1);
                }

                currentIndex = index + 1;
                // Stops at the end of the text or when every page is filled, and later segments
                // are dropped. Pages past PageCount keep older content, so readers must stop at
                // PageCount.
                if (currentIndex >= textLength || _pageCount >= maxPageCount) break;
            }
            

            OnTextSet?.Invoke();
        }

    }
}
