/*
 * Serializable paging and sorting parameters for a query: a search term, a start offset, a page
 * length, a sort field and a sort direction.
 */
using System;

namespace PelvaNix.Bloxels.Library
{
    [Serializable]
    public sealed class LibraryQueryRequestData
    {
        public string searchTerm = DEFAULT_SEARCH_TERM;
        public int from;
        public int length;
        public string sortField;
        public bool sortAscending;

        public const int MAX_LENGTH = 100;
        public const string DEFAULT_SEARCH_TERM = "";

        /// <summary>
        /// Resets every field; sortField becomes an empty string, not the "_id" default used by
        /// LibraryInitRequest.
        /// </summary>
        public void Clear()
        {
            from = 0;
            length = 0;
            searchTerm = DEFAULT_SEARCH_TERM;
            sortField = string.Empty;
            sortAscending = false;
        }
    }
}
