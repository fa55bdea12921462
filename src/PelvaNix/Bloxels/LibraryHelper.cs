/*
 * Maps each editor mode to the asset type its library should list; None maps to All, and Art maps
 * to Decoration.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine.UI;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
    public static class LibraryHelper
    {
        /// <summary>
        /// Using the indexer with a mode not listed here throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<EditorState.Mode, AssetType> TypeLookup = 
            new Dictionary<EditorState.Mode, AssetType>
            {
                {EditorState.Mode.None, AssetType.All},
                {EditorState.Mode.Art, AssetType.Decoration},
                {EditorState.Mode.Character, AssetType.Character},
                {EditorState.Mode.Background, AssetType.Background},
                {EditorState.Mode.Game, AssetType.Game}
            };

    }

}
