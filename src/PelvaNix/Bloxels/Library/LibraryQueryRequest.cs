/*
 * Serializable request naming which assets to fetch, as one string list per asset type. An indexer
 * reads or replaces a list by AssetType, and helpers test whether all lists are empty and empty
 * them.
 */
using System;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.Library
{
    [Serializable]
    public sealed class LibraryQueryRequest
    {
        /// <summary>
        /// Lists start empty rather than null, so IsEmpty and Clear work on a fresh instance.
        /// </summary>
        public List<string> games = new List<string>();
        public List<string> characters = new List<string>();
        public List<string> decorations = new List<string>();
        public List<string> backgrounds = new List<string>();

        /// <summary>
        /// Matches the four lists the indexer accepts.
        /// </summary>
        public const int CONTAINER_COUNT = 4;

        /// <summary>
        /// True only when all four lists have no entries.
        /// </summary>
        public bool IsEmpty => games.Count == 0 && characters.Count == 0 && decorations.Count == 0 && backgrounds.Count == 0;

        public List<string> this[AssetType type]
        {
            get
            {
                switch (type)
                {
                    case AssetType.Game:
                        return games;
                    case AssetType.Character:
                        return characters;
                    case AssetType.Decoration:
                        return decorations;
                    case AssetType.Background:
                        return backgrounds;
                    default:
                        throw new ArgumentException("Invalid asset type" + type);
                }
            }

            // Stores the caller's list reference rather than a copy, so later changes to that list
            // show up in this request. Types other than the four singles throw ArgumentException.
            set
            {
                switch (type)
                {
                    case AssetType.Game:
                         games = value;
                         return;
                    case AssetType.Character:
                        characters = value;
                        return;
                    case AssetType.Decoration:
                        decorations = value;
                        return;
                    case AssetType.Background:
                        backgrounds = value;
                        return;
                    default:
                        throw new ArgumentException("Invalid asset type" + type);
                }
            }
        }

        public LibraryQueryRequest()
        {
        }

        /// <summary>
        /// Fills only the list for the given type; the other three stay empty.
        /// </summary>
        public LibraryQueryRequest(List<string> ids, AssetType type)
        {
            this[type] = ids;
        }
        /// <summary>
        /// Empties the lists in place, so a list handed in through the constructor or setter is
        /// emptied for the caller too.
        /// </summary>
        public void Clear()
        {
            games.Clear();
            characters.Clear();
            decorations.Clear();
            backgrounds.Clear();
        }
    }
}
