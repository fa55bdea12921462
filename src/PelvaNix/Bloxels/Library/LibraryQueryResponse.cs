/*
 * Serializable query response with one typed array per asset type. Each element carries an id,
 * owner name, title and Frame, and game entries add two byte fields. The indexer returns any of
 * the arrays as the shared base type.
 */
using PelvaNix.Bloxels.DataStructures;
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.Library
{
    [Serializable]
    public sealed class LibraryQueryResponse
    {
        public LibraryQueryResponseGame[] games;
        public LibraryQueryResponseCharacter[] characters;
        public LibraryQueryResponseDecoration[] decorations;
        public LibraryQueryResponseBackground[] backgrounds;
        
        /// <summary>
        /// Works through C# array covariance: a LibraryQueryResponseGame[] can be returned as
        /// LibraryQueryResponseData[]. Storing a different subtype into the returned array throws
        /// ArrayTypeMismatchException.
        /// </summary>
        public LibraryQueryResponseData[] this[AssetType type]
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
                        throw new ArgumentException("Asset type index must be in range 0-3. Index: " + type);
                }
            }
        }
    }
    
    /// <summary>
    /// Holds the fields every asset entry shares; the sealed subclasses mark which array an entry
    /// belongs to.
    /// </summary>
    public abstract class LibraryQueryResponseData
    {
        public string _id = string.Empty;
        public string ownerName = string.Empty;
        public string title = string.Empty;
        public Frame frame;
    }
    
    [Serializable]
    public sealed class LibraryQueryResponseGame : LibraryQueryResponseData
    {
        public byte cartridge;
        public byte color;
    }

    [Serializable]
    public sealed class LibraryQueryResponseCharacter : LibraryQueryResponseData
    {
    }
    
    [Serializable]
    public sealed class LibraryQueryResponseDecoration : LibraryQueryResponseData
    {
    }

    [Serializable]
    public sealed class LibraryQueryResponseBackground : LibraryQueryResponseData
    {
    }
}
