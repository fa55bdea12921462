/*
 * Init request that adds a pack id string to the search term, sort field and sort direction of
 * LibraryInitRequest, keeping the same defaults.
 */
using System;

namespace PelvaNix.Bloxels.Library
{
    [Serializable]
    public sealed class PackInitRequest : LibraryInitRequest
    {
        public string packId = DEFAULT_PACK_ID;

        public const string DEFAULT_PACK_ID = "";

        /// <summary>
        /// The base constructor sets the shared fields first; packId is assigned afterwards.
        /// </summary>
        public PackInitRequest(string packId = DEFAULT_PACK_ID, string searchTerm = DEFAULT_SEARCH_TERM, string sortField = DEFAULT_SORT_FIELD, bool sortAscending = false) : base(searchTerm, sortField, sortAscending)
        {
            this.packId = packId;
        }
    }
}
