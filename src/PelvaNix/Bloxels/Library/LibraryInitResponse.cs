/*
 * Serializable response holding one string list per asset type (games, characters, decorations,
 * backgrounds). An indexer picks a list by AssetType, and ToString summarises the list sizes.
 */
using System;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.Library
{
    [Serializable]
    public class LibraryInitResponse
    {
        public List<string> games;
        public List<string> characters;
        public List<string> decorations;
        public List<string> backgrounds;

        /// <summary>
        /// Only the four single types map to a list; any other AssetType value, such as HotBar,
        /// throws ArgumentException.
        /// </summary>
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
        }

        /// <summary>
        /// Reads Count on every list, so it throws NullReferenceException if deserialization left
        /// any list null.
        /// </summary>
        public override string ToString()
        {
            return $"games: {games.Count}, characters: {characters.Count}, decorations: {decorations.Count}, backgorunds: {backgrounds.Count}";
        }
    }
}
