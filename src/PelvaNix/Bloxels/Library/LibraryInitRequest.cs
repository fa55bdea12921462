/*
 * Serializable request carrying a search term, a sort field and a sort direction, defaulting to an
 * empty search sorted on "_id" with sortAscending off.
 */
using System;

namespace PelvaNix.Bloxels.Library
{
    [Serializable]
    public class LibraryInitRequest
    {
        public const string DEFAULT_SEARCH_TERM = "";
        public const string DEFAULT_SORT_FIELD = "_id";

        public string searchTerm = DEFAULT_SEARCH_TERM;
        public string sortField = DEFAULT_SORT_FIELD;
        public bool sortAscending;

        /// <summary>
        /// The constructor overwrites the field initializers, but both use the same constants, so a
        /// call with no arguments ends with the same values.
        /// </summary>
        public LibraryInitRequest(string searchTerm = DEFAULT_SEARCH_TERM, string sortField = DEFAULT_SORT_FIELD, bool sortAscending = false)
        {
            this.searchTerm = searchTerm;
            this.sortField = sortField;
            this.sortAscending = sortAscending;
        }
    }
}
