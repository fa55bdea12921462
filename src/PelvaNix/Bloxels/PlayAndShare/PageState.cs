/*
 * Records one page of shared games for cursor-style paging, keeping the id of its first entry as
 * PreviousId and of its last entry as NextId. A null or empty page sets HasData to false and
 * leaves both ids null.
 */
using System.Collections.Generic;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class PageState
    {
        public string PreviousId { get { return _previousId; } }
        public string NextId { get { return _nextId; } }
        public bool HasData { get { return _hasData; } }

        private string _previousId;
        private string _nextId;
        private SharedGameMeta[] _currentData;
        private bool _hasData = false;

        /// <summary>
        /// Static, so all PageState instances share one stack; 16 is only its starting capacity.
        /// </summary>
        public static Stack<string> PreviousIdStack = new Stack<string>(16);

        public PageState(SharedGameMeta[] data)
        {
            _currentData = data;
            
            if (_currentData == null || _currentData.Length == 0)
            {
                _hasData = false;
                return;
            }

            _previousId = (_currentData[0])._id;
            _nextId = (_currentData[_currentData.Length - 1])._id;
            _hasData = true;

        }
    }
}
